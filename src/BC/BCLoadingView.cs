/*
 * Spins a loading indicator every frame and, when given a positive timeout, destroys its own game
 * object after that many seconds.
 */
using System.Collections;
using UnityEngine;

namespace Studio.BC
{
    public class BCLoadingView : MonoBehaviour
    {
        public Transform Loading;
        public float Timeout;

        const int Speed = -200;

        private Vector3 _localAngle;

        void Start()
        {
            _localAngle = Loading.localEulerAngles;
        }

        void Update()
        {
            // Speed is negative, so subtracting it raises z by 200 degrees per second, independent
            // of frame rate.
            _localAngle.z -= Speed * Time.deltaTime;
            Loading.localEulerAngles = _localAngle;
        }
        
        public void Init(float timeout = 0)
        {
            Timeout = timeout;
            if (Timeout > 0)
            {
                StartCoroutine(StartLoading());
            }
        }

        private IEnumerator StartLoading()
        {
            yield return new WaitForSeconds(Timeout);

            Destroy(gameObject);
        }
    }
}

/*
 * Keeps this object at a fixed world-space offset from a followed transform. Before Init, or once
 * that transform is destroyed, Unity's null check stops the following.
 */
using UnityEngine;

#pragma warning disable CS1591
namespace Studio.BC
{
    public class BCItemFish : MonoBehaviour
    {
        private Transform _fishGo;
        private Vector3 _pos;

        public void Init(Transform fishGo, Vector3 pos)
        {
            _fishGo = fishGo;
            _pos = pos;
        }

        private void Update()
        {
            if (_fishGo != null)
            {
                var p = _fishGo.position + _pos;
                transform.position = p;
            }
        }
    }
}
#pragma warning restore CS1591

/*
 * Draws a laser shot from the gun, collects the IDs of the non-boss fish its trigger touches, and
 * reports them part-way through the effect. Init places and rotates the object and starts the
 * StartEffect coroutine. The coroutine shows the effect, grows the line with LeanTween, enables
 * the collider, calls the hit callback, shrinks the line, calls the completion callback and
 * destroys the object. OnTriggerEnter, the tweens and the coroutine all use _catchFishList,
 * _currentSize and the collider, so Init must run before any trigger or tween fires.
 */
using Studio.BC;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



namespace Studio.BC
{
    public class LaserSkillController : MonoBehaviour
    {
        public GameObject Line;
        public GameObject Effect;
        public float DurationEffect = 2f;
        public float LineAppearTime = 1f;
        public float LineDisappearTime = .5f;
        public float EffectTime = 1f;
        public int LineLength = 1300;

        private RectTransform _rect;
        private Vector2 _currentSize;
        private List<int> _catchFishList;
        private System.Action<List<int>> _onLaserHitAction;
        private System.Action _onCompleteAction;
        private BoxCollider _collider;
        private bool IsStartEffect = false;
        /// <summary>
        /// Adds each fish ID at most once and ignores bosses. The hit callback receives this same
        /// list object, so IDs added after the callback still land in it until the collider is
        /// switched off.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {

            if (other.gameObject.tag == "Fish")
            {
                BCFish fish = other.gameObject.GetComponent<BCFish>();
                if (fish != null && !_catchFishList.Contains(fish.FishId) && !fish.IsBoss)
                {
                    _catchFishList.Add(fish.FishId);
                }
            }
        }

        public void Init(Vector3 gunPos, Vector3 desPos, float angle, System.Action<List<int>> onLaserHitAction = null, System.Action onCompleteAction = null)
        {
            // Subtracting 90 turns the object's local up axis to point along the given angle, so
            // an angle of 90 leaves it unrotated.
            transform.rotation = Quaternion.Euler(0, 0, angle - 90);
            transform.position = gunPos;
            _collider = GetComponent<BoxCollider>();
            // The collider starts disabled and the rect starts at zero size, so nothing is caught
            // and nothing shows before the coroutine reveals the line.
            _collider.enabled = false;
            _catchFishList = new List<int>();
            _onLaserHitAction = onLaserHitAction;
            _onCompleteAction = onCompleteAction;
            _rect = GetComponent<RectTransform>();
            _currentSize = Vector2.zero;
            _rect.sizeDelta = _currentSize;

            IsStartEffect = true;
            StartCoroutine(StartEffect());
        }

        IEnumerator StartEffect()
        {

            Effect.SetActive(true);
            // With the defaults the effect shows at 0 s, the line and collider at 0.75 s, the hit
            // callback runs at 1.0 s, shrinking starts at 1.75 s, and completion and destroy come
            // at 2.25 s.
            yield return new WaitForSeconds(EffectTime - .25f);
            Line.SetActive(true);
            Appear();
            _collider.enabled = true;
            yield return new WaitForSeconds(.25f);
            if (_onLaserHitAction != null)
            {
                _onLaserHitAction(_catchFishList);
            }
            // With the defaults this waits 2 - (1 - 0.25 + 0.5) = 0.75 s.
            yield return new WaitForSeconds(DurationEffect - (LineAppearTime - .25f + .5f));
            Disappear();
            yield return new WaitForSeconds(.5f);
            if (_onCompleteAction != null)
            {
                _onCompleteAction();
            }
            _collider.enabled = false;
            Effect.SetActive(false);
            Line.SetActive(false);
            Destroy(this.gameObject);
            
        }

        private void Appear()
        {
            float startY = _currentSize.y;
            float startX = _currentSize.x;
            // Height grows from the current height to LineLength over LineAppearTime, while width
            // grows to 90 over 0.5 s. Each updater writes only its own axis of _currentSize, so
            // the two tweens do not overwrite each other.
            LeanTween.value(gameObject, OnTweenScaleYAppearUpdate, startY, LineLength, LineAppearTime).setOnComplete(() =>
            {
                var b = BCConfig.Api.M_WaterDeep;
            });
       
            LeanTween.value(gameObject, OnTweenScaleXAppearUpdate, startX, 90, .5f);
        }

        private void Disappear()
        {
            float startX = _currentSize.x;
            // Width shrinks to 70 rather than to zero. When the tween completes it hides the line
            // and disables and zeroes the collider, so no more fish are collected after that.
            LeanTween.value(gameObject, OnTweenScaleXAppearUpdate, startX, 70f, .5f).setOnComplete(() =>
            {
                Line.SetActive(false);
                _collider.enabled = false;
                _collider.size = Vector2.zero;
                _collider.center = Vector2.zero;
            });
        }

        private void OnTweenScaleYAppearUpdate(float value)
        {
            _currentSize.y = value;
            _rect.sizeDelta = _currentSize;
        }

        private void OnTweenScaleXAppearUpdate(float value)
        {
            _currentSize.x = value;
            _rect.sizeDelta = _currentSize;
        }
    }
}

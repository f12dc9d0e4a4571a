/*
 * Applies a short area-of-effect skill at a point. Init moves the object to the destination, sizes
 * its capsule trigger to AOE and enables it. While the trigger is on, OnTriggerEnter records the
 * ids of non-boss fish that touch it and plays a hit on each. After 0.2 seconds the StartEffect
 * coroutine passes the collected ids to the hit callback, disables the trigger and then calls the
 * optional completion callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    public class GlobalSkillController : MonoBehaviour
    {
        [SerializeField]
        public float AOE;
        private List<int> _catchFishList;
        private System.Action<List<int>> _onSkillHitAction;
        private System.Action _onSkillCompleteAction;
        private CapsuleCollider _collider;
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag == "Fish")
            {
                BCFish _cacFish = other.gameObject.GetComponent<BCFish>();
                // The list only exists after Init, and the Contains check by FishId makes each
                // fish count once per cast.
                if (_cacFish != null && !_catchFishList.Contains(_cacFish.FishId) && !_cacFish.IsBoss)
                {
                    _cacFish.PlayBulletHit();
                    _catchFishList.Add(_cacFish.FishId);
                }
            }
        }
        public void Init(Vector3 desPos, System.Action<List<int>> onSkillHitAction, System.Action onSkillCompleteAction = null)
        {
            _onSkillHitAction = onSkillHitAction;
            _onSkillCompleteAction = onSkillCompleteAction;
            _catchFishList = new List<int>();
            _collider = GetComponent<CapsuleCollider>();
            _collider.radius = AOE;
            _collider.enabled = true;
            transform.position = desPos;
            StartCoroutine(StartEffect());
        }
        private IEnumerator StartEffect()
        {
            yield return new WaitForSeconds(0.2f);
            if(_onSkillHitAction!=null)
            {
                _onSkillHitAction(_catchFishList);
            }
            _collider.enabled = false;
            if(_onSkillCompleteAction!=null)
            {
                _onSkillCompleteAction();
            }
        }
    }
}

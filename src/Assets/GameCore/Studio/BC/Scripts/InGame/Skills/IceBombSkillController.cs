/*
 * Fires an ice bomb from the gun to a target and then freezes an area around it. Init places the
 * object at the gun with the bullet shown, the effect hidden and the trigger off. Update moves and
 * turns the bullet toward TargetPos and, within 50 units, starts StartEffect, which swaps bullet
 * for effect and enables the trigger for SkillDurationTime. While the effect runs, OnTriggerEnter
 * collects eligible fish ids, and Update periodically hands them to the hit callback and clears
 * the list. After a further TimeEffect delay the object goes back to the skill pool and the
 * completion callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    public class IceBombSkillController : MonoBehaviour
    {
        [SerializeField]
        public GameObject Bullet;
        [SerializeField]
        public GameObject Effect;
        [SerializeField]
        public float SkillDurationTime = 2.0f;
        [SerializeField]
        public float CatchFishThreshhold = 0.5f;
        [SerializeField]
        public float TimeEffect = 1.0f;
        [SerializeField]
        public float BulletSpeed = 10000f;
        [SerializeField]
        public float AOE = 220f;
        private Vector3 TargetPos;
        public bool isStartEffect = false;
        private float _catchFishTimer = 0.0f;
        private CapsuleCollider _collider;
        private Vector3 _defaultScale;
        private List<int> _catchFishList;
        private System.Action<List<int>> _onBombHitAction;
        private System.Action _onBomCompleteAction;
        private SkillItemData _skillData;
        private void Update()
        {
            // A zero target leaves the object where it is. MoveTowards never overshoots, so with
            // the default speed of 10000 and a 60 fps frame (a step of about 167) the bullet lands
            // exactly on the target.
            if (TargetPos != Vector3.zero)
            {
                float step = BulletSpeed * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, TargetPos, step);
                Vector3 vectorToTarget = TargetPos - transform.position;
                vectorToTarget.Normalize();
                float angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg;
                // Subtracting 90 degrees turns the object's up axis, not its right axis, toward
                // the target.
                transform.rotation = Quaternion.Euler(0f, 0f, angle - 90);
            }
            // The activeInHierarchy test prevents a second start, because StartEffect hides the
            // bullet and it stays hidden after isStartEffect turns false again.
            if (Vector3.Distance(transform.position, TargetPos) <= 50f && !isStartEffect && Bullet.activeInHierarchy)
            {
                StartCoroutine(StartEffect());
            }
            if (isStartEffect)
            {
                // The frame that fires adds no time, so reports come roughly every
                // CatchFishThreshhold seconds plus one frame.
                if (_catchFishTimer >= CatchFishThreshhold)
                {
                    _catchFishTimer = 0;
                    if (_onBombHitAction != null)
                    {
                        _onBombHitAction(_catchFishList);
                    }
                    if(_catchFishList != null)
                    {
                        // Clearing means the next period reports only fish that entered since the
                        // last report; a fish that stays inside is not added again, because it is
                        // recorded only on entry.
                        _catchFishList.Clear();
                    }
                }
                else
                {
                    _catchFishTimer += Time.deltaTime;
                }
            }
        }
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag == "Fish")
            {
                BCFish _cacFish = other.gameObject.GetComponent<BCFish>();
                if (_cacFish != null && !_catchFishList.Contains(_cacFish.FishId))
                {
                    // Boss and parade-path fish are skipped unless the skill data allows them.
                    if(!_skillData.IsEffectOnBoss && _cacFish.GetPathFish().PathKind == PATH_KIND.BOSS)
                    {
                        return;
                    }
                    if (!_skillData.IsEffectOnParadeFish && _cacFish.GetPathFish().PathKind == PATH_KIND.PARADE_FISH)
                    {
                        return;
                    }
                    _catchFishList.Add(_cacFish.FishId);
                }
            }
        }
        public void Init(Vector3 gunPos, Vector3 desPos, SkillItemData skillData, System.Action<List<int>> onBombHitAction = null, System.Action onBombCompleteAction = null)
        {
            _catchFishTimer = 0;
            _skillData = skillData;
            isStartEffect = false;
            _onBombHitAction = onBombHitAction;
            _onBomCompleteAction = onBombCompleteAction;
            _catchFishList = new List<int>();
            _collider = GetComponent<CapsuleCollider>();
            _collider.radius = AOE;
            _collider.enabled = false;
            TargetPos = desPos;
            Bullet.SetActive(true);
            Effect.SetActive(false);
            transform.position = gunPos;
        }
        private IEnumerator StartEffect()
        {
            isStartEffect = true;
            _collider.enabled = true;
            Bullet.SetActive(false);
            Effect.SetActive(true);
            yield return new WaitForSeconds(SkillDurationTime);
            isStartEffect = false;
            _collider.enabled = false;
            yield return new WaitForSeconds(TimeEffect);
            BCObjectPool.Api.PushSkill(this.gameObject.name, gameObject);
            if (_onBomCompleteAction != null)
            {
                _onBomCompleteAction();
            }
        }
    }
}

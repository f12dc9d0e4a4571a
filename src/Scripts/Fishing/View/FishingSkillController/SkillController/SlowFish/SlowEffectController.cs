/*
 * Tracks the non-boss fish inside a slow area for a fixed time and attaches a pooled slow effect
 * to each one. InitEffect resets the state and starts a coroutine. While it runs, trigger enter
 * requests an effect and records the fish, and trigger exit returns that fish's effect to the
 * pool. When the duration ends, the coroutine returns every remaining effect, clears both
 * dictionaries, calls the completion callback and returns this object to the effect pool under its
 * own name.
 */
using Studio.BC;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Studio.BC
{
    public class SlowEffectController : MonoBehaviour
    {
        /// <summary>
        /// Both dictionaries are keyed by FishId and filled together, so a fish in _listFish always
        /// has an entry in _listEffectObject.
        /// </summary>
        Dictionary<int, BCFish> _listFish; 
        Dictionary<int, GameObject> _listEffectObject;
        public System.Action OnCompleteEffect;
        float _slowDuration;
        float _slowValue;
        Transform _effectContent;
        bool _isStarted = false;
        void OnTriggerEnter(Collider other)
        {

            // _isStarted keeps triggers from touching the dictionaries before InitEffect runs or
            // after the duration ends.
            if (_isStarted && other.tag == "Fish")
            {
                BCFish fish = other.GetComponent<BCFish>();
                if (fish != null && !fish.IsBoss)
                {
                    if (!_listFish.ContainsKey(fish.FishId))
                    {
                        // The effect's local position and scale come from freeze stats looked up
                        // by the 3D asset value of the fish's kind, so each fish kind gets its own
                        // placement.
                        EffectStats stats = BCConfig.Api.M_FishData.GetFreezeStats(Utils.ToInt(BCCache.Api.DataConfig.FishWiki[fish.FishKind].Asset3D));
                        BCObjectPool.Api.GetSkillAsync("Skill_Slow_fish", (effect) =>
                        {
                            effect.transform.SetParent(_effectContent, false);
                            effect.transform.localPosition = stats.Pos;
                            effect.transform.localScale = stats.Scale;
                            effect.SetActive(true);
                            // The fish is recorded only when the pooled effect arrives, not when
                            // the trigger fires.
                            _listEffectObject.Add(fish.FishId, effect);
                            _listFish.Add(fish.FishId, fish);
                        });
                    }
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (_isStarted && other.tag == "Fish")
            {
                BCFish fish = other.GetComponent<BCFish>();
                if (fish != null && !fish.IsBoss)
                {
                    // A fish whose effect has not arrived yet is not in _listFish, so it is
                    // skipped here.
                    if (_listFish.ContainsKey(fish.FishId))
                    {
                        BCObjectPool.Api.PushSkill("Skill_Slow_fish", _listEffectObject[fish.FishId]);
                        _listEffectObject.Remove(fish.FishId);
                        _listFish.Remove(fish.FishId);
                    }
                }
            }
        }


        public void InitEffect(float duration, float slowValue, Transform effectContent, System.Action onCompleteAction)
        {
            _effectContent = effectContent;
            _slowDuration = duration;
            _slowValue = slowValue;
            OnCompleteEffect = onCompleteAction;
            _listFish = new Dictionary<int, BCFish>();
            _listEffectObject = new Dictionary<int, GameObject>();
            _isStarted = true;
            StartCoroutine(StartEffect());
        }
        IEnumerator StartEffect()
        {
            yield return new WaitForSeconds(_slowDuration);
            DebugX.LogError(this + ":EndEffect");
            // Clearing the flag first makes later trigger events ignore this object while it is
            // cleaned up and pooled.
            _isStarted = false;
            foreach (KeyValuePair<int, BCFish> pair in _listFish)
            {
                BCFish fish = pair.Value;
                if (_listEffectObject.ContainsKey(fish.FishId))
                {
                    BCObjectPool.Api.PushSkill("Skill_Slow_fish", _listEffectObject[fish.FishId].gameObject);
                }
            }
            _listEffectObject.Clear();
            _listFish.Clear();
            if (OnCompleteEffect != null)
            {
                OnCompleteEffect();
            }
            BCObjectPool.Api.PushEffect(gameObject.name, gameObject);
        }
    }
}

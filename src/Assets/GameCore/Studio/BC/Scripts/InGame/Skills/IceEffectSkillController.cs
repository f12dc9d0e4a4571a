/*
 * Freezes a set of fish for a fixed time. InitEffect reads the skill's config by id, attaches that
 * skill's effect to each eligible fish, records the returned effect objects by FishId and then
 * starts a timer. When the duration ends, StartEffect removes the ice effect from every non-null
 * fish in the dictionary and empties both dictionaries. It then calls the completion callback and
 * returns this object to the effect pool.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Studio.BC
{
    public class IceEffectSkillController : MonoBehaviour
    {
        private float _iceDuration;
        private Dictionary<int, BCFish> _listFish;
        private Dictionary<int, GameObject> _listEffectObject;

        public System.Action OnCompleteEffect;

        public void InitEffect(Dictionary<int, BCFish> listFish, int skillId, float duration, System.Action onCompleteAction)
        {
            SkillItemData skillBaseData = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId);
            _listFish = listFish;
            _listEffectObject = new Dictionary<int, GameObject>();
            _iceDuration = duration;
            OnCompleteEffect = onCompleteAction;
            foreach (var fish in listFish)
            {
                BCFish bcFish = fish.Value;
                // Fish marked IsBoss are always skipped here, so the IsEffectOnBoss check below
                // only affects boss-path fish whose IsBoss flag is false.
                if (bcFish != null && !bcFish.IsBoss)
                {
                    if (!skillBaseData.IsEffectOnBoss && bcFish.GetPathFish().PathKind == PATH_KIND.BOSS)
                    {
                        continue;
                    }
                    if (!skillBaseData.IsEffectOnParadeFish && bcFish.GetPathFish().PathKind == PATH_KIND.PARADE_FISH)
                    {
                        continue;
                    }
                    bcFish.AddFishEffect(skillBaseData, (effectGo) =>
                    {
                        _listEffectObject.Add(bcFish.FishId, effectGo);
                    });
                }
            }
            StartCoroutine(StartEffect());

        }
        private System.Collections.IEnumerator StartEffect()
        {
            yield return new WaitForSeconds(_iceDuration);
            foreach (var fish in _listFish)
            {
                BCFish bcFish = fish.Value;
                if (bcFish != null)
                {
                    bcFish.RemoveFishEffect(SKILL_EFFECT_TYPE.ICE);
                }
            }
            _listEffectObject.Clear();
            // Only the reference was stored, so this empties the caller's own dictionary.
            _listFish.Clear();
            if (OnCompleteEffect != null)
            {
                OnCompleteEffect();
            }
            BCObjectPool.Api.PushEffect(this.gameObject.name, gameObject);
        }
    }
}

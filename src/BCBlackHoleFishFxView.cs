/*
 * Runs a timed black-hole effect on real time. Init sizes the optional "range" child and starts a
 * coroutine. Every Data.TimeBetweenCheck seconds the coroutine invokes OnUpdateBlackHoldFx. Once
 * Data.EffectDuration has elapsed it invokes OnCompleteFx and hands the object back to
 * BCObjectPool.
 */
using System;
using System.Collections;
using UnityEngine;

public class BCBlackHoleFishFxView : MonoBehaviour
{
    public Action<BCBlackHoleFishFxView> OnUpdateBlackHoldFx;
    public Action<BCBlackHoleFishFxView> OnCompleteFx;
    public SpecialFishEffectData Data;
    private float beginTime;
    public void Init(SpecialFishEffectData data)
    {
        Transform rangeTrans = this.transform.Find("range");
        if (rangeTrans != null)
        {
            RectTransform rectTrans = rangeTrans.GetComponent<RectTransform>();
            // Both sides are set to twice EffectValue, so EffectValue 150 gives a 300 by 300 rect.
            rectTrans.sizeDelta = new Vector2(data.EffectValue * 2, data.EffectValue * 2);
        }
        // Real time is used, so Time.timeScale does not stretch or shrink the effect's duration.
        beginTime = Time.realtimeSinceStartup;
        this.Data = data;
        StartCoroutine("OnUpdateBlackHole");
    }
    IEnumerator OnUpdateBlackHole()
    {
        while (true)
        {
            if (this == null)
            {
                yield return null;
            }
            if ((Time.realtimeSinceStartup - beginTime) >= this.Data.EffectDuration)
            {
                if (OnCompleteFx != null)
                {
                    OnCompleteFx(this);
                }
                StopCoroutine("OnUpdateBlackHole");
                Studio.BC.BCObjectPool.Api.PushEffect(this.gameObject.name, this.gameObject);
                yield return null;
            }
            // The wait comes before the update callback, so the first OnUpdateBlackHoldFx fires
            // TimeBetweenCheck seconds after Init.
            yield return new WaitForSeconds(this.Data.TimeBetweenCheck);
            if (OnUpdateBlackHoldFx != null)
            {
                OnUpdateBlackHoldFx(this);
            }
        }
    }
}

/*
 * Draws a beam between two objects. The rect is placed at the start point and turned toward the
 * end point. Its height grows to the full distance, holds for a while, and then its width narrows
 * to zero before the object goes back to the effect pool. Every LeanTween id goes into one list,
 * so OnDisable can cancel whatever is still pending, and Init clears that list for reuse.
 */
using System.Collections.Generic;
using Studio.BC;
using UnityEngine;

public class BCLightFishFxView : MonoBehaviour {
    public float AppearTime = 0.05f;
    public float ExitsTime = 0.05f;
    public float DisappearTime = 0.1f;
    private List<int> leanTweenId = new List<int>();

    void OnDisable() {
        foreach (int i in leanTweenId) {
            LeanTween.cancel(i);
        }

        leanTweenId.Clear();
    }

    public void Init(GameObject begin, GameObject end) {
        leanTweenId.Clear();
        var rectTrans = this.GetComponent<RectTransform>();

        rectTrans.position = new Vector3(begin.transform.position.x, begin.transform.position.y, 0);
        Vector2 beginPos = begin.transform.position;
        Vector2 endPos = end.transform.position;
        // The arguments are passed end first, so the angle is that of begin minus end; adding 90
        // turns the rect's local up axis onto the direction from begin to end.
        float angle = AngleBetween(endPos, beginPos);
        rectTrans.localEulerAngles = new Vector3(0, 0, angle + 90);
        rectTrans.localScale = Vector3.one;
        rectTrans.SetAsLastSibling();


        var distance = (endPos - beginPos).magnitude;


        // Height runs from 0 to the point-to-point distance, so the beam reaches the end object
        // when AppearTime is over.
        var tween = LeanTween.value(0, distance, this.AppearTime)
                .setOnUpdate(delegate (float value) { rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, value); });
        leanTweenId.Add(tween.id);


        // The shrink starts after AppearTime plus ExitsTime, and its tween id is recorded only
        // when this delayed call fires.
        var tween1 = LeanTween.delayedCall(this.AppearTime + this.ExitsTime, delegate () {
            var tween2 = LeanTween.value(rectTrans.sizeDelta.x, 0, this.DisappearTime)
                .setOnUpdate(delegate (float value) { rectTrans.sizeDelta = new Vector2(value, rectTrans.sizeDelta.y); })
                .setOnComplete(delegate () { BCObjectPool.Api.PushEffect(this.gameObject.name, this.gameObject); });
            leanTweenId.Add(tween2.id);
        });
        leanTweenId.Add(tween1.id);
    }

    float AngleBetween(Vector2 from, Vector2 to) {
        Vector2 diffVector = to - from;
        // Vector2.Angle is unsigned (0 to 180), so the sign comes from comparing y. For example,
        // from (0,0) to (1,-1) gives 45, which becomes -45.
        float sin = to.y < from.y ? -1.0f : 1.0f;
        return Vector2.Angle(Vector2.right, diffVector) * sin;
    }

    public float TotalTime() {
        return AppearTime + ExitsTime + DisappearTime;
    }
}

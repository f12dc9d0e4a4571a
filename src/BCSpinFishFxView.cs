/*
 * Runs a lucky-spin reward effect. It fills the slot images with item assets, the dropped item
 * first, then flies the object to a target shifted above or below that point. On arrival it plays
 * its animation, and after ShowTime it returns to the effect pool. The tween chain starts only
 * after the LuckyFly effect loads asynchronously. Tween ids go into one list, so OnDisable can
 * cancel any pending step. TotalDelay counts move time plus show time but not AppearTime.
 */
using System.Collections.Generic;
using Studio;
using Studio.BC;
using UnityEngine;

public class BCSpinFishFxView : MonoBehaviour {
    public List<BCDynamicImage> _slotImg;
    public float AppearTime = 0.5f;
    public float MovingTime = 1f;
    public float ShowTime = 3f;
    public GameObject goFxWin;
    public ItemData dropItem;
    public int offsetY;
    /// <summary>
    /// Travel time computed by Init and read by TotalDelay; it is 0 before the first Init.
    /// </summary>
    private float realMovingTime = 0;

    private List<int> leanTweenId = new List<int>();

    void OnDisable() {
        foreach (int i in leanTweenId) {
            LeanTween.cancel(i);
        }

        leanTweenId.Clear();
    }

    public void Init(List<ItemData> data, int idSuiteDropRate, Vector2 targetPos) {
        // Hides every child except those that share this object's name.
        foreach (Transform child in this.gameObject.transform) {
            if (child.name != this.gameObject.name) {
                child.gameObject.SetActive(false);
            }
        }

        this.gameObject.SetActive(true);
        Vector3 scale = this.transform.localScale;

        Vector2 myPos = Camera.main.WorldToScreenPoint(targetPos);
        // A target in the upper half of the screen gives -1, so the target moves up by offsetY and
        // the slot images flip vertically. A target in the lower half moves down with slots
        // upright.
        int offsetTemp = myPos.y > Screen.height / 2f ? (-1) : 1;
        targetPos.y -= (this.offsetY * offsetTemp);
        leanTweenId.Clear();
        // Moving the dropped item to index 0 puts it in the first slot. This reorders the list the
        // caller passed in.
        dropItem = data.Find(x => x.BaseID == idSuiteDropRate);
        if (dropItem != null) {
            data.Remove(dropItem);
            data.Insert(0, dropItem);
        }
        else {
            DebugX.LogError("DropItem is null. BUG");
        }

        // Slots beyond the data count keep their previous image and scale.
        for (int i = 0; i < _slotImg.Count; i++) {
            if (i < data.Count) {
                _slotImg[i].SetImage(data[i].Asset);
                _slotImg[i].transform.localScale = new Vector3(1.0f, offsetTemp, 1);
            }
        }

        var curPos = (Vector2)this.transform.position;
        var totalDistance = (curPos - targetPos).magnitude;
        // Move time is distance divided by screen width, times MovingTime; MovingTime is the
        // fallback for zero distance or a non-positive result.
        realMovingTime = this.MovingTime;
        if (totalDistance > 0) {
            realMovingTime = (totalDistance / Screen.width) * this.MovingTime;
        }

        if (realMovingTime <= 0) {
            realMovingTime = this.MovingTime;
        }

        // The rest waits for the LuckyFly effect: AppearTime delay, then the move with the effect
        // attached, then the animation and ShowTime before pooling.
        BCObjectPool.Api.GetEffectAsync("LuckyFly", delegate (GameObject assetObj) {
            assetObj.name = "LuckyFly";
            assetObj.transform.SetParent(this.transform, false);
            assetObj.transform.localPosition = Vector3.zero;
            assetObj.SetActive(true);
            var tweenId = LeanTween.delayedCall(AppearTime, delegate () {
                var tween = LeanTween.move(this.gameObject.gameObject, targetPos, realMovingTime)
                        .setOnComplete(delegate {
                            // The fly effect is removed on arrival, before the object's own
                            // animation plays.
                            DestroyObject(assetObj.gameObject);
                            this.GetComponent<Animation>().Play();
                            var tweenId1 = LeanTween.delayedCall(ShowTime, delegate () { BCObjectPool.Api.PushEffect(this.gameObject.name, this.gameObject); });
                            leanTweenId.Add(tweenId1.id);
                        });
                leanTweenId.Add(tween.id);
            });
            leanTweenId.Add(tweenId.id);
        });
    }

    public float TotalDelay() {
        return this.realMovingTime + ShowTime;
    }
}

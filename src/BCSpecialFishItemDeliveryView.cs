/*
 * Shows an item icon, waits AppearTime, then flies the object to a target point. On arrival it
 * swaps the icon for a pickup effect and destroys the object after DestroyTime. Both Init
 * overloads fill the item view and start SendingItem; the three-argument one overrides AppearTime
 * first.
 */
using System.Collections;
using Studio.BC;
using UnityEngine;

public class BCSpecialFishItemDeliveryView : MonoBehaviour {
    public BCItemView itemView;
    public GameObject GifGet;
    private Vector2 targetPos;
    public float AppearTime = 0.3f;
    public float MoveTime = 1.0f;
    public float DelaySendingItem = 0.3f;
    public float DestroyTime = 1.0f;

    public void Init(ItemData item, Vector2 targetPos) {
        this.itemView.SetData(item, true);
        this.targetPos = targetPos;
        StartCoroutine(SendingItem());
    }

    public void Init(ItemData item, Vector2 targetPos, float appearTime) {
        this.AppearTime = appearTime;
        this.itemView.SetData(item, true);
        this.targetPos = targetPos;
        StartCoroutine(SendingItem());
    }

    /// <summary>
    /// Disabling destroys the object, which also stops the running coroutine.
    /// </summary>
    void OnDisable() {
        Destroy(this.gameObject);
    }

    IEnumerator SendingItem() {
        if (this == null)
            yield return null;
        yield return new WaitForSeconds(this.AppearTime);
        Vector2 curPos = this.transform.position;
        float distance = (curPos - this.targetPos).magnitude;

        // Travel time scales with distance over screen width. For example, 540 units on a
        // 1080-wide screen with MoveTime 1 gives 0.5 s; zero distance keeps MoveTime.
        float newMovingTime = this.MoveTime;
        if (distance > 0) {
            newMovingTime = (distance / Screen.width) * this.MoveTime;
        }

        if(newMovingTime <= 0) {
            newMovingTime = this.MoveTime;
        }

        LeanTween.move(this.gameObject, targetPos, newMovingTime);
        yield return new WaitForSeconds(newMovingTime);
        itemView.gameObject.SetActive(false);
        GifGet.gameObject.SetActive(true);
        Destroy(this.gameObject, this.DestroyTime);
    }
}

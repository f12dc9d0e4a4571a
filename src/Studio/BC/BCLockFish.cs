/*
 * Draws a lock-on indicator: a line of evenly spaced dots from the bullet position to a fish, plus
 * a circle on the fish. Lock is meant to be called again as positions change. It rotates and
 * stretches the Content rect and shows or hides pooled dots to match the length. UnLock hides
 * everything but keeps the dots for reuse. SetBoardScale must be called first, because Lock
 * divides by that scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    public class BCLockFish : MonoBehaviour
    {
        public GameObject CircleGo;
        public GameObject PointPrefab;
        public RectTransform Content;

        public int Distance2Point = 50;
        private int _currentPointCount;
        private float _boardScale;
        /// <summary>
        /// Dots made so far; this list only grows, and entries beyond the current count are hidden.
        /// </summary>
        private readonly List<GameObject> _listPoint = new List<GameObject>();

        public void SetBoardScale(float scale) {
            this._boardScale = scale;
        }

        public void Lock(Vector3 bulletPos, Vector3 fishPos, float angle) {
            // The world offset is divided by the board scale to get length in Content units. For
            // example, offset 300 at scale 1.5 gives 200, which is 4 dots at spacing 50.
            var distance = ((fishPos - bulletPos) / this._boardScale).magnitude;
            var pointCount = (int) (distance / this.Distance2Point);
            Content.position = bulletPos;
            Content.rotation = Quaternion.Euler(0, 0, angle - 90);
            var sizeDelta = this.Content.sizeDelta;
            sizeDelta.y = distance;
            this.Content.sizeDelta = sizeDelta;

            this.CircleGo.transform.position = fishPos;

            // The circle effect loads only when no child exists yet, so reactivating does not add
            // a second one.
            if (!this.CircleGo.activeSelf) {
                this.CircleGo.SetActive(true);
                if (this.CircleGo.transform.childCount == 0) {
                    BCObjectPool.Api.GetEffectAsync("Skill_Lock_Fish", delegate (GameObject go) {
                        go.transform.SetParent(this.CircleGo.transform, false);
                        go.SetActive(true);
                    });
                }
            }

            if (!this.Content.gameObject.activeSelf) {
                this.Content.gameObject.SetActive(true);
            }

            // When growing, hidden dots are reactivated and new ones are made past the list's end;
            // when shrinking, dots from the new count onward are hidden.
            if (pointCount > this._currentPointCount) {
                for (var i = 0; i < pointCount; i++) {
                    if (i < this._listPoint.Count) {
                        if (!this._listPoint[i].activeSelf) {
                            this._listPoint[i].SetActive(true);
                        }
                    }
                    else {
                        var point = Instantiate(this.PointPrefab);
                        point.transform.SetParent(this.Content, false);
                        point.SetActive(true);
                        this._listPoint.Add(point);
                    }
                }
            }
            else if (pointCount < this._currentPointCount) {
                for (var i = pointCount; i < this._listPoint.Count; i++) {
                    this._listPoint[i].SetActive(false);
                }
            }

            this._currentPointCount = pointCount;
        }

        public void UnLock() {
            // With the count at 0, the next Lock shows dots again from index 0.
            this._currentPointCount = 0;
            this.CircleGo.transform.position = Vector3.zero;
            this.CircleGo.SetActive(false);
            this.Content.gameObject.SetActive(false);
            foreach (var point in this._listPoint) {
                point.SetActive(false);
            }
        }
    }
}

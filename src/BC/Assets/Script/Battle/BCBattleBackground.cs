/*
 * Scrolls two layers of battle background images sideways at separate speeds, wrapping each strip
 * around so the scroll never ends, and fades a dark overlay in or out on request. Init starts
 * LoadResource, which sets the back and front sprites for BackgroundId and spawns bubble and
 * optional environment effects once. Update then moves both image lists every frame and steps the
 * Fader alpha toward the target set by BackgroundFadeAway.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCBattleBackground : MonoBehaviour
    {
        /// <summary>
        /// Width in local units of one background strip, used both for scroll speed and for placing
        /// a wrapped strip to the left of the first one.
        /// </summary>
        public int MaxWidth = 2878;
        public int BackgroundId = 2;
        /// <summary>
        /// Images of the slow layer, kept ordered left to right; UpdatePosition reorders the list
        /// when a strip wraps.
        /// </summary>
        public List<Image> BackList;
        public List<Image> FrontList;
        public List<Transform> BubblePosList;
        public Image Fader;
        public float TimeBack;
        public float TimeFront;

        public bool HasEvironmentFx;
        private bool _isLoaded = false;

        private bool _fade;

        private void Update()
        {
            UpdatePosition();
            if (Fader.gameObject.activeInHierarchy)
            {
                // Alpha changes by 0.01 per frame, not per second, so reaching the 0.4 cap from
                // zero takes 40 frames whatever the frame rate.
                if (_fade && Fader.color.a < 0.4f)
                {
                    Fader.color += new Color(0, 0, 0, 0.01f);
                }
                else if (!_fade && Fader.color.a > 0f)
                {
                    Fader.color -= new Color(0, 0, 0, 0.01f);
                }
                else if (!_fade && Fader.color.a <= 0f)
                {
                    // Once the overlay is fully transparent with no fade requested, it is hidden,
                    // so this block stops running until BackgroundFadeAway turns it on again.
                    Fader.gameObject.SetActive(false);
                }
            }
        }

        public void Init(Action onCompleteAction)
        {
            StartCoroutine(LoadResource(onCompleteAction));
        }

        public IEnumerator LoadResource(Action onCompleteAction)
        {
            if (!_isLoaded)
            {
                // Both sprite loads are waited on in turn, so every back and front image has its
                // sprite before the completion callback runs.
                yield return StartCoroutine(BCResource.Api.LoadAsset2D("battle_back_" + BackgroundId, (sprite) =>
                {
                    foreach (var image in BackList)
                    {
                        image.sprite = sprite;
                    }
                }));
                yield return StartCoroutine(BCResource.Api.LoadAsset2D("battle_front_" + BackgroundId, (sprite) =>
                {
                    foreach (var image in FrontList)
                    {
                        image.sprite = sprite;
                    }
                }));

                // The effect requests are not waited on by this coroutine, so their instances may
                // appear after onCompleteAction runs; one bubble effect is made under each
                // position in BubblePosList.
                BCCache.Api.GetEffectPrefabAsync("BubbleFX", (prefab) =>
                {
                    foreach (var pos in BubblePosList)
                    {
                        var effect = Instantiate(prefab);
                        effect.transform.SetParent(pos, false);
                        effect.transform.localPosition = Vector3.zero;
                        effect.SetActive(true);
                    }
                });

                if (HasEvironmentFx)
                {
                    BCCache.Api.GetEffectPrefabAsync("BattleEnvironmentFX", (prefab) =>
                    {
                        var effect = Instantiate(prefab);
                        effect.transform.SetParent(transform, false);
                        effect.transform.localPosition = Vector3.zero;
                        effect.transform.localPosition = new Vector3(0, 0, -890f);
                        effect.SetActive(true);
                    });
                }
                // Later calls skip all loading but still invoke the callback.
                _isLoaded = true;
            }
            if (onCompleteAction != null)
            {
                onCompleteAction();
            }
        }

        public void BackgroundFadeAway(bool isFade)
        {
            _fade = isFade;
            // The overlay is shown for both directions; Update hides it again once a fade-out
            // reaches zero alpha.
            Fader.gameObject.SetActive(true);
        }

        private void UpdatePosition()
        {
            for (var i = 0; i < BackList.Count; i++)
            {
                var pos = BackList[i].rectTransform.localPosition;
                // TimeBack is a float, so the division is floating point: with MaxWidth 2878 and
                // TimeBack 10 the layer moves 287.8 units per second.
                pos.x += Time.deltaTime * (MaxWidth / TimeBack);
                var reset = false;
                // Only the last, rightmost strip is checked. Once its x passes 1280 it jumps
                // MaxWidth to the left of the first strip, overlapping it by 2 units, and moves to
                // the front so the list stays ordered left to right.
                if (i == BackList.Count - 1 && pos.x > 1280)
                {
                    pos.x = BackList[0].rectTransform.localPosition.x - MaxWidth + 2;
                    reset = true;
                }
                var instImg = BackList[i];
                instImg.rectTransform.localPosition = pos;
                if (reset)
                {
                    // This happens only at the last index, so the loop ends right after and no
                    // element is skipped.
                    BackList.RemoveAt(i);
                    BackList.Insert(0, instImg);
                }
            }

            for (var i = 0; i < FrontList.Count; i++)
            {
                var pos = FrontList[i].rectTransform.localPosition;
                pos.x += Time.deltaTime * (MaxWidth / TimeFront);
                var reset = false;
                if (i == FrontList.Count - 1 && pos.x > 1280)
                {
                    // The front layer overlaps by 4 units instead of 2.
                    pos.x = FrontList[0].rectTransform.localPosition.x - MaxWidth + 4;
                    reset = true;
                }
                var instImg = FrontList[i];
                instImg.rectTransform.localPosition = pos;
                if (reset)
                {
                    FrontList.RemoveAt(i);
                    FrontList.Insert(0, instImg);
                }
            }
        }
    }
}

/*
 * Plays the same hover and press scale feedback as BCButtonAnimation, adds a squash-and-stretch on
 * click, and can loop an idle animation. Every tween is started through
 * LeantweenController.Api.Run. Update calls PlayIdleAnimation each frame, and isPlayingIdleRound
 * allows only one idle round at a time; the last step of a round clears the flag. The ids of
 * CentralBubble runs are kept in _listSeqID, which OnEnable creates and OnDisable force-destroys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCButtonAnimation2 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,IPointerClickHandler
    {
        /// <summary>
        /// Only the "delay" key is read here: it sets the pause in seconds after each Notify round,
        /// with 3 seconds when the key is absent.
        /// </summary>
        [SerializeField] StringStringDictionary m_stringStringDictionary;
        private Button btn;
        /// <summary>
        /// Resting anchored position, taken in Awake. Idle rounds reset to it, so call
        /// UpdateOriginalPos after the button is moved elsewhere.
        /// </summary>
        private Vector3 originalPos;
        public float TimeAnimation = 0.1f;
        public float ScaleOver = 1.1f;
        public float ScalePress = 0.9f;
        
        private List<int> _listSeqID;

        /// <summary>
        /// Set while an idle round runs, so Update does not start a new round every frame. It is
        /// cleared by the round's last callback or by StopAllFx.
        /// </summary>
        private bool isPlayingIdleRound = false;
        public EnumIdleAnimationType IdleAnmation = EnumIdleAnimationType.None;
        public IDictionary<string, string> StringStringDictionary
        {
            get { return m_stringStringDictionary; }
            // The setter copies entries into the existing serialized dictionary instead of
            // replacing the reference.
            set { m_stringStringDictionary.CopyFrom(value); }
        }
        /// <summary>
        /// Set after the first CentralBubble round and by any Notify round. Once set, CentralBubble
        /// skips its random starting offset.
        /// </summary>
        private bool isSetIdleDefaultValue = false;

        private void Awake()
        {
            originalPos = GetComponent<RectTransform>().anchoredPosition;
            btn = GetComponent<Button>();

        }

        public void UpdateOriginalPos()
        {
            originalPos = GetComponent<RectTransform>().anchoredPosition;
        }

        private void OnDisable()
        {
            foreach (int uid in _listSeqID)
            {
                LeantweenController.Api.ForceDestroy(uid);
            }
            _listSeqID.Clear();
        }

        private void OnEnable()
        {
            _listSeqID = new List<int>();
        }
        
        public void OnPointerEnter(PointerEventData evt)
        {
            if (btn != null)
            {
                if (!btn.interactable)
                    return;
            }

            LTDescr seq = LeanTween.scale(gameObject, new Vector3(ScaleOver, ScaleOver, 1f), TimeAnimation);
            LeantweenController.Api.Run(seq);
        }
        public void OnPointerExit(PointerEventData evt)
        {
            LTDescr seq = LeanTween.scale(gameObject, Vector3.one, TimeAnimation);
            LeantweenController.Api.Run(seq);
        }

        public void OnPointerDown(PointerEventData evt)
        {
            if (btn != null)
            {
                if (!btn.interactable)
                    return;
            }

            LTDescr seq = LeanTween.scale(gameObject, new Vector3(ScalePress, ScalePress, 1f), TimeAnimation);
            LeantweenController.Api.Run(seq);
        }

        public void OnPointerUp(PointerEventData evt)
        {
            LTDescr seq = LeanTween.scale(gameObject, Vector3.one, TimeAnimation);
            LeantweenController.Api.Run(seq);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            LTSeq seq = LeanTween.sequence(true);
            // Four steps totalling 0.5 s: squash wide (1.2, 0.8), stretch tall (0.7, 1.3),
            // overshoot (1.1, 0.9), then rest at 1.
            seq.append(LeanTween.scale(gameObject, new Vector3(1.2f, 0.8f, 1.2f), 0.15f));
            seq.append(LeanTween.scale(gameObject, new Vector3(0.7f, 1.3f, 0.7f), 0.15f));
            seq.append(LeanTween.scale(gameObject, new Vector3(1.1f, 0.9f, 1.1f), 0.1f));
            seq.append(LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.1f));
            LeantweenController.Api.Run(seq);
        }

        private void Update()
        {
            PlayIdleAnimation();
        }

        /// <summary>
        /// Snaps back to originalPos and sets the type to None, so PlayIdleAnimation returns early.
        /// Assigning a new IdleAnmation later starts a fresh round on the next Update.
        /// </summary>
        public void StopAllFx()
        {
            var  rectTrs = gameObject.GetComponent<RectTransform>();
            rectTrs.anchoredPosition = originalPos;
            IdleAnmation = EnumIdleAnimationType.None;
            isPlayingIdleRound = false;
        }


        void PlayIdleAnimation()
        {
            if (isPlayingIdleRound || IdleAnmation == EnumIdleAnimationType.None)
                return;

            isPlayingIdleRound = true;
            switch (IdleAnmation)
            {
                case EnumIdleAnimationType.None:
                    break;

                case EnumIdleAnimationType.Notify:
                    // Notify hops up 25, drops back, hops up 15 and bounces down, 0.85 s in all.
                    // It then waits the delay before the next round may start.
                    float time = 3f;
                    if (m_stringStringDictionary.ContainsKey("delay")) time = Utils.ToFloat(m_stringStringDictionary["delay"]);

                    LTSeq seq = LeanTween.sequence(true);
                    gameObject.GetComponent<RectTransform>().anchoredPosition = originalPos;
                    // curPos is read after the anchored position is reset, so every hop is
                    // measured from the resting spot.
                    Vector3 curPos = gameObject.transform.localPosition;
                    seq.append(LeanTween.moveLocalY(gameObject, curPos.y + 25, 0.25f));
                    seq.append(LeanTween.moveLocalY(gameObject, curPos.y, 0.1f));
                    seq.append(LeanTween.moveLocalY(gameObject, curPos.y + 15, 0.2f));
                    seq.append(LeanTween.moveLocalY(gameObject, curPos.y, 0.3f).setEaseOutBounce());
                    seq.append(LeanTween.delayedCall(time, () => isPlayingIdleRound = false));
                    isSetIdleDefaultValue = true;
                    LeantweenController.Api.Run(seq);
                    break;

                case EnumIdleAnimationType.CentralBubble:

                    LTSeq seq2 = LeanTween.sequence(true);
                    // curPos2 is read before the random offset below is applied, so the targets
                    // stay relative to the pre-offset position.
                    Vector3 curPos2 = gameObject.transform.localPosition;
                    if (!isSetIdleDefaultValue)
                    {
                        // Random.Range with ints gives 1 to 14. Odd values stay positive and even
                        // ones are negated; for example, 3 offsets the button up by 3.
                        int randomDist = Random.Range(1, 15);
                        if (randomDist % 2 == 0)
                            randomDist *= -1;
                        gameObject.GetComponent<RectTransform>().anchoredPosition = originalPos + new Vector3(0, randomDist, 0);
                        // For an offset of 3 the first leg takes 1.5 × 3 / 13 ≈ 0.35 s.
                        float timeA = 1.5f * randomDist / 13;
                        if (randomDist < 0)
                        {
                            timeA = 1.5f * randomDist / (13 - randomDist);
                        }

                        // The path rises to +13 and +15, falls to −28 and −30, then returns to the
                        // start. The last step's callback lets the next round begin.
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y + 13, timeA));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y + 15, 0.3f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y - 28, 1.5f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y - 30, 0.3f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y, 1f).setOnComplete(() => { isPlayingIdleRound = false; }));

                        isSetIdleDefaultValue = true;
                        _listSeqID.Add(LeantweenController.Api.Run(seq2));
                    }
                    else
                    {
                        // Later rounds start from the resting position with a fixed 1.5 s first
                        // leg, so one full round lasts 4.6 s.
                        gameObject.GetComponent<RectTransform>().anchoredPosition = originalPos;
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y + 13, 1.5f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y + 15, 0.3f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y - 28, 1.5f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y - 30, 0.3f));
                        seq2.append(LeanTween.moveLocalY(gameObject, curPos2.y, 1f).setOnComplete(() => { isPlayingIdleRound = false; }));
                        _listSeqID.Add(LeantweenController.Api.Run(seq2));
                    }
                    break;
            }
        }

    }
}

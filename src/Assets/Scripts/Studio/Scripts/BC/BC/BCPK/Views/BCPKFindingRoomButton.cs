/*
 * PK button on the central view that also shows the matchmaking countdown. A click while counting
 * cancels and leaves PK mode. Otherwise, after the block check, it opens the PKConfirm popup and
 * then either enters PK mode or requests matchmaking; the confirm dialog is skipped when a PK
 * notification with a positive ID exists. The controller calls StartFindingMatch when
 * PK_JOIN_MATCH_MAKING succeeds and StopCounter when the waiting room opens. Update counts down
 * and leaves when the time runs out.
 */
using LibCore;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCPKFindingRoomButton : MonoBehaviour
    {
        public Text2 CountingText;
        public GameObject PKFindingMatch;
        public Button PkButton;
        
        private float _waitingTime;
        private bool _isStartCounting = false;

        

        private void Awake()
        {
            BCUtils.AddClickListener(PkButton, "Main Menu", OnPKButtonClick);
        }

        private void OnEnable()
        {
            // Effects are looked up by name so re-enabling the button doesn't add a second copy.
            // Each loaded effect is renamed so this Find matches it next time.
            var effect = transform.Find("fx_pkButton");
            if (effect == null)
            {
                BCObjectPool.Api.GetEffectAsync("fx_pkButton", go =>
                {
                    go.name = "fx_pkButton";
                    go.transform.SetParent(gameObject.transform);
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition =Vector3.zero;
                    go.SetActive(true);
                });
            }
            
            var fx = PKFindingMatch.transform.Find("fx_PkCounter");
            if(fx == null)
            {
                BCObjectPool.Api.GetEffectAsync("fx_PkCounter", go =>
                {
                    go.name = "fx_PkCounter";
                    go.transform.SetParent(PKFindingMatch.transform);
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition =Vector3.zero;
                    go.SetActive(true);
                    
                });
            }
        }

        private void Update()
        {
            if (_isStartCounting)
            {
                // The flag is cleared first, so timeout handling runs only once.
                if (_waitingTime <= 0)
                {
                    _isStartCounting = false;
                    CancelFindingMatch();
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_PK_WAITING_NOT_ENOUGH_USER"));
                }
                else
                {
                    // The remaining time is truncated for display. Example: 65.4 seconds becomes
                    // 65, shown as 01 and 05.
                    _waitingTime   -= Time.deltaTime;
                    var timeStr = GetMinutesAndSeconds((int) _waitingTime);
                    CountingText.SetLocalize("ID_GUI_PK_WAITING_COUNT_DOWN",timeStr[0],timeStr[1]);
                }
            }
        }
        
        public void StartFindingMatch(float waitingTime)
        {
            // Zero or negative time is ignored: no counter starts and the finding indicator stays
            // hidden.
            if (waitingTime > 0)
            {
                _waitingTime = waitingTime;
                var timeStr = GetMinutesAndSeconds((int) _waitingTime);
                CountingText.SetLocalize("ID_GUI_PK_WAITING_COUNT_DOWN",timeStr[0],timeStr[1]);
                _isStartCounting = true;
                PKFindingMatch.SetActive(true);
            }
        }
        
        /// <summary>
        /// Splits seconds into two-digit minute and second strings. Example: 125 gives 02 and 05,
        /// and 600 gives 10 and 00; minutes of 100 or more keep all their digits.
        /// </summary>
        private string[] GetMinutesAndSeconds(int time)
        {
            string[] timer = new string[2];

            timer[0] = time / 60 >= 10 ? (time / 60).ToString() : "0" + time / 60;
            timer[1] = time % 60 >= 10 ? (time % 60).ToString() : "0" + time % 60;
            
            return timer;
        }

        public void StopCounter()
        {
            PKFindingMatch.SetActive(false);
            _isStartCounting = false;
        }
        
        /// <summary>
        /// Stops the local countdown, then leaves PK mode through the controller.
        /// </summary>
        public void CancelFindingMatch()
        {
            StopCounter();
            BCPKController.Api.Leave();
        }
        
        public void OnPKButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            // A second click while counting acts as cancel.
            if (_isStartCounting)
            {
                CancelFindingMatch();
            }
            else
            {
                // The rest of the flow is passed as the callback of
                // CheckBlockFromAllBattleAndMinigame.
                BCConfig.Api.CheckBlockFromAllBattleAndMinigame(GAME_STATE.PK, () =>
                {
                    BCViewHelper.Api.Popup.Show("PKConfirm", (go) =>
                    {
                        var pkNotifyData = BCNotifyController.Api.GetNotifyData(EnumNotifyType.PK);
                        // When a PK notification with a positive ID exists, the confirm popup is
                        // closed at once and its dialog is skipped.
                        if (pkNotifyData != null && pkNotifyData.ID > 0)
                        {
                            BCViewHelper.Api.Popup.Hide("PKConfirm");
                            //Hide popup confirm
                            if (!BCConfig.Api.PKGameState())
                            {
                                //Enter PK game
                                BCPKController.Api.Enter();
                            }
                            else
                            {
                                //Request FindingMatch 
                                if (BCPKController.Api != null)
                                {
                                    // Already in the PK game state, so only matchmaking is
                                    // requested and no new connection is made.
                                    BCPKService.Api.SendRequest("PK_JOIN_MATCH_MAKING");
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the confirm view shows the current PK data, with a confirm
                            // action that enters or requests matchmaking and a cancel action.
                            var view = go.GetComponent<BCPKConfirmView>();
                            view.SetData(BCPKController.Api.CurrentPKData, () =>
                            {
                                BCSound.Api.PlaySound("button3");
                                BCViewHelper.Api.Popup.Hide("PKConfirm");
                                //Hide popup confirm
                                if (!BCConfig.Api.PKGameState())
                                {
                                    //Enter PK game
                                    BCPKController.Api.Enter();
                                }
                                else
                                {
                                    //Request FindingMatch 
                                    if (BCPKController.Api != null)
                                    {
                                        BCPKService.Api.SendRequest("PK_JOIN_MATCH_MAKING");
                                    }
                                }
                            }, () =>
                            {
                                // Cancel only plays the sound and closes the confirm popup.
                                BCSound.Api.PlaySound("button3");
                                BCViewHelper.Api.Popup.Hide("PKConfirm");
                            });
                        }
                    });
                });
            }
        }
    }
}

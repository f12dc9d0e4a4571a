/*
 * Waiting-room popup. SetData fills the fixed player slots from the server list, shows the top
 * prize and starts the countdown. It also registers itself with BCPKController so join and leave
 * updates reach it, and OnDisable removes that link. Ready sends the ready request and disables
 * the button; the counter disables it too when it finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCPKWaitingRoomView : MonoBehaviour
    {
        #region Public Properties

        private static BCPKWaitingRoomView _api;
        
        public Text2 Content;
        public Text2 CurrentRoomData;
        public Button ReadyButton;
        public BCPKWaitingRoomCounter Counter;
        public BCPKWaitingRoomItem[] Players;
        public Image ImageReady;
        #endregion
        
        private float _watingTime;
        private void Awake()
        {
            ReadyButton.onClick.RemoveAllListeners();
            ReadyButton.onClick.AddListener(OnReadyButtonClick);
        }

        private void OnEnable()
        {
            BCSound.Api.PlaySound("sfx_start_match");
        }

        public void SetData(Dictionary<string, object> data)
        {
            _watingTime = Utils.Get<int>(data, "timeLeft");
            var userData = Utils.Get<List<object>>(data, "users");
            
            // Slots beyond the user count are reset, and users beyond the slot count are ignored.
            for (int i = 0; i < Players.Length; i++)
            {
                if (i < userData.Count)
                {
                    var dataItem = new BCPKWaitingRoomUserData().Parse((Dictionary<string, object>)userData[i]);
                    Players[i].SetData(dataItem);
                }
                else
                {
                    Players[i].ResetData();
                }
            }

            // Reads the reward tier whose id is 1; the indexer throws if it is missing.
            var price = BCPKController.Api.CurrentPKData.PricePool[1];
            var priceValue = Utils.ToMoneyFormat(price.Price);
            CurrentRoomData.SetLocalize("ID_GUI_PK_PRICE_TOP_1", new[] {priceValue});
            
            // When the countdown ends the ready button is disabled, so the player can no longer
            // confirm.
            Counter.StartCounter(_watingTime, (done) =>
            {
                ReadyButton.interactable = false;
            });
            
            BCPKController.Api.WaitingRoomView = this;
        }

        public void OnReadyButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            // The ready image is hidden and the button disabled, so ready is sent only once.
            BCPKService.Api.SendRequest(BCConstants.E_PK_ROOM_WAIT_READY);
            ImageReady.SetAlpha(0);
            ReadyButton.interactable = false;
        }
        
        public void UserLeftWaiting(Dictionary<string, object> data)
        {
            DebugX.Log(ConsoleColorHelper.Green("UserLeftWaiting"));
            // The user id is unboxed directly, so the value must be stored as an int.
            var userId = (int)data[BCConstants.JSON_USER_ID];
            var itemLeft = Array.Find(Players, p => p.UserId == userId);
            itemLeft.ResetData();
        }
        
        public void UserJoinWaiting(Dictionary<string, object> data)
        {
            var item = new BCPKWaitingRoomUserData().Parse(data);
            var itemJoin = Array.Find(Players, p => p.UserId == item.UserID);
            // A player who is already seated is ignored. Otherwise the first slot whose Status is
            // -1 takes the new entry.
            if (itemJoin == null)
            {
                var playerEmpty = Array.Find(Players, p => p.Status == -1);
                playerEmpty.SetData(item);
            }
        }

        private void OnDisable()
        {
            // Removing the link stops the controller from sending join and leave updates to a
            // closed view.
            BCPKController.Api.WaitingRoomView = null;
        }
    }
}

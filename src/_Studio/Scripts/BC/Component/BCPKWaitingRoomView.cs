/*
 * Drives the PK waiting-room popup. SetData takes the server's room snapshot, fills in the player
 * count, entry fee, countdown and reward pool, and loads the player list into the scroller.
 * UserJoinWaiting and UserLeftWaiting then update ListUser by user id and reload the list, while
 * Update counts the start timer down each frame. The scroller reads rows back through the delegate
 * methods, and the close button leaves the match before hiding the popup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    public class BCPKWaitingRoomView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public Text2 PlayerCountText;
        public Text2 FeeText;
        public BCDynamicImage CurrencyImage;
        public DynamicScroller Scroller;
        public BCPKWaitingRoomItem PrefabItem;
        public Button CloseButton, HelpButton;
        public Text2 StartText;
        public BCPKWaitingRoomPriceView PriceView;
        
        private int _currentPlayer;
        private int _totalPlayer;
        private long _requireFee;
        /// <summary>
        /// Seconds until the match starts; set from the server's timeLeft and reduced by frame time
        /// while _isStart is set.
        /// </summary>
        private float _timeLeft;
        private Currency _requireFeeCurrency;
        private List<BCPKWaitingRoomUserData> _listUser;
        private float _cellHeight;

        private bool _isStart;

        public List<BCPKWaitingRoomUserData> ListUser
        {
            get
            {
                if (_listUser == null)
                {
                    _listUser = new List<BCPKWaitingRoomUserData>();
                }
                return _listUser;
            }
        }

        /// <summary>
        /// Measures and hides the row template, points the scroller at this view, and wires the
        /// close and help buttons under this type's name.
        /// </summary>
        void Awake()
        {
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(CloseButton, this.GetType().Name, OnCloseButtonClick);
            BCUtils.AddClickListener(HelpButton, this.GetType().Name, OnHelpButtonClick);
        }

        /// <summary>
        /// Counts down only after SetData has run. The label shows whole seconds cut toward zero,
        /// so 3.7 seconds left displays 3. Once the time reaches zero the flag is cleared and the
        /// label keeps its last text.
        /// </summary>
        void Update()
        {
            if (_isStart)
            {
                if (_timeLeft <= 0)
                {
                    _isStart = false;
                }
                else
                {
                    _timeLeft -= Time.deltaTime;
                    StartText.SetLocalize("ID_GUI_PK_ROOM_START", ((int)_timeLeft).ToString());
                    
                }
            }
        }

        /// <summary>
        /// Expects "playerinfo" as a list of dictionaries and an integer "timeLeft". The fee,
        /// capacity and reward pool come from the cached config entry for the controller's current
        /// PKID, which must exist. The count shows the snapshot's player total against
        /// UserPerMatch, for example 3 of 8.
        /// </summary>
        public void SetData(Dictionary<string, object> data)
        {
            _isStart = true;
            BCPKData pkData = BCCache.Api.DataConfig.PKData[BCPKController.Api.PKID];
            List<object> playerInfo = data.Get<List<object>>("playerinfo");
            _currentPlayer = playerInfo.Count;
            _totalPlayer = pkData.UserPerMatch;
            PlayerCountText.SetLocalize("ID_GUI_PK_ROOM_JOIN_COUNT", _currentPlayer.ToString(), _totalPlayer.ToString());
            _requireFee = pkData.Fee;
            _requireFeeCurrency = (Currency)pkData.FeeType;
            FeeText.SetLocalize("ID_GUI_PK_ROOM_JOIN_REQUIRE", _requireFee.ToString());
            CurrencyImage.Type = EnumDynamicImageType.Currency;
            CurrencyImage.SetImage("h_icon_" + (int)_requireFeeCurrency);
            _timeLeft = data.Get<int>("timeLeft");
            StartText.SetLocalize("ID_GUI_PK_ROOM_START", ((int)_timeLeft).ToString());

            Dictionary<int, BCPKPriceData> listPricePool = BCCache.Api.DataConfig.PKData[BCPKController.Api.PKID].PricePool;
            PriceView.SetData(listPricePool, _requireFeeCurrency);

            // The list is rebuilt from scratch, so a repeated snapshot replaces the players
            // instead of appending to them.
            ListUser.Clear();
            List<object> listInfo = data.Get<List<object>>("playerinfo");
            foreach (Dictionary<string, object> d in listInfo)
            {
                ListUser.Add(new BCPKWaitingRoomUserData().Parse(d));
            }
            Scroller.ReloadData(true);
        }

        /// <summary>
        /// Removes the first entry with the given UserID; an unknown id returns without reloading.
        /// </summary>
        public void UserLeftWaiting(Dictionary<string, object> data)
        {
            int userLeftID = data.Get<int>("UserID");
            BCPKWaitingRoomUserData exist = ListUser.Find(x => x.UserID == userLeftID);
            if (exist == null)
            {
                return;
            }
            ListUser.Remove(exist);
            Scroller.ReloadData(true);
        }

        /// <summary>
        /// Ignores a user id that is already listed, so repeated join events add no duplicate rows;
        /// the whole event dictionary is parsed as the new row.
        /// </summary>
        public void UserJoinWaiting(Dictionary<string, object> data)
        {
            int userID = data.Get<int>("UserID");
            bool isExist = ListUser.Any(x => x.UserID == userID);
            if (isExist)
            {
                return;
            }
            ListUser.Add(new BCPKWaitingRoomUserData().Parse(data));
            Scroller.ReloadData(true);
        }

        /// <summary>
        /// Tells the PK controller to leave before hiding the popup named PKWaitingRoomView.
        /// </summary>
        public void OnCloseButtonClick()
        {
            BCPKController.Api.Leave();
            BCViewHelper.Api.Popup.Hide("PKWaitingRoomView");
        }

        public void OnHelpButtonClick()
        {
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_PK_ROOM_HELP"));
        }
        #region IDynamicScrollerDelegate Methods

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListUser.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCPKWaitingRoomItem cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCPKWaitingRoomItem;
            cellView.SetData(ListUser[dataIndex]);
            return cellView;
        }

        #endregion
    }
}

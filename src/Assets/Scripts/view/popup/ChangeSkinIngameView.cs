/*
 * Runs the in-game popup for switching gun or wing skins. InitGunItems or InitWingItems must run
 * first: it sets the skin type, copies the player's owned items into a local dictionary, flags
 * each configured skin as owned, in use or selected, and fills the scroller. Clicking a cell calls
 * SelectGun or SelectWing, which set the purchase button's label and whether it can be pressed.
 * Pressing it either asks the server to equip an owned skin or opens a purchase confirmation. The
 * success handlers and the close button all end in OnCloseButtonClick, which writes the in-use ID
 * and owned dictionary back to the player model and to the battle or skin screen.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    /// <summary>
    /// Acts as the scroller's delegate, so its three Get methods decide how many cells exist, their
    /// size and their contents from whichever list the current skin type selects.
    /// </summary>
    public class ChangeSkinIngameView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public Text2 Title;

        public DynamicScroller Scroller;
        public ChangeSkinIngameItem PrefabItem;

        /// <summary>
        /// Read from the prefab in Awake and never below 50; every cell gets this same size.
        /// </summary>
        private float _cellHeight;
        /// <summary>
        /// ID of the cell last clicked; the success handlers copy it into _inUsedItemID.
        /// </summary>
        private int _selectedItemID;
        private ChangeSkinView _skinView;
        /// <summary>
        /// Initial selection set by the Init methods: the requested ID, or the in-use ID when -1 is
        /// passed.
        /// </summary>
        private int _selectedID;
        private ChangeSkinIngameItem _selectedItem;
        /// <summary>
        /// ID of the equipped skin; OnCloseButtonClick writes it back to the player model.
        /// </summary>
        private int _inUsedItemID;
        /// <summary>
        /// Chooses the gun or wing branch in every method and is set only by the Init methods.
        /// </summary>
        private EnumSkinType _skinType;

        /// <summary>
        /// Local copy of the player's owned guns keyed by ID; purchases are added here, and on
        /// close the whole dictionary replaces the player's GunActiveList.
        /// </summary>
        private Dictionary<int, EquimentItem> _dictActiveGun;
        private List<GunKindInfo> _listGun;

        /// <summary>
        /// Created on first access, so callers never get null; the same list is cleared and
        /// refilled on each InitGunItems.
        /// </summary>
        public List<GunKindInfo> ListGun
        {
            get
            {
                if (_listGun == null)
                {
                    _listGun = new List<GunKindInfo>();
                }

                return _listGun;
            }
        }

        /// <summary>
        /// Wing counterpart of _dictActiveGun, written back to WingActiveList on close.
        /// </summary>
        private Dictionary<int, EquimentItem> _dictActiveWing;
        private List<WingKindInfo> _listWing;

        public List<WingKindInfo> ListWing
        {
            get
            {
                if (_listWing == null)
                {
                    _listWing = new List<WingKindInfo>();
                }

                return _listWing;
            }
        }


        public Button CloseButton;
        public Button PurchaseButton;

        void Awake()
        {
            // Registering as delegate before any ReloadData lets the scroller ask this class for
            // its cells.
            Scroller.Delegate = this;
            // The prefab stays hidden as a template; GetCellView activates each cell it produces.
            PrefabItem.gameObject.SetActive(false);
            // The size comes from the prefab rect's width and is raised to 50 if smaller, e.g. a
            // 40-wide prefab gives cells of size 50.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.x;
            if (_cellHeight < 50.0f)
            {
                _cellHeight = 50.0f;
            }

            BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);
            BCUtils.AddClickListener(PurchaseButton, GetType().Name, OnPurchaseButtonClick);
        }

        public void InitGunItems(int selectedID = -1, ChangeSkinView skinView = null)
        {
            BCViewHelper.Api.ShowLoading();

            // The equipped gun ID decides which entry is flagged IsInUse and is the default
            // selection.
            _inUsedItemID = BCModel.Api.Player.InfoBase.Active_Gun;

            Title.SetLocalize("ID_GUI_CHANGE_SKIN_GUN");

            // A fresh copy on each call, so the model's list changes only when OnCloseButtonClick
            // assigns this dictionary back.
            _dictActiveGun = new Dictionary<int, EquimentItem>();
            foreach (var item in BCModel.Api.Player.InfoBase.GunActiveList)
            {
                _dictActiveGun.Add(item.Key, item.Value);
            }

            _skinType = EnumSkinType.Gun;

            if (skinView != null)
            {
                _skinView = skinView;
            }

            ListGun.Clear();
            var gunGroup = BCCache.Api.DataConfig.Skins.Guns;
            foreach (var gunGroupInfo in gunGroup.Values)
            {
                // Flags are written onto the cached config entries themselves, so they stay set
                // between openings until the next Init rewrites them.
                gunGroupInfo.IsActive = _dictActiveGun.ContainsKey(gunGroupInfo.ID);
                gunGroupInfo.IsInUse = _inUsedItemID == gunGroupInfo.ID;
                ListGun.Add(gunGroupInfo);
            }

            Scroller.gameObject.SetActive(true);
            Scroller.ReloadData();

            // -1 means no explicit choice, so the equipped gun is highlighted.
            if (selectedID == -1)
            {
                _selectedID = _inUsedItemID;
            }
            else
            {
                _selectedID = selectedID;
            }

            // Every flag is cleared first so only one entry ends up selected.
            foreach (var gunGroupInfo in ListGun)
            {
                gunGroupInfo.IsSelected = false;
            }

            ListGun.Find(x => x.ID == _selectedID).IsSelected = true;

            // Maps the ID to a data index by subtracting one, e.g. ID 5 scrolls to index 4, with a
            // jump duration of 0.5.
            Scroller.JumpToDataIndex(_selectedID - 1, 0.5f, null, jumpDuration: 0.5f);

            // The button stays disabled until a cell is clicked and SelectGun or SelectWing
            // decides its state.
            PurchaseButton.interactable = false;


            BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);

            BCViewHelper.Api.HideLoading();
        }

        /// <summary>
        /// Same steps as InitGunItems for wings, except that the selected wing is looked up with a
        /// null check, so an ID not in the list leaves nothing selected.
        /// </summary>
        public void InitWingItems(int selectedID = -1, ChangeSkinView skinView = null)
        {
            BCViewHelper.Api.ShowLoading();

            _inUsedItemID = BCModel.Api.Player.InfoBase.Active_Wing;

            Title.SetLocalize("ID_GUI_CHANGE_SKIN_WING");

            _dictActiveWing = new Dictionary<int, EquimentItem>();
            foreach (var item in BCModel.Api.Player.InfoBase.WingActiveList)
            {
                _dictActiveWing.Add(item.Key, item.Value);
            }

            _skinType = EnumSkinType.Wing;

            if (skinView != null)
            {
                _skinView = skinView;
            }

            ListWing.Clear();
            var wingGroup = BCCache.Api.DataConfig.Skins.Wings;
            foreach (var wingGroupInfo in wingGroup.Values)
            {
                wingGroupInfo.IsActive = _dictActiveWing.ContainsKey(wingGroupInfo.ID);
                wingGroupInfo.IsInUse = _inUsedItemID == wingGroupInfo.ID;
                ListWing.Add(wingGroupInfo);
            }

            Scroller.gameObject.SetActive(true);
            Scroller.ReloadData();

            if (selectedID == -1)
            {
                _selectedID = _inUsedItemID;
            }
            else
            {
                _selectedID = selectedID;
            }

            foreach (var item in ListWing)
            {
                item.IsSelected = false;
            }

            var itemKind = ListWing.Find(x => x.ID == _selectedID);
            if (itemKind != null)
            {
                itemKind.IsSelected = true;
            }

            Scroller.JumpToDataIndex(_selectedID - 1, 0.5f, null, jumpDuration: 0.5f);

            PurchaseButton.interactable = false;


            BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);

            BCViewHelper.Api.HideLoading();
        }

        /// <summary>
        /// Sets the button from three cases: owned, buyable at the player's VIP level, or locked by
        /// VIP level.
        /// </summary>
        public void SelectGun(ChangeSkinIngameItem selectedItem)
        {
            _selectedItem = selectedItem;
            _selectedItemID = selectedItem.GunInfo.ID;

            foreach (var item in ListGun)
            {
                item.IsSelected = false;
            }

            // Selection flags live on the list entries, which GetCellView passes to the cells when
            // they are rebuilt below.
            ListGun.Find(x => x.ID == _selectedItem.GunInfo.ID).IsSelected = true;

            // Owned gun: the label reads Use, and the button is disabled only when this gun is
            // already equipped.
            if (_dictActiveGun.ContainsKey(_selectedItem.GunInfo.ID))
            {
                PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.api.GetKey("ID_GUI_USE");
                if (_selectedItem.GunInfo.ID == _inUsedItemID)
                {
                    PurchaseButton.interactable = false;
                }
                else
                {
                    PurchaseButton.interactable = true;
                }
            }
            else if (BCModel.Api.Player.InfoBase.VIPLevel >= _selectedItem.GunInfo.RequireVip)
            {
                // Not owned, but the VIP level meets RequireVip, e.g. level 3 against a
                // requirement of 3, so it can be bought.
                PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.api.GetKey("ID_GUI_BUY");
                PurchaseButton.interactable = true;
            }
            else
            {
                // VIP level too low, e.g. 2 against a requirement of 3: the label shows the
                // requirement text with 3 filled in and the button stays disabled.
                PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.api.GetKey("ID_GUI_GUNGROUP_VIP_REQUIRE",
                        new[] { _selectedItem.GunInfo.RequireVip.ToString() });
                PurchaseButton.interactable = false;
            }

            // Rebuilds the visible cells so the new IsSelected flags are drawn.
            Scroller.ReloadData(false);
        }

        /// <summary>
        /// Same three cases as SelectGun, applied to the wing list and the wing dictionary.
        /// </summary>
        public void SelectWing(ChangeSkinIngameItem selectedItem)
        {
            _selectedItem = selectedItem;
            _selectedItemID = selectedItem.WingInfo.ID;

            foreach (var item in ListWing)
            {
                item.IsSelected = false;
            }

            ListWing.Find(x => x.ID == _selectedItem.WingInfo.ID).IsSelected = true;

            if (_dictActiveWing.ContainsKey(_selectedItem.WingInfo.ID))
            {
                PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.api.GetKey("ID_GUI_USE");
                if (_selectedItem.WingInfo.ID == _inUsedItemID)
                {
                    PurchaseButton.interactable = false;
                }
                else
                {
                    PurchaseButton.interactable = true;
                }
            }
            else if (BCModel.Api.Player.InfoBase.VIPLevel >= _selectedItem.WingInfo.RequireVip)
            {
                PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.api.GetKey("ID_GUI_BUY");
                PurchaseButton.interactable = true;
            }
            else
            {
                PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.api.GetKey("ID_GUI_GUNGROUP_VIP_REQUIRE",
                        new[] { _selectedItem.WingInfo.RequireVip.ToString() });
                PurchaseButton.interactable = false;
            }

            Scroller.ReloadData(false);
        }

        /// <summary>
        /// Joins every loc_param entry as text with no separator, e.g. ["Low gold", 5] becomes "Low
        /// gold5"; when the list is absent the message box gets an empty string.
        /// </summary>
        public void ShowErrorMessage(Dictionary<string, object> dataResponse)
        {
            var locParams = dataResponse.Get<List<object>>("loc_param");
            var locParam = new List<string>();
            if (locParams != null)
            {
                foreach (var param in locParams)
                {
                    locParam.Add(param.ToString());
                }
            }

            var error = string.Empty;
            foreach (var err in locParam)
            {
                error += err;
            }

            BCViewHelper.Api.ShowMessageBox(error);
        }


        /// <summary>
        /// Makes the clicked item the equipped one, clears the tick on each visible cell and the
        /// in-use flags on the gun list, then closes, which commits the change.
        /// </summary>
        public void ChangeSkinSuccess()
        {
            _inUsedItemID = _selectedItemID;
            foreach (var item in Scroller.ActiveCells)
            {
                ((ChangeSkinIngameItem)item).TickIcon.SetActive(false);
            }

            foreach (var item in ListGun)
            {
                item.IsInUse = false;
            }

            OnCloseButtonClick();
        }

        /// <summary>
        /// Handles a completed purchase: the bought item becomes equipped, its cell shows the tick
        /// and hides its cost, and it is recorded as owned before the popup closes.
        /// </summary>
        public void BuySkinSuccess()
        {
            _inUsedItemID = _selectedItemID;
            PurchaseButton.transform.GetChild(0).GetComponent<Text>().text =
                LanguageManager.api.GetKey("ID_GUI_USE");

            foreach (var item in Scroller.ActiveCells)
            {
                ((ChangeSkinIngameItem)item).TickIcon.SetActive(false);
            }

            foreach (var item in ListGun)
            {
                item.IsInUse = false;
            }

            _selectedItem.TickIcon.SetActive(true);
            _selectedItem.CostGo.SetActive(false);

            switch (_skinType)
            {
                case EnumSkinType.Gun:
                    // An existing entry has its ExpValue reset to 0; otherwise a new entry with
                    // ExpValue 0 is added, so the item counts as owned when the dictionary is
                    // written back on close.
                    if (_dictActiveGun.ContainsKey(_selectedItemID))
                    {
                        _dictActiveGun[_selectedItemID].ExpValue = 0;
                    }
                    else
                    {
                        _dictActiveGun.Add(_selectedItemID, new EquimentItem() { Id = _selectedItemID, ExpValue = 0 });
                    }


                    BCViewHelper.Api.ShowEquipmentUnlockSuccess(_selectedItem.GunInfo.ID, EQUIPMENT_TYPE.GUN);
                    break;
                case EnumSkinType.Wing:
                    if (_dictActiveWing.ContainsKey(_selectedItemID))
                    {
                        _dictActiveWing[_selectedItemID].ExpValue = 0;
                    }
                    else
                    {
                        _dictActiveWing.Add(_selectedItemID, new EquimentItem() { Id = _selectedItemID, ExpValue = 0 });
                    }

                    BCViewHelper.Api.ShowEquipmentUnlockSuccess(_selectedItem.WingInfo.ID, EQUIPMENT_TYPE.WING);
                    break;
            }

            OnCloseButtonClick();
        }

        public void OnPurchaseButtonClick()
        {
            // Disabled at once so a second press cannot send a second request; it is re-enabled
            // only when the server reports an error.
            PurchaseButton.interactable = false;

            switch (_skinType)
            {
                case EnumSkinType.Gun:
                    if (_dictActiveGun.ContainsKey(_selectedItem.GunInfo.ID))
                    {
                        BCGameService.Api.ChangeGun(_selectedItem.GunInfo.ID, (dataResponse) =>
                        {
                            // A positive ec is handled as an error; zero or a negative value
                            // counts as success.
                            var ec = dataResponse.Get<int>("ec");
                            if (ec > 0)
                            {
                                ShowErrorMessage(dataResponse);
                                PurchaseButton.interactable = true;
                            }
                            else
                            {
                                ChangeSkinSuccess();
                            }
                        });
                    }
                    else
                    {
                        // Not owned: opens the confirmation popup and hands it the gun info and
                        // this view; the button stays disabled meanwhile.
                        BCViewHelper.Api.PopupNotify.Show("BuySkinItemConfirm", (go => {
                            var confirmView = go.GetComponent<BuyItemConfirmationView>();
                            confirmView.InitPurchaseGunConfirm(_selectedItem.GunInfo, this);
                        }),true);
                    }

                    break;
                case EnumSkinType.Wing:
                    if (_dictActiveWing.ContainsKey(_selectedItem.WingInfo.ID))
                    {
                        // In a battle state the wing change is also sent through the battle data,
                        // before the server call and regardless of its response.
                        if (BCConfig.Api.AllBattleGameState())
                        {
                            BCConfig.Api.GameBattleData.SendChangeWing.Invoke(_selectedItem.WingInfo.ID);
                        }

                        BCGameService.Api.ChangeWing(_selectedItem.WingInfo.ID, (dataResponse) =>
                        {
                            var ec = dataResponse.Get<int>("ec");
                            if (ec > 0)
                            {
                                ShowErrorMessage(dataResponse);
                                PurchaseButton.interactable = true;
                            }
                            else
                            {
                                ChangeSkinSuccess();
                            }
                        });
                    }
                    else
                    {
                        BCViewHelper.Api.PopupNotify.Show("BuySkinItemConfirm", (go => {
                            var confirmView = go.GetComponent<BuyItemConfirmationView>();
                            confirmView.InitPurchaseWingConfirm(_selectedItem.WingInfo, this);
                        }),true);
                    }

                    break;
            }
        }

        /// <summary>
        /// Commits the in-use ID and owned dictionary to the player model on every close, whether
        /// or not anything changed, then hides the popup.
        /// </summary>
        public void OnCloseButtonClick()
        {
            switch (_skinType)
            {
                case EnumSkinType.Gun:
                    // The in-use ID is resolved to its gun record so that both the gun ID and its
                    // group ID can be stored.
                    var gunBaseOnGunID = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(_inUsedItemID);
                    BCModel.Api.Player.InfoBase.Active_Gun = gunBaseOnGunID.ID;
                    BCModel.Api.Player.InfoBase.Active_GunGroup = gunBaseOnGunID.GroupID;
                    BCModel.Api.Player.InfoBase.GunActiveList = _dictActiveGun;
                    // When a skin screen was passed to an Init call, that screen is updated and
                    // redrawn; otherwise the change goes to the battle controller and the skill
                    // icons.
                    if (_skinView != null)
                    {
                        _skinView.ActiveGunIndex = _inUsedItemID;
                        _skinView.GunActiveList = _dictActiveGun;
                        _skinView.CurrentGunGroupIndex = gunBaseOnGunID.GroupID;
                        _skinView.ShowGunGroup(
                            BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(_skinView.ActiveGunIndex).GroupID);
                        _skinView.ChangeGunGroupWhileChangingGun();
                    }
                    else
                    {
                        BCBattleController.Api.GunGroupID = gunBaseOnGunID.GroupID;
                        BCBattleController.Api.GunID = gunBaseOnGunID.ID;
                        var gunAttribute = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunBaseOnGunID.ID);
                        // Passes the Money of the first BulletMultiple entry of the gun's record.
                        BCBattleController.Api.ChangeMyselfGunInGame(gunBaseOnGunID.ID,
                            gunAttribute.BulletMultiple[0].Money);
                        SkillController.Api.ChangeSkillGroupIcon(gunBaseOnGunID.ID);
                    }
                    break;
                case EnumSkinType.Wing:
                    BCModel.Api.Player.InfoBase.Active_Wing = _inUsedItemID;
                    BCModel.Api.Player.InfoBase.WingActiveList = _dictActiveWing;
                    // Wings only update the skin screen; without one, only the player model
                    // changes. The screen is redrawn for the group of its current gun.
                    if (_skinView != null)
                    {
                        _skinView.ActiveWingIndex = _inUsedItemID;
                        _skinView.WingActiveList = _dictActiveWing;
                        _skinView.ShowGunGroup(
                            BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(_skinView.ActiveGunIndex).GroupID);
                        _skinView.ChangeGunGroupWhileChangingGun();
                    }
                    break;
            }

            BCViewHelper.Api.Popup.Hide("ChangeSkinItemView");
        }

        /// <summary>
        /// Counts the list that matches the current skin type and falls back to guns for any other
        /// value.
        /// </summary>
        public int GetCellCount(DynamicScroller scroller)
        {
            switch (_skinType)
            {
                case EnumSkinType.Gun:
                    return ListGun.Count;
                case EnumSkinType.Wing:
                    return ListWing.Count;
                default:
                    return ListGun.Count;
            }
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        /// <summary>
        /// Takes a cell from the scroller for the prefab, fills it from the list entry at dataIndex
        /// and routes its click to the matching Select method.
        /// </summary>
        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            var changeSkinItem =
                scroller.GetCellView(PrefabItem, dataIndex) as ChangeSkinIngameItem;
            switch (_skinType)
            {
                case EnumSkinType.Gun:
                    changeSkinItem.InitGunButton(ListGun[dataIndex]);
                    changeSkinItem.OnClickAction = SelectGun;
                    break;
                case EnumSkinType.Wing:
                    changeSkinItem.InitWingButton(ListWing[dataIndex]);
                    changeSkinItem.OnClickAction = SelectWing;
                    break;
            }

            changeSkinItem.gameObject.SetActive(true);


            return changeSkinItem;
        }
    }
}

/*
 * Runs a skin-change screen where the player browses guns (grouped into gun groups), wings,
 * borders and frames, previews each choice on a demo battle seat, and buys or equips it through
 * game-service calls. OnEnable copies the equipped IDs and owned collections from the player
 * model, logs into a demo battle, wires the buttons and opens the gun tab. Each tab loader
 * rebuilds ItemList, reloads the DynamicScroller and calls the matching item-click method, which
 * refreshes the preview, the texts and the purchase button. The purchase button sends a buy or
 * change request, and the BuyItem and ChangeItem callbacks move the Active indices, write them
 * back to the player model and redraw the rows. Update spawns demo fish on a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    /// <summary>
    /// Acts as the scroller's delegate, so Scroller asks this view for row count, row size and row
    /// views, all drawn from ItemList; row clicks come back through OnSkinItemClick.
    /// </summary>
    public class ChangeSkinView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public ChangeSkinItem PrefabItem;

        /// <summary>
        /// Row height for every cell, taken from the prefab in OnEnable with a floor of 50.
        /// </summary>
        private float _cellHeight;
        /// <summary>
        /// Reset to 0 by each loader and set to the ID of the row that matches the equipped item;
        /// it holds an item ID, not a row position, and 0 is read as "no row matched".
        /// </summary>
        private int _selectedIndex;

        #region Button

        public Button ShowGunGroupButton;
        /// <summary>
        /// UpdateResource writes indexes 0 to 3 as gold, gem, ticket and medal, so this needs at
        /// least four entries in that order.
        /// </summary>
        public Text[] ResourcesTexts;
        public Button ChargeAddGold;
        public Button ChargeAddGem;
        public Button BackButton;

        public Button ShowAllGroupButton;
        public Button ChangeLeftGroupButton;
        public Button ChangeRightGroupButton;

        public GameObject GunGroupInfo;
        public GameObject GroupGrade;
        public Text GroupName;
        public Text GunName;
        public Text GroupDescription;
        public Button GroupPurchaseButton;

        public Button SkillGunActiveButton;

        public Button DownMultipleButton;
        public Button UpMultipleButton;

        /// <summary>
        /// ChangeBoardTab indexes this by tab id and uses child 0 of each button as its highlight,
        /// so the order must match the ids 0 gun, 1 wing, 2 border, 3 frame.
        /// </summary>
        public Button[] BoardTabButtons;
        public Button GunTabButton;
        public Button WingTabButton;
        public Button BorderTabButton;
        public Button FrameTabButton;
        public Text DescriptionText;
        public GameObject ItemViewObject;
        public Text CostText;
        public ImageUIHelper CostIconImage;
        public GameObject PurchaseStatus;
        public Button PurchaseButton;
        #endregion
        /// <summary>
        /// Seat 0 of UserInDeskList is the demo seat whose gun, wing, frame and border are changed
        /// to preview the browsed item.
        /// </summary>
        public BCBattleView BattleView;

        /// <summary>
        /// Config entries for the item last shown in each category; GunItemClick, WingItemClick,
        /// FrameItemClick and BorderItemClick set them and the purchase paths read them.
        /// </summary>
        public GunGroupInfo CurrentGunGroupItem;
        public GunKindInfo CurrentGunItem;
        public WingKindInfo CurrentWingItem;
        public BorderKindInfo CurrentBorderItem;
        public FrameKindInfo CurrentFrameItem;

        /// <summary>
        /// Current indices are the IDs being browsed; Active indices are the equipped IDs, which
        /// change only after a successful buy or change response or in BuyGunGroupSuccess.
        /// </summary>
        public int CurrentGunGroupIndex;
        public int CurrentGunIndex;
        public int CurrentWingIndex;
        public int CurrentBorderIndex;
        public int CurrentFrameIndex;
        public int ActiveGunGroupIndex;
        public int ActiveGunIndex;
        public int ActiveWingIndex;
        public int ActiveBorderIndex;
        public int ActiveFrameIndex;
        /// <summary>
        /// Set by ChangeBoardTab: 0 gun, 1 wing, 2 border, 3 frame.
        /// </summary>
        public int CurrentTabSelected;
        /// <summary>
        /// Ownership data from the player model: guns and wings map an ID to an entry whose
        /// IsUnclock decides whether it counts as unlocked, while gun groups, frames and borders
        /// count as owned when their ID is in the list.
        /// </summary>
        public List<int> GunGroupActiveList;
        public Dictionary<int,EquimentItem> GunActiveList;
        public Dictionary<int,EquimentItem> WingActiveList;
        public List<int> FrameActiveList;
        public List<int> BorderActiveList;

        /// <summary>
        /// SpawnTime comes from the skin demo config; Update adds frame time to DelayTime and
        /// spawns when it passes SpawnTime, and a SpawnTime of zero or less never spawns.
        /// </summary>
        public float SpawnTime;
        public float DelayTime;
        private bool _isShowDemo;

        /// <summary>
        /// The cell view currently highlighted; the purchase button handler and the BuyItem and
        /// ChangeItem callbacks read its ItemType and ItemID, and GetCellView selects a cell on its
        /// own while this is null.
        /// </summary>
        private ChangeSkinItem _selectedItem;
        private List<ChangeSkinItemData> _itemList;
        /// <summary>
        /// Created on first read; each tab loader clears and refills it, and the scroller reads it
        /// by dataIndex.
        /// </summary>
        public List<ChangeSkinItemData> ItemList
        {
            get
            {
                if (_itemList == null)
                {
                    _itemList = new List<ChangeSkinItemData>();
                }
                return _itemList;
            }
        }

        /// <summary>
        /// Order matters here: the delegate is set before any reload, the Active indices and
        /// ownership collections are copied before the click and tab methods that read them, and
        /// ChangeBoardTab(0) runs last so the gun tab is what the screen shows.
        /// </summary>
        private void OnEnable()
        {
            // Example: a prefab 40 units tall gives a row height of 50, while one 80 tall keeps
            // 80.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            if (_cellHeight < 50f)
            {
                _cellHeight = 50f;
            }
            // The prefab is only a template for the scroller; GetCellView activates each cell it
            // hands out.
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;

            // Prepares battle data before LoginBattle starts the demo battle below.
            BCConfig.Api.GameBattleData.SetUpBattleData();
            _isShowDemo = true;
            SpawnTime = BCConfig.Api.M_SkinDemoData.SpawnTime;
            DelayTime = 0;

            UpdateResource();

            CurrentGunGroupIndex = BCModel.Api.Player.InfoBase.Active_GunGroup;
            CurrentGunIndex= BCModel.Api.Player.InfoBase.Active_Gun;
            CurrentWingIndex= BCModel.Api.Player.InfoBase.Active_Wing;
            CurrentFrameIndex= BCModel.Api.Player.InfoBase.Active_Frame;
            CurrentBorderIndex= BCModel.Api.Player.InfoBase.Active_Border;
            ActiveGunGroupIndex = CurrentGunGroupIndex;
            ActiveGunIndex = CurrentGunIndex;
            ActiveWingIndex = CurrentWingIndex;
            ActiveFrameIndex = CurrentFrameIndex;
            ActiveBorderIndex = CurrentBorderIndex;
            GunGroupActiveList = BCModel.Api.Player.InfoBase.GunGroupActiveList;
            GunActiveList = BCModel.Api.Player.InfoBase.GunActiveList;
            WingActiveList = BCModel.Api.Player.InfoBase.WingActiveList;
            FrameActiveList = BCModel.Api.Player.InfoBase.FrameActiveList;
            BorderActiveList = BCModel.Api.Player.InfoBase.BorderActiveList;

            // Snapshot of the player model sent to the demo battle login, including owned
            // collections and equipped IDs; StationID is fixed at 0.
            var dataRequest = new Dictionary<string, object>
            {
                {"UserId", BCModel.Api.Player.InfoBase.PlayerId},
                {"Gold", BCModel.Api.Player.InfoBase.Gold},
                {"gem", BCModel.Api.Player.InfoBase.Gem},
                {"Nickname", BCModel.Api.Player.InfoBase.Nick},
                {"Level", BCModel.Api.Player.InfoBase.Level},
                {"vip_level", BCModel.Api.Player.InfoBase.VIPLevel},
                {"Exp", BCModel.Api.Player.InfoBase.LevelExp},
                {"StationID", 0},
                {"avatar", BCModel.Api.Player.InfoBase.Avatar},
                {"gun_group", BCModel.Api.Player.InfoBase.GunGroupActiveList},
                {"gun", BCModel.Api.Player.InfoBase.GunActiveList},
                {"wing", BCModel.Api.Player.InfoBase.WingActiveList},
                {"frame", BCModel.Api.Player.InfoBase.FrameActiveList},
                {"border", BCModel.Api.Player.InfoBase.BorderActiveList},
                {"active_gun_group", BCModel.Api.Player.InfoBase.Active_GunGroup},
                {"active_gun", BCModel.Api.Player.InfoBase.Active_Gun},
                {"active_wing", BCModel.Api.Player.InfoBase.Active_Wing},
                {"active_frame", BCModel.Api.Player.InfoBase.Active_Frame},
                {"avatar_border", BCModel.Api.Player.InfoBase.Active_Border}
            };
            DemoBattleController.Api.LoginBattle(dataRequest);

            // Puts the equipped wing, frame and border on the demo seat; these calls also set
            // DescriptionText and the purchase button, which ChangeBoardTab(0) then overwrites for
            // the gun tab.
            WingItemClick(ActiveWingIndex);
            FrameItemClick(ActiveFrameIndex);
            BorderItemClick(ActiveBorderIndex);
            // Paired with the removal in OnDisable so resource changes only refresh this view
            // while it is enabled.
            BCGameController.Api.OnUpdateUserResources += UpdateResource;

            // Each listener is registered with the current game state name; the charge buttons
            // pass the currency as an int that OnAddResourceButtonClick casts back.
            BCUtils.AddClickListener(ChargeAddGold, BCConfig.Api.GameState.ToString(), () =>
            {
                OnAddResourceButtonClick((int)EnumChargeUnit.Gold);
            });
            BCUtils.AddClickListener(ChargeAddGem, BCConfig.Api.GameState.ToString(), () =>
            {
                OnAddResourceButtonClick((int)EnumChargeUnit.Gem);
            });

            BCUtils.AddClickListener(BackButton, BCConfig.Api.GameState.ToString(), OnBackToLobbyButtonClick);
            BCUtils.AddClickListener(ShowAllGroupButton, BCConfig.Api.GameState.ToString(), OnOpenGunGroupViewButtonClick);
            // The skill button calls the demo controller directly, so the skill fires in the
            // preview battle.
            BCUtils.AddClickListener(SkillGunActiveButton, BCConfig.Api.GameState.ToString(), DemoBattleController.Api.ActiveSkill);
            BCUtils.AddClickListener(ChangeLeftGroupButton, BCConfig.Api.GameState.ToString(), OnChangeLeftGroupButtonClick);
            BCUtils.AddClickListener(ChangeRightGroupButton, BCConfig.Api.GameState.ToString(), OnChangeRightGroupButtonClick);

            // Tab buttons map to ids 0 gun, 1 wing, 2 border and 3 frame; note that the border tab
            // is 2 and the frame tab is 3.
            BCUtils.AddClickListener(GunTabButton, BCConfig.Api.GameState.ToString(), () =>
            {
                ChangeBoardTab(0);
            });
            BCUtils.AddClickListener(WingTabButton, BCConfig.Api.GameState.ToString(), () =>
            {
                ChangeBoardTab(1);
            });
            BCUtils.AddClickListener(BorderTabButton, BCConfig.Api.GameState.ToString(), () =>
            {
                ChangeBoardTab(2);
            });
            BCUtils.AddClickListener(FrameTabButton, BCConfig.Api.GameState.ToString(), () =>
            {
                ChangeBoardTab(3);
            });
            ChangeBoardTab(0);
        }
        private void OnDisable()
        {           
            BCGameController.Api.OnUpdateUserResources -= UpdateResource;
        }
        /// <summary>
        /// Example: with SpawnTime 2 and frames of about 0.016 s, a fish spawns on the first frame
        /// where DelayTime passes 2, then DelayTime restarts from 0 and any overshoot is dropped.
        /// </summary>
        void Update()
        {
            DelayTime += Time.deltaTime;
            if(DelayTime > SpawnTime && SpawnTime > 0)
            {
                DelayTime = 0;
                DemoBattleController.Api.SpawnFishDemo();
            }
        }
        /// <summary>
        /// Writes this view's ownership collection and equipped index for one category back to the
        /// player model. The gun case also writes the group index, because changing gun in
        /// ChangeItem can move the equipped group, and refreshes the skill icon. GunGroup and any
        /// unlisted type take the default path.
        /// </summary>
        public void UpdatePlayerChangeSkinStat(EnumDynamicImageType itemType)
        {
            switch (itemType)
            {
                case EnumDynamicImageType.GunGroup:
                    BCModel.Api.Player.InfoBase.GunGroupActiveList = GunGroupActiveList;
                    BCModel.Api.Player.InfoBase.Active_GunGroup = ActiveGunGroupIndex;
                    break;
                case EnumDynamicImageType.Gun:
                    BCModel.Api.Player.InfoBase.GunActiveList = GunActiveList;
                    BCModel.Api.Player.InfoBase.Active_Gun = ActiveGunIndex;
                    BCModel.Api.Player.InfoBase.Active_GunGroup = ActiveGunGroupIndex;
                    DemoBattleController.Api.ChangeSkillGroupIcon(CurrentGunItem.ID);
                    break;
                case EnumDynamicImageType.Wing:
                    BCModel.Api.Player.InfoBase.WingActiveList = WingActiveList;
                    BCModel.Api.Player.InfoBase.Active_Wing = ActiveWingIndex;
                    break;
                case EnumDynamicImageType.Frame:
                    BCModel.Api.Player.InfoBase.FrameActiveList = FrameActiveList;
                    BCModel.Api.Player.InfoBase.Active_Frame = ActiveFrameIndex;
                    break;
                case EnumDynamicImageType.Border:
                    BCModel.Api.Player.InfoBase.BorderActiveList = BorderActiveList;
                    BCModel.Api.Player.InfoBase.Active_Border = ActiveBorderIndex;
                    break;
                default:
                    BCModel.Api.Player.InfoBase.GunGroupActiveList = GunGroupActiveList;
                    BCModel.Api.Player.InfoBase.Active_GunGroup = ActiveGunGroupIndex ;
                    break;
            }
        } 
        /// <summary>
        /// Reformats the four resource counters from the player model; it runs on enable and on
        /// each OnUpdateUserResources event.
        /// </summary>
        public void UpdateResource()
        {
            ResourcesTexts[0].text = Utils.ToMoneyFormat(BCModel.Api.Player.InfoBase.Gold);
            ResourcesTexts[1].text = Utils.ToMoneyFormat(BCModel.Api.Player.InfoBase.Gem);
            ResourcesTexts[2].text = Utils.ToMoneyFormat(BCModel.Api.Player.InfoBase.Ticket);
            ResourcesTexts[3].text = Utils.ToMoneyFormat(BCModel.Api.Player.InfoBase.Medal);
        }
        /// <summary>
        /// Shows one gun group: it drops the current selection, records groupID as the browsed
        /// group, sets the two button labels from group ownership, fills the rows with the group's
        /// guns and finally shows the equipped gun's name, description and cost. When the group ID
        /// has no config entry, the rows stay empty and the scroller is not reloaded.
        /// </summary>
        public void ShowGunGroup(int groupID)
        {
            UnselectedItem();
            _selectedItem = null;

            CurrentGunGroupIndex = groupID;
            GunGroupInfo gunGroup = BCCache.Api.DataConfig.Skins.GetGunGroupBaseOnGunGroupID(groupID);

            // Looked up from ActiveGunIndex, so this is the equipped gun even when it belongs to
            // another group.
            GunKindInfo currentGun = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(ActiveGunIndex);
            this.ItemList.Clear();

            // Kept disabled until GunItemClick decides the button state for the shown gun.
            PurchaseButton.interactable = false;
            // Unowned group: both buttons show the unlock-required text and only the group button
            // is enabled. Owned group: the gun button reads "use" and the group button is
            // disabled.
            if (!GunGroupActiveList.Contains(CurrentGunGroupIndex))
            {
                PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_UNLOCK_GROUP_REQUIRE");
                GroupPurchaseButton.gameObject.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_UNLOCK_GROUP_REQUIRE");
                GroupPurchaseButton.interactable = true;

            }
            else {
                PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_USE");
                GroupPurchaseButton.gameObject.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_UNLOCK_GROUP");
                GroupPurchaseButton.interactable = false;
            }
            if (gunGroup != null)
            {
                CurrentGunGroupItem = gunGroup;
                // Sprite name is the prefix plus the lower-cased grade, for example grade "A"
                // gives "skin_a".
                GroupGrade.GetComponent<ImageUIHelper>().SetSprite("skin_" + gunGroup.Grade.ToLower(), false);
                GroupName.text = "<color=yellow>" + LanguageManager.api.GetKey(gunGroup.Name) + "</color>";

                var guns = new List<GunKindInfo>();
                // Rows follow the order of the group's Guns list.
                foreach (var gunID in gunGroup.Guns)
                {
                    guns.Add(BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunID));
                }
                LoadGunItems(guns, ActiveGunIndex);
            }
            // Runs after LoadGunItems, so the name, description and cost set by GunItemClick are
            // replaced with the equipped gun's.
            ChangeGunSkin(groupID, currentGun);
            DemoBattleController.Api.ChangeSkillGroupIcon(currentGun.ID);
        }
        /// <summary>
        /// Fills the gun name, description with its parameters, cost and currency icon from one gun
        /// entry; the icon name is "h_icon_" followed by the currency's string form.
        /// </summary>
        public void ChangeGunSkin(int groupID, GunKindInfo currentGunInfo)
        {
            GunName.text = "<color=#2d88c5>" + LanguageManager.api.GetKey(currentGunInfo.Name) + "</color>";
            DescriptionText.text = LanguageManager.api.GetKey(currentGunInfo.Description, currentGunInfo.ParamList);
            CostText.text = "<color=#2d88c5>" + currentGunInfo.Cost.ToString() + "</color>";
            string iconImagePath = "h_icon_" + currentGunInfo.Currency.ToString();
            this.CostIconImage.GetComponent<ImageUIHelper>().SetSprite(iconImagePath, true);
        }
        /// <summary>
        /// Highlights the chosen tab by turning on child 0 of its button only, clears the rows and
        /// disables purchase, then loads the tab's rows. tabID indexes BoardTabButtons, so it must
        /// be within that array, and ids outside 0 to 3 load nothing.
        /// </summary>
        public void ChangeBoardTab(int tabID)
        {
            CurrentTabSelected = tabID;
            foreach (Button tb in BoardTabButtons)
            {
                tb.gameObject.transform.GetChild(0).gameObject.SetActive(false);
            }
            BoardTabButtons[tabID].transform.GetChild(0).gameObject.SetActive(true);


            ItemList.Clear();
            PurchaseButton.interactable = false;
            switch (tabID)
            {
                case 0:
                    ShowGunGroup(CurrentGunGroupIndex);
                    break;
                case 1:
                    LoadWingItems(CurrentWingIndex);
                    break;
                case 2:
                    LoadFrameItems(CurrentFrameIndex);
                    break;
                case 3:
                    LoadBorderItems(CurrentBorderIndex);
                    break;
            }
        }
        /// <summary>
        /// Builds the icon name from the numeric currency value, for example a value of 2 gives
        /// "h_icon_2".
        /// </summary>
        private void SetCost(float cost, Currency currency)
        {
            CostText.text = "<color=#2d88c5>" + cost + "</color>";
            string iconImagePath = "h_icon_" + (int)currency;
            this.CostIconImage.transform.GetComponent<ImageUIHelper>().SetSprite(iconImagePath, true);
        }
        /// <summary>
        /// Builds one row per gun: a row is locked when the gun has no entry in GunActiveList or
        /// its entry is not unlocked, and its ExpValue comes from that entry or is 0. itemData must
        /// not be empty, because First() throws on an empty list.
        /// </summary>
        public void LoadGunItems(List<GunKindInfo> itemData, int currentGunKindIndex)
        {
            _selectedIndex = 0;
            foreach (var item in itemData)
            {
                var _item = new ChangeSkinItemData
                {
                    ItemType = EnumDynamicImageType.Gun,
                    ItemID = item.ID,
                    SkinID = item.Asset,
                    IsLock = !GunActiveList.ContainsKey(item.ID) || !GunActiveList[item.ID].IsUnclock(),
                    IsInUse = (item.ID == ActiveGunIndex),
                    ExpValue = GunActiveList.ContainsKey(item.ID) ? GunActiveList[item.ID].ExpValue : 0,
                };
                // Marks the equipped gun's row; _selectedIndex keeps its ID so the check below
                // knows a row matched.
                if (item.ID == ActiveGunIndex)
                {
                    _item.IsSelected = true;
                    _selectedIndex = item.ID;
                }
                this.ItemList.Add(_item);
            }
            // When the equipped gun is not in this group, for example when browsing group 3 while
            // the equipped gun belongs to group 1, the first row is marked selected instead,
            // though the GunItemClick call below still previews ActiveGunIndex.
            if (_selectedIndex == 0)
            {
                this.ItemList.First().IsSelected = true;
            }
            // The reload comes before the click so the rows exist before the preview and button
            // are updated.
            Scroller.ReloadData();
            GunItemClick(ActiveGunIndex);
        }
        /// <summary>
        /// Lists every configured wing in the order of the config dictionary. A currentWingIndex of
        /// 0 or less means no wing, which blanks the description, and after the reload the equipped
        /// wing is clicked, or wing 1 when none is equipped.
        /// </summary>
        public void LoadWingItems(int currentWingIndex)
        {
            UnselectedItem();
            _selectedIndex = 0;
            var items = BCCache.Api.DataConfig.Skins.Wings;
            if (currentWingIndex > 0)
            {
                CurrentWingItem = BCCache.Api.DataConfig.Skins.GetWingBaseOnWingID(currentWingIndex);
                DescriptionText.text = LanguageManager.api.GetKey(CurrentWingItem.Description, CurrentWingItem.ParamList);
            }
            else
            {
                DescriptionText.text = string.Empty;
            }
            foreach (var item in items.Values)
            {
                var _item = new ChangeSkinItemData
                {
                    ItemType = EnumDynamicImageType.Wing,
                    ItemID = item.ID,
                    SkinID = item.Asset2d,
                    IsLock = !WingActiveList.ContainsKey(item.ID) || !WingActiveList[item.ID].IsUnclock(),
                    IsInUse = (item.ID == ActiveWingIndex),
                    ExpValue = WingActiveList.ContainsKey(item.ID) ? WingActiveList[item.ID].ExpValue : 0,
                };
                if (item.ID == ActiveWingIndex)
                {
                    _item.IsSelected = true;
                    _selectedIndex = item.ID;
                }
                this.ItemList.Add(_item);
            }
            if (_selectedIndex == 0)
            {
                this.ItemList.First().IsSelected = true;
            }
            Scroller.ReloadData();
            // Example: ActiveWingIndex 0 previews wing 1, so the seat shows a wing even though
            // none is equipped.
            if (ActiveWingIndex > 0)
            {
                WingItemClick(ActiveWingIndex);
            }
            else
            {
                WingItemClick(1);
            }
        }
        /// <summary>
        /// Lists every configured frame; a frame is locked unless its ID is in FrameActiveList, and
        /// frame rows carry no ExpValue.
        /// </summary>
        public void LoadFrameItems(int currentFrameIndex)
        {
            UnselectedItem();
            _selectedIndex = 0;
            var items = BCCache.Api.DataConfig.Skins.Frames;          
            // The returned entry's Description is read immediately, so currentFrameIndex must
            // match a configured frame.
            CurrentFrameItem = BCCache.Api.DataConfig.Skins.GetFrameBaseOnFrameID(currentFrameIndex);
            DescriptionText.text = LanguageManager.api.GetKey(CurrentFrameItem.Description);
            foreach (var item in items.Values)
            {
                var _item = new ChangeSkinItemData
                {
                    ItemType = EnumDynamicImageType.Frame,
                    ItemID = item.ID,
                    SkinID = "b_icon_" + item.ID,
                    IsLock = !FrameActiveList.Contains(item.ID),
                    IsInUse = (item.ID == ActiveFrameIndex),
                };
                if (item.ID == ActiveFrameIndex)
                {
                    _item.IsSelected = true;
                    _selectedIndex = item.ID;
                }
                this.ItemList.Add(_item);
            }
            if (_selectedIndex == 0)
            {
                this.ItemList.First().IsSelected = true;
            }
            Scroller.ReloadData();
            FrameItemClick(ActiveFrameIndex);
        }
        /// <summary>
        /// Same pattern as frames: every configured border is listed, a border is locked unless its
        /// ID is in BorderActiveList, and currentBorderIndex must match a configured border because
        /// its Description is read at once.
        /// </summary>
        public void LoadBorderItems(int currentBorderIndex)
        {
            UnselectedItem();
            _selectedIndex = 0;
            var items = BCCache.Api.DataConfig.Skins.Borders;
            CurrentBorderItem = BCCache.Api.DataConfig.Skins.GetBorderBaseOnBorderID(currentBorderIndex);
            DescriptionText.text = LanguageManager.api.GetKey(CurrentBorderItem.Description);
            foreach (var item in items.Values)
            {
                var _item = new ChangeSkinItemData
                {
                    ItemType = EnumDynamicImageType.Border,
                    ItemID = item.ID,
                    SkinID = item.Asset,
                    IsLock = !BorderActiveList.Contains(item.ID),
                    IsInUse = (item.ID == ActiveBorderIndex),
                };
                if (item.ID == ActiveBorderIndex)
                {
                    _item.IsSelected = true;
                    _selectedIndex = item.ID;
                }
                this.ItemList.Add(_item);
            }
            if (_selectedIndex == 0)
            {
                this.ItemList.First().IsSelected = true;
            }
            Scroller.ReloadData();
            BorderItemClick(ActiveBorderIndex);
        }
        /// <summary>
        /// Moves the highlight to the clicked cell, then runs the category's click method with the
        /// cell's ID; a gun click also plays the change-gun effect on the preview with arguments 0
        /// and 1.5.
        /// </summary>
        private void OnSkinItemClick(ChangeSkinItem item)
        {
            UnselectedItem();
            _selectedItem = item;
            item.SelectItem(true);
            switch (item.ItemType)
            {
                case EnumDynamicImageType.Gun:
                    DemoBattleController.Api.InstanceChangeGunFX("change_gun", 0, 1.5f);
                    GunItemClick(item.ItemID);
                    break;
                case EnumDynamicImageType.Wing:
                    WingItemClick(item.ItemID);
                    break;
                case EnumDynamicImageType.Frame:
                    FrameItemClick(item.ItemID);
                    break;
                case EnumDynamicImageType.Border:
                    BorderItemClick(item.ItemID);
                    break;
            }
        }
        /// <summary>
        /// Reacts only when the reporting cell's ItemID matches the selected cell's, then re-runs
        /// the gun or wing click so the texts and purchase button reflect current data; frames and
        /// borders have no ExpValue and are ignored.
        /// </summary>
        private void OnExpAction(ChangeSkinItem item)
        {
            if (_selectedItem == null)
            {
                return;
            }
            if (_selectedItem.ItemID != item.ItemID)
            {
                return;
            }
            switch (item.ItemType)
            {
                case EnumDynamicImageType.Gun:
                    GunItemClick(item.ItemID);
                    break;
                case EnumDynamicImageType.Wing:
                    WingItemClick(item.ItemID);
                    break;
            }
        }
        /// <summary>
        /// Shows one gun and sets the purchase button. It records the gun as browsed, fills the
        /// name, skill text, skill icon and description, and loads it onto the demo seat. Then,
        /// inside an owned group, an unlocked gun offers "use" unless it is already equipped; a
        /// locked gun offers "buy" when VIP level is high enough and otherwise shows the VIP
        /// requirement with the button disabled. In an unowned group only the label changes.
        /// </summary>
        private void GunItemClick(int gunID)
        {
            CurrentGunIndex = gunID;
            CurrentGunItem = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunID);
            GunName.text = "<color=#2d88c5>" + LanguageManager.api.GetKey(CurrentGunItem.Name) + "</color>";
            if(CurrentGunItem.SkillID  > 0)
            {
                // The skill name key is the prefix plus the skill ID, for example SkillID 4 gives
                // "ID_ITEM_GUN_SKILL_NAME_4", and its text fills the skill description.
                GroupDescription.text = LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_DESC", new string[] { LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_NAME_"+CurrentGunItem.SkillID) }, null);
            }
            else
            {
                GroupDescription.text =  LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_DESC_NONE");
            }
            
            DemoBattleController.Api.ChangeSkillGroupIcon(CurrentGunItem.ID);
            DescriptionText.text = LanguageManager.api.GetKey(CurrentGunItem.Description, CurrentGunItem.ParamList);

            // The preview uses the Money of the gun's first BulletMultiple entry, so every gun
            // entry needs at least one.
            BattleView.UserInDeskList[0].UpdateGunKindID(0, CurrentGunItem.BulletMultiple[0].Money, CurrentGunItem.ID);

            if (GunGroupActiveList.Contains(CurrentGunGroupIndex))
            {
                // Du co mo khoa nhom Gun
                if (GunActiveList.ContainsKey(CurrentGunIndex) && GunActiveList[CurrentGunIndex].IsUnclock())
                {
                    PurchaseStatus.SetActive(false);
                    PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_USE");
                    if (ActiveGunIndex != CurrentGunIndex)
                    {
                        // The button name encodes category, ID and action, for example gun 12
                        // gives "PurchaseButton_Gun_12_ID_GUI_USE", and is set before the listener
                        // is registered.
                        PurchaseButton.name = "PurchaseButton_Gun_" + CurrentGunIndex + "_ID_GUI_USE";
                        BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                        PurchaseButton.interactable = true;
                    }
                    else
                    {
                        // Nếu là đang chọn súng đang dùng thì không cho phép bấm
                        PurchaseButton.interactable = false;
                    }
                }
                else
                {
                    // Kiểm tra Vip chưa mở 
                    if (BCModel.Api.Player.InfoBase.VIPLevel >= CurrentGunItem.RequireVip)
                    {
                        PurchaseButton.interactable = true;
                        PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_BUY");
                        PurchaseButton.name = "PurchaseButton_Gun_" + CurrentGunIndex + "_ID_GUI_BUY";
                        BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                        PurchaseStatus.SetActive(true);
                        CostText.text = "<color=#2d88c5>" + CurrentGunItem.Cost + "</color>";
                        CostIconImage.SetSprite("h_icon_" + CurrentGunItem.Currency, true);
                    }
                    else
                    {
                        // Kiểm tra được level chưa
                        PurchaseButton.interactable = false;
                        PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_VIP_REQUIRE", new string[] { CurrentGunItem.RequireVip.ToString() });
                        PurchaseStatus.SetActive(true);
                        CostText.text = "<color=#2d88c5>" + CurrentGunItem.Cost + "</color>";
                        CostIconImage.SetSprite("h_icon_" + CurrentGunItem.Currency, true);

                    }
                }

            }
            else
            {
                // Nếu chưa mở khóa nhóm
                PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_UNLOCK_GROUP_REQUIRE");
            }
        }
        /// <summary>
        /// An ID of 0 or less removes the wing from the preview seat and leaves the texts and
        /// button as they were. Otherwise it follows the same button rules as guns, without a group
        /// check: an unlocked wing offers "use" unless equipped, and a locked one offers "buy" or
        /// shows the VIP requirement.
        /// </summary>
        private void WingItemClick(int wingID)
        {
            if (wingID > 0)
            {
                CurrentWingIndex = wingID;
                CurrentWingItem = BCCache.Api.DataConfig.Skins.GetWingBaseOnWingID(CurrentWingIndex);
                DescriptionText.text = LanguageManager.api.GetKey(CurrentWingItem.Description, CurrentWingItem.ParamList);
                BattleView.UserInDeskList[0].ChangeUserWing(wingID);
                if (WingActiveList.ContainsKey(wingID) && WingActiveList[wingID].IsUnclock())
                {
                    PurchaseStatus.SetActive(false);
                    PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_USE");
                    if (ActiveWingIndex != CurrentWingIndex)
                    {
                        PurchaseButton.name = "PurchaseButton_Wing_" + CurrentWingIndex + "_ID_GUI_USE"; 
                        BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                        PurchaseButton.interactable = true;
                    }
                    else
                    {
                        PurchaseButton.interactable = false;
                    }
                }
                else
                {
                    // Kiểm tra Vip chưa mở 
                    if (BCModel.Api.Player.InfoBase.VIPLevel >= CurrentWingItem.RequireVip)
                    {
                        PurchaseButton.interactable = true;
                        PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_BUY");
                        PurchaseButton.name = "PurchaseButton_Wing_" + CurrentWingIndex + "_ID_GUI_BUY";  
                        BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                        PurchaseStatus.SetActive(true);
                        CostText.text = "<color=#2d88c5>" + CurrentWingItem.Cost + "</color>";
                        CostIconImage.SetSprite("h_icon_" + CurrentWingItem.Currency, true);
                    }
                    else
                    {
                        // Kiểm tra được level chưa
                        PurchaseButton.interactable = false;
                        PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_VIP_REQUIRE", new string[] { CurrentWingItem.RequireVip.ToString() });
                        PurchaseStatus.SetActive(true);
                        CostText.text = "<color=#2d88c5>" + CurrentWingItem.Cost + "</color>";
                        CostIconImage.SetSprite("h_icon_" + CurrentWingItem.Currency, true);
                    }
                }
            }
            else {
                BattleView.UserInDeskList[0].ChangeUserWing(0);
            }
        }
        /// <summary>
        /// Frame ownership is membership in FrameActiveList; the frame is put on seat 0 of the
        /// preview through ChangeUserFrame with first argument 0, and the button follows the same
        /// use, buy or VIP rules as the other categories.
        /// </summary>
        private void FrameItemClick(int frameID)
        {
            CurrentFrameIndex = frameID;
            CurrentFrameItem = BCCache.Api.DataConfig.Skins.GetFrameBaseOnFrameID(CurrentFrameIndex);
            DescriptionText.text = LanguageManager.api.GetKey(CurrentFrameItem.Description);
            BattleView.UserInDeskList[0].ChangeUserFrame(0, frameID);
            if (FrameActiveList.Contains(CurrentFrameIndex))
            {
                PurchaseStatus.SetActive(false);
                PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_USE");
                if (ActiveFrameIndex != CurrentFrameIndex)
                {
                    PurchaseButton.name = "PurchaseButton_Frame_" + CurrentFrameIndex + "_ID_GUI_USE"; 
                    BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                    PurchaseButton.interactable = true;
                }
                else
                {
                    PurchaseButton.interactable = false;
                }
            }
            else
            {
                // Kiểm tra Vip chưa mở 
                if (BCModel.Api.Player.InfoBase.VIPLevel >= CurrentFrameItem.RequireVip)
                {
                    PurchaseButton.interactable = true;
                    PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_BUY");
                    PurchaseButton.name = "PurchaseButton_frame_" + CurrentFrameIndex + "_ID_GUI_BUY"; 
                    BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                    PurchaseStatus.SetActive(true);
                    CostText.text = "<color=#2d88c5>" + CurrentFrameItem.Cost + "</color>";
                    CostIconImage.SetSprite("h_icon_" + CurrentFrameItem.Currency, true);
                }
                else
                {
                    // Kiểm tra được level chưa
                    PurchaseButton.interactable = false;
                    PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_VIP_REQUIRE", new string[] { CurrentFrameItem.RequireVip.ToString() });
                    PurchaseStatus.SetActive(true);
                    CostText.text = "<color=#2d88c5>" + CurrentFrameItem.Cost + "</color>";
                    CostIconImage.SetSprite("h_icon_" + CurrentFrameItem.Currency, true);
                }
            }          
        }
        /// <summary>
        /// Same flow as FrameItemClick, using BorderActiveList and ChangeUserBorder for the
        /// preview.
        /// </summary>
        private void BorderItemClick(int borderID)
        {
            CurrentBorderIndex = borderID;
            CurrentBorderItem = BCCache.Api.DataConfig.Skins.GetBorderBaseOnBorderID(CurrentBorderIndex);
            DescriptionText.text = LanguageManager.api.GetKey(CurrentBorderItem.Description);
            BattleView.UserInDeskList[0].ChangeUserBorder(0, borderID);
            if (BorderActiveList.Contains(CurrentBorderIndex))
            {
                PurchaseStatus.SetActive(false);
                PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_USE");
                if (ActiveBorderIndex != CurrentBorderIndex)
                {
                    PurchaseButton.name = "PurchaseButton_Border_" + CurrentBorderIndex + "_ID_GUI_USE"; 
                    BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                    PurchaseButton.interactable = true;
                }
                else
                {
                    PurchaseButton.interactable = false;
                }
            }
            else
            {
                // Kiểm tra Vip chưa mở 
                if (BCModel.Api.Player.InfoBase.VIPLevel >= CurrentBorderItem.RequireVip)
                {
                    PurchaseButton.interactable = true;
                    PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_BUY");
                    PurchaseButton.name = "PurchaseButton_Border_" + CurrentBorderIndex + "_ID_GUI_BUY"; 
                    BCUtils.AddClickListener(PurchaseButton, BCConfig.Api.GameState.ToString(), OnPurchaseItemButtonClick);
                    PurchaseStatus.SetActive(true);
                    CostText.text = "<color=#2d88c5>" + CurrentBorderItem.Cost + "</color>";
                    CostIconImage.SetSprite("h_icon_" + CurrentBorderItem.Currency, true);
                }
                else
                {
                    // Kiểm tra được level chưa
                    PurchaseButton.interactable = false;
                    PurchaseButton.transform.Find("Text").GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_VIP_REQUIRE", new string[] { CurrentBorderItem.RequireVip.ToString() });
                    PurchaseStatus.SetActive(true);
                    CostText.text = "<color=#2d88c5>" + CurrentBorderItem.Cost + "</color>";
                    CostIconImage.SetSprite("h_icon_" + CurrentBorderItem.Currency, true);
                }
            }
        }
        #region Callback
        /// <summary>
        /// Leaves the demo by calling ShowBattleDemo with false and the "Central" target.
        /// </summary>
        public void OnBackToLobbyButtonClick()
        {
            BCViewHelper.Api.ShowBattleDemo(false, null, "Central");
        }
        /// <summary>
        /// id is the int value of an EnumChargeUnit, as passed by the charge button listeners.
        /// </summary>
        public void OnAddResourceButtonClick(int id)
        {
            BCGameController.Api.ShowGemView((EnumChargeUnit)id);
        }
        /// <summary>
        /// Opens the gun group popup, passing -1 and this view to InitGunItems.
        /// </summary>
        public void OnOpenGunGroupViewButtonClick()
        {
            BCViewHelper.Api.Popup.Show("ChangeSkinItemView", (jsonMsg) =>
            {
                var helper = jsonMsg.GetComponent<ChangeSkinIngameView>();
                helper.InitGunItems(-1, this);
            }, true, null, false, true, false);
        }
        /// <summary>
        /// Steps back one group and wraps from the first to the last; group IDs are taken to run
        /// from 1 to the group count. Example with 5 groups: 3 becomes 2, and 1 becomes 5.
        /// </summary>
        public void OnChangeLeftGroupButtonClick()
        {
            if (CurrentGunGroupIndex > 1)
            {
                CurrentGunGroupIndex--;
            }
            else
            {
                CurrentGunGroupIndex = BCCache.Api.DataConfig.Skins.GunGroups.Count;
            }
            DebugX.Log("qwe");
            ShowGunGroup(CurrentGunGroupIndex);
        }
        /// <summary>
        /// Steps forward and wraps from the last to the first. Example with 5 groups: 4 becomes 5,
        /// and 5 becomes 1.
        /// </summary>
        public void OnChangeRightGroupButtonClick()
        {
            if (CurrentGunGroupIndex < BCCache.Api.DataConfig.Skins.GunGroups.Count)
            {
                CurrentGunGroupIndex++;
            }
            else
            {
                CurrentGunGroupIndex = 1;
            }
            DebugX.Log("asd");
            ShowGunGroup(CurrentGunGroupIndex);
        }
        /// <summary>
        /// Opens the same popup as OnOpenGunGroupViewButtonClick but passes the browsed gun's ID,
        /// so CurrentGunItem must already be set by GunItemClick.
        /// </summary>
        public void OnPurchaseGunGroupButtonClick()
        {
            BCViewHelper.Api.Popup.Show("ChangeSkinItemView", (jsonMsg) =>
            {
                var helper = jsonMsg.GetComponent<ChangeSkinIngameView>();
                helper.InitGunItems(CurrentGunItem.ID, this);
            }, true, null, false, true, false);
        }
        /// <summary>
        /// Sends the browsed group to the server; on success (ec of 0 or less) the skill icon
        /// switches to that group's default gun, and a positive ec shows the error text. The
        /// callback runs when the response arrives.
        /// </summary>
        public void ChangeGunGroupWhileChangingGun()
        {
            BCGameService.Api.ChangeGunGroup(CurrentGunGroupIndex, (dataResponse) =>
            {
                var ec = Utils.Get<int>(dataResponse, "ec");
                if (ec > 0)
                {
                    this.ShowErrorMessage(dataResponse);
                }
                else
                {
                    var gun = BCCache.Api.DataConfig.Skins.GetGunDefaultOfGunGroup(CurrentGunGroupIndex);
                    DemoBattleController.Api.ChangeSkillGroupIcon(gun.ID);
                }
            });
        }
        /// <summary>
        /// Sends a buy request when the selected ID is not owned and a change request when it is,
        /// with BuyItem or ChangeItem as the callback. For guns and wings, ownership here is key
        /// presence alone, without the IsUnclock check used when labelling the button.
        /// _selectedItem must be set when this runs.
        /// </summary>
        public void OnPurchaseItemButtonClick()
        {
            switch (_selectedItem.ItemType)
            {
                case EnumDynamicImageType.Gun:
                    if (!GunActiveList.ContainsKey(_selectedItem.ItemID))
                    {
                        BCGameService.Api.BuyGun(_selectedItem.ItemID, this.BuyItem);
                    }
                    else
                    {
                        BCGameService.Api.ChangeGun(_selectedItem.ItemID, this.ChangeItem);
                    }
                    break;
                case EnumDynamicImageType.Wing:
                    if (!WingActiveList.ContainsKey(_selectedItem.ItemID))
                    {
                        BCGameService.Api.BuyWing(_selectedItem.ItemID, this.BuyItem);
                    }
                    else
                    {
                        BCGameService.Api.ChangeWing(_selectedItem.ItemID, this.ChangeItem);
                    }
                    break;
                case EnumDynamicImageType.Frame:
                    if (!FrameActiveList.Contains(_selectedItem.ItemID))
                    {
                        BCGameService.Api.BuyFrame(_selectedItem.ItemID, this.BuyItem);
                    }
                    else
                    {
                        BCGameService.Api.ChangeFrame(_selectedItem.ItemID, this.ChangeItem);
                    }
                    break;
                case EnumDynamicImageType.Border:
                    if (!BorderActiveList.Contains(_selectedItem.ItemID))
                    {
                        BCGameService.Api.BuyBorder(_selectedItem.ItemID, this.BuyItem);
                    }
                    else
                    {
                        BCGameService.Api.ChangeBorder(_selectedItem.ItemID, this.ChangeItem);
                    }
                    break;

            }
        }

        /// <summary>
        /// Previews the equipped gun and sends a change-gun request for it; the response is not
        /// handled.
        /// </summary>
        public void ChangeGunAfterChangeGunGroup()
        {
            GunItemClick(ActiveGunIndex);
            BCGameService.Api.ChangeGun(ActiveGunIndex, (dataResponse) =>
            {
                
            });
        }

        /// <summary>
        /// Handles a buy response: a positive ec shows the error, and otherwise the bought item
        /// becomes both owned and equipped. The previous equipped row loses its in-use mark,
        /// ownership is recorded (guns and wings reset or add an entry with ExpValue 0 and show the
        /// unlock popup), the Active index moves to the bought ID and the model is updated.
        /// </summary>
        private void BuyItem(Dictionary<string, object> dataResponse)
        {
            var ec = Utils.Get<int>(dataResponse, "ec");
            if (ec > 0)
            {
                this.ShowErrorMessage(dataResponse);
            }
            else
            {
                switch (_selectedItem.ItemType)
                {
                    case EnumDynamicImageType.Gun:
                        if (ActiveGunIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveGunIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        if (GunActiveList.ContainsKey(_selectedItem.ItemID))
                        {
                            GunActiveList[_selectedItem.ItemID].ExpValue = 0;
                        }
                        else
                        {
                            GunActiveList.Add(_selectedItem.ItemID, new EquimentItem { Id = _selectedItem.ItemID, ExpValue = 0 });
                        }
                        BCViewHelper.Api.ShowEquipmentUnlockSuccess(_selectedItem.ItemID, EQUIPMENT_TYPE.GUN);
                        ActiveGunIndex = _selectedItem.ItemID;
                        break;
                    case EnumDynamicImageType.Wing:
                        if (ActiveWingIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveWingIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        if (WingActiveList.ContainsKey(_selectedItem.ItemID))
                        {
                            WingActiveList[_selectedItem.ItemID].ExpValue = 0;
                        }
                        else
                        {
                            WingActiveList.Add(_selectedItem.ItemID, new EquimentItem { Id = _selectedItem.ItemID, ExpValue = 0 });
                        }
                        BCViewHelper.Api.ShowEquipmentUnlockSuccess(_selectedItem.ItemID, EQUIPMENT_TYPE.WING);
                        ActiveWingIndex = _selectedItem.ItemID;
                        break;
                    case EnumDynamicImageType.Frame:
                        if (ActiveFrameIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveFrameIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        // Frames and borders are appended without a duplicate check; this path is
                        // reached only when the ID was absent from the list.
                        FrameActiveList.Add(_selectedItem.ItemID);
                        ActiveFrameIndex = _selectedItem.ItemID;
                        break;
                    case EnumDynamicImageType.Border:
                        if (ActiveBorderIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveBorderIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        BorderActiveList.Add(_selectedItem.ItemID);
                        ActiveBorderIndex = _selectedItem.ItemID;
                        break;
                }
                // Runs after the Active index changed so the model receives the new equipped ID.
                this.UpdatePlayerChangeSkinStat(_selectedItem.ItemType);

                PurchaseButton.interactable = false;
                // Updates the bought row in place so the reload draws it unlocked and in use, and
                // the disabled button keeps the now-equipped item from being bought again.
                var item = this.ItemList.Find(x => x.ItemID == _selectedItem.ItemID);
                item.IsLock = false;
                item.IsInUse = true;
                Scroller.ReloadData();
            }
        }
        /// <summary>
        /// Handles a change response the same way as BuyItem but without touching ownership: it
        /// clears the old in-use row, moves the Active index to the selected ID, writes the model
        /// and marks the new row in use.
        /// </summary>
        private void ChangeItem(Dictionary<string, object> dataResponse)
        {
            var ec = Utils.Get<int>(dataResponse, "ec");
            if (ec > 0)
            {
                this.ShowErrorMessage(dataResponse);
            }
            else
            {
                switch (_selectedItem.ItemType)
                {
                    case EnumDynamicImageType.Gun:
                        if (ActiveGunIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveGunIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        // Equipping a gun also equips the browsed group, so the group change is
                        // sent too; ActiveGunGroupIndex is set first so the model write below
                        // carries it.
                        ActiveGunGroupIndex = CurrentGunGroupIndex;
                        DebugX.Log(ActiveGunGroupIndex);
                        this.ChangeGunGroupWhileChangingGun();
                        ActiveGunIndex = _selectedItem.ItemID;
                        break;
                    case EnumDynamicImageType.Wing:
                        if (ActiveWingIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveWingIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        ActiveWingIndex = _selectedItem.ItemID;
                        break;
                    case EnumDynamicImageType.Frame:
                        if (ActiveFrameIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveFrameIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        ActiveFrameIndex = _selectedItem.ItemID;
                        break;
                    case EnumDynamicImageType.Border:
                        if (ActiveBorderIndex > 0)
                        {
                            var itemActive = this.ItemList.Find(x => x.ItemID == ActiveBorderIndex);
                            if (itemActive != null)
                            {
                                itemActive.IsInUse = false;
                            }
                        }
                        ActiveBorderIndex = _selectedItem.ItemID;
                        break;

                }
                this.UpdatePlayerChangeSkinStat(_selectedItem.ItemType);
                PurchaseButton.interactable = false;
                var item = this.ItemList.Find(x => x.ItemID == _selectedItem.ItemID);
                item.IsInUse = true;
                Scroller.ReloadData();
            }
        }
        /// <summary>
        /// Applies a bought gun group: the group becomes owned and equipped, the first gun in its
        /// list is granted or has its ExpValue reset, and the group's default gun becomes the
        /// equipped gun. The order matters: ActiveGunIndex is set before
        /// ChangeGunAfterChangeGunGroup sends it and before ShowGunGroup redraws the rows with the
        /// new ownership, and both the group and gun categories are then written to the model.
        /// </summary>
        public void BuyGunGroupSuccess()
        {
            GroupPurchaseButton.interactable = false;
            GroupPurchaseButton.transform.GetChild(0).GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_UNLOCK_GROUP");
            GunGroupActiveList.Add(CurrentGunGroupIndex);
            ActiveGunGroupIndex = CurrentGunGroupIndex;

            var gun = CurrentGunGroupItem.Guns[0];
            if (GunActiveList.ContainsKey(gun))
            {
                GunActiveList[gun].ExpValue = 0;
            }
            else
            {
                GunActiveList.Add(gun, new EquimentItem { Id = gun, ExpValue = 0 });
            }
            ActiveGunIndex = BCCache.Api.DataConfig.Skins.GetGunDefaultOfGunGroup(ActiveGunGroupIndex).ID;
            this.ChangeGunAfterChangeGunGroup();
            this.ShowGunGroup(ActiveGunGroupIndex);
            DemoBattleController.Api.ChangeSkillGroupIcon(ActiveGunIndex);
            this.UpdatePlayerChangeSkinStat(EnumDynamicImageType.GunGroup);
            this.UpdatePlayerChangeSkinStat(EnumDynamicImageType.Gun);
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_PURCHASE_ITEM_SUCCESS"));
        }

        /// <summary>
        /// Only clears the highlight; the _selectedItem reference stays, and callers set it
        /// afterwards.
        /// </summary>
        private void UnselectedItem()
        {
            if (_selectedItem != null)
            {
                _selectedItem.SelectItem(false);
            }
        }
        #endregion
        #region Show Message
        /// <summary>
        /// Joins the strings in the response's "loc_param" list with no separator, for example
        /// ["A","B"] gives "AB"; when the list is missing the message box shows an empty string.
        /// </summary>
        private void ShowErrorMessage(Dictionary<string, object> dataResponse)
        {
            var message = Utils.Get<List<object>>(dataResponse, "loc_param");
            var messages = new List<string>();

            if (message != null)
            {
                foreach (var item in message)
                {
                    messages.Add(item.ToString());
                }
            }

            string textMessage = string.Empty;
            foreach (var item in messages)
            {
                textMessage += item;
            }
            BCViewHelper.Api.ShowMessageBox(textMessage);
        }
        #endregion
        #region IDynamicScrollerDelegate
        public int GetCellCount(DynamicScroller scroller)
        {
            return this.ItemList.Count;
        }

        /// <summary>
        /// Every row has the same height, fixed when the view was enabled.
        /// </summary>
        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        /// <summary>
        /// Gets a recycled cell from the scroller, activates it because the prefab is inactive, and
        /// binds the row data. When nothing is selected, the first cell built is selected and its
        /// click handler runs. When a row marked IsSelected is bound to a cell other than the
        /// selected one, the selection moves to that cell. Callbacks are assigned rather than
        /// added, so a rebound cell keeps a single handler.
        /// </summary>
        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            var cell = scroller.GetCellView(PrefabItem, dataIndex) as ChangeSkinItem;
            if (cell != null)
            {
                cell.gameObject.SetActive(true);
                cell.InitSkinItem(this.ItemList[dataIndex]);

                if (_selectedItem == null)
                {
                    this.OnSkinItemClick(cell);
                }
                else if (_selectedItem != null && this.ItemList[dataIndex].IsSelected && _selectedItem.ItemID != cell.ItemID)
                {
                    _selectedItem.SelectItem(false);
                    this.OnSkinItemClick(cell);
                }
                cell.OnClickAction = this.OnSkinItemClick;
                cell.OnExpAction = this.OnExpAction;
            }
            return cell;
        }
        #endregion
    }
}

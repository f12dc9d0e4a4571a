/*
 * Drives the battle screen's UI: it shows the top, left and right panels for the current game
 * mode, and manages the player seats, the shared popups and the jackpot counter. Other code calls
 * its public methods to push server events into the view, such as players joining or leaving,
 * shots, gold and level changes, lock-fish and jackpot updates. The player seat objects in
 * UserInDeskList are indexed by station id. MySelf sets CurrentStationId, which picks the local
 * seat. ShowTopScene chooses which text fields the challenge and tournament update methods write
 * into, so InitBattle must run before those updates arrive. Update animates the jackpot counter
 * toward the last price given to UpdateJackpotPrice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Studio.BC
{
	/// <summary>
	/// Scene view for one battle table; most serialized references are optional and are
	/// null-checked before use, though some (Warning, TopScene_Jackpot, SkillGroupsView) are used
	/// directly.
	/// </summary>
	public class BCBattleView : BaseView
	{
        /// <summary>
        /// One seat component per station, indexed by station id; several methods check only that
        /// the id is below Count before indexing.
        /// </summary>
        public List<BCUserInDesk> UserInDeskList;
        /// <summary>
        /// Lock-fish indicator of the local player's gun; MySelf replaces it with the one found on
        /// the local seat, and UpdateBattleBoardSize passes its board scale to it.
        /// </summary>
        public BCLockFish LockFish;
        public Text2 IdleText2;
        public Transform FishContent;
        public Transform BulletContent;
        public Transform NetContent;
        public Transform EffectContent;
        public Transform TopPriorityContent;
        public Transform BattleBoard;
        public BCBattleBackground BackGround;
        public GameObject SettingPanelGo;
        public CanvasRenderer[] SettingPanelItems;
        public CanvasRenderer[] LobbyQuestItems;
        public CanvasRenderer[] TimeleftItems;
        public Button FishLockButton;
        public GameObject FullScreenButton;
        public LevelUpView LevelUpPopUpView;
        public List<ItemData> LevelUpRewards;
        
        [SerializeField]
        public GameObject TopScene;
        [SerializeField]
        public GameObject TopScene_Jackpot;
        [SerializeField]
        public GameObject TopScene_Challenge;
        [SerializeField]
        public GameObject TopScene_Tournament;
        [SerializeField]
        public GameObject LeftScene;
        [SerializeField]
        public GameObject LeftScene_Challenge;
        [SerializeField]
        public GameObject RightScene_Skill;
        [SerializeField]
        public TournamentLeaderBoard RightScene_LeaderBoard;
        [SerializeField]
        public Button UserQuestButton;
        [SerializeField]
        public Button TimeLeftChallengeButton;
        [SerializeField]
        public Button SettingButton;
        [SerializeField]
        public GameObject AgeWarningObject;
        [SerializeField]
        public Button ExitButton;
        [SerializeField]
        public Button OptionButton;
        [SerializeField]
        public Button HelpButton;
        [SerializeField]
        public Button ShoppingButton;
        [SerializeField]
        public RoomQuestController RoomQuest;
        [SerializeField]
        public WorldBossController WorldBoss;
        [SerializeField]
        public UserQuestController UserQuest;
        [SerializeField]
        public BCChangeWingView ChangeWing;
        
        [SerializeField]
        public Text ChallengeTotalPlayerText;
        [SerializeField]
        public Text ChallengeRankText;
        [SerializeField]
        public Text ChallengeBattleGoldText;
        [SerializeField]
        public ImageUIHelper ChallengeBattleGoldImage;
        
        [SerializeField]
        public TimeLeftController ChallengeTimeLeft;
        [SerializeField]
        public BCItemSkillView SkillGroupsView;
        [SerializeField]
        public Text TournamentClassText;
        [SerializeField]
        public Text TournamentRankText;
        [SerializeField]
        public Text TournamentBattleGoldText;
        [SerializeField]
        public Text JackpotGoldText;
        
        /// <summary>
        /// Station id of the local player, set by MySelf and used to find the local seat for
        /// lock-fish updates.
        /// </summary>
        public int CurrentStationId;

        public bool IsReadyLockFish;
        public bool IsFlipFish;
        /// <summary>
        /// These three point at either the challenge or the tournament text fields, depending on
        /// which top panel ShowTopScene last picked; they stay null until then.
        /// </summary>
        private Text _totalPlayerText;
        private Text _battleGoldText;
        private Text _rankText;
        public GameObject Warning;
        public Transform[] ScaleChangeTransform;
        /// <summary>
        /// Set by ShowJackpot and cleared by HideJackpot; UpdateJackpotPrice only swaps the jackpot
        /// panel in while this is true.
        /// </summary>
        private bool isActiveJackpot = false;
        /// <summary>
        /// Seconds left before the jackpot panel hides itself; it only counts down while that panel
        /// is active.
        /// </summary>
        private float _jackpotDuration;
        /// <summary>
        /// Direction of the jackpot counter animation, fixed when UpdateJackpotPrice sets a new
        /// target.
        /// </summary>
        private bool targetJackpotGoldIsHigher = false;
        private Int64 targetJackpotGold = 0;
        private Int64 currentJackpotGold = 0;
        /// <summary>
        /// Per-frame step of the jackpot counter, equal to 5% of the gap between the shown value
        /// and the target at the moment the target was set.
        /// </summary>
        private Int64 goldOffset = 0;

        private int _preWidth;
        private int _preHeight;
        
        public float BattleScaleWidth;
        public float BattleScaleHeight;

        /// <summary>
        /// Outside demo mode, and only while a battle controller exists, disabling the view
        /// releases the lock-fish and hides every seat; if no LockFish is assigned it returns
        /// before the seats are hidden.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (!BCConfig.Api.DemoGameState() && BCBattleController.Api != null)
            {
                if (LockFish == null)
                {
                    return;    
                }
                LockFish.UnLock();
                foreach (var item in this.UserInDeskList)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Every enable resets the flip flag and makes the canvas fully visible. Outside demo mode
        /// the setting panel flag is cleared and then toggled, so the panel always starts open: its
        /// items fade out and SettingPanelGo is hidden in battle states.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            this.IsFlipFish = false;
            this.CanvGroup.alpha = 1;
            if (!BCConfig.Api.DemoGameState())
            {
                this._isSettingPanelOpen = false;
                this.OnSettingPanelButtonClick();
            }
            this.SkillGroupsView.SetUpSkillGroupView();
            // Each listener is registered with the current game state's name as the extra argument
            // passed to BCUtils.AddClickListener.
            BCUtils.AddClickListener(UserQuestButton, BCConfig.Api.GameState.ToString(), OnQuestPanelButtonClick);
            BCUtils.AddClickListener(TimeLeftChallengeButton, BCConfig.Api.GameState.ToString(), OnTimeLeftPanelButtonClick);
            BCUtils.AddClickListener(SettingButton, BCConfig.Api.GameState.ToString(), OnSettingPanelButtonClick);
            BCUtils.AddClickListener(ExitButton, BCConfig.Api.GameState.ToString(), OnExitButtonClick);
            BCUtils.AddClickListener(OptionButton, BCConfig.Api.GameState.ToString(), OnSettingButtonClick);
            BCUtils.AddClickListener(HelpButton, BCConfig.Api.GameState.ToString(), OnHelpButtonClick);
            BCUtils.AddClickListener(ShoppingButton, BCConfig.Api.GameState.ToString(), OnShopButtonClick);

            ShowAllOtherObjects();
        }

        /// <summary>
        /// Only the jackpot counter is animated here, and only while its panel is active in the
        /// hierarchy.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            //Jackpot
            if (TopScene_Jackpot != null && TopScene_Jackpot.activeInHierarchy)
            {
                // Countdown started by ShowJackpot; once it reaches zero HideJackpot swaps the
                // normal top panel back in. The rest of this frame's animation still runs, but
                // UpdateJackpotPriceText skips the text once the panel is inactive.
                _jackpotDuration -= Time.deltaTime;
                if (_jackpotDuration <= 0)
                {
                    HideJackpot();
                }

                // Steps by goldOffset toward the target. Example: shown 1000, target 3000 gives an
                // offset of 100, so the counter reaches 3000 after 20 frames. If a step passes the
                // target, neither comparison matches on the next frame and the else branch snaps
                // the value onto the target.
                if (currentJackpotGold < targetJackpotGold && targetJackpotGoldIsHigher)
                    currentJackpotGold += goldOffset;
                else if (currentJackpotGold > targetJackpotGold && targetJackpotGoldIsHigher == false)
                    currentJackpotGold -= goldOffset;
                else
                {
                    currentJackpotGold = targetJackpotGold;
                }
                
                UpdateJackpotPriceText(currentJackpotGold);
            }
        }

        /// <summary>
        /// Call this once battle data is available: it picks the three side panels from
        /// GameBattleData and binds the text fields used by the challenge and tournament update
        /// methods.
        /// </summary>
        public void InitBattle()
        {
            this.ShowTopScene(BCConfig.Api.GameBattleData.TopScreenId);
            this.ShowLeftScene(BCConfig.Api.GameBattleData.LeftScreenId);
            this.ShowRightScene(BCConfig.Api.GameBattleData.RightScreenId);

            // Warning is shown only when the IsReview config flag is set and hidden otherwise.
            if (BCConfig.Api.IsReview)
            {
                Warning.gameObject.SetActive(true);
            }
            else
            {
                Warning.gameObject.SetActive(false);
            }
        }

        private void HideAllTopAndLeftScene()
        {
            if (TopScene != null)
            {
                TopScene.SetActive(false);
            }
            if (LeftScene != null)
            {
                LeftScene.SetActive(false);
            }
            if (TopScene_Challenge != null)
            {
                TopScene_Challenge.SetActive(false);
            }
            if (LeftScene_Challenge != null)
            {
                LeftScene_Challenge.SetActive(false);
            }
            if (TopScene_Tournament != null)
            {
                TopScene_Tournament.SetActive(false);
            }
        }
        /// <summary>
        /// Hiding every top variant first ensures that ShowTopScene leaves at most one of them
        /// active.
        /// </summary>
        private void HideAllTopScene()
        {
            if (TopScene_Tournament != null)
            {
                TopScene_Tournament.SetActive(false);
            }
            if (TopScene_Challenge != null)
            {
                TopScene_Challenge.SetActive(false);
            }
            if (TopScene != null)
            {
                TopScene.SetActive(false);
            }
        }
        private void HideAllLeftScene()
        {
            if (LeftScene != null)
            {
                LeftScene.SetActive(false);
            }
            if (LeftScene_Challenge != null)
            {
                LeftScene_Challenge.SetActive(false);
            }
        }
        private void HideAllRightScene()
        {
            if (RightScene_Skill != null)
            {
                RightScene_Skill.SetActive(false);
            }
            if (RightScene_LeaderBoard != null)
            {
                RightScene_LeaderBoard.gameObject.SetActive(false);
            }
        }
        private void HideAllOtherObjects()
        {
            if (AgeWarningObject != null)
            {
                AgeWarningObject.SetActive(false);
            }
            if (SettingButton != null)
            {
                SettingButton.gameObject.SetActive(false);
            }
        }
        private void ShowAllOtherObjects()
        {
            if (AgeWarningObject != null)
            {
                AgeWarningObject.SetActive(true);
            }
            if (SettingButton != null)
            {
                SettingButton.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Hides every panel, the age warning, the setting button and all seats; OnEnable shows
        /// only the age warning and the setting button again, and the side panels come back through
        /// InitBattle.
        /// </summary>
        public void HideAllUI()
        {
            this.HideAllTopScene();
            this.HideAllLeftScene();
            this.HideAllRightScene();
            this.HideAllOtherObjects();
            
            foreach (BCUserInDesk bc in UserInDeskList)
            {
                bc.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Activates the top panel for the given state and binds the text fields that the Challenge
        /// region methods write into. CHALLENGE and PK share the challenge panel and differ only in
        /// the gold icon sprite. TOURNAMENT does not rebind _totalPlayerText, so
        /// ChangeChallengeTotalPlayer keeps using whatever was bound before. Any other state leaves
        /// every top panel hidden.
        /// </summary>
        private void ShowTopScene(GAME_STATE sceneID)
        {
            this.HideAllTopScene();
            switch (sceneID)
            {
                case GAME_STATE.BATTLE:
                    if (TopScene != null)
                    {
                        TopScene.SetActive(true);
                    }
                    break;
                case GAME_STATE.CHALLENGE:
                    if (TopScene_Challenge != null)
                    {
                        TopScene_Challenge.SetActive(true);
                    }
                    _totalPlayerText = ChallengeTotalPlayerText;
                    _battleGoldText = ChallengeBattleGoldText;
                    ChallengeBattleGoldImage.SetSprite("h_icon_13");
                    _rankText = ChallengeRankText;
                    break;
                case GAME_STATE.TOURNAMENT:
                    if (TopScene_Tournament != null)
                    {
                        TopScene_Tournament.SetActive(true);
                    }
                    _battleGoldText = TournamentBattleGoldText;
                    _rankText = TournamentRankText;
                    break;
                case GAME_STATE.PK:
                    if (TopScene_Challenge != null)
                    {
                        TopScene_Challenge.SetActive(true);
                    }
                    _totalPlayerText = ChallengeTotalPlayerText;
                    _battleGoldText = ChallengeBattleGoldText;
                    _rankText = ChallengeRankText;
                    ChallengeBattleGoldImage.SetSprite("h_pk");
                    break;
            }
        }
        /// <summary>
        /// BATTLE uses the plain left panel; CHALLENGE, TOURNAMENT and PK all share the challenge
        /// left panel, and other states show none.
        /// </summary>
        private void ShowLeftScene(GAME_STATE sceneID)
        {
            this.HideAllLeftScene();
            switch (sceneID)
            {
                case GAME_STATE.BATTLE:
                    if (LeftScene != null)
                    {
                        LeftScene.SetActive(true);
                    }
                    break;
                case GAME_STATE.CHALLENGE:
                    if (LeftScene_Challenge != null)
                    {
                        LeftScene_Challenge.SetActive(true);
                    }
                    break;
                case GAME_STATE.TOURNAMENT:
                    if (LeftScene_Challenge != null)
                    {
                        LeftScene_Challenge.SetActive(true);
                    }
                    break;
                case GAME_STATE.PK:
                    if (LeftScene_Challenge != null)
                    {
                        LeftScene_Challenge.SetActive(true);
                    }
                    break;
            }
        }
        /// <summary>
        /// The sceneID argument is not used; the two flags in GameBattleData decide which
        /// right-hand panels appear, and both can show at once.
        /// </summary>
        public void ShowRightScene(GAME_STATE sceneID)
        {
            this.HideAllRightScene();
            if (RightScene_Skill != null && BCConfig.Api.GameBattleData.isShowSkills)
            {
                RightScene_Skill.SetActive(true);
            }
            if (RightScene_LeaderBoard != null && BCConfig.Api.GameBattleData.isShowRightSceneLeaderBoard)
            {
                RightScene_LeaderBoard.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Sets up the local player's seat. The lock flags are reset first. Then, if the station id
        /// has a seat, skills are bound to it, the seat is marked local (Init with true) and its
        /// gun's LockFish becomes the view's. The board is resized only after LockFish is assigned,
        /// so the new indicator receives the scale. The loading screen is closed and preload
        /// completion is signalled even when the id is out of range.
        /// </summary>
        public void MySelf(UserInDeskInfo userInfo)
        {
            this.CurrentStationId = userInfo.StationId;
            this.LockFishState(false, false);
            if (this.CurrentStationId < UserInDeskList.Count)
            {
                SkillController.Api.SetUp(this.CurrentStationId, this);
                UserInDeskList[this.CurrentStationId].gameObject.SetActive(true);
                UserInDeskList[this.CurrentStationId].Init(userInfo, true);
                LockFish = UserInDeskList[this.CurrentStationId].Gun.LockFish;

                this.UpdateBattleBoardSize();
            }
            BCViewHelper.Api.HideLoading();
            this.OnPreloadComplete();
        }
        /// <summary>
        /// Shows and fills a remote player's seat (Init with false); stationId must be a valid
        /// index into UserInDeskList.
        /// </summary>
        public void UserCome(UserInDeskInfo userInfo)
        {
            this.UserInDeskList[userInfo.StationId].gameObject.SetActive(true);
            this.UserInDeskList[userInfo.StationId].Init(userInfo, false);
        }
        public void UserLeft(int stationId)
        {
            this.UserInDeskList[stationId].gameObject.SetActive(false);
        }
        public void UserShot(int stationId, float angle)
        {
            if (stationId < UserInDeskList.Count)
            {
                UserInDeskList[stationId].GunShot(angle);
            }
        }
        
         /// <summary>
         /// Applies the gun kind, multiple and gold carried with the shot to the seat before
         /// firing.
         /// </summary>
         public void UserShot(int stationId, float angle, int bulletMultiple,int gunKindID, Int64 gold)
        {
            if (stationId < UserInDeskList.Count)
            {
                UserInDeskList[stationId].UpdateGunKindID(stationId, bulletMultiple, gunKindID);
                UserInDeskList[stationId].UpdateGunMultiple(bulletMultiple);
                UserInDeskList[stationId].UpdateGold(gold);
                UserInDeskList[stationId].GunShot(angle);
            }
        }
         
         public void UserUpdateGunShot(int stationId, float angle)
        {
            if (stationId < UserInDeskList.Count)
            {
                UserInDeskList[stationId].GunShot(angle);
            }
        }

         public void UserUpdateGunSkill(int stationId, int skillId)
        {
            if (stationId < UserInDeskList.Count)
            {
                UserInDeskList[stationId].UpdateGunSkill(skillId);
            }
        }
        
        /// <summary>
        /// Moves the local seat's lock indicator and turns its gun to the given angle; the seat
        /// comes from CurrentStationId, so MySelf must have run.
        /// </summary>
        public void UpdateLockFish(Vector3 bulletPos, Vector3 fishPos, float angle)
        {
            UserInDeskList[CurrentStationId].Gun.LockFish.Lock(bulletPos, fishPos, angle);
            UserInDeskList[CurrentStationId].Gun.Rotation(angle);
        }

        /// <summary>
        /// In TOURNAMENT, BATTLE and CHALLENGE the local seat (taken from the controller's own
        /// info) drops its lock and auto-fire is turned off; in PK and other states nothing
        /// happens.
        /// </summary>
        public void UpdateUnLockFish()
        {
            switch (BCConfig.Api.GameState)
            {
                case GAME_STATE.TOURNAMENT:
                case GAME_STATE.BATTLE:
                case GAME_STATE.CHALLENGE:
                    UserInDeskList[BCBattleController.Api.MySelfInfo.StationId].Gun.LockFish.UnLock();
                    if (BCBattleController.Api != null)
                    {
                        BCBattleController.Api.IsAutoFire = false;
                    }
                    break;
            }
        }

        public void UserUpdateGold(int stationId, Int64 gold)
        {
            if (stationId < UserInDeskList.Count)
            {
                UserInDeskList[stationId].UpdateGold(gold);
            }
        }
        /// <summary>
        /// Only a positive reward is shown, together with the new total; with a zero or negative
        /// reward the seat's gold is not touched at all.
        /// </summary>
        public void UserUpdateGoldCatchFish(int stationId, Int64 goldReward, Int64 gold)
        {
            if (stationId < UserInDeskList.Count)
            {
                if (goldReward > 0)
                {
                    UserInDeskList[stationId].UpdateGoldCatch(goldReward, gold);
                }
            }
        }

        /// <summary>
        /// Opens the level-up popup asynchronously; the callback keeps a reference to the popup and
        /// passes it the rewards gathered so far by UserLevelUpAddItem.
        /// </summary>
        public void UserUpdateLevel(int stationId, int level)
        {
            BCViewHelper.Api.Popup.Show("LevelUpView", levelupGo =>
            {
                levelupGo.SetActive(true);
                this.LevelUpPopUpView = levelupGo.GetComponent<LevelUpView>();
                this.LevelUpPopUpView.BattleView = this;
                BCSound.Api.PlaySound("wheel_win");
                this.LevelUpPopUpView.InitLevel(level, this.LevelUpRewards);
            });
        }
        
        /// <summary>
        /// Merges the rewards of each suite id into LevelUpRewards, treating entries with the same
        /// ShopId and ItemType as one. For example, two suites that each give 3 of the same shop
        /// item leave one entry with quantity 6. The list is never cleared here, so rewards build
        /// up across calls.
        /// </summary>
        public void UserLevelUpAddItem(List<int> suiteCommonIDs)
        {
            if (this.LevelUpRewards == null)
            {
                this.LevelUpRewards = new List<ItemData>();
            }
            foreach(int id in suiteCommonIDs)
            {
                List<ItemData> datas = BCCache.Api.DataConfig.GetSuiteCommonRewards(id);
                foreach (ItemData itemData in datas)
                {
                    ItemData itemdataOld = this.LevelUpRewards.Find(x =>
                    {
                        return x.ShopId == itemData.ShopId && x.ItemType == itemData.ItemType;
                    });
                    if (itemdataOld != null)
                    {
                        itemdataOld.Quantity += itemData.Quantity;
                    }
                    else
                    {
                        this.LevelUpRewards.Add(itemData);
                    }
                }
            }

            // If no popup has been opened yet, one is opened at the controller's current level;
            // otherwise the open popup receives the whole merged list again.
            if (this.LevelUpPopUpView == null)
            {
                BCViewHelper.Api.Popup.Show("LevelUpView", levelupGo =>
                {
                    int level = BCBattleController.Api.MyselfLevel;
                    this.LevelUpPopUpView = levelupGo.GetComponent<LevelUpView>();
                    this.LevelUpPopUpView.BattleView = this;
                    BCSound.Api.PlaySound("wheel_win");
                    this.LevelUpPopUpView.InitLevel(level, this.LevelUpRewards);
                });
            }
            else
            {
                this.LevelUpPopUpView.AddGiftItemData(this.LevelUpRewards);
            }
        }

        /// <summary>
        /// Linear scan over the seats; the first seat whose user id matches wins, and -1 means no
        /// seat holds that user.
        /// </summary>
        public int GetStationIDBaseOnUserID(int userID)
        {
            foreach (BCUserInDesk bc in UserInDeskList)
            {
                if (bc.UserInfo.UserId == userID)
                {
                    return bc.UserInfo.StationId;
                }
            }
            return -1;
        }

        /// <summary>
        /// The position getters return Vector3.zero for ids at or past the seat count rather than
        /// throwing.
        /// </summary>
        public Vector3 GetGunPosition(int stationId)
        {
            if (stationId < UserInDeskList.Count)
            {
                return UserInDeskList[stationId].Gun.GetGunPosition();
            }
            return Vector3.zero;
        }

        public Vector3 GetPlayerAvatarPosition(int stationId)
        {
            if (stationId < UserInDeskList.Count)
            {
                return UserInDeskList[stationId].AvatarImage.gameObject.transform.position;
            }
            return Vector3.zero;
        }

        public Vector3 GetBulletPosition(int stationId)
        {
            if (stationId < UserInDeskList.Count)
            {
                return UserInDeskList[stationId].Gun.BulletPos();
            }
            return Vector3.zero;
        }

        /// <summary>
        /// These two lookups index the seat directly, so the id must be valid.
        /// </summary>
        public BulletMultipleInfo GetBulletMultipleFromStationID(int stationId)
        {
            return UserInDeskList[stationId].CurrentBulletMultiple;
        }
        
        public GunKindInfo GetGunKindFromStationID(int stationId)
        {
            return UserInDeskList[stationId].CurrentGunKindInfo;
        }

        #region Battle Board
        /// <summary>
        /// Hides every seat that is currently active; seat data is left as is until the next Init.
        /// </summary>
        public void ResetBattleBoard()
        {
            foreach (BCUserInDesk userDesk in UserInDeskList)
            {
                if (userDesk.gameObject.activeInHierarchy)
                {
                    userDesk.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fits the battle board to the screen. The 1.6 design ratio splits screens into wide ones
        /// (isTopOrDown) and narrow ones: 1920x1080 gives 1.78 and counts as wide, while 1024x768
        /// gives 1.33 and does not. The computed scale is passed on to the lock indicator at the
        /// end.
        /// </summary>
        private void UpdateBattleBoardSize()
        {
            float designAspectRatio = 1.6f;
            float currentWidthScreen = (float) Screen.width / Screen.height;
            bool isTopOrDown = currentWidthScreen >= designAspectRatio;
            Vector2 mainSize = BCViewHelper.Api.GetMainSize();
            float mainWidth = mainSize.x;
            float scale;
            // In fixed-size mode only one axis of the board is stretched, by the ratio of the main
            // width to ScreenSize.MaxWidth. When that ratio is above 1, a wide screen stretches X
            // and a narrow one stretches Y.
            if (!BCConfig.Api.DemoGameState() && BCConfig.Api.isFixScreenSize)
            {
                scale = mainWidth/ ScreenSize.MaxWidth;
                if (scale > 1)
                {
                    if (isTopOrDown)
                    {
                        BattleBoard.localScale = new Vector3(scale, 1, 1);
                    }
                    else
                    {
                        BattleBoard.localScale = new Vector3(1, scale, 1);
                    }
                    // Each active listed transform gets the reciprocal scale on the stretched
                    // axis, and its rect size on that axis is multiplied by the scale. Example:
                    // with scale 1.25 on X, a 100-wide rect gets localScale.x 0.8 and sizeDelta
                    // width 125. Inactive or null entries are skipped.
                    foreach (var tr in ScaleChangeTransform)
                    {
                        if (tr == null || !tr.gameObject.activeInHierarchy) continue;
                        var rect = tr.GetComponent<RectTransform>();
                        if (isTopOrDown)
                        {
                            tr.localScale = new Vector3(1f/scale, 1, 1);
                            float width = rect.rect.width * scale;
                            rect.sizeDelta = new Vector2(width, rect.rect.height);
                        }
                        else
                        {
                            tr.localScale = new Vector3(1, 1f/scale, 1);
                            float height = rect.rect.height * scale;
                            rect.sizeDelta = new Vector2(rect.rect.width, height);
                        }
                    }
                }   
                else
                {
                    // When the ratio is 1 or below, the axes are swapped: a wide screen scales Y
                    // and a narrow one scales X. The listed transforms are adjusted on the
                    // matching axis below.
                    if (isTopOrDown)
                    {
                        BattleBoard.localScale = new Vector3(1, scale, 1);
                    }
                    else
                    {
                        BattleBoard.localScale = new Vector3(scale, 1, 1);
                    }
                    foreach (var tr in ScaleChangeTransform)
                    {
                        if (tr == null || !tr.gameObject.activeInHierarchy) continue;
                        var rect = tr.GetComponent<RectTransform>();
                        if (!isTopOrDown)
                        {
                            tr.localScale = new Vector3(1f/scale, 1, 1);
                            float width = rect.rect.width * scale;
                            rect.sizeDelta = new Vector2(width, rect.rect.height);
                        }
                        else
                        {
                            tr.localScale = new Vector3(1, 1f/scale, 1);
                            float height = rect.rect.height * scale;
                            rect.sizeDelta = new Vector2(rect.rect.width, height);
                        }
                    }
                }
            }
            else
            {
                // Otherwise the scale is uniform: 1 on wide screens, and on narrower ones the main
                // width divided by ScreenSize.MaxWidth.
                scale = isTopOrDown ? 1 : mainWidth/ScreenSize.MaxWidth;
                BattleBoard.localScale = new Vector3(scale, scale, 1);
            }

            if (LockFish != null)
            {
                LockFish.SetBoardScale(scale);
            }
        }
        #endregion 

        #region Challenge
        /// <summary>
        /// These writers use the fields bound by ShowTopScene, so the matching top panel must have
        /// been chosen first; _totalPlayerText is bound only in CHALLENGE and PK.
        /// </summary>
        public void ChangeChallengeTotalPlayer(int totalplayer)
        {
            this._totalPlayerText.text = totalplayer.ToString();
        }
        public void ChangeChallengeRank(int rank)
        {
            this._rankText.text = rank.ToString();
        }
        public void ChangeTournamentClassText(string str)
        {
            this.TournamentClassText.text = str;
        }
        public void ChangeChallengeBattlePoint(long battleGold)
        {
            // Gold is shown in the shared money format, the same one the jackpot counter uses.
            this._battleGoldText.text = Utils.ToMoneyFormat(battleGold);
        }
        public void InitChallengeTimeLeft(long secondsleft)
        {
            this.ChallengeTimeLeft.InitTimeLeft(secondsleft);
        }
        #endregion

        #region Skill

        public void ResetEffectSkills(List<float> cooldownTimes)
        {
        }
        #endregion
        
        #region LockFish
        private bool _isCheckLockFish;
        private bool _isLock;
        
        /// <summary>
        /// Nullable arguments let a caller set one flag and leave the other alone; a null argument
        /// keeps that flag's current value.
        /// </summary>
        public void LockFishState(bool? isCheck = null, bool? lockFish = null)
        {
            if (isCheck != null)
            {
                this._isCheckLockFish = isCheck.Value;
            }
            if (lockFish != null)
            {
                this._isLock = lockFish.Value;
            }
        }

        /// <summary>
        /// Starts the lock-fish skill (id 104): the button is marked selected and disabled, and a
        /// cooldown runs for the skill's AffectDuration from the cached config. When the cooldown
        /// ends the button comes back, the skill hint is turned off and the lock is removed through
        /// RemoveLockFish.
        /// </summary>
        public void OnLockFishStart()
        {
            this.LockFishContinue();
            this.SkillGroupsView.SkillSelected(EnumIngameSkillType.EFFECT_SKILL, 104);
            this.SkillGroupsView.DeactiveSkillButton(EnumIngameSkillType.EFFECT_SKILL, 104);
            this.SkillGroupsView.SetCoolDownSkill(EnumIngameSkillType.EFFECT_SKILL, 104, BCCache.Api.DataConfig.SkillInfos[104].AffectDuration, () =>
            {
                this.SkillGroupsView.SkillUnSelected(EnumIngameSkillType.EFFECT_SKILL, 104);
                this.SkillGroupsView.ActiveSkillButton(EnumIngameSkillType.EFFECT_SKILL, 104);
                SkillController.Api.DisableSkillHint();
                this.RemoveLockFish();
            });
        }

        /// <summary>
        /// Switches lock checking on and reports it to the controller.
        /// </summary>
        public void LockFishContinue()
        {
            _isCheckLockFish = true;
            BCBattleController.Api.CheckLockFish(_isCheckLockFish);
            this.LockFishState();
            if (!_isCheckLockFish) this.UpdateUnLockFish();
        }

        /// <summary>
        /// Asks the skill view about the cooldown of the same skill id 104 that OnLockFishStart
        /// starts.
        /// </summary>
        public float CheckLockFishCoolDown()
        {
            return this.SkillGroupsView.CheckSkillCoolDown(EnumIngameSkillType.EFFECT_SKILL, 104);
        }
        
        /// <summary>
        /// Ends lock mode: the controller stops checking locks, and UpdateUnLockFish clears the
        /// local gun's indicator and auto-fire in the states it handles.
        /// </summary>
        public void RemoveLockFish()
        {
            _isCheckLockFish = false;
            BCBattleController.Api.CheckLockFish(_isCheckLockFish);
            this.LockFishState();
            this.UpdateUnLockFish();
        }
        #endregion

        #region FlipFish
        /// <summary>
        /// Toggles the flip flag and passes the new value to the controller; OnEnable resets the
        /// flag to false.
        /// </summary>
        public void FlipFish()
        {
            IsFlipFish = !IsFlipFish;
            BCBattleController.Api.FlipAllFishManager(IsFlipFish);
        }
        #endregion

        #region SettingPanel
        private bool _isSettingPanelOpen;
        /// <summary>
        /// Opening fades the listed items from alpha 1 to 0 over 0.5 s, and closing fades them
        /// back. A call with the current state returns early, with no tween and no sound.
        /// </summary>
        public void SetSettingPanelState(bool isOpen)
        {
            if (this._isSettingPanelOpen == isOpen) return;
            
            this._isSettingPanelOpen = isOpen;
            int from = isOpen ? 1 : 0;
            int to = isOpen ? 0 : 1;

            LeanTween.value(base.gameObject, (v) =>
            {
                float alphaValue = v;
                foreach (var item in this.SettingPanelItems)
                {
                    item.SetAlpha(alphaValue);
                }
            }, from, to, 0.5f);
            BCSound.Api.PlaySound("button3");
            // In battle states the SettingPanelGo object is active only while the panel is closed.
            if (BCConfig.Api.AllBattleGameState() && this.SettingPanelGo != null)
            {
                this.SettingPanelGo.SetActive(!isOpen);
            }
        }

        public void OnSettingPanelButtonClick()
        {
            this.SetSettingPanelState(!_isSettingPanelOpen);
        }
        #endregion

        #region Lobby Quest
        private bool _isQuestPanelOpen;
        /// <summary>
        /// Opening fades items 0 to 4 out while items from index 6 upward fade in by the inverse
        /// amount; index 5 is never touched, and the array needs at least 7 entries. Items 4 and 6
        /// are shown only when the user quest is complete, on the closed and open side
        /// respectively.
        /// </summary>
        public void SetQuestPanelState(bool isOpen)
        {
            if (this._isQuestPanelOpen == isOpen) return;

            this._isQuestPanelOpen = isOpen;
            float from = isOpen ? 1 : 0;
            float to = isOpen ? 0 : 1;

            LeanTween.value(base.gameObject, (v) =>
            {
                float alphaValue = v;
                for (int i = 0; i < LobbyQuestItems.Length; i++)
                {
                    if (i < 5)
                    {
                        LobbyQuestItems[i].SetAlpha(alphaValue);
                    }
                    else if(i != 5)
                    {
                        LobbyQuestItems[i].SetAlpha(1f - alphaValue);
                    }
                }
            }, from, to, 0.5f);

            this.LobbyQuestItems[0].gameObject.SetActive(!isOpen);
            this.LobbyQuestItems[3].gameObject.SetActive(!isOpen);
            this.LobbyQuestItems[4].gameObject.SetActive(!isOpen && this.UserQuest.IsQuestComplete);
            this.LobbyQuestItems[6].gameObject.SetActive(isOpen && this.UserQuest.IsQuestComplete);
        }

        /// <summary>
        /// The button only forwards to the quest controller; SetQuestPanelState is called from
        /// elsewhere.
        /// </summary>
        public void OnQuestPanelButtonClick()
        {
            this.UserQuest.UserQuestButtonClick();
        }
        #endregion

        #region Other Button
        
        /// <summary>
        /// The click sound plays as soon as the confirm box opens. Quitting happens only on
        /// confirm, through the QuitBattle callback in the battle data; without that callback an
        /// error message is shown instead.
        /// </summary>
        public void OnExitButtonClick()
        {
            BCViewHelper.Api.ShowConfirmBox(LanguageManager.api.GetKey("ID_GUI_QUIT_CONFIRM"), () =>
            {
                if(BCConfig.Api.GameBattleData.QuitBattle != null)
                {
                    BCConfig.Api.GameBattleData.QuitBattle(null);
                }
                else
                {
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"), null, null);
                }
            });
            BCSound.Api.PlaySound("button3");
        }
        public void OnSettingButtonClick()
        {
            BCViewHelper.Api.Popup.Show("SettingView");
            BCSound.Api.PlaySound("button3");
        }
        public void OnHelpButtonClick()
        {
            BCViewHelper.Api.PopupNotify.Show("FishWikiView");
            BCSound.Api.PlaySound("button3");
        }
        public void OnShopButtonClick()
        {
            BCViewHelper.Api.Popup.Show("ShopView");
            BCSound.Api.PlaySound("button3");
        }
        #endregion

        #region Timeleft Panel
        private bool _isTimeLeftPanelOpen;
        /// <summary>
        /// Same toggle-and-fade pattern as the setting panel: opening fades the time-left items
        /// from 1 to 0 over 0.5 s, and a repeated state is ignored.
        /// </summary>
        public void SetTimePanelState(bool isOpen)
        {
            if (this._isTimeLeftPanelOpen == isOpen) return;

            this._isTimeLeftPanelOpen = isOpen;
            float from = isOpen ? 1 : 0;
            float to = isOpen ? 0 : 1;

            LeanTween.value(base.gameObject, (v) =>
            {
                float alphaValue = v;
                foreach (var item in this.TimeleftItems)
                {
                    item.SetAlpha(alphaValue);
                }
            }, from, to, 0.5f);
        }
        public void OnTimeLeftPanelButtonClick()
        {
            this.SetTimePanelState(!this._isTimeLeftPanelOpen);
        }
        #endregion

        /// <summary>
        /// Opens the wing popup asynchronously and keeps its component, so ChangeActiveWing can
        /// reach it later.
        /// </summary>
        public void ShowChangeWingView()
        {
            BCViewHelper.Api.Popup.Show("ChangeWingView", new Action<GameObject>(go =>
            {
                BCChangeWingView view = go.GetComponent<BCChangeWingView>();
                ChangeWing = view;
            }));
        }
        /// <summary>
        /// Does nothing until the wing view has been opened and stored.
        /// </summary>
        public void ChangeActiveWing(int wingID)
        {
            if (ChangeWing != null)
            {
                ChangeWing.ChangeActiveWing(wingID);
            }
        }
        public void SetActiveEnergySkill(int stationID, bool isActive)
        {
            UserInDeskList[stationID].SetActiveEnergySkill(isActive);
        }

        public void SetSkillQuantity(EnumIngameSkillType skilltype, int skillID, int quantity, int shopId = 0)
        {
            SkillGroupsView.SetQuantitySkill(skilltype, skillID, quantity, shopId);
        }

        /// <summary>
        /// Only arms the jackpot; the panel itself appears on the next UpdateJackpotPrice call.
        /// </summary>
        public void ShowJackpot(float jackpotDuration)
        {
            _jackpotDuration = jackpotDuration;
            isActiveJackpot = true;
        }

        /// <summary>
        /// Sets a new counter target and a step of 5% of the remaining gap, computed through a
        /// float. For example, going from 1000 to 3000 gives a step of 100. In battle state, an
        /// armed jackpot whose panel is hidden replaces the normal top panel here.
        /// </summary>
        public void UpdateJackpotPrice(long price)
        {
            targetJackpotGold = price;
            goldOffset = (Int64)(Mathf.Abs(targetJackpotGold - currentJackpotGold) * 0.05f);
            if (targetJackpotGold > currentJackpotGold)
                targetJackpotGoldIsHigher = true;
            else
                targetJackpotGoldIsHigher = false;

            if (BCConfig.Api.BattleGameState() && isActiveJackpot && !TopScene_Jackpot.activeInHierarchy)
            {
                TopScene.SetActive(false);
                TopScene_Jackpot.SetActive(true);
            }
        }

        /// <summary>
        /// Writes the text only while the jackpot panel is active.
        /// </summary>
        private void UpdateJackpotPriceText(long price)
        {
            if (TopScene_Jackpot.activeInHierarchy)
            {
                JackpotGoldText.text = Utils.ToMoneyFormat(price);
            }
        }

        /// <summary>
        /// Disarms the jackpot; in battle state it also swaps the normal top panel back in, and in
        /// other states the panel is left as it is.
        /// </summary>
        public void HideJackpot()
        {
            isActiveJackpot = false;
            if (BCConfig.Api.BattleGameState())
            {
                TopScene_Jackpot.SetActive(false);
                TopScene.SetActive(true);
            }
        }
    }
}

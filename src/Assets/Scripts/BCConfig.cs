/*
 * Holds client-wide settings and per-session tuning in one shared instance that Api creates
 * lazily. Most members are plain public fields for server addresses, feature flags, timings and
 * battle constants. Gun modifiers are tracked per source in two dictionaries. Adding or removing a
 * source changes a running total and then recomputes the bullet delay or the bounce count, each
 * kept within a fixed range. The state checks read GameState or LobbyState, and
 * BattleData.SetUpBattleData reads GameState to bind each battle action and UI flag to the
 * controller for the current mode, so GameState must be set first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Studio.BC
{
    public class BCConfig
    {
        public EnumConfigType ServiceConfig;
        public string ServiceConfigURL;

        public string ServiceConfigURL_Release; //point to store url 

        /// <summary>
        /// Read by the state checks below and by BattleData.SetUpBattleData; assign it before
        /// calling SetUpBattleData.
        /// </summary>
        public GAME_STATE GameState;
        
        /// <summary>
        /// Stays null until GameBattleData is first read, which creates it.
        /// </summary>
        private BattleData _gameBattleData;
		public bool IsDebug;	//Flag true if debug mode

        /// <summary>
        /// Flag to encrypt HTTP request
        /// </summary>
        public bool isEncryptWebMessage;
        public ServiceConfigData ServiceConfigData;
        public bool IsBuildServerQC;
        public bool HasStreamingAsset;
        public bool IsShowSignUp;
        public bool IsShowIap;
        public bool IsShowLoginFacebook;
        public bool IsShowQuickPlay;
        public bool IsReview;
        public bool IsPreloadPrefabs;
        public bool IsShowGemIAP;
        public bool IsShowGoldIAP;
        public bool isShowWebIap;
        public bool isFixScreenSize;
        public int AdCountDown;
        public int TotalAdViewToday;
        public long GoldAddViewAd;
        public int CurrencyViewAd;
        public long MaxGoldAds;
        public float M_LoadingTimeout = 30;
		public String M_Language = "vn";
		public String M_VersionCode = "1.0";
		public String M_gameOS = "android";
		public String M_gameVersion = "999";//First build
		public int RequestTimeOut = 10;		//In seconds
		public int RequestTimeOutGame = 100;
		public bool IsAutoLogin = true;
		public string WebUrl = "http://game.example:8531/Service/Services.aspx";
        public string FBUploadURL = "http://game.example:8010/Upload.aspx";

		public bool M_ShowFps = true;
		public string WebGLStreamingAssetUrl = "http://game.example:8019/GameClient/WebGL/StreamingAssets";

        public float M_ScalePath = 110f;
		public int M_BattleIdleTime = 60;
		public int M_BattleIdleTimeWarning = 15;
		public float M_MedalEffectTime = 3;
		public float M_DelayUserTaskButtonClick = 0.35f;

		public string[] FBPermissions = new string[] { "public_profile", "email", "user_friends" };
        public string MGName = "0-AssetBundles/Resources/";
		public string PMName = "pm";
        public int MaxBuyQuantity = 100;
		public int MaxChatMessageLength = 100;
		public int MaxChatMessage = 50;

		public float M_BroadcastSpeed = 100.0f;
		public int M_BroadcastMessageLoop = 1;
		public int Max_item_mail_receive_all = 3;
		public float AFKKickThreshHold = 5.0f * 60; // 5 minutes.

		public float M_BulletHitFxTime = 0.75f;
		public float M_BulletSpeed = 1400.0f;
		public float M_TimeDelayCheckHit = 0.5f;
		public float M_TimeFishHitEffect = 0.3f;
		public float M_TimeDelaySkill = 1f;
		public int M_MaxSkillCardPurchase = 100;
		public int M_WaterDeep = 2500;
		public int MinAngleGun = 10;
		public int MaxAngleGun = 190;

		/// <summary>
		/// Running sum of all speed sources on top of a base of 1. It is never clamped; only the
		/// delay derived from it is clamped.
		/// </summary>
		public float M_BulletDelay_Multiple = 1f; //Tấn công nhanh hơn
		/// <summary>
		/// Recomputed on every speed change as M_BulletDelay_Origin / M_BulletDelay_Multiple, then
		/// clamped to MIN_BULLET_DELAY..MAX_BULLET_DELAY (0.1 to 0.5).
		/// </summary>
		public float M_BulletDelay = 0.2f; //thời gian đạn sẽ được đổi thành + -, giảm, tăng 	
        
		/// <summary>
		/// Delay when the multiple is exactly 1; ResetGunBulletDelay restores it directly.
		/// </summary>
		public const float M_BulletDelay_Origin = 0.2f;

		private float MAX_BULLET_DELAY = 0.5f;
		private float MIN_BULLET_DELAY = 0.1f;

		/// <summary>
		/// One entry per source, so applying the same source again replaces its value instead of
		/// stacking it.
		/// </summary>
		private Dictionary<EnumGunSpeedSource, float> _listSpeedEffect;
		
		/// <summary>
		/// Value that ResetGunBulletBounce restores. M_BulletBounce starts at 0 but is raised to at
		/// least 1 after any add or remove.
		/// </summary>
		public int M_BulletBounce_Origin;//số lần đạn sẽ bật
		public int M_BulletBounce = 0; //số lần đạn sẽ bật , Tăng lên thì bật xa hơn.
        
        private int MAX_BULLET_BOUNCE = 10;
		private int MIN_BULLET_BOUNCE = 1;

		private Dictionary<EnumGunBounceSource, int> _listBounceEffect;

		#region For Upload Info
		public int UpdateInfoSuiteID;
		public int LinkFacebookSuiteID;

		public string ConditionAndAgreementUrl;
		#endregion
		public FishData M_FishData;
		public FishPathData M_FishPathData;
		public static int GameId;

        /// <summary>
        /// Filled with four default entries by GetFirstLocalize the first time it is read while
        /// null.
        /// </summary>
        public Dictionary<string, string> FirstLocalize;
		public UnityEngine.GameObject[] M_BulletData;
		public UnityEngine.GameObject[] M_NetData;
		public SkinDemoData M_SkinDemoData;
		public UserGiftPosition M_UserGiftPosition;
		public int M_ChallengeQuickBuyNumber;
		/// <summary>
		/// HasOpenGem checks whether this static field is set, and OpenGemUrl uses it as the start
		/// of the URL it opens.
		/// </summary>
		public static string errorKey;
		public static bool isDisableOneSignal;
		public static string NotificationAppId;
		public static string NotificationProjectNumber;

		/// <summary>
		/// Builds the default table only when FirstLocalize is null, so a table assigned from
		/// outside is used as is. An unknown id is returned unchanged, so the caller shows the key
		/// itself rather than null.
		/// </summary>
		public string GetFirstLocalize(string id)
		{
			if(FirstLocalize == null)
			{
				FirstLocalize = new Dictionary<string, string>();
				FirstLocalize.Add("ID_GUI_UPDATING_DATA","Đang cập nhật dữ liệu về máy");
				FirstLocalize.Add("ID_GUI_EXCUTING_DATA","Đang xử lý dữ liệu");
				FirstLocalize.Add("ID_GUI_DOWNLOADING_DATA","Đang tải dữ liệu về máy");
				FirstLocalize.Add("ID_GUI_INITING_DATA","Khởi tạo dữ liệu");
			}

			if(FirstLocalize.ContainsKey(id))
			{
				return FirstLocalize[id];
			}
			else
			{
				return id;
			}
		}

        /// <summary>
        /// Shared instance behind Api; Clear resets it to null.
        /// </summary>
        private static BCConfig _api = null;

        /// <summary>
        /// Creates the instance on first read and returns that same object on every read after
        /// that.
        /// </summary>
        public static BCConfig Api
        {
            get
            {
                if (_api == null)
                    _api = new BCConfig();
                
                return _api;
            }
        }

        /// <summary>
        /// Clears only the static reference. The next Api read builds a fresh instance with all
        /// defaults, while code that already holds the old instance keeps using it.
        /// </summary>
        public void Clear()
        {
            _api = null;
        }

        /// <summary>
        /// Created once on first read; SetUpBattleData must still be called on it to fill its
        /// delegates and flags.
        /// </summary>
        public BattleData GameBattleData
        {
            get
            {
                if (_gameBattleData == null)
                {
                    _gameBattleData = new BattleData();

                }
                return _gameBattleData;
            }
        }

        /// <summary>
        /// Created on first read so the add, remove and reset methods never see a null dictionary.
        /// </summary>
        public Dictionary<EnumGunSpeedSource, float> ListSpeedEffect
        {
            get
            {
                if (_listSpeedEffect == null)
                {
                    _listSpeedEffect = new Dictionary<EnumGunSpeedSource, float>();
                }
                return _listSpeedEffect;
            }
        }

        /// <summary>
        /// Created on first read, like ListSpeedEffect, for the bounce methods.
        /// </summary>
        public Dictionary<EnumGunBounceSource, int> ListBounceEffect
        {
            get
            {
                if (_listBounceEffect == null)
                {
                    _listBounceEffect = new Dictionary<EnumGunBounceSource, int>();
                }
                return _listBounceEffect;
            }
        }

        //WingAndBullet
        public void AddGunBulletSpeed(EnumGunSpeedSource sourceID, float speed)
        {
            
            // A source already present has its old value taken out of the multiple before the new
            // value goes in, so each source counts once. Example: the multiple is 1; adding source
            // A at 0.5 gives 1.5 and a delay of 0.2/1.5 ≈ 0.133. Adding A again at 1.0 gives 1 -
            // 0.5 + 1.0 = 2.0 and a delay of 0.1.
            if (ListSpeedEffect.ContainsKey(sourceID))
            {
                M_BulletDelay_Multiple -= ListSpeedEffect[sourceID];
                ListSpeedEffect[sourceID] = speed;
                M_BulletDelay_Multiple += speed;
            }
            else
            {
                ListSpeedEffect.Add(sourceID, speed);
                M_BulletDelay_Multiple += speed;
            }
            // Float division, so a multiple of 0 gives an infinite delay that the clamp turns into
            // 0.5, and a negative multiple gives a negative delay that the clamp raises to 0.1.
            // Example: a multiple of 3 gives 0.2/3 ≈ 0.067, which is clamped up to 0.1.
            M_BulletDelay = M_BulletDelay_Origin * (1 / M_BulletDelay_Multiple);
            if (M_BulletDelay > MAX_BULLET_DELAY)
                M_BulletDelay = MAX_BULLET_DELAY;
            if (M_BulletDelay < MIN_BULLET_DELAY)
                M_BulletDelay = MIN_BULLET_DELAY;
        }

        /// <summary>
        /// Does nothing for a source that was never added. Otherwise it takes the source's value
        /// out of the multiple, recomputes and clamps the delay the same way as the add, and only
        /// then drops the entry.
        /// </summary>
        public void RemoveGunBulletSpeed(EnumGunSpeedSource sourceID)
        {
            if (ListSpeedEffect.ContainsKey(sourceID))
            {
                float speed = ListSpeedEffect[sourceID];

                M_BulletDelay_Multiple -= speed;
                M_BulletDelay = M_BulletDelay_Origin * (1/ M_BulletDelay_Multiple); 
                if (M_BulletDelay > MAX_BULLET_DELAY)
                    M_BulletDelay = MAX_BULLET_DELAY;
                if (M_BulletDelay < MIN_BULLET_DELAY)
                    M_BulletDelay = MIN_BULLET_DELAY;
                ListSpeedEffect.Remove(sourceID);
            }
        }

        /// <summary>
        /// Drops every source and restores the base values directly, with no clamping, since 0.2
        /// already lies within the range.
        /// </summary>
        public void ResetGunBulletDelay()
        {
            ListSpeedEffect.Clear();
            M_BulletDelay_Multiple = 1f;
            M_BulletDelay = M_BulletDelay_Origin;
        }

        /// <summary>
        /// Uses the same replace-or-add bookkeeping as AddGunBulletSpeed, applied to the bounce
        /// count. Example: the count is 0; adding source A at 3 gives 3, and then adding source B
        /// at 12 gives 15, which is clamped to 10.
        /// </summary>
        public void AddGunBulletBounce(EnumGunBounceSource sourceID, int bounce)
        {
            if (ListBounceEffect.ContainsKey(sourceID))
            {
                M_BulletBounce -= ListBounceEffect[sourceID];
                ListBounceEffect[sourceID] = bounce;
                M_BulletBounce += bounce;
            }
            else
            {
                ListBounceEffect.Add(sourceID, bounce);
                M_BulletBounce += bounce;
            }

            // Keeps the stored count between MIN_BULLET_BOUNCE and MAX_BULLET_BOUNCE (1 to 10),
            // and the clamped value is what later adds and removes start from.
            if (M_BulletBounce > MAX_BULLET_BOUNCE)
                M_BulletBounce = MAX_BULLET_BOUNCE;

            if (M_BulletBounce < MIN_BULLET_BOUNCE)
                M_BulletBounce = MIN_BULLET_BOUNCE;
        }

        /// <summary>
        /// Ignores unknown sources; otherwise subtracts that source's value, clamps to 1..10 and
        /// removes the entry.
        /// </summary>
        public void RemoveGunBulletBounce(EnumGunBounceSource sourceID)
        {
            if (ListBounceEffect.ContainsKey(sourceID))
            {
                var bounce = ListBounceEffect[sourceID];
                M_BulletBounce -= bounce;

				if (M_BulletBounce > MAX_BULLET_BOUNCE)
					M_BulletBounce = MAX_BULLET_BOUNCE;

                if (M_BulletBounce < MIN_BULLET_BOUNCE)
                    M_BulletBounce = MIN_BULLET_BOUNCE;

                ListBounceEffect.Remove(sourceID);
            }
        }

        /// <summary>
        /// Clears all bounce sources and sets the count to M_BulletBounce_Origin without clamping.
        /// </summary>
        public void ResetGunBulletBounce()
        {
            ListBounceEffect.Clear();
            M_BulletBounce = M_BulletBounce_Origin;
        }

        

		/// <summary>
		/// True for any of the four fighting modes: BATTLE, CHALLENGE, TOURNAMENT or PK.
		/// </summary>
		public bool AllBattleGameState()
		{
			return GameState == GAME_STATE.BATTLE || GameState == GAME_STATE.CHALLENGE || GameState == GAME_STATE.TOURNAMENT || GameState == GAME_STATE.PK;
		}

		public bool BattleGameState()
		{
			return GameState == GAME_STATE.BATTLE;
		}

		/// <summary>
		/// Same set as AllBattleGameState minus BATTLE.
		/// </summary>
		public bool NonBattleGameState()
		{
			return GameState == GAME_STATE.CHALLENGE || GameState == GAME_STATE.TOURNAMENT || GameState == GAME_STATE.PK;
		}

		public bool ChallengeGameState()
		{
			return GameState == GAME_STATE.CHALLENGE;
		}

		public bool TournamentGameState()
		{
			return GameState == GAME_STATE.TOURNAMENT;
		}

		public bool PKGameState()
		{
			return GameState == GAME_STATE.PK;
		}

		public bool DemoGameState()
		{
			return GameState == GAME_STATE.DEMO;
		}
		public bool LobbyGameState()
		{
			return GameState == GAME_STATE.LOBBY;
		}
        /// <summary>
        /// Separate from GameState; the lobby block check and AllBattleLobbyState test this field.
        /// </summary>
        public GAME_STATE LobbyState;

		public bool AllBattleLobbyState()
		{
			return LobbyState == GAME_STATE.BATTLE || LobbyState == GAME_STATE.CHALLENGE || LobbyState == GAME_STATE.TOURNAMENT || LobbyState == GAME_STATE.PK;
		}

		/// <summary>
		/// Runs onPassBlock unless LobbyState is one of the four fighting modes. In that case it
		/// shows a message box and does not call the callback. PassIfSameState lets a request for
		/// the same state go through even when that state would block.
		/// </summary>
		public void CheckBlockFromAllBattleAndMinigame(GAME_STATE currentState, System.Action onPassBlock, bool PassIfSameState = false)
		{
			// Example: LobbyState is PK, the current state is PK and the flag is true, so the
			// callback runs with no message.
			if (LobbyState == currentState && PassIfSameState)
			{
				onPassBlock.Invoke();
				return;
			}
			if (AllBattleLobbyState())
			{
				// The cases match exactly the states for which AllBattleLobbyState returns true,
				// so every fighting lobby state ends here.
				switch (LobbyState)
				{
					case GAME_STATE.BATTLE:
					case GAME_STATE.CHALLENGE:
					case GAME_STATE.TOURNAMENT:
					case GAME_STATE.PK:
						// The enum is joined by name, so LobbyState PK looks up the key
						// "ID_GUI_BATTLE_BLOCK_PK".
						BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_BATTLE_BLOCK_" + LobbyState));
						return;
				}
			}
			// Reached when LobbyState is not a fighting mode, or when the same-state pass did not
			// apply and no fighting mode matched.
			onPassBlock.Invoke();
		}

		/// <summary>
		/// True only when errorKey is neither null nor empty.
		/// </summary>
		public static bool HasOpenGem()
        {
            return !string.IsNullOrEmpty(errorKey);
        }

		/// <summary>
		/// Joins game id, server id, user id, OS, game version and login token, separated by
		/// underscores, then URL-escapes the result. It requires BCModel.Api.AccountInfo and its
		/// CurrentServer to be filled in, otherwise the property reads fail.
		/// </summary>
		public string GetGemParams()
        {
            string gemUrlParam = string.Empty; 
            string gemCombinedKey = string.Empty;
            string paramInput = GameId + "_" + BCModel.Api.AccountInfo.CurrentServer.Id + "_" + BCModel.Api.AccountInfo.UserId
         			+ "_" + Utils.GetGameOS() + "_" + M_gameVersion + "_" + BCModel.Api.AccountInfo.LoginToken + "_" + gemUrlParam + "_" + gemCombinedKey;
            return UnityEngine.WWW.EscapeURL(paramInput);
        }

		/// <summary>
		/// Does nothing while errorKey is empty. Otherwise it passes the given parameter through
		/// Utils.SimpleEncryptDecrypt.Encrypt and opens errorKey with "?param=" and the result
		/// appended.
		/// </summary>
		public static void OpenGemUrl(string param)
        {
            if (HasOpenGem())
            {
                var fixParam = Utils.SimpleEncryptDecrypt.Encrypt(param);
				Utils.OpenURL(errorKey + "?param=" + fixParam);
            }
        }

		/// <summary>
		/// Returns the escaped string from GetGemParams after passing it through Encrypt; it opens
		/// nothing by itself.
		/// </summary>
		public static string GetGemUrl()
        {
            var paramParsed = Api.GetGemParams();
			var paramEnrypt2VMaintenance = Utils.SimpleEncryptDecrypt.Encrypt(paramParsed);
            return paramEnrypt2VMaintenance;
        }
    }

	/// <summary>
	/// Per-mode battle setup. SetUpBattleData points these delegates at the controller for the
	/// current GameState, so battle code can fire, catch, chat and quit without checking the mode
	/// itself.
	/// </summary>
	public class BattleData
	{
		/// <summary>
		/// The delegate types below fix the signatures each controller method must match to be
		/// bound in SetUpBattleData.
		/// </summary>
		public delegate void SendChatDelegate(System.Action<Dictionary<string, object>> onCompleteAction, int chatID);

		public delegate void SendUserFireDelegate(float angle, int bulletMultiple, int gunID, int lockedFishId);

		public delegate void SendUserFireSkillDelegate(float angle, float posX, float posY, int gunID, int skillId);

		public delegate void SendCatchFishDelegate(int fishId, int bulletMultiple, int gunID);

		public delegate void SendCatchSpecialFishDelegate(int fishId, int effectID, List<int> ids, int gunID);

		public delegate void SendSkillCatchFishDelegate(int skillId, int bulletId, List<int> listFish);

		public delegate void SendChangeWingDelegate(int id);

		public delegate void NotEnoughMoneyActionDelegate(GunKindInfo gunKindInfo, bool isBuyMore, List<BuyMoreData> buymoreData);

		public delegate void QuitBattleDelegate(System.Action onComplete = null);

		public string Loc_ID;

		public bool isShowBroardCast;

		public bool isShopAble;

		public GAME_STATE TopScreenId;
		public GAME_STATE LeftScreenId;
		public GAME_STATE RightScreenId;

		public string GoldIcon_LocId;
		public string GemIcon_LocId;
		public bool isShowTaskButton;

		public bool isShowChangeGun;
		public bool isShowChangeWing;
		public bool isShowQuickChat;
		public bool isShowChangeGunMultiple;
		public bool isShowSkills;
		public bool isShowRightSceneLeaderBoard;

		public bool isUseAmmo;
		public bool isBuyMore;

		public SendUserFireDelegate SendUserFire;
		public SendCatchFishDelegate SendCatchFish;
		public QuitBattleDelegate QuitBattle;
		public SendCatchSpecialFishDelegate SendCatchSpecialFish;
		public SendUserFireSkillDelegate SendFireSkill; 
		public SendSkillCatchFishDelegate SendSkillCatchFish;
		public SendChangeWingDelegate SendChangeWing;
		public NotEnoughMoneyActionDelegate NotEnoughMoneyAction;
		public SendChatDelegate SendChat;

		/// <summary>
		/// Chooses everything by BCConfig.Api.GameState at the time of the call, so call it again
		/// after the state changes. Fields that a case does not assign keep the values from an
		/// earlier call.
		/// </summary>
		public void SetUpBattleData()
        {
            switch (BCConfig.Api.GameState)
            {
                case GAME_STATE.BATTLE:
                    Loc_ID = "BATTLE";
                    TopScreenId = GAME_STATE.BATTLE;
                    LeftScreenId = GAME_STATE.BATTLE;
                    RightScreenId = GAME_STATE.BATTLE;
                    // The enum name is appended, giving "h_icon_GOLD".
                    GoldIcon_LocId = "h_icon_" + CURRENCY_TYPE.GOLD;
                    GemIcon_LocId = "h_icon_" + CURRENCY_TYPE.GEM;
                    SendUserFire = BCBattleController.Api.SendUserFire;
                    SendCatchFish = BCBattleController.Api.SendCatchFish;
                    SendCatchSpecialFish  = BCBattleController.Api.SendCatchSpecialFish;
                    SendFireSkill = BCBattleController.Api.UserFireSkill;
                    SendSkillCatchFish = BCBattleController.Api.SendSkillCatchFish;
                    SendChangeWing = BCBattleController.Api.SendChangeWing;
                    NotEnoughMoneyAction = BCBattleController.Api.ShowNotEnoughMoneyBox;
                    QuitBattle = BCBattleController.Api.QuitBattle;
                    SendChat = BCBattleController.Api.SendChat;
                    isShowTaskButton = true;
                    isShowChangeGun = true;
                    isShowChangeWing = true;
                    isShowQuickChat = true;
                    isShowSkills = true;
                    isShowRightSceneLeaderBoard = false;
                    isShowChangeGunMultiple = true;
                    isUseAmmo = false;
                    isBuyMore = true;
                    break;
                case GAME_STATE.CHALLENGE:
                    Loc_ID = "CHALLENGE";
                    TopScreenId = GAME_STATE.CHALLENGE;
                    LeftScreenId = GAME_STATE.CHALLENGE;
                    // Challenge uses its own top and left screens but the battle right screen.
                    RightScreenId = GAME_STATE.BATTLE;
                    GoldIcon_LocId = "h_diem";
                    GemIcon_LocId = "h_icon_" + CURRENCY_TYPE.GEM;
                    SendUserFire = BCChallengeController.Api.SendFire;
                    SendCatchFish = BCChallengeController.Api.SendCatchFish;
                    SendCatchSpecialFish = BCChallengeController.Api.SendCatchSpecialFish;
                    SendFireSkill = BCChallengeController.Api.UserFireSkill;
                    SendSkillCatchFish = BCChallengeController.Api.SendSkillCatchFish;
                    SendChangeWing = BCChallengeController.Api.SendChangeWing;
                    // Challenge and tournament show the quick-buy box when money runs out, instead
                    // of the battle not-enough-money box.
                    NotEnoughMoneyAction = BCBattleController.Api.ShowQuickBuy;
                    QuitBattle = BCChallengeController.Api.QuitBattleChallenge;
                    SendChat = BCChallengeController.Api.SendChat;
                    isShowTaskButton = true;
                    isShowChangeGun = false;
                    isShowChangeWing = true;
                    isShowQuickChat = true;
                    isShowChangeGunMultiple = true;
                    isShowSkills = true;
                    isShowRightSceneLeaderBoard = false;
                    isUseAmmo = false;
                    isBuyMore = true;
                    break;
                case GAME_STATE.TOURNAMENT:
                    Loc_ID = "TOURNAMENT";
                    TopScreenId = GAME_STATE.TOURNAMENT;
                    LeftScreenId = GAME_STATE.CHALLENGE;
                    RightScreenId = GAME_STATE.BATTLE;
                    GoldIcon_LocId = "h_dan";
                    GemIcon_LocId = "h_icon_" + CURRENCY_TYPE.GEM;
                    SendUserFire = BCChallengeController.Api.SendFire;
                    SendCatchFish = BCChallengeController.Api.SendCatchFish;
                    SendCatchSpecialFish = BCChallengeController.Api.SendCatchSpecialFish;
                    SendFireSkill = BCChallengeController.Api.UserFireSkill;
                    SendSkillCatchFish = BCChallengeController.Api.SendSkillCatchFish;
                    SendChangeWing = BCChallengeController.Api.SendChangeWing;
                    NotEnoughMoneyAction = BCBattleController.Api.ShowQuickBuy;
                    QuitBattle = BCTournamentController.Api.QuitBattleTournament;
                    SendChat = BCTournamentController.Api.SendChat;
                    isShowTaskButton = true;
                    isShowChangeGun = false;
                    isShowChangeWing = false;
                    isShowQuickChat = true;
                    isShowSkills = false;
                    isShowRightSceneLeaderBoard = true;
                    isShowChangeGunMultiple = false;
                    isUseAmmo = true;
                    isBuyMore = true;
                    break;
                case GAME_STATE.PK:
                    Loc_ID = "PK";
                    TopScreenId = GAME_STATE.PK;
                    LeftScreenId = GAME_STATE.CHALLENGE;
                    RightScreenId = GAME_STATE.NONE;
                    GoldIcon_LocId = "h_dan";
                    GemIcon_LocId = "h_icon_" + CURRENCY_TYPE.GEM;
                    SendUserFire = BCPKController.Api.SendFire;
                    SendCatchFish = BCPKController.Api.SendCatchFish;
                    SendCatchSpecialFish = BCPKController.Api.SendCatchSpecialFish;
                    // PK sets skill, skill-catch, wing and not-enough-money to null, so any caller
                    // must check these for null before invoking them.
                    SendFireSkill = null;
                    SendSkillCatchFish = null;
                    SendChangeWing = null;
                    NotEnoughMoneyAction = null;
                    QuitBattle = BCPKController.Api.QuitBattlePK;
                    SendChat = BCPKController.Api.SendChat;
                    isShowTaskButton = true;
                    isShowChangeGun = false;
                    isShowChangeWing = false;
                    isShowQuickChat = true;
                    isShowSkills = false;
                    isShowRightSceneLeaderBoard = false;
                    isShowChangeGunMultiple = false;
                    isUseAmmo = true;
                    isBuyMore = false;
                    break;
                // DEMO binds only SendSkillCatchFish and five UI flags. Every other delegate and
                // flag keeps whatever an earlier call set.
                case GAME_STATE.DEMO:
                    Loc_ID = "DEMO";
                    TopScreenId = GAME_STATE.NONE;
                    LeftScreenId = GAME_STATE.NONE;
                    RightScreenId = GAME_STATE.NONE;
                    GoldIcon_LocId = "h_icon_" + CURRENCY_TYPE.GOLD;
                    GemIcon_LocId = "h_icon_" + CURRENCY_TYPE.GEM;
                    SendSkillCatchFish = DemoBattleController.Api.SendSkillCatchFish;
                    isShowTaskButton = false;
                    isShowChangeGun = false;
                    isShowChangeGunMultiple = false;
                    isShowChangeWing = false;
                    isShowQuickChat = false;
                    break;
                // LOBBY, NONE and any other state leave every field as it was.
                default:
                    break;
            }
        }
    }

}

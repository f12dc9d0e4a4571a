/*
 * Reads the service configuration dictionary into this object and into the shared BCConfig
 * settings, and decides which game functions are locked for the current player. Parse is the entry
 * point: it picks the per-device block, copies URLs, language, maintenance and ad settings, and
 * stores the limit-function list. Lock checks go through GetLockedFunction, which builds a
 * name-to-entry cache from that list and the player's level and VIP level whenever the cache is
 * empty. The ProcessLimitFunction overloads then show, disable or hide UI elements from the
 * result. Parsed account, player, avatar and 2D asset records sit alongside.
 */
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

public class ServiceConfigData
{
    /// <summary>
    /// Parse assigns most of these fields; Asset2DVersion, AssetBundleVersion, IsHaveNotifyBoard,
    /// FirstAsset, IsSandBox, LoginWebGLUrl, RegisterWebGLUrl and MG are not touched by it.
    /// </summary>
    public string Device;
    public string Version;
    public bool CanGoGame;
    public string IapType;
    public string CpidUrl;
    public string ResourceUrl;
    public string AssetBundleUrl;
    public string Asset2DVersion;
    public string AssetBundleVersion;
    public string[] LanguageList;
    public string LanguageDefault;
    public string FontDefault;
    public bool IsMaintainServer;
    public string TitleMaintain;
    public string MessageMaintain;
    public string MessageBoxTitle;
    public string CloseText;
    public int MaxThread;
    public bool IsHaveNotifyBoard = false;


    public bool forceUpdateGame;
    public string forceUpdateGameMessage;
    public string forceUpdateGameUrl;

    public System.Collections.Generic.Dictionary<string, object> FirstAsset;
    public bool IsSandBox;

    public string LoginWebGLUrl;
    public string RegisterWebGLUrl;
    public string MG;
    public string DataConfigUrl;

    /// <summary>
    /// Raw limit-function entries from the last Parse; replaced on each ParseLimitFunctionData call
    /// and read by ReloadLimitFunction.
    /// </summary>
    readonly System.Collections.Generic.List<LimitFunctionData> _lstLimitFunctionData = new System.Collections.Generic.List<LimitFunctionData>();

    /// <summary>
    /// Cache from function name to entry: a null value means the function is unlocked for the
    /// player, a non-null entry means it is locked. Built lazily from the raw list.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<string, LimitFunctionData> _listCachedLimitFunction = new System.Collections.Generic.Dictionary<string, LimitFunctionData>();

    public ServiceConfigData()
    {
    }

    /// <summary>
    /// Reads the whole configuration and returns this instance so calls can be chained. Most values
    /// also go straight into BCConfig, BCCache and BaseLoader2 statics, so the call changes
    /// process-wide settings as well as this object.
    /// </summary>
    public ServiceConfigData Parse(System.Collections.Generic.Dictionary<string, object> dicData)
    {
        // The device name doubles as the key of a JSON string holding that platform's version
        // block, which is parsed into its own dictionary before the version fields are read.
        Device = GetDevice();
        var dicVersion = Utils.JsonToDictionary(Utils.Get<string>(dicData, Device));
        Version = Utils.Get<string>(dicVersion, "version");
        CanGoGame = Utils.Get<bool>(dicVersion, "can_go_game");
        IapType = Utils.Get<string>(dicVersion, "iap_type");
        CpidUrl = Utils.Get<string>(dicVersion, "1");


        ResourceUrl = Utils.Get<string>(dicData, "resource");
        AssetBundleUrl = Utils.Get<string>(dicData, "assetbundle");

        // Each entry is cast to string, so any non-string element in language_list throws an
        // InvalidCastException.
        var dataList = Utils.Get<System.Collections.Generic.List<object>>(dicData, "language_list");
        LanguageList = new string[dataList.Count];
        for (int i = 0; i < dataList.Count; i++)
        {
            LanguageList[i] = (string)dataList[i];
        }

        LanguageDefault = Utils.Get<string>(dicData, "language_default");
        FontDefault = Utils.Get<string>(dicData, "font_default");

        // Maintenance flag, title and message come from the nested maintain_server dictionary
        // rather than the top level.
        var dicServerMaintain = Utils.Get<System.Collections.Generic.Dictionary<string, object>>(dicData, "maintain_server");

        IsMaintainServer = Utils.Get<bool>(dicServerMaintain, "is_maintain");
        TitleMaintain = Utils.Get<string>(dicServerMaintain, "title");
        MessageMaintain = Utils.Get<string>(dicServerMaintain, "message");

        // Falls back to 1 when max_thread is absent; a present value is used as given.
        MaxThread = dicData.ContainsKey("max_thread") ? Utils.Get<int>(dicData, "max_thread") : 1;

        // Integer flags such as force_update_game go through Utils.ToBool rather than being read
        // as bool directly.
        forceUpdateGame = Utils.ToBool(Utils.Get<int>(dicData, "force_update_game"));
        forceUpdateGameMessage = Utils.Get<string>(dicData, "force_update_game_message");
        forceUpdateGameUrl = Utils.Get<string>(dicData, "force_update_game_url");

        MessageBoxTitle = Utils.Get<string>(dicData, "message_box_title");
        CloseText = Utils.Get<string>(dicData, "close_text");

        BCConfig.Api.WebUrl = Utils.Get<string>(dicData, "login_url");
        // A timeout of zero or below leaves both BCConfig timeouts at their current values; a
        // value of 30 sets both the game and the general timeout to 30.
        int requestTimeOut = Utils.Get<int>(dicData, "request_time_out");
        if (requestTimeOut > 0)
        {
            BCConfig.Api.RequestTimeOutGame = requestTimeOut;
            BCConfig.Api.RequestTimeOut = requestTimeOut;
        }

        DataConfigUrl = Utils.Get<string>(dicData, "data_config_url");

        // This replaces the raw list but does not clear _listCachedLimitFunction, so a cache built
        // earlier stays in use until ReloadLimitFunction runs.
        var limitFunctionRawData = Utils.Get<System.Collections.Generic.List<object>>(dicData, "gioi_han_tinh_nang_data");
        ParseLimitFunctionData(limitFunctionRawData);

        ParseDataInGame(dicData);

        BCConfig.Api.M_gameOS = Utils.GetGameOS();
        // mgName is lower-cased; pmName is handled the same way but only when its key exists,
        // otherwise PMName keeps its earlier value.
        BCConfig.Api.MGName = Utils.Get<string>(dicData, "mgName").ToLower();
        if (dicData.ContainsKey("pmName"))
        {
            BCConfig.Api.PMName = Utils.Get<string>(dicData, "pmName").ToLower();
        }

        BCConfig.Api.MaxBuyQuantity = Utils.Get<int>(dicData, "max_inventory_chosen_quantity");

        // From here each optional key overrides its BCConfig value only when present, so an absent
        // key leaves the earlier setting in place.
        if (dicData.ContainsKey("chat_max_message"))
        {
            BCConfig.Api.MaxChatMessage = Utils.Get<int>(dicData, "chat_max_message");
        }
        if (dicData.ContainsKey("chat_max_message_length"))
        {
            BCConfig.Api.MaxChatMessageLength = Utils.Get<int>(dicData, "chat_max_message_length");
        }

        if (dicData.ContainsKey("has_update_asset"))
        {
            // has_update_asset goes to BaseLoader2.IsCheckUpdate, not BCConfig; when absent, the
            // loader's flag is left alone.
            BaseLoader2.IsCheckUpdate = Utils.ToBool(Utils.Get<int>(dicData, "has_update_asset"));
        }

        if (dicData.ContainsKey("adCountDown"))
        {
            BCConfig.Api.AdCountDown = Utils.Get<int>(dicData, "adCountDown");
        }

        if (dicData.ContainsKey("totalAdViewToday"))
        {
            BCConfig.Api.TotalAdViewToday = Utils.Get<int>(dicData, "totalAdViewToday");
        }

        if (dicData.ContainsKey("goldAddViewAd"))
        {
            // Gold amounts are read as long, unlike the neighbouring ad counters, which are int.
            BCConfig.Api.GoldAddViewAd = Utils.Get<long>(dicData, "goldAddViewAd");
        }

        if (dicData.ContainsKey("currencyViewAd"))
        {
            BCConfig.Api.CurrencyViewAd = Utils.Get<int>(dicData, "currencyViewAd");
        }

        if (dicData.ContainsKey("maxGoldAds"))
        {
            BCConfig.Api.MaxGoldAds = Utils.Get<long>(dicData, "maxGoldAds");
        }

        if (dicData.ContainsKey("suiteIdGiftUpdateInfo"))
        {
            BCConfig.Api.UpdateInfoSuiteID = Utils.Get<int>(dicData, "suiteIdGiftUpdateInfo");
        }

        if(dicData.ContainsKey("suiteIdGiftLinkAccount"))
        {
            BCConfig.Api.LinkFacebookSuiteID = Utils.Get<int>(dicData, "suiteIdGiftLinkAccount");
        }

        if (dicData.ContainsKey("isShowWebIap"))
        {
            BCConfig.Api.isShowWebIap = Utils.ToBool(Utils.Get<int>(dicData, "isShowWebIap"));
        }

        if (dicData.ContainsKey("afk_kick_seconds"))
        {
            BCConfig.Api.AFKKickThreshHold = Utils.Get<int>(dicData, "afk_kick_seconds");
        }
        if (dicData.ContainsKey("fb_upload_url"))
        {
            BCConfig.Api.FBUploadURL = Utils.Get<string>(dicData, "fb_upload_url");
        }
        if (dicData.ContainsKey("WebGLStreamingAssetUrl"))
        {
            BCConfig.Api.WebGLStreamingAssetUrl = Utils.Get<string>(dicData, "WebGLStreamingAssetUrl");
        }

        if (dicData.ContainsKey("is_fix_screen_size"))
        {
            BCConfig.Api.isFixScreenSize = Utils.ToBool(Utils.Get<int>(dicData, "is_fix_screen_size"));
        }
        // gId and errorKey are read unconditionally, unlike the optional keys around them.
        BCConfig.GameId = Utils.Get<int>(dicData, "gId");
        BCConfig.errorKey = Utils.Get<string>(dicData, "errorKey");

        // for Apple Review
        if (!BCResource.Api.IsLocalResource && BCConfig.Api.IsReview)
        {
            // These flags apply only when remote resources are in use and review mode is already
            // on; otherwise the keys are ignored.
            if (dicData.ContainsKey("IsShowLoginFacebook"))
            {
                BCConfig.Api.IsShowLoginFacebook = Utils.ToBool(Utils.Get<int>(dicData, "IsShowLoginFacebook"));
            }
            if (dicData.ContainsKey("IsShowIap"))
            {
                BCConfig.Api.IsShowIap = Utils.ToBool(Utils.Get<int>(dicData, "IsShowIap"));
            }
            if (dicData.ContainsKey("IsShowSignUp"))
            {
                BCConfig.Api.IsShowSignUp = Utils.ToBool(Utils.Get<int>(dicData, "IsShowSignUp"));
            }
            if (dicData.ContainsKey("IsShowQuickPlay"))
            {
                BCConfig.Api.IsShowQuickPlay = Utils.ToBool(Utils.Get<int>(dicData, "IsShowQuickPlay"));
            }
            if (dicData.ContainsKey("IsShow18Warning"))
            {
                // IsShow18Warning writes IsReview itself, the flag that gated this block; it is
                // read last, so the flags above are applied before review mode can be switched
                // off.
                BCConfig.Api.IsReview = Utils.ToBool(Utils.Get<int>(dicData, "IsShow18Warning"));
            }
        }

        BCConfig.isDisableOneSignal = Utils.ToBool(Utils.Get<int>(dicData, "one_signal_is_disable"));
        BCConfig.NotificationAppId = Utils.Get<string>(dicData, "one_signal_notification_app_id");
        BCConfig.NotificationProjectNumber = Utils.Get<string>(dicData, "one_signal_notification_project_number");
        // An empty project number is stored as null instead of an empty string.
        if (BCConfig.NotificationProjectNumber == string.Empty) BCConfig.NotificationProjectNumber = null;


        // Entries here are appended to the shared BCCache list, not swapped in, and are separate
        // from the gioi_han_tinh_nang_data list that drives the lock checks in this class.
        if (dicData.ContainsKey("limit_function"))
        {
            var lstLimitFunction = Utils.Get<System.Collections.Generic.List<object>>(dicData, "limit_function");
            if (lstLimitFunction != null)
            {
                // The foreach casts each element to a string-keyed dictionary, so any other
                // element type throws an InvalidCastException.
                foreach (System.Collections.Generic.Dictionary<string, object> dicItem in lstLimitFunction)
                {
                    BCCache.Api.DataConfig.LimitFunction.Add(new LimitFunctionData(dicItem));
                }
            }
        }

        if (dicData.ContainsKey("game_condition_url"))
        {
            BCConfig.Api.ConditionAndAgreementUrl = Utils.Get<string>(dicData, "game_condition_url");
            DebugX.Log("game_condition_url: " + BCConfig.Api.ConditionAndAgreementUrl);
        }

        if (dicData.ContainsKey("max_item_mail_receive_all"))
        {
            BCConfig.Api.Max_item_mail_receive_all = Utils.Get<int>(dicData, "max_item_mail_receive_all");
        }
        return this;
    }

    public void ParseDataInGame(System.Collections.Generic.Dictionary<string, object> dicData)
    {

    }

    /// <summary>
    /// Always returns Android here; Parse uses the result as the key of the version block.
    /// </summary>
    public string GetDevice()
    {

        return "Android";
    }

    /// <summary>
    /// Clears the raw list first, then adds one LimitFunctionData per element; a null list leaves
    /// it empty rather than failing.
    /// </summary>
    public void ParseLimitFunctionData(System.Collections.Generic.List<object> lstData)
    {
        _lstLimitFunctionData.Clear();

        if (lstData == null)
        {
            lstData = new System.Collections.Generic.List<object>();
        }

        // Each element is cast to a string-keyed dictionary, so a malformed element throws and
        // stops the loop with the list partly filled.
        for (int i = 0; i < lstData.Count; i++)
        {
            _lstLimitFunctionData.Add(new LimitFunctionData((System.Collections.Generic.Dictionary<string, object>)lstData[i]));
        }
    }

    /// <summary>
    /// Returns the locked entry for funName, or null when the function is unlocked or not listed at
    /// all. When the cache is empty it is rebuilt first, so an empty raw list triggers a rebuild on
    /// every call, and each lookup then logs a warning and returns null.
    /// </summary>
    public LimitFunctionData GetLockedFunction(string funName)
    {
        if (_listCachedLimitFunction.Count == 0) ReloadLimitFunction();

        if (_listCachedLimitFunction.ContainsKey(funName))
        {
            return _listCachedLimitFunction[funName];
        }

        DebugX.LogWarning("Function " + funName + " cần kiểm tra không có trong danh sách");
        return null;
    }

    /// <summary>
    /// Rebuilds the cache from the raw list using the player's current level and VIP level. Both
    /// thresholds must be met to unlock: with LevelUnlock 10 and VipLeveUnlock 2, a level 12 player
    /// at VIP 1 still gets the entry stored, so the function stays locked. Dictionary.Add throws if
    /// two entries share a FunctionName.
    /// </summary>
    public void ReloadLimitFunction()
    {
        _listCachedLimitFunction.Clear();

        for (int i = 0; i < _lstLimitFunctionData.Count; i++)
        {
            LimitFunctionData item = _lstLimitFunctionData[i];

            if (BCModel.Api.Player.InfoBase.Level >= item.LevelUnlock && BCModel.Api.Player.InfoBase.VIPLevel >= item.VipLeveUnlock)
            {
                // A null value marks the function as unlocked while still recording that it was
                // listed.
                _listCachedLimitFunction.Add(item.FunctionName, null);
                continue;
            }

            _listCachedLimitFunction.Add(item.FunctionName, item);
        }
    }

    /// <summary>
    /// True nếu chưa bị khóa
    /// </summary>
    public bool IsUnlockedFunction(string funName)
    {
        // Unlisted names also count as unlocked, because GetLockedFunction returns null for them.
        return GetLockedFunction(funName) == null;
    }

    /// <summary>
    /// Looks for a child named Text carrying a Text2 component to show the lock message; without
    /// one the button is still processed with no text. A null button logs an error and returns
    /// false.
    /// </summary>
    public bool ProcessLimitFunction(string funName, Button btn)
    {
        if (btn == null)
        {
            DebugX.LogError(this + ":ProcessLimitFunction button of funName <" + funName + "> is null...");
            return false;
        }

        Transform tf = btn.transform.Find("Text");
        Text2 txt = null;

        if (tf != null)
        {
            txt = tf.GetComponent<Text2>();
        }

        return ProcessLimitFunction(funName, btn, txt);
    }

    /// <summary>
    /// Same child lookup as the Button overload, feeding the Toggle variant.
    /// </summary>
    public bool ProcessLimitFunction(string funName, Toggle btn)
    {
        Transform tf = btn.transform.Find("Text");
        Text2 txt = null;

        if (tf != null)
        {
            txt = tf.GetComponent<Text2>();
        }

        return ProcessLimitFunction(funName, btn, txt);
    }

    /// <summary>
    /// Locks by visibility only: a locked function deactivates gobj and returns false. When
    /// unlocked it returns true, and activates gobj only if defaultParam is true; otherwise its
    /// active state is left as it was.
    /// </summary>
    public bool ProcessLimitFunction(string funName, GameObject gobj, bool defaultParam = false)
    {
        // The lookup goes through the shared BCConfig.Api.ServiceConfigData instance rather than
        // this one, so that instance's cache decides; the same holds in the other overloads.
        LimitFunctionData funData = BCConfig.Api.ServiceConfigData.GetLockedFunction(funName);
        if (funData == null)
        {
            if (defaultParam)
            {
                gobj.gameObject.SetActive(true);
            }
            return true;
        }

        gobj.gameObject.SetActive(false);
        return false;
    }

    /// <summary>
    /// Returns true only when the function is unlocked. The button is reset to active and
    /// interactable first, so a previous lock does not stick once the player qualifies.
    /// </summary>
    public bool ProcessLimitFunction(string funName, Button btn, Text2 txt)
    {
        LimitFunctionData funData = BCConfig.Api.ServiceConfigData.GetLockedFunction(funName);
        btn.interactable = true;
        btn.gameObject.SetActive(true);

        if (funData == null)
        {
            if (txt != null)
            {
                // Clears any lock text left from an earlier call and asks the label to refresh.
                txt.alternativeText = string.Empty;
                txt.OnLanguageChanged();
            }
            return true;
        }

        // A disable entry keeps the button visible but not clickable and shows the
        // ID_GUI_LEVEL_UNLOCK text with LevelUnlock as its argument, for example 10; any other
        // hidden type hides the button.
        if (funData.hiddenType == HiddenType.disable)
        {
            if (txt != null)
            {
                var param = new System.Collections.Generic.List<object>();
                param.Add(funData.LevelUnlock);
                txt.alternativeText = LanguageManager.api.GetKey("ID_GUI_LEVEL_UNLOCK", param);
                txt.OnLanguageChanged();
            }

            btn.interactable = false;
            return false;
        }

        btn.gameObject.SetActive(false);

        return false;
    }

    /// <summary>
    /// Mirrors the Button overload step for step for a Toggle: reset, then clear the text, disable
    /// with the level message, or hide.
    /// </summary>
    public bool ProcessLimitFunction(string funName, Toggle btn, Text2 txt)
    {
        LimitFunctionData funData = BCConfig.Api.ServiceConfigData.GetLockedFunction(funName);
        btn.interactable = true;
        btn.gameObject.SetActive(true);

        if (funData == null)
        {
            if (txt != null)
            {
                txt.alternativeText = string.Empty;
                txt.OnLanguageChanged();
            }
            return true;
        }

        if (funData.hiddenType == HiddenType.disable)
        {
            if (txt != null)
            {
                var param = new System.Collections.Generic.List<object>();
                param.Add(funData.LevelUnlock);
                txt.alternativeText = LanguageManager.api.GetKey("ID_GUI_LEVEL_UNLOCK", param);
                txt.OnLanguageChanged();
            }

            btn.interactable = false;
            return false;
        }

        btn.gameObject.SetActive(false);

        return false;
    }
}

namespace Studio.BC
{
    /// <summary>
    /// Account details read from a dictionary, with the selected server held in a lazily created
    /// ServerData.
    /// </summary>
    public class AccountInfo
    {
        /// <summary>
        /// Số điện thoại
        /// </summary>
        public string Phone;

        /// <summary>
        /// Số CMND
        /// </summary>
        public string CMND;

        /// <summary>
        /// Địa chỉ Email
        /// </summary>
        public string Email;

        public string LoginUserName;

        /// <summary>
        /// Mã đăng nhập
        /// </summary>
        public string LoginToken;

        /// <summary>
        /// Tên đăng nhập
        /// </summary>
        public string BaseUserName = string.Empty;

        /// <summary>
        /// Mật khẩu
        /// </summary>
        public string BasePassword = string.Empty;

        /// <summary>
        /// Tên Facebook
        /// </summary>
        public string Nick = string.Empty;

        /// <summary>
        /// Id đăng ký
        /// </summary>
        public string FBAccessToken;

        /// <summary>
        /// Thơì gian hết hạn Login
        /// </summary>
        public System.DateTime FBTokenExpiredTime;

        public string FBId;

        public bool IsSyncedFacebook;
        public int UserId;

        /// <summary>
        /// Ad counters; TotalAdViewToday is a float but Parse reads it as an int.
        /// </summary>
        public float CountDownViewAd;
        public float TotalAdViewToday;
        public bool IsGetGiftUpdateInfo;

        public EnumUserType UserLoginType;
        ServerData _currentServer;

        public AccountInfo()
        {

        }

        public AccountInfo(System.Collections.Generic.Dictionary<string, object> data)
        {
            Parse(data);
        }

        /// <summary>
        /// Never returns null: the ServerData is created on first access, so Parse can fill it
        /// directly.
        /// </summary>
        public ServerData CurrentServer
        {
            get
            {
                if (_currentServer == null)
                {
                    _currentServer = new ServerData();
                }

                return _currentServer;
            }
        }

        /// <summary>
        /// LoginUserName, BasePassword, FBAccessToken, FBTokenExpiredTime and UserLoginType are not
        /// set here and keep their values.
        /// </summary>
        public void Parse(System.Collections.Generic.Dictionary<string, object> data)
        {

            // QC builds read serverQCData instead of serverData.
            System.Collections.Generic.Dictionary<string, object> currentServerData = Utils.Get<System.Collections.Generic.Dictionary<string, object>>(data,  BCConfig.Api.IsBuildServerQC ? "serverQCData" : "serverData");
            this.CurrentServer.Parse(currentServerData);

            BaseUserName = Utils.Get<string>(data, "username");
            LoginToken = Utils.Get<string>(data, "webServiceToken");
            IsSyncedFacebook = Utils.Get<bool>(data, "sync");
            UserId = Utils.Get<int>(data, "uid");
            Phone = Utils.Get<string>(data, "phone");
            CMND = Utils.Get<string>(data, "cmnd");
            Email = Utils.Get<string>(data, "email");
            Nick = Utils.Get<string>(data, "nick");
            FBId = Utils.Get<string>(data, "fbId");
            IsGetGiftUpdateInfo = Utils.ToBool(Utils.Get<int>(data, "isGetGiftUpdateInfo"));
            CountDownViewAd = Utils.Get<float>(data, "countDownViewAd");
            TotalAdViewToday = Utils.Get<int>(data, "totalAdViewToday");
        }
    }

    /// <summary>
    /// Player snapshot: server time, base info and inventory, with each sub-object created on first
    /// access.
    /// </summary>
    public class PlayerInfo
    {
        public long BeginTimeStamp;

        bool _inInited;

        PlayerBaseInfo _infoBase;
        Inventory _inventory;
        public PlayerInfo()
        {

        }

        public PlayerInfo(System.Collections.Generic.Dictionary<string, object> data)
        {
            Parse(data);
        }

        /// <summary>
        /// Người chơi đã được tải từ sever hay chưa?
        /// </summary>
        public bool IsInited
        {
            get { return _inInited; }
        }

        public PlayerBaseInfo InfoBase
        {
            get
            {
                if (_infoBase == null)
                {
                    _infoBase = new PlayerBaseInfo();
                }
                return _infoBase;
            }
        }

        public Inventory Inventory
        {
            get
            {
                if (_inventory == null)
                {
                    _inventory = new Inventory();
                }
                return _inventory;
            }
            // The setter can swap in another Inventory; a null assigned here is replaced by a
            // fresh one on the next get.
            set
            {
                _inventory = value;
            }
        }

        public void Parse(System.Collections.Generic.Dictionary<string, object> data)
        {
            // Marked as loaded before the nested parsing runs, so IsInited is already true even if
            // a nested Parse throws.
            _inInited = true;
            BeginTimeStamp = Utils.Get<long>(data, "time_server");


            System.Collections.Generic.Dictionary<string, object> dataBase = Utils.Get<System.Collections.Generic.Dictionary<string, object>>(data, "playerBase");
            // The InfoBase and Inventory getters create their objects when missing, so these Parse
            // calls do not go through a null reference.
            InfoBase.Parse(dataBase);

            ParseInventory(data);
        }

        void ParseInventory(System.Collections.Generic.Dictionary<string, object> data)
        {
            System.Collections.Generic.Dictionary<string, object> dataInventory = Utils.Get<System.Collections.Generic.Dictionary<string, object>>(data, "inventory");
            this.Inventory.Parse(dataInventory);
        }
    }

    /// <summary>
    /// Player stats, currencies and equipped items read from the playerBase dictionary.
    /// </summary>
    public class PlayerBaseInfo
    {
        public int PlayerId;
		public string UserName;
		public string Nick;
        public string SfsName;
        public int Level;
        public int LevelExp;
        public int LevelTotalExp;

        public int VIPLevel;
        public int VipLevelTotalExp;
        public int VIPExp;

        public long Gold;
        public int Gem;
        public int Medal;
        public int Ticket;
        public int Charm;

        public string Key1 = string.Empty;
        public string Key2 = string.Empty;
        public string Key3 = string.Empty;

        public string Avatar;
        public int AvatarBorder;

        public int AchievementTitleID;
        /// <summary>
        /// Thông tin trang bị đang active
        /// </summary>
        public int Active_GunGroup;
        public int Active_Gun;
        public int Active_Wing;
        public int Active_Frame;
        public int Active_Border;

        public System.Collections.Generic.List<int> GunGroupActiveList;
        public System.Collections.Generic.Dictionary<int, EquimentItem> GunActiveList;
        public System.Collections.Generic.Dictionary<int, EquimentItem> WingActiveList;
        public System.Collections.Generic.List<int> FrameActiveList;
        public System.Collections.Generic.List<int> BorderActiveList;

        public PlayerBaseInfo()
        {

        }

        public PlayerBaseInfo(System.Collections.Generic.Dictionary<string, object> data)
        {
            Parse(data);
        }

        /// <summary>
        /// Overwrites every scalar field on each call and returns this. Missing key1 to key3 become
        /// empty strings.
        /// </summary>
        public PlayerBaseInfo Parse(System.Collections.Generic.Dictionary<string, object> data)
        {
            Nick = Utils.Get<string>(data, "nick");
            SfsName = Utils.Get<string>(data, "sfsName");
            PlayerId = Utils.Get<int>(data, "UserID");

            Level = Utils.Get<int>(data, "Level");
            LevelExp = Utils.Get<int>(data, "Exp");
            LevelTotalExp = Utils.Get<int>(data, "level_total_exp");
            VIPLevel = Utils.Get<int>(data, "vip_level");
            VIPExp = Utils.Get<int>(data, "vip_exp");
            VipLevelTotalExp = Utils.Get<int>(data, "vip_level_total_exp");

            Gold = Utils.Get<long>(data, "Gold");
            Gem = Utils.Get<int>(data, "gem");
            Medal = Utils.Get<int>(data, "medal");
            Ticket = Utils.Get<int>(data, "ticket");
            Charm = Utils.Get<int>(data, "charm");

            Avatar = Utils.Get<string>(data, "avatar");
            AvatarBorder = Utils.Get<int>(data, "avatar_border");

            AchievementTitleID = Utils.Get<int>(data, "achievement_title_id");

            Active_GunGroup = Utils.Get<int>(data, "active_gun_group");
            Active_Gun = Utils.Get<int>(data, "active_gun");
            Active_Wing = Utils.Get<int>(data, "active_wing");
            Active_Frame = Utils.Get<int>(data, "active_frame");
            // Active_Border is read from avatar_border, the same key as AvatarBorder.
            Active_Border = Utils.Get<int>(data, "avatar_border");

            // gun_group may arrive as an int array or as an object list, so both forms are tried;
            // the list read comes last and wins if both succeed. If neither yields a value, the
            // previous GunGroupActiveList stays. frame and border below follow the same pattern.
            int[] gun_group_arr = Utils.Get <int[]>(data, "gun_group");
            if (gun_group_arr != null)
            {
                GunGroupActiveList = new System.Collections.Generic.List<int>();
                foreach (var item in gun_group_arr)
                {
                    GunGroupActiveList.Add(Utils.ToInt(item));
                }
            }

            System.Collections.Generic.List<object> gun_group_list = Utils.Get<System.Collections.Generic.List<object>>(data, "gun_group");
            if (gun_group_list != null)
            {
                GunGroupActiveList = new System.Collections.Generic.List<int>();
                // A foreach with an int loop variable unboxes each element, so an element that is
                // not a boxed int throws.
                foreach (int item in gun_group_list)
                {
                    GunGroupActiveList.Add(item);
                }
            }

            // Gun and wing maps are rebuilt on every Parse and keyed by equipment Id; a repeated
            // Id in the list makes Dictionary.Add throw.
            GunActiveList = new System.Collections.Generic.Dictionary<int, EquimentItem>();
            var gun_list = Utils.Get<System.Collections.Generic.List<object>>(data, "gun_list");
            if (gun_list != null)
            {
                foreach (var object_item in gun_list)
                {
                    var item = (System.Collections.Generic.Dictionary<string, object>)object_item;
                    EquimentItem equipment = new EquimentItem().Parse(item);
                    GunActiveList.Add(equipment.Id, equipment);
                }
            }

            WingActiveList = new System.Collections.Generic.Dictionary<int, EquimentItem>();
            var wing_list = Utils.Get<System.Collections.Generic.List<object>>(data, "wing_list");
            if (wing_list != null)
            {
                foreach (var object_item in wing_list)
                {
                    var item = (System.Collections.Generic.Dictionary<string, object>)object_item;
                    EquimentItem equipment = new EquimentItem().Parse(item);
                    WingActiveList.Add(equipment.Id, equipment);
                }
            }

            int[] frame_list_arr = Utils.Get<int[]>(data, "frame");
            if (frame_list_arr != null)
            {
                FrameActiveList = new System.Collections.Generic.List<int>();
                foreach (var item in frame_list_arr)
                {
                    FrameActiveList.Add(Utils.ToInt(item));
                }
            }

            System.Collections.Generic.List<object> frame_list_list = Utils.Get<System.Collections.Generic.List<object>>(data, "frame");
            if (frame_list_list != null)
            {
                FrameActiveList = new System.Collections.Generic.List<int>();
                foreach (int item in frame_list_list)
                {
                    FrameActiveList.Add(item);
                }
            }

            int[] border_list_arr = Utils.Get<int[]>(data, "border");
            if (border_list_arr != null)
            {
                BorderActiveList = new System.Collections.Generic.List<int>();
                foreach (var item in border_list_arr)
                {
                    BorderActiveList.Add(Utils.ToInt(item));
                }
            }

            System.Collections.Generic.List<object> border_list_list = Utils.Get<System.Collections.Generic.List<object>>(data, "border");
            if (border_list_list != null)
            {
                BorderActiveList = new System.Collections.Generic.List<int>();
                foreach (int item in border_list_list)
                {
                    BorderActiveList.Add(item);
                }
            }

            Key1 = data.ContainsKey("key1") ? Utils.Get<string>(data, "key1") : string.Empty;
            Key2 = data.ContainsKey("key2") ? Utils.Get<string>(data, "key2") : string.Empty;
            Key3 = data.ContainsKey("key3") ? Utils.Get<string>(data, "key3") : string.Empty;

            return this;
        }

        /// <summary>
        /// Sets the total experience of one gun or wing, adding a new item with only Id and
        /// ExpValue when the id is not yet known; other equipment types are ignored. Parse must
        /// have run first so that the maps exist.
        /// </summary>
        public void UpdateExpValueEquiment(System.Collections.Generic.Dictionary<string, object> data)
        {
            int id = Utils.Get<int>(data, "id");
            EQUIPMENT_TYPE type = (EQUIPMENT_TYPE)Utils.Get<int>(data, "type");
            int total_exp_value = Utils.Get<int>(data, "total_exp_value");
            switch (type)
            {
                case EQUIPMENT_TYPE.GUN:
                    if (GunActiveList.ContainsKey(id))
                    {
                        GunActiveList[id].ExpValue = total_exp_value;
                    }
                    else
                    {
                        GunActiveList.Add(id, new EquimentItem() { Id = id, ExpValue = total_exp_value });
                    }
                    break;
                case EQUIPMENT_TYPE.WING:
                    if (WingActiveList.ContainsKey(id))
                    {
                        WingActiveList[id].ExpValue = total_exp_value;
                    }
                    else
                    {
                        WingActiveList.Add(id, new EquimentItem() { Id = id, ExpValue = total_exp_value });
                    }
                    break;
            }
        }

        /// <summary>
        /// Get Amount Currency By Type
        /// </summary>
        public long GetCurencyFromType(global::EnumChargeUnit unit)
        {
            // Stays 0 for None and for any unit not listed below; Diamond maps to Gem.
            long curAmount = 0;

            switch (unit)
            {
                case global::EnumChargeUnit.None:
                    break;
                case global::EnumChargeUnit.Gold:
                    curAmount = Gold;
                    break;
                case global::EnumChargeUnit.Diamond:
                    curAmount = Gem;
                    break;
                case global::EnumChargeUnit.Ticket:
                    curAmount = Ticket;
                    break;
                case global::EnumChargeUnit.Medal:
                    curAmount = Medal;
                    break;
            }

            return curAmount;
        }
    }

    public class SimpleAvatarData
    {
        public string Id;
        public string Asset;

        public SimpleAvatarData()
        {

        }
        public SimpleAvatarData(System.Collections.Generic.Dictionary<string, object> data)
        {
            Parse(data);
        }

        public void Parse(System.Collections.Generic.Dictionary<string, object> data)
        {

            // id is read as an int and stored as its decimal text, so 42 becomes "42".
            Id = Utils.Get<int>(data, "id").ToString();
            Asset = Utils.Get<string>(data, "asset");
        }
    }

    /// <summary>
    /// Dynamic 2D image record: a numeric id stored as text, an asset name and an optional image
    /// type.
    /// </summary>
    public class Asset2dData
    {
        public EnumDynamicImageType Type;
        public string Id;
        public string Asset;


        public Asset2dData()
        {

        }

        public Asset2dData(System.Collections.Generic.Dictionary<string, object> data)
        {
            Parse(data);
        }

        public void Parse(System.Collections.Generic.Dictionary<string, object> data)
        {
            // Same int-to-text id conversion as SimpleAvatarData.
            Id = Utils.Get<int>(data, "id").ToString();
            Asset = Utils.Get<string>(data, "asset");
            // Type is set only when the key exists; otherwise it keeps its previous value, which
            // is the enum's zero value on a new instance.
            if(data.ContainsKey("Type"))
            {
                Type = (EnumDynamicImageType)Utils.Get<int>(data, "Type");
            }
        }
    }
}

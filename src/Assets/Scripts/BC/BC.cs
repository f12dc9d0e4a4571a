/*
 * Holds the client-side data models for a game where guns fire at fish: the shared session state,
 * player and desk records, the store catalogue, and the spawn messages for fish, parades, bosses
 * and gift positions. BCModel is a lazily created shared instance that keeps connection endpoints
 * and the clock pair used for latency. Each other model fills itself from a string-keyed
 * dictionary through Utils.Get in its Parse method and returns itself, so creation and parsing
 * chain in one expression. GunConfigData builds id-keyed dictionaries of the catalogue entries,
 * and its lookups work only after its Parse has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    public class EquipmentProperty
    {
        /// <summary>
        /// Key looked up in the Properties dictionaries of guns and wings by their
        /// GetSpeedShotIncrease methods.
        /// </summary>
        public const string GUN_SPEED = "gun_speed";
    }

    /// <summary>
    /// Shared session model reached through Api; it holds endpoints, tokens and the clock pair that
    /// GetLatency compares server timestamps against.
    /// </summary>
    public class BCModel
    {
        /// <summary>
        /// Backing field for Api; set back to null by Logout so the next access builds a fresh
        /// model.
        /// </summary>
        private static BCModel _api;

        /// <summary>
        /// Created on first read of Player and kept until the whole model is dropped.
        /// </summary>
        private PlayerInfo _player;

        private AccountInfo _accountInfo;

        /// <summary>
        /// Master and game endpoints are kept as separate host, port and token triples so each
        /// connection carries its own credentials.
        /// </summary>
        public string MasterHostIp;
        public int MasterPort;
        public string MasterToken;

        public string GameHostIp;
        public int GamePort;
        public string GameToken;
        public string AvatarId;
        public bool IsFullScreen;
        /// <summary>
        /// Client clock reading, in seconds since startup, taken together with TimeServer; both
        /// must be set before GetLatency returns anything but zero.
        /// </summary>
        public float? StartTimeClient;
        /// <summary>
        /// Server timestamp paired with StartTimeClient, in the same thousandth-of-a-second unit
        /// that GetLatency converts the client delta into.
        /// </summary>
        public long? TimeServer;

        public static BCModel Api
        {
            // Creates the model on first access; it is not locked, so concurrent first reads from
            // several threads could each build one.
            get { return _api ?? (_api = new BCModel()); }
        }

        public PlayerInfo Player
        {
            get
            {
                // Lazy creation means callers never see a null Player while this model lives.
                if (_player == null)
                {
                    _player = new PlayerInfo();
                }
                return _player;
            }
        }

        public AccountInfo AccountInfo
        {
            get
            {
                // AccountInfo is created the same way as Player, on its first read.
                if (_accountInfo == null)
                {
                    _accountInfo = new AccountInfo();
                }
                return _accountInfo;
            }
        }

        /// <summary>
        /// Drops the whole shared model, so player, account, endpoints and clock pair are gone and
        /// the next Api read starts from empty fields.
        /// </summary>
        public void Logout()
        {
            _api = null;
        }

        /// <summary>
        /// Returns how many seconds old a server timestamp is, by projecting the stored server time
        /// forward by the client time elapsed since the pair was taken.
        /// </summary>
        public float GetLatency(long timeServer)
        {
            // Without a synchronised clock pair there is nothing to compare against, so zero
            // latency is reported.
            if (TimeServer == null || StartTimeClient == null)
            {
                return 0;
            }

            float dtStart = Time.realtimeSinceStartup;
            // Client seconds elapsed since the pair was taken, scaled to thousandths and
            // truncated; for example, 7.5 now minus 5.0 at start gives 2500.
            var deltaTime = (long) ((dtStart - StartTimeClient.Value) * 1000);
            // Estimated current server time minus the given stamp, back in seconds: with
            // TimeServer 10000, delta 2500 and a stamp of 12000 the result is 0.5.
            var val = ((TimeServer.Value + deltaTime) - timeServer)/1000f;
            // A stamp ahead of the estimate, caused by clock drift or rounding, is clamped so
            // latency is never negative.
            if (val < 0) val = 0;
            return val;
        }
    }

    /// <summary>
    /// Profile of the signed-in user, filled from a server dictionary by Parse.
    /// </summary>
    public class UserInfo
    {
        public int UserId;
        public long Gold;
        public long Gem;
        public string Nickname;
        public int Level;
        public long Exp;
        public int StationId;
        public int UserSkillPercent;
        public int Avatar;
        public int AvatarBorder;
        public int ActiveGunGroup;
        public int ActiveGun;
        public int ActiveWing;
        public int ActiveFrame;
        public int ActiveBorder;
        public List<int> GunGroupActiveList;
        public List<int> GunActiveList;
        public List<int> WingActiveList;
        public List<int> FrameActiveList;
        public List<int> BorderActiveList;

        /// <summary>
        /// Overwrites every field from the dictionary and rebuilds the five owned-item lists, so
        /// calling it again on the same object fully refreshes it.
        /// </summary>
        public UserInfo Parse(Dictionary<string, object> dic)
        {
            UserId = Utils.Get<int>(dic, "UserID");

            // Gold can come from three keys; they are checked in order, so bullet_left wins over
            // battle_gold, which wins over Gold, when several are present.
            if (dic.ContainsKey("Gold"))
            {
                Gold = Utils.Get<long>(dic, "Gold");
            }

            if (dic.ContainsKey("battle_gold"))
            {
                Gold = Utils.Get<long>(dic, "battle_gold");
            }

            if (dic.ContainsKey("bullet_left"))
            {
                Gold = Utils.Get<long>(dic, "bullet_left");
            }

            Gem = Utils.Get<long>(dic, "gem");
            Nickname = Utils.Get<string>(dic, "Nickname");
            Level = Utils.Get<int>(dic, "Level");
            Exp = Utils.Get<long>(dic, "Exp");
            StationId = Utils.Get<int>(dic, "StationID");
            // Skill percent is not read from the message and is reset to zero on every parse.
            UserSkillPercent = 0;
            Avatar = Utils.Get<int>(dic, "avatar");
            AvatarBorder = Utils.Get<int>(dic, "avatar_border");
            ActiveGunGroup = Utils.Get<int>(dic, "active_gun_group");
            ActiveGun = Utils.Get<int>(dic, "active_gun");
            ActiveWing = Utils.Get<int>(dic, "active_wing");
            ActiveFrame = Utils.Get<int>(dic, "active_frame");
            ActiveBorder = Utils.Get<int>(dic, "avatar_border");

            //active
            GunGroupActiveList = new List<int>();
            // Each owned-item list starts empty, and a missing or null array leaves it empty
            // rather than null, so readers can iterate without a check.
            var gunList = Utils.Get<int[]>(dic, "gun_group");
            if (gunList != null)
            {
                foreach (var itemObj in gunList)
                {
                    GunGroupActiveList.Add(Utils.ToInt(itemObj));
                }
            }

            GunActiveList = new List<int>();
            var gunActiveList = Utils.Get<int[]>(dic, "gun");
            if (gunActiveList != null)
            {
                foreach (var itemObj in gunActiveList)
                {
                    GunActiveList.Add(Utils.ToInt(itemObj));
                }
            }

            WingActiveList = new List<int>();
            var wingActiveList = Utils.Get<int[]>(dic, "wing");
            if (wingActiveList != null)
            {
                foreach (var itemObj in wingActiveList)
                {
                    WingActiveList.Add(Utils.ToInt(itemObj));
                }
            }

            FrameActiveList = new List<int>();
            var frameActiveList = Utils.Get<int[]>(dic, "frame");
            if (frameActiveList != null)
            {
                foreach (var itemObj in frameActiveList)
                {
                    FrameActiveList.Add(Utils.ToInt(itemObj));
                }
            }

            BorderActiveList = new List<int>();
            var borderList = Utils.Get<int[]>(dic, "border");
            if (borderList != null)
            {
                foreach (var itemObj in borderList)
                {
                    BorderActiveList.Add(Utils.ToInt(itemObj));
                }
            }
            return this;
        }
    }

    /// <summary>
    /// Record for a player seated at a desk, filled from a server dictionary; unlike UserInfo it
    /// carries a VIP level and a string avatar id.
    /// </summary>
    public class UserInDeskInfo
    {
        public int UserId;
        public long Gold;
        public long Gem;
        public string Nickname;
        public int VIPLevel;
        public int StationId;
        public int PKBulletMultiple;
        public string AvatarID;
        public int AvatarBorderID;
        public int ActiveGunGroup;
        public int ActiveGun;
        public int ActiveWing;
        public int ActiveFrame;
        public int ActiveBorder;

        public UserInDeskInfo Parse(Dictionary<string, object> dic)
        {
            // An empty or null dictionary yields null instead of this, and no field is touched, so
            // callers must check the result.
            if (Utils.IsDicNullOrEmpty(dic))
            {
                return null;
            }
            UserId = Utils.Get<int>(dic, "UserID");
            // Same Gold order as UserInfo: bullet_left overrides battle_gold, which overrides
            // Gold.
            if (dic.ContainsKey("Gold"))
            {
                Gold = Utils.Get<long>(dic, "Gold");
            }

            if (dic.ContainsKey("battle_gold"))
            {
                Gold = Utils.Get<long>(dic, "battle_gold");
            }

            if (dic.ContainsKey("bullet_left"))
            {
                Gold = Utils.Get<long>(dic, "bullet_left");
            }

            // PKBulletMultiple keeps its previous value when BulletMultiple is absent, because it
            // is only assigned when the key exists.
            if (dic.ContainsKey("BulletMultiple"))
            {
                PKBulletMultiple = Utils.Get<int>(dic, "BulletMultiple");
            }

            Gem = Utils.Get<long>(dic, "gem");
            Nickname = Utils.Get<string>(dic, "Nickname");
            VIPLevel = Utils.Get<int>(dic, "vip_level");
            AvatarID = Utils.Get<string>(dic, "avatar");
            AvatarBorderID = Utils.Get<int>(dic, "avatar_border");
            ActiveGunGroup = Utils.Get<int>(dic, "active_gun_group");
            ActiveGun = Utils.Get<int>(dic, "active_gun");
            ActiveWing = Utils.Get<int>(dic, "active_wing");
            ActiveFrame = Utils.Get<int>(dic, "active_frame");
            ActiveBorder = Utils.Get<int>(dic, "avatar_border");
            StationId = Utils.Get<int>(dic, "StationID");
            return this;
        }
    }

    //store data info
    #region store data info
    public class GunGroupInfo
    {
        public int ID;

        public string Name;

        public string Grade;

        public int Bounce;

        public List<int> Guns;

        public long Cost;

        public int Currency;

        public int AllowBuy;

        public string Asset;

        public string UpgradeAsset;

        public int RequireVIP;

        public string Description;

        public int SkillID;

        public bool IsActive;

        public bool IsInUse;

        public bool IsSelected;

        /// <summary>
        /// Fills one gun group from its store entry; GunConfigData calls it for each element of
        /// gun_groups.
        /// </summary>
        public GunGroupInfo Parse(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "group_id");
            Name = Utils.Get<string>(dic, "name");
            Grade = Utils.Get<string>(dic, "grade");
            Bounce = Utils.Get<int>(dic, "bounce");
            RequireVIP = Utils.Get<int>(dic, "require_vip");

            // Guns holds the group's gun ids in message order; GunConfigData treats index 0 as the
            // group's default gun.
            Guns = new List<int>();
            var guns = Utils.Get<List<object>>(dic, "gun");
            // The gun list is iterated without a null check, so a missing gun key throws here if
            // Utils.Get returns null.
            foreach (var gun in guns)
            {
                Guns.Add(Utils.ToInt(gun));
            }

            Currency = Utils.Get<int>(dic, "currency");
            Cost = Utils.Get<long>(dic, "price");
            Currency = Utils.Get<int>(dic, "currency");
            AllowBuy = Utils.Get<int>(dic, "allowBuy");
            Asset = Utils.Get<string>(dic, "asset");
            UpgradeAsset = Utils.Get<string>(dic, "upgrade_asset");
            Description = Utils.Get<string>(dic, "desc");

            var skillList = Utils.Get<List<object>>(dic, "skills");
            // Each skill entry must be a dictionary; when several are listed, SkillID ends with
            // the id of the last one.
            if (skillList.Count > 0)
            {
                foreach (Dictionary<string, object> skillObj in skillList)
                {
                    SkillID = Utils.Get<int>(skillObj, "id");
                }
            }

            return this;
        }
    }

    public class GunKindInfo
    {
        public int ID;

        public string Name;

        public string Asset;

        public int GroupID;

        public string Grade;

        public int Bounce;

        public string Description;

        public List<object> ParamList;

        public long Cost;

        public int Currency;

        public int AllowBuy;

        public int RequireVip;

        public int SkillID;

        public List<BulletMultipleInfo> BulletMultiple;

        public List<GunSkinInfo> Skins;

        public Dictionary<string, object> Properties;

        public bool IsActive;

        public bool IsInUse;

        public bool IsSelected;

        /// <summary>
        /// Fills one gun kind from its store entry, including the nested bullet-multiple tiers,
        /// skins and property list.
        /// </summary>
        public GunKindInfo Parse(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "id");
            Name = Utils.Get<string>(dic, "name");
            Asset = Utils.Get<string>(dic, "asset");
            GroupID = Utils.Get<int>(dic, "group_id");
            Grade = Utils.Get<string>(dic, "grade");
            Bounce = Utils.Get<int>(dic, "bounce");
            Description = Utils.Get<string>(dic, "loc_desc");
            ParamList = Utils.Get<List<object>>(dic, "loc_params");
            Cost = Utils.Get<long>(dic, "gun_cost");
            Currency = Utils.Get<int>(dic, "cost_currency");
            SkillID = Utils.Get<int>(dic, "skill");
            RequireVip = Utils.Get<int>(dic, "require_vip");

            BulletMultiple = new List<BulletMultipleInfo>();
            var bulletMultipleList = Utils.Get<List<object>>(dic, "bullet_multiple");
            // Every bullet_multiple element must be a dictionary; the cast in foreach throws on
            // any other element type.
            foreach (Dictionary<string, object> multipleDic in bulletMultipleList)
            {
                BulletMultiple.Add(new BulletMultipleInfo().Parse(multipleDic));
            }

            Skins = new List<GunSkinInfo>();
            var skinList = Utils.Get<List<object>>(dic, "gun_skin");
            foreach (Dictionary<string, object> multipleDic in skinList)
            {
                // Each skin gets this gun's ID, so the gun id must be read before the skins.
                Skins.Add(new GunSkinInfo().Parse(ID, multipleDic));
            }
            // Properties is rebuilt on each parse; property names must be unique, since
            // Dictionary.Add throws on a repeated name.
            Properties = new Dictionary<string, object>();
            var properties = Utils.Get<List<object>>(dic, "property_list");
            if (properties != null)
            {
                foreach (Dictionary<string, object> property in properties)
                {
                    var name = Utils.Get<string>(property, "name");
                    // Indexing throws KeyNotFoundException when a property entry has no value key.
                    var value = property["value"];
                    Properties.Add(name, value);
                }
            }
            return this;
        }

        /// <summary>
        /// Returns the gun_speed property converted to float, or 0 when the gun has no such
        /// property.
        /// </summary>
        public float GetSpeedShotIncrease()
        {
            float result = 0;
            if (Properties != null && Properties.ContainsKey(EquipmentProperty.GUN_SPEED))
            {
                result = Utils.Get<float>(Properties, EquipmentProperty.GUN_SPEED);
            }
            return result;
        }
    }
    /// <summary>
    /// Store entry for a wing; it carries its own property list and speed lookup, built the same
    /// way as a gun's.
    /// </summary>
    public class WingKindInfo
    {
        public int ID;

        public string Asset2d;

        public string Asset3d;

        public long Cost;

        public int Currency;

        public string Name;

        public string Description;

        public List<object> ParamList;

        public int RequireVip;

        public Dictionary<string,object> Properties;

        public bool IsActive;

        public bool IsInUse;

        public bool IsSelected;

        public WingKindInfo Parse(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "id");  
            Asset2d = Utils.Get<string>(dic, "asset2d");
            Asset3d = Utils.Get<string>(dic, "asset3d");
            Cost = Utils.Get<long>(dic, "price");     
            Currency = Utils.Get<int>(dic, "currency_type");
            Name = Utils.Get<string>(dic, "name");
            Description = Utils.Get<string>(dic, "loc_desc");
            ParamList = Utils.Get<List<object>>(dic, "loc_params");
            RequireVip = Utils.Get<int>(dic, "require_vip");
            // Properties is rebuilt from property_list, with the same rules as guns: a repeated
            // name throws on Add, and an entry without value throws on indexing.
            Properties = new Dictionary<string, object>();
            var properties = Utils.Get<List<object>>(dic, "property_list");
            if (properties != null)
            {
                foreach (Dictionary<string, object> property in properties)
                {
                    var name = Utils.Get<string>(property, "name");
                    var value = property["value"];
                    Properties.Add(name, value);
                }
            }
            return this;
        }

        /// <summary>
        /// Wings can also add shot speed; the result is 0 when no gun_speed property is listed.
        /// </summary>
        public float GetSpeedShotIncrease()
        {
            float result = 0;
            if (Properties != null && Properties.ContainsKey(EquipmentProperty.GUN_SPEED))
            {
                result = Utils.Get<float>(Properties, EquipmentProperty.GUN_SPEED);
            }
            return result;
        }
    }

    /// <summary>
    /// Store entry for a frame; Parse only copies flat fields and has no nested lists.
    /// </summary>
    public class FrameKindInfo
    {
        public int ID;

        public string Icon;

        public string Asset2d;

        public long Cost;

        public int Currency;

        public string Name;

        public string Description;

        public int RequireVip;

        public FrameKindInfo Parse(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "id");
            Asset2d = Utils.Get<string>(dic, "asset2d");
            Icon = Utils.Get<string>(dic, "icon");
            Cost = Utils.Get<long>(dic, "price");
            Currency = Utils.Get<int>(dic, "currency_type");
            Name = Utils.Get<string>(dic, "name");
            Description = Utils.Get<string>(dic, "desc");
            RequireVip = Utils.Get<int>(dic, "require_vip");
            return this;
        }
    }

    /// <summary>
    /// Store entry for a border; note its price comes from the cost key, not price as for wings and
    /// frames.
    /// </summary>
    public class BorderKindInfo
    {
        public int ID;

        public string Asset;

        public long Cost;

        public int Currency;

        public string Name;

        public string Description;

        public int RequireVip;

        public BorderKindInfo Parse(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "id");
            Asset = Utils.Get<string>(dic, "asset");
            Cost = Utils.Get<long>(dic, "cost");
            Currency = Utils.Get<int>(dic, "currency_type");
            Name = Utils.Get<string>(dic, "name");
            Description = Utils.Get<string>(dic, "desc");
            RequireVip = Utils.Get<int>(dic, "require_vip");
            return this;
        }
    }

    /// <summary>
    /// Parsed store catalogue, keyed by id for each item kind; every dictionary stays null until
    /// Parse runs, so lookups before that throw.
    /// </summary>
    public class GunConfigData
    {
        public Dictionary<int, GunGroupInfo> GunGroups;

        public Dictionary<int, GunKindInfo> Guns;

        public Dictionary<int, WingKindInfo> Wings;

        public Dictionary<int, FrameKindInfo> Frames;

        public Dictionary<int, BorderKindInfo> Borders;

        /// <summary>
        /// Group id of the first entry in gun_groups, used by GetGunBaseDefault.
        /// </summary>
        public int DefaultGroupId;

        public GunConfigData Parse(Dictionary<string, object> dic)
        {
            // All five lists are read from the nested items dictionary, not from the top level.
            var itemList = Utils.Get<Dictionary<string, object>>(dic, "items");

            GunGroups = new Dictionary<int, GunGroupInfo>();
            var groupList = Utils.Get<List<object>>(itemList, "gun_groups");
            int index = 0;
            foreach (Dictionary<string, object> groupDic in groupList)
            {
                // Only the first group sets DefaultGroupId, because index is raised once and never
                // reset.
                if (index == 0)
                {
                    DefaultGroupId = Utils.Get<int>(groupDic, "group_id");
                    index++;
                }
                // Ids must be unique per kind, since Dictionary.Add throws ArgumentException on a
                // repeated id.
                GunGroups.Add(Utils.Get<int>(groupDic, "group_id"), new GunGroupInfo().Parse(groupDic));
            }

            Guns = new Dictionary<int, GunKindInfo>();
            var gunList = Utils.Get<List<object>>(itemList, "guns");
            foreach (Dictionary<string, object> gunDic in gunList)
            {
                Guns.Add(Utils.Get<int>(gunDic, "id"), new GunKindInfo().Parse(gunDic));
            }

            Wings = new Dictionary<int, WingKindInfo>();
            var wingList = Utils.Get<List<object>>(itemList, "wings");
            foreach (Dictionary<string, object> wingDic in wingList)
            {
                Wings.Add(Utils.Get<int>(wingDic, "id"), new WingKindInfo().Parse(wingDic));
            }

            Frames = new Dictionary<int, FrameKindInfo>();
            var frameList = Utils.Get<List<object>>(itemList, "frames");
            foreach (Dictionary<string, object> frameDic in frameList)
            {
                Frames.Add(Utils.Get<int>(frameDic, "id"), new FrameKindInfo().Parse(frameDic));
            }
            Borders = new Dictionary<int, BorderKindInfo>();
            var borderList = Utils.Get<List<object>>(itemList, "borders");
            foreach (Dictionary<string, object> borderDic in borderList)
            {
                Borders.Add(Utils.Get<int>(borderDic, "id"), new BorderKindInfo().Parse(borderDic));
            }
            return this;
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown group id; the other lookups below
        /// follow the same rule for their kinds.
        /// </summary>
        public GunGroupInfo GetGunGroupBaseOnGunGroupID(int groupID)
        {
            if (GunGroups.ContainsKey(groupID))
            {
                return GunGroups[groupID];
            }
            return null;
        }

        public GunKindInfo GetGunBaseOnGunID(int gunID)
        {
            if (Guns.ContainsKey(gunID))
            {
                return Guns[gunID];
            }
            return null;
        }

        /// <summary>
        /// Resolves the group's first gun; an unknown group id gives null and the Guns access then
        /// throws NullReferenceException, as does a group with an empty gun list.
        /// </summary>
        public GunKindInfo GetGunDefaultOfGunGroup(int groupID)
        {
            return GetGunBaseOnGunID(GetGunGroupBaseOnGunGroupID(groupID).Guns[0]);
        }

        public WingKindInfo GetWingBaseOnWingID(int wingID)
        {
            if (Wings.ContainsKey(wingID))
            {
                return Wings[wingID];
            }
            return null;
        }

        public FrameKindInfo GetFrameBaseOnFrameID(int frameID)
        {
            if (Frames.ContainsKey(frameID))
            {
                return Frames[frameID];
            }
            return null;
        }

        public BorderKindInfo GetBorderBaseOnBorderID(int borderID)
        {
            if (Borders.ContainsKey(borderID))
            {
                return Borders[borderID];
            }
            return null;
        }

        /// <summary>
        /// Default gun is the first gun of the first parsed group; null is returned only when no
        /// group with DefaultGroupId exists, for example when gun_groups was empty.
        /// </summary>
        public GunKindInfo GetGunBaseDefault()
        {
            if (GunGroups.ContainsKey(DefaultGroupId))
            {
                return GetGunBaseOnGunID(GetGunGroupBaseOnGunGroupID(DefaultGroupId).Guns[0]);
            }
            return null;
        }
    }

    /// <summary>
    /// One bet tier of a gun: the money amount and its level position.
    /// </summary>
    public class BulletMultipleInfo
    {
        public int Money;
        public int LevelIndex;
        public BulletMultipleInfo Parse(Dictionary<string, object> dic)
        {
            Money = Utils.Get<int>(dic, "money");
            LevelIndex = Utils.Get<int>(dic, "level_index");
            return this;
        }
        /// <summary>
        /// Overload for building a tier in code without a dictionary.
        /// </summary>
        public BulletMultipleInfo Parse(int money, int levelIndex)
        {
            Money = money;
            LevelIndex = levelIndex;
            return this;
        }
    }

    /// <summary>
    /// Display and network ids for one skin of a gun.
    /// </summary>
    public class GunSkinInfo
    {
        public int ID;
        public string AvatarID;
        public string PrefabID;
        public int BulletID;
        public int NetID;

        /// <summary>
        /// Takes the owning gun's id from the caller, because the skin dictionary itself is not
        /// read for an id.
        /// </summary>
        public GunSkinInfo Parse(int id, Dictionary<string, object> dic)
        {
            ID = id;
            AvatarID = Utils.Get<string>(dic, "avatar_id");
            PrefabID = Utils.Get<string>(dic, "prefab_id");
            BulletID = Utils.Get<int>(dic, "bullet_id");
            NetID = Utils.Get<int>(dic, "net_id");
            return this;
        }
    }
    #endregion

    /// <summary>
    /// Settings for a demo scene: a spawn interval, per-axis integer bounds, and the fish kinds and
    /// path kinds to use.
    /// </summary>
    public class SkinDemoData
    {
        //time to spawn fish
        public float SpawnTime;
        public int MinZ;
        public int MaxZ;
        public int MinX;
        public int MaxX;
        public int MinY;
        public int MaxY;
        public List<int> FishKinds;
        public List<int> FishPaths;
        /// <summary>
        /// The two list keys are iterated without a null check, so both must be present; elements
        /// are converted through Utils.ToInt.
        /// </summary>
        public SkinDemoData Parse(Dictionary<string, object> dic)
        {
            SpawnTime = Utils.Get<float>(dic, "spawn_time");
            MinZ = Utils.Get<int>(dic, "min_z");
            MaxZ = Utils.Get<int>(dic, "max_z");
            MinX = Utils.Get<int>(dic, "min_x");
            MaxX = Utils.Get<int>(dic, "max_x");
            MinY = Utils.Get<int>(dic, "min_y");
            MaxY = Utils.Get<int>(dic, "max_y");
            FishKinds = new List<int>();
            var fishKindList = Utils.Get<List<object>>(dic, "fish_kind");
            foreach (object fishKind in fishKindList)
            {
                FishKinds.Add(Utils.ToInt(fishKind));
            }
            FishPaths = new List<int>();
            var fishPathList = Utils.Get<List<object>>(dic, "path_kind");
            foreach (object fishPath in fishPathList)
            {
                FishPaths.Add(Utils.ToInt(fishPath));
            }
            return this;
        }
    }

    /// <summary>
    /// Chat entry: id, localisation key and 2D asset, set either by the constructor or by Parse
    /// from the same keys.
    /// </summary>
    public class ChatInfo
    {
        public int ID;
        public string LocID;
        public string Asset2D;

        public ChatInfo(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "id");
            LocID = Utils.Get<string>(dic, "loc_id");
            Asset2D = Utils.Get<string>(dic, "asset2d");
        }

        public ChatInfo Parse(Dictionary<string, object> dic)
        {
            ID = Utils.Get<int>(dic, "id");
            LocID = Utils.Get<string>(dic, "loc_id");
            Asset2D = Utils.Get<string>(dic, "asset2d");
            return this;

        }
    }

    /// <summary>
    /// One spawned fish as sent by the server, including its start position and an optional shop
    /// item.
    /// </summary>
    public class FishInfo
    {
        public int     FishId;
        public int     FishKind;
        public int     SpecialKind;
        public Vector3 Pos;
        public int     PathKind;
   
        public int ItemId;
        public int ItemType;
        public int BirthTime;

        /// <summary>
        /// BirthTime is not read here and keeps its previous value, which is zero for a new object.
        /// </summary>
        public FishInfo Parse(Dictionary<string, object> dic)
        {
            FishId = Utils.Get<int>(dic, "FishID");
   
            FishKind = Utils.Get<int>(dic, "FishKind");
            SpecialKind = Utils.Get<int>(dic, "SpecialKind");
            // Position is built from three separate float keys rather than a nested vector.
            Pos = new Vector3(Utils.Get<float>(dic, "PosX"), Utils.Get<float>(dic, "PosY"),
                              Utils.Get<float>(dic, "PosZ"));
            PathKind = Utils.Get<int>(dic, "PathKind");

            ItemId = Utils.Get<int>(dic, "shop_id");
            ItemType = Utils.Get<int>(dic, "itemGroupType");

            return this;
        }

        /// <summary>
        /// Builds a multi-line debug string; ItemType and BirthTime are not included.
        /// </summary>
        public string Trace()
        {
            string lognya = "Fish ID: " + FishId +
                            "\nFish kind: " + FishKind +
                            "\nSpecial kind: " + SpecialKind +
                            "\nPos: " + Pos +
                            "\nPath kind: " + PathKind +
                            "\nItemId: " + ItemId;

            return lognya;
        }
    }

    /// <summary>
    /// A parade of fish that share one path and birth time; the raw dictionary is kept for
    /// debugging.
    /// </summary>
    public class ParadeFishRealTimeInfo
    {
        public int                        PathKind;
        public int                        BirthTime;
        public List<FishInfo>             ListFish;
        public Dictionary<string, object> Dic;

        public ParadeFishRealTimeInfo Parse(Dictionary<string, object> dic)
        {
            // Keeps a reference to the caller's dictionary, so later changes to it show through
            // TraceDictionary.
            Dic = dic;
            PathKind  = Utils.Get<int>(dic, "PathKind");
            BirthTime = Utils.Get<int>(dic, "BirthTime");

            ListFish = new List<FishInfo>();
            var listFish = Utils.Get<List<object>>(dic, "ListFish");
            // Each parade fish gets only id, kind and special kind; Pos, PathKind and item fields
            // stay at defaults because the group's PathKind covers the path.
            foreach (Dictionary<string, object> fishObj in listFish)
            {
                var fish = new FishInfo();
                fish.FishId      = Utils.Get<int>(fishObj, "FishID");
                fish.FishKind    = Utils.Get<int>(fishObj, "FishKind");
                fish.SpecialKind = Utils.Get<int>(fishObj, "SpecialKind");
                ListFish.Add(fish);
            }
            return this;
        }

        public Dictionary<string, object> TraceDictionary()
        {
            return Dic;
        }

        public string Trace()
        {
            string lognya = "Path kind: " + PathKind +
                            "\nBirth time: " + BirthTime;

            return lognya;
        }
    }

    /// <summary>
    /// Boss spawn record; the id comes from BossID and the path from BossPathKind, keys that differ
    /// from those of FishInfo.
    /// </summary>
    public class BossFishInfo
    {
        public int     FishId;
        public int     FishKind;
        public int     PathKind;
        public long    BirthTime;
        public int ItemId;
        public BossFishInfo Parse(Dictionary<string, object> dic)
        {
            FishId    = Utils.Get<int>(dic, "BossID");
            FishKind  = Utils.Get<int>(dic, "FishKind");
            PathKind  = Utils.Get<int>(dic, "BossPathKind");
            BirthTime = Utils.Get<int>(dic, "BirthTime");
            ItemId = Utils.Get<int>(dic, "ItemID");
            return this;
        }

        /// <summary>
        /// Builds a multi-line debug string of all five fields.
        /// </summary>
        public string Trace()
        {
            string lognya = "Fish id: " + FishId +
                            "\nFish kind: " + FishKind +
                            "\nPath kind: " + PathKind +
                            "\nBirth time: " + BirthTime +
                            "\n Item id: "+ ItemId;

            return lognya;
        }
    }

    /// <summary>
    /// Screen or world positions for gift effects, sent as colon-separated strings, and when they
    /// appear.
    /// </summary>
    public class UserGiftPosition
    {
        public List<Vector3> UserPositions;
        public float AppearTime;
        
        /// <summary>
        /// Each element of data must be a dictionary, and positions come from its user_position
        /// list.
        /// </summary>
        public UserGiftPosition Parse(Dictionary<string, object> dic)
        {
            UserPositions = new List<Vector3>();
            var listData = Utils.Get<List<object>>(dic, "data");
            var tempData = new List<object>();
            // tempData is replaced on each pass, so only the final entry's user_position list
            // reaches the conversion loop below.
            foreach (Dictionary<string, object> userData in listData)
            {
                tempData = Utils.Get<List<object>>(userData, "user_position");
            }
            foreach (var result in tempData)
            {
                // Each element is turned into text before conversion, so numbers and strings are
                // both accepted as long as their text has the colon format.
                UserPositions.Add(StringConverter(result.ToString()));
            }
            AppearTime = Utils.Get<float>(dic, "appear_time");
            return this;
        }
        /// <summary>
        /// Turns text such as "1.5:2:-3" into (1.5, 2, -3); parts beyond the third are ignored.
        /// </summary>
        Vector3 StringConverter(string input)
        {
            var temp = input.Split(':');
            Vector3 returnResult = Vector3.zero;
            // Fewer than three parts gives Vector3.zero instead of an error.
            if (temp.Length > 2)
            {
                 // Invariant culture makes the dot the decimal separator on every device locale; a
                 // part that is not a number makes float.Parse throw FormatException.
                 returnResult = new Vector3(float.Parse(temp[0], System.Globalization.CultureInfo.InvariantCulture),
                                                       float.Parse(temp[1], System.Globalization.CultureInfo.InvariantCulture),
                                                       float.Parse(temp[2], System.Globalization.CultureInfo.InvariantCulture));                       
            }
            return returnResult;
        }
    }
}

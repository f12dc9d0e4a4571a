/*
 * Holds the game's parsed configuration tables in memory and builds reward lists from them. Each
 * table is a lazily created list or dictionary, and LoadData fills it from one named JSON payload.
 * Payloads with no matching case are kept as raw text in RawDataConfig. The reward builders read
 * SuiteCommonData or SuiteDropRateData and resolve each entry through SkillInfos and
 * ListConsumable. Those two tables therefore need to be loaded before rewards are built, or skill
 * and consumable entries are dropped. The small lookup helpers read FishWiki, Shop and SkillInfos
 * and return defaults when an entry is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio;
using Studio.BC;

public class DataConfigManager
{
	private Dictionary<int, SuiteCommonData> _suiteCommonData;

	/// <summary>
	/// The getter creates an empty dictionary on first read, so callers never see null. The setter
	/// can swap in a whole table, and assigning null just makes the next read start a new empty
	/// one.
	/// </summary>
	public Dictionary<int, SuiteCommonData> SuiteCommonData
	{
		get
		{
			if (_suiteCommonData == null)
			{
				_suiteCommonData = new Dictionary<int, SuiteCommonData>();
			}
			return _suiteCommonData;
		}
		set
		{
			_suiteCommonData = value;
		}
	}

	/// <summary>
	/// Keyed by SuiteDropRateId and filled by the "suite_drop_rate" payload;
	/// GetSuiteDropRateRewards is its reader.
	/// </summary>
	private Dictionary<int, SuiteDropRateData> _suiteDropRateData;

	public Dictionary<int, SuiteDropRateData> SuiteDropRateData
	{
		get
		{
			if (_suiteDropRateData == null)
			{
				_suiteDropRateData = new Dictionary<int, SuiteDropRateData>();
			}
			return _suiteDropRateData;
		}
		set
		{
			_suiteDropRateData = value;
		}
	}

	/// <summary>
	/// Keyed by ShopId from the "consumable_item" payload; reward entries of type Consumable are
	/// matched against these keys.
	/// </summary>
	private Dictionary<int, ConsumableItemData> _listConsumable;

	public Dictionary<int, ConsumableItemData> ListConsumable
	{
		get
		{
			if (_listConsumable == null)
			{
				_listConsumable = new Dictionary<int, ConsumableItemData>();
			}
			return _listConsumable;
		}
		set
		{
			_listConsumable = value;
		}
	}

	private List<LifeQuestItemData> _listLifeQuest;

	public List<LifeQuestItemData> ListLifeQuest
	{
		get
		{
			if (_listLifeQuest == null)
			{
				_listLifeQuest = new List<LifeQuestItemData>();
			}
			return _listLifeQuest;
		}
	}

	private List<AchievementItemData> _listAchievement;

	public List<AchievementItemData> ListAchievement
	{
		get
		{
			if (_listAchievement == null)
			{
				_listAchievement = new List<AchievementItemData>();
			}
			return _listAchievement;
		}
	}

	/// <summary>
	/// One list per image type. The avatar and border payloads each replace only their own entry
	/// and leave other types untouched.
	/// </summary>
	private Dictionary<EnumDynamicImageType, List<Asset2dData>> _asset2d;

	public Dictionary<EnumDynamicImageType, List<Asset2dData>> Asset2d
	{
		get
		{
			if (_asset2d == null)
			{
				_asset2d = new Dictionary<EnumDynamicImageType, List<Asset2dData>>();
			}
			return _asset2d;
		}
	}

	private List<ShopItemData> _Shop;

	public List<ShopItemData> Shop
	{
		get
		{
			if (_Shop == null)
			{
				_Shop = new List<ShopItemData>();
			}
			return _Shop;
		}
	}

	/// <summary>
	/// Unparsed JSON text keyed by config name, holding every payload LoadData has no dedicated
	/// case for.
	/// </summary>
	private Dictionary<string, string> _rawDataConfig;

	public Dictionary<string, string> RawDataConfig
	{
		get
		{
			if (_rawDataConfig == null)
			{
				_rawDataConfig = new Dictionary<string, string>();
			}
			return _rawDataConfig;
		}
	}

	/// <summary>
	/// Keyed by FishKind. GetFishGroupType, GetFishSpeed and GetFishScale fall back to fixed
	/// defaults when a kind is absent.
	/// </summary>
	private Dictionary<int, FishWikiData> _fishWiki;

	public Dictionary<int, FishWikiData> FishWiki
	{
		get
		{
			if (_fishWiki == null)
			{
				_fishWiki = new Dictionary<int, FishWikiData>();
			}
			return _fishWiki;
		}
	}
	private Dictionary<int, SpecialFishEffectData> _specialFishFx;

	public Dictionary<int, SpecialFishEffectData> SpecialFishFx
	{
		get
		{
			if (_specialFishFx == null)
			{
				_specialFishFx = new Dictionary<int, SpecialFishEffectData>();
			}
			return _specialFishFx;
		}
	}

	private Dictionary<int, VipItemData> _vipInfo;

	public Dictionary<int, VipItemData> VipInfo
	{
		get
		{
			if (_vipInfo == null)
			{
				_vipInfo = new Dictionary<int, VipItemData>();
			}
			return _vipInfo;
		}
	}

	private List<LimitFunctionData> _limitFunction;

	public List<LimitFunctionData> LimitFunction
	{
		get
		{
			if (_limitFunction == null)
			{
				_limitFunction = new List<LimitFunctionData>();
			}
			return _limitFunction;
		}
	}

	/// <summary>
	/// Unlike the other tables this one is not created on read, so it stays null until a
	/// "gun_config" payload parses to a non-null dictionary.
	/// </summary>
	private GunConfigData _skins;

	public GunConfigData Skins
	{
		get
		{
			return _skins;
		}
		set
		{
			_skins = value;
		}
	}

	/// <summary>
	/// Keyed by ShopId, not by the skill's Id; GetSkillBaseOnSkillID has to scan the values to find
	/// a skill by Id.
	/// </summary>
	private Dictionary<int, SkillItemData> _skillInfos;

	public Dictionary<int, SkillItemData> SkillInfos
	{
		get
		{
			if (_skillInfos == null)
			{
				_skillInfos = new Dictionary<int, SkillItemData>();
			}
			return _skillInfos;
		}
	}

	private Dictionary<int, IngameSkillData> _ingameSkillData;

	public Dictionary<int, IngameSkillData> IngameSkillData
	{
		get
		{
			if (_ingameSkillData == null)
			{
				_ingameSkillData = new Dictionary<int, IngameSkillData>();
			}
			return _ingameSkillData;
		}
	}

	private Dictionary<int, SkillHintData> _skillHint;
	public Dictionary<int, SkillHintData> SkillHint
	{
		get
		{
			if (_skillHint == null)
			{
				_skillHint = new Dictionary<int, SkillHintData>();
			}
			return _skillHint;
		}
	}

	private List<ChatInfo> _chatInfos;
	public List<ChatInfo> ChatInfos
	{
		get
		{
			if (_chatInfos == null)
			{
				_chatInfos = new List<ChatInfo>();
			}
			return _chatInfos;
		}
	}

	private List<ChallengeData> _challenges;

	public List<ChallengeData> Challenges
	{
		get
		{
			if (_challenges == null)
			{
				_challenges = new List<ChallengeData>();
			}
			return _challenges;
		}
	}

	private Dictionary<int, FishAnimationData> _fishAnimations;

	public Dictionary<int, FishAnimationData> FishAnimations
	{
		get
		{
			if (_fishAnimations == null)
			{
				_fishAnimations = new Dictionary<int, FishAnimationData>();
			}
			return _fishAnimations;
		}
	}
	private Dictionary<int, FishKingData> _fishKingData;
	public Dictionary<int, FishKingData> FishKingData
	{
		get
		{
			if (_fishKingData == null)
			{
				_fishKingData = new Dictionary<int, FishKingData>();
			}
			return _fishKingData;
		}
	}

	/// <summary>
	/// Keyed by Pos. The setter lets LoadData swap in a copy rebuilt in ascending Pos order.
	/// </summary>
	private Dictionary<int, TournamentData> _tournamentDatas;
	public Dictionary<int, TournamentData> TournamentDatas
	{
		get
		{
			if (_tournamentDatas == null)
			{
				_tournamentDatas = new Dictionary<int, TournamentData>();
			}
			return _tournamentDatas;
		}
		set
		{
			_tournamentDatas = value;
		}
	}

	private List<NonBattleData> _nonbattleDatas;
	public List<NonBattleData> NonBattleDatas
	{
		get
		{
			if (_nonbattleDatas == null)
			{
				_nonbattleDatas = new List<NonBattleData>();
			}
			return _nonbattleDatas;
		}
	}

	/// <summary>
	/// Center and bottom buttons share the BCCentralViewData type but live in separate tables, each
	/// keyed by its own ID.
	/// </summary>
	private Dictionary<int, BCCentralViewData> _centerButtonViewDatas;
	public Dictionary<int, BCCentralViewData> CenterButtonViewDatas
	{
		get
		{
			if (_centerButtonViewDatas == null)
			{
				_centerButtonViewDatas = new Dictionary<int, BCCentralViewData>();
			}
			return _centerButtonViewDatas;
		}
	}
	private Dictionary<int, BCCentralViewData> _bottomButtonViewDatas;
	public Dictionary<int, BCCentralViewData> BottomButtonViewDatas
	{
		get
		{
			if (_bottomButtonViewDatas == null)
			{
				_bottomButtonViewDatas = new Dictionary<int, BCCentralViewData>();
			}
			return _bottomButtonViewDatas;
		}
	}

	private Dictionary<int, StationData> _stationData;
	public Dictionary<int, StationData> StationData
	{
		get
		{
			if (_stationData == null)
			{
				_stationData = new Dictionary<int, StationData>();
			}
			return _stationData;
		}
	}

	private Dictionary<int, BCPKData> _pkData;
	public Dictionary<int, BCPKData> PKData
	{
		get
		{
			if (_pkData == null)
			{
				_pkData = new Dictionary<int, BCPKData>();
			}
			return _pkData;
		}
	}

	/// <summary>
	/// Parses the JSON text once, then dispatches on configName to fill the matching table. Most
	/// cases read a list of objects under "items" or "data", build one record per element and key
	/// it by that record's id. A missing list leaves the table unchanged. Only the consumable case
	/// clears its table first; the other cases append to what is already there.
	/// </summary>
	public void LoadData(string configName, string data)
	{
		// Parsed for every name, including the default case, which still stores the original text
		// rather than this dictionary.
		var dic = Utils.JsonToDictionary(data);
		switch (configName)
		{
			case "consumable_item":
				{
					var rawConsumableItemDatas = Utils.Get<List<object>>(dic, "items");

					// Clearing first means a second "consumable_item" load replaces the table.
					// Dictionary.Add still throws on a ShopId that repeats within one payload.
					ListConsumable.Clear();
					if (rawConsumableItemDatas != null)
					{
						// Each element is cast to a dictionary; an element of another shape throws
						// InvalidCastException.
						foreach (Dictionary<string, object> item in rawConsumableItemDatas)
						{
							var consumableItem = new ConsumableItemData(item);
							ListConsumable.Add(consumableItem.ShopId, consumableItem);
						}
					}

					ListConsumable.Values.ToList().Sort((ConsumableItemData a, ConsumableItemData b) => {
						return a.PriorityOrder.CompareTo(b.PriorityOrder);
					});
					break;
				}
			case "suite_common":
				{
					var rawSuiteCommonData = Utils.Get<List<object>>(dic, "items");
					if (rawSuiteCommonData != null)
					{
						foreach (Dictionary<string, object> item in rawSuiteCommonData)
						{
							var suiteCommon = new SuiteCommonData(item);
							// The table is not cleared, so each SuiteCommonId must be new to it;
							// Add throws on a repeat.
							SuiteCommonData.Add(suiteCommon.SuiteCommonId, suiteCommon);
						}
					}
					break;
				}
			case "suite_drop_rate":
				{
					var rawSuiteDropRateData = Utils.Get<List<object>>(dic, "items");
					if (rawSuiteDropRateData != null)
					{
						foreach (Dictionary<string, object> item in rawSuiteDropRateData)
						{
							var suiteDropRate = new SuiteDropRateData(item);
							SuiteDropRateData.Add(suiteDropRate.SuiteDropRateId, suiteDropRate);
						}
					}
					break;
				}
			case "quest_life":
				{
					var rawQuestList = Utils.Get<List<object>>(dic, "items");

					if (rawQuestList != null)
					{
						foreach (Dictionary<string, object> item in rawQuestList)
						{
							var life = new LifeQuestItemData(item);
							// Appended with no key, so repeated records or a second load simply
							// grow the list.
							ListLifeQuest.Add(life);
						}
					}
					break;
				}

			case "achivement":
				{
					var rawAchievementList = Utils.Get<List<object>>(dic, "items");

					if (rawAchievementList != null)
					{
						foreach (Dictionary<string, object> item in rawAchievementList)
						{
							var achivement = new AchievementItemData(item);
							ListAchievement.Add(achivement);
						}
					}
					break;
				}
			case "avatar_info":
				{
					var rawAvatarInfo = Utils.Get<List<object>>(dic, "items");
					if (rawAvatarInfo != null)
					{
						// Removing before Add lets a reload replace the avatar list instead of
						// throwing on the existing key.
						Asset2d.Remove(EnumDynamicImageType.Avatar);
						var a = new List<Asset2dData>();
						foreach (Dictionary<string, object> item in rawAvatarInfo)
						{
							var avatar = new Asset2dData(item);
							avatar.Type = EnumDynamicImageType.Avatar;
							a.Add(avatar);
						}
						Asset2d.Add(EnumDynamicImageType.Avatar, a);
					}
					break;
				}
			case "avatar_boder_info":
				{
					var rawAvatarBoardInfo = Utils.Get<List<object>>(dic, "items");
					if (rawAvatarBoardInfo != null)
					{
						Asset2d.Remove(EnumDynamicImageType.Border);
						var a = new List<Asset2dData>();
						foreach (Dictionary<string, object> item in rawAvatarBoardInfo)
						{
							var avatarBoard = new Asset2dData(item);
							avatarBoard.Type = EnumDynamicImageType.Border;
							a.Add(avatarBoard);
						}
						Asset2d.Add(EnumDynamicImageType.Border, a);
					}
					break;
				}
			case "cash_shop":
				{
					var shopDatas = Utils.Get<List<object>>(dic, "items");
					if (shopDatas != null)
					{
						foreach (Dictionary<string, object> item in shopDatas)
						{
							var itemData = new ShopItemData(item);
							Shop.Add(itemData);
						}
					}
					// Runs on the whole list after appending, so Shop stays in ascending Order.
					// FindShopSkillItemBaseOnShopID therefore returns the lowest-Order match.
					Shop.Sort((ShopItemData a, ShopItemData b) => { return a.Order.CompareTo(b.Order); });
					break;
				}
			case "fish_wiki":
				{
					var fishWikiDatas = Utils.Get<List<object>>(dic, "items");
					if (fishWikiDatas != null)
					{
						foreach (Dictionary<string, object> item in fishWikiDatas)
						{
							var itemData = new FishWikiData(item);
							// Keyed by FishKind; a repeated kind throws.
							FishWiki.Add(itemData.FishKind, itemData);
						}
					}
					FishWiki.Values.ToList().Sort((FishWikiData a, FishWikiData b) => { return a.Order.CompareTo(b.Order); });

					// The fish wiki payload also carries the special effect and fish king tables,
					// so all three are filled by this one case.
					var argFishSpecialEffect = Utils.Get<List<object>>(dic, "fish_special_effect_info");
					if (argFishSpecialEffect != null)
					{
						foreach (Dictionary<string, object> item in argFishSpecialEffect)
						{
							var fx = new SpecialFishEffectData(item);
							SpecialFishFx.Add(fx.EffectId, fx);
						}
					}

					var argFishKing = Utils.Get<List<object>>(dic, "fish_king_info");
					if (argFishKing != null)
					{
						foreach (Dictionary<string, object> item in argFishKing)
						{
							var itemData = new FishKingData(item);
							FishKingData.Add(itemData.FishKingId, itemData);
						}
					}
					break;
				}
			case "level_vip_info":
				{
					var argVipInfo = Utils.Get<List<object>>(dic, "items");
					if (argVipInfo != null)
					{
						foreach (Dictionary<string, object> item in argVipInfo)
						{
							var itemData = new VipItemData(item);
							VipInfo.Add(itemData.Level, itemData);
						}
					}
					break;
				}
			case "gun_config":
				{
					if (dic != null)
					{
						// Replaces any earlier Skins object outright rather than merging into it.
						Skins = new GunConfigData().Parse(dic);
					}
					break;
				}
			case "skill_config":
				{
					// Skill records sit under "list_skill_item" rather than "items" and are keyed
					// by ShopId.
					var rawShopSkillData = Utils.Get<List<object>>(dic, "list_skill_item");
					if (rawShopSkillData != null)
					{
						foreach (Dictionary<string, object> item in rawShopSkillData)
						{
							var skipItemData = new SkillItemData(item);
							SkillInfos.Add(skipItemData.ShopId , skipItemData);
						}
					}
					break;
				}
			case "chat_config":
				{
					var raw = Utils.Get<List<object>>(dic, "items");
					if (raw != null)
					{
						foreach (Dictionary<string, object> item in raw)
						{
							ChatInfos.Add(new ChatInfo(item));
						}
					}
					break;
				}

			case "challenge_config":
				{
					var challengeList = Utils.Get<List<object>>(dic, "items");
					if (challengeList != null)
					{
						foreach (Dictionary<string, object> item in challengeList)
						{
							var itemData = new ChallengeData(item);
							Challenges.Add(itemData);
						}
					}
					break;
				}
			case "fish_animation_data":
			{
						// This payload keeps its list under "data", not "items".
						var argFishAnimationData = Utils.Get<List<object>>(dic, "data");
						if (argFishAnimationData != null)
						{
							foreach (Dictionary<string, object> item in argFishAnimationData)
							{
								FishAnimationData fishAnimation = new FishAnimationData(item);
								FishAnimations.Add(fishAnimation.FishAnimationId, fishAnimation);
							}
						}

						break;
					}
			case "tournament_config":
				{
					var items = Utils.Get<List<object>>(dic, "items");
					if (items != null)
					{
						foreach (Dictionary<string, object> item in items)
							{
								var t = new TournamentData().Parse(item);
								// Keyed by Pos, so two tournaments with the same Pos make Add
								// throw.
								TournamentDatas.Add(t.Pos, t);
							}
							// Rebuilds the dictionary by inserting entries in ascending Pos and
							// assigns it through the setter. For example, records with Pos 3, 1, 2
							// are re-added as 1, 2, 3.
							var orders = TournamentDatas.OrderBy(x => x.Value.Pos);
							TournamentDatas = orders.ToDictionary(t => t.Key, t => t.Value);
					}
					break;
				}
			case "non_battle_resource":
				{
					var items = Utils.Get<List<object>>(dic, "data");
					if (items != null)
					{
						foreach (Dictionary<string, object> item in items)
						{
							var t = new NonBattleData().Parse(item);
							NonBattleDatas.Add(t);
						}
					}
					break;
				}
			case "central_data":
				{
					// The central payload holds two lists that fill separate tables; either list
					// may be absent.
					var icenter = Utils.Get<List<object>>(dic, "center_buttons");
					if (icenter != null)
					{
						foreach (Dictionary<string, object> item in icenter)
						{
							var t = new BCCentralViewData().Parse(item);
							CenterButtonViewDatas.Add(t.ID, t);
						}
					}

					var ibottom = Utils.Get<List<object>>(dic, "bottom_buttons");
					if (ibottom != null)
					{
						foreach (Dictionary<string, object> item in ibottom)
						{
							var t = new BCCentralViewData().Parse(item);
							BottomButtonViewDatas.Add(t.ID, t);
						}
					}
					break;
				}
			case "station_data":
				{
					var l = Utils.Get<List<object>>(dic, "data");
					if (l != null)
					{
						foreach (Dictionary<string, object> item in l)
						{
							var d = new StationData().Parse(item);
							StationData.Add(d.ID, d);
						}
					}
					break;
				}
			case "pk_config":
				{

					var l = Utils.Get<List<object>>(dic, "items");
					if (l != null)
					{
						foreach (Dictionary<string, object> item in l)
						{
							var d = new BCPKData().Parse(item);
							PKData.Add(d.ID, d);
						}
					}
					break;
				}
			// The first payload stored under a name is kept, and later payloads with the same name
			// are ignored. Consumers parse this text themselves.
			default:
				if (!RawDataConfig.ContainsKey(configName))
				{
					RawDataConfig.Add(configName, data);
				}
				break;
		}
	}

	/// <summary>
	/// Expands a common suite into full reward items. Returns an empty list for an unknown or null
	/// suite. Skill and consumable entries are resolved against the loaded catalogs, and resource
	/// entries are wrapped directly.
	/// </summary>
	public List<ItemData> GetSuiteCommonRewards(int suiteCommonId)
	{
		var rewards = new List<ItemData>();
		if (!SuiteCommonData.ContainsKey(suiteCommonId))
		{
			return rewards;
		}

		var suiteCommon = SuiteCommonData[suiteCommonId];
		if (suiteCommon == null)
		{
			return rewards;
		}

		// Item types not listed in the switch add nothing, and entries whose ShopId is missing
		// from the catalog are skipped silently.
		foreach (ItemBaseData item in suiteCommon.ListItem)
		{
			switch (item.ItemType)
			{
				case EnumItemType.None:
				// An entry with type None is treated as a skill item.
				case EnumItemType.SkillItem:
					{
						if (SkillInfos.ContainsKey(item.ShopId))
						{
							// The catalog entry is cloned so that setting Quantity here does not
							// alter SkillInfos. For example, ShopId 5 with Quantity 3 yields a
							// copy of skill 5 holding Quantity 3.
							var rewardItemData = BCUtils.DeepClone<SkillItemData>(SkillInfos[item.ShopId]);
							rewardItemData.Quantity = item.Quantity;
							rewards.Add(rewardItemData);
						}
						break;
					}
				case EnumItemType.Consumable:
					{
						if (ListConsumable.ContainsKey(item.ShopId))
						{
							var rewardItemData = BCUtils.DeepClone<ConsumableItemData>(ListConsumable[item.ShopId]);
							rewardItemData.Quantity = item.Quantity;
							rewards.Add(rewardItemData);
						}
						break;
					}
				// Resource rewards need no catalog lookup and are built straight from the base
				// entry.
				case EnumItemType.ResourcesGold:
				case EnumItemType.ResourcesGem:
				case EnumItemType.ResourcesTicket:
				case EnumItemType.ResourcesMedal:
				case EnumItemType.ResourcesCharm:
					{
						rewards.Add(new ItemData(item));
						break;
					}
			}
		}

		return rewards;
	}

	/// <summary>
	/// Same resolution as GetSuiteCommonRewards, but over SuiteDropRateData. Each cloned skill or
	/// consumable also takes the entry's BaseID, so the result can be traced back to its drop-rate
	/// row.
	/// </summary>
	public List<ItemData> GetSuiteDropRateRewards(int suiteDropRateId)
	{
		var rewards = new List<ItemData>();
		if (!SuiteDropRateData.ContainsKey(suiteDropRateId))
		{
			return rewards;
		}

		var suiteDropRate = SuiteDropRateData[suiteDropRateId];
		if (suiteDropRate == null)
		{
			return rewards;
		}

		foreach (ItemBaseData item in suiteDropRate.ListItem)
		{
			switch (item.ItemType)
			{
				case EnumItemType.None:
				case EnumItemType.SkillItem:
					{
						if (SkillInfos.ContainsKey(item.ShopId))
						{
							var rewardItemData = BCUtils.DeepClone<SkillItemData>(SkillInfos[item.ShopId]);
							// BaseID is copied as well as Quantity, which is the one difference
							// from the common-suite path.
							rewardItemData.BaseID = item.BaseID;
							rewardItemData.Quantity = item.Quantity;
							rewards.Add(rewardItemData);
						}
						break;
					}
				case EnumItemType.Consumable:
					{
						if (ListConsumable.ContainsKey(item.ShopId))
						{
							var rewardItemData = BCUtils.DeepClone<ConsumableItemData>(ListConsumable[item.ShopId]);
							rewardItemData.BaseID = item.BaseID;
							rewardItemData.Quantity = item.Quantity;
							rewards.Add(rewardItemData);
						}
						break;
					}
				case EnumItemType.ResourcesGold:
				case EnumItemType.ResourcesGem:
				case EnumItemType.ResourcesTicket:
				case EnumItemType.ResourcesMedal:
				case EnumItemType.ResourcesCharm:
					{
						rewards.Add(new ItemData(item));
						break;
					}
			}
		}

		return rewards;
	}

	/// <summary>
	/// Linear scan by skill Id, because SkillInfos is keyed by ShopId. Returns the first match as
	/// the catalog instance itself, not a clone, or null when nothing matches.
	/// </summary>
	public SkillItemData GetSkillBaseOnSkillID(int skillID)
	{
		foreach (var v in SkillInfos.Values)
		{
			if (v.Id == skillID)
			{
				return v;
			}
		}
		return null;
	}

	/// <summary>
	/// Unknown fish kinds are reported as Normal.
	/// </summary>
	public EnumFishGroupType GetFishGroupType(int fishKind)
	{
		if (!FishWiki.ContainsKey(fishKind))
		{
			return EnumFishGroupType.Normal;
		}
		return FishWiki[fishKind].GroupType;
	}

	/// <summary>
	/// Returns the first shop entry, in Order, whose ShopId matches and whose Key is the skill_item
	/// enum name; otherwise null.
	/// </summary>
	public ShopItemData FindShopSkillItemBaseOnShopID(int shopid)
	{
		foreach (var item in Shop)
		{
			if (item.ShopId == shopid)
			{
				// Key is compared with the enum member's name as text, so the config must spell it
				// exactly "skill_item".
				if (item.Key == EnumShopItemType.skill_item.ToString())
				{
					return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Falls back to a speed of 1 for fish kinds not in FishWiki.
	/// </summary>
	public float GetFishSpeed(int fishKind)
	{
		if (FishWiki.ContainsKey(fishKind))
		{
			return FishWiki[fishKind].Speed;
		}
		return 1f;
	}

	/// <summary>
	/// isBattleScale chooses BattleScale over WikiScale; an unknown kind gets 1 either way.
	/// </summary>
	public float GetFishScale(int fishKind, bool isBattleScale = true)
	{
		if (FishWiki.ContainsKey(fishKind))
		{
			if (isBattleScale)
			{
				return FishWiki[fishKind].BattleScale;
			}
			return FishWiki[fishKind].WikiScale;
		}
		return 1.0f;
	}
}

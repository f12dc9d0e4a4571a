/*
 * Mail message model parsed from a server dictionary. It holds ids, localization keys with their
 * string parameters, create and expiry times, type, status and a reward list. Each reward is
 * resolved by its item group: consumables and skill items are cloned from cached config by shop
 * id, resource rewards are parsed directly, and any other group is dropped. The lazy list getters
 * keep every collection non-null, and Parse clears each one before refilling it.
 */
using System;
using System.Collections.Generic;
using Studio;
using Studio.BC;

public class MailItemData
{
    public int Id;
    public string TitleLocId;
    List<string> _titleLocParam;

    public string DescLocId;
    List<string> _descLocParam;

    List<ItemData> _rewards;

    DateTime _createDate;

    DateTime _expiredDate;

    public EnumMailItemType Type;

    public EnumMailItemStatus Status;

    public string Name;
    public int From;

    public MailItemData() { }

    public MailItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public List<string> TitleLocParam
    {
        get
        {
            if (_titleLocParam == null)
            {
                _titleLocParam = new List<string>();
            }

            return _titleLocParam;
        }
    }

    public List<string> DescLocParam
    {
        get
        {
            if (_descLocParam == null)
            {
                _descLocParam = new List<string>();
            }

            return _descLocParam;
        }
    }

    public List<ItemData> Rewards
    {
        get
        {
            if (_rewards == null)
            {
                _rewards = new List<ItemData>();
            }

            return _rewards;
        }
        set => _rewards = value;
    }

    public DateTime CreateDate
    {
        get => _createDate;
    }

    public DateTime ExpiredDate
    {
        get => _expiredDate;
    }

    public void Parse(Dictionary<string, object> data)
    {
        Id = Utils.Get<int>(data, "id");

        // The expiry value is added to DateTime's default as ticks, while the creation value below
        // is added as milliseconds. Example: a "date" of 1000 gives one second past
        // DateTime.MinValue.
        var t = Utils.Get<long>(data, "date_expired");
        _expiredDate = default(DateTime).AddTicks(t);
        t = Utils.Get<long>(data, "date");
        _createDate = default(DateTime).AddMilliseconds(t);

        TitleLocId = Utils.Get<string>(data, "title_loc_id");
        var tmp = Utils.Get<List<object>>(data, "title_loc_param");
        TitleLocParam.Clear();
        if (tmp != null)
        {
            foreach (object o in tmp)
            {
                // Each parameter is stored as its ToString text, so numbers arrive as strings.
                TitleLocParam.Add(o.ToString());
            }
        }

        DescLocId = Utils.Get<string>(data, "desc_loc_id");
        tmp = Utils.Get<List<object>>(data, "desc_loc_param");
        DescLocParam.Clear();
        if (tmp != null)
        {
            foreach (object o in tmp)
            {
                DescLocParam.Add(o.ToString());
            }
        }

        Type = (EnumMailItemType)Utils.Get<int>(data, "Type");
        Status = (EnumMailItemStatus)Utils.Get<int>(data, "status");

        Rewards.Clear();
        List<object> listRewards = Utils.Get<List<object>>(data, "items");
        if (listRewards != null)
        {
            foreach (Dictionary<string, object> dicReward in listRewards)
            {
                // The group type decides how a reward is built; None and any unlisted type add
                // nothing.
                switch ((EnumItemType)Utils.Get<int>(dicReward, "itemGroupType"))
                {
                    case EnumItemType.None:
                        break;
                    case EnumItemType.Consumable:
                        int shopId = Utils.Get<int>(dicReward, "shop_id");
                        // A shop id that is missing from the consumable config causes the reward
                        // to be skipped without notice.
                        if (BCCache.Api.DataConfig.ListConsumable.ContainsKey(shopId))
                        {
                            var shop = BCCache.Api.DataConfig.ListConsumable[shopId];
                            // Quantity is set on the clone returned by BCUtils.DeepClone, not on
                            // the cached config entry.
                            var item = BCUtils.DeepClone(shop);
                            item.Quantity = Utils.Get<int>(dicReward, "quantity");
                            Rewards.Add(item);
                        }
                        break;
                    case EnumItemType.SkillItem:
                        int shopSkillId = Utils.Get<int>(dicReward, "shop_id");
                        // Skill rewards go through the same lookup, clone and quantity steps,
                        // using SkillInfos instead.
                        if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(shopSkillId))
                        {
                            var shopSkill = BCCache.Api.DataConfig.SkillInfos[shopSkillId];
                            var item = BCUtils.DeepClone(shopSkill);
                            item.Quantity = Utils.Get<int>(dicReward, "quantity");
                            Rewards.Add(item);
                        }
                        break;
                    case EnumItemType.ResourcesGold:
                    case EnumItemType.ResourcesGem:
                    case EnumItemType.ResourcesTicket:
                    case EnumItemType.ResourcesMedal:
                    case EnumItemType.ResourcesCharm:
                        // Resource rewards need no config lookup; the reward dictionary is parsed
                        // straight into an ItemData.
                        Rewards.Add(new ItemData(dicReward));
                        break;
                    default:
                        break;
                }

            }
        }
    }
}

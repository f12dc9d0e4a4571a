using System.Collections.Generic;
using UnityEngine;
using Studio.BC;

/// <summary>
/// Data cho từng nhiệm vụ thành tựu
/// </summary>
public class AchievementItemData : LifeQuestItemData
{
    /// <summary>
    /// Có hay không
    /// </summary>
    public bool IsActive;
    /// <summary>
    /// Có đang được chọn ko
    /// </summary>
    public bool IsSelected;
    /// <summary>
    /// User achivement ID
    /// </summary>
    public int UserAchiId;
    /// <summary>
    /// Fish kind
    /// </summary>
    public int FishKind;

    /// <summary>
    /// Khởi tạo rỗng
    /// </summary>
    public AchievementItemData()
    {
    }

    /// <summary>
    /// khởi tạo
    /// </summary>
    /// <param name="data"></param>
    public AchievementItemData(Dictionary<string, object> data)
    {
        this.Parse(data);
    }

    /// <summary>
    /// Lấy asset fish
    /// </summary>
    public string FishAsset
    {
        get
        {
            if (BCCache.Api.DataConfig.FishWiki.ContainsKey(FishKind))
            {
                return BCCache.Api.DataConfig.FishWiki[FishKind].Asset2D;
            }
            // Unknown fish kinds give an empty asset name.
            return string.Empty;
        }
    }

    public override void Parse(Dictionary<string, object> data)
    {
        base.Parse(data);
        // Each field is overwritten only when its key is present; missing keys keep the value set
        // earlier.
        if (data.ContainsKey("uaId"))
        {
            this.UserAchiId = Studio.Utils.Get<int>(data, "uaId");
        }
        if (data.ContainsKey("achivement_id"))
        {
            // This replaces any QuestId set by base.Parse with the achievement id from the data.
            this.QuestId = Studio.Utils.Get<int>(data, "achivement_id");
        }
        if (data.ContainsKey("fish_kind"))
        {
            this.FishKind = Studio.Utils.Get<int>(data, "fish_kind");
        }
        // Compared against Id, not QuestId or UserAchiId. It is only recomputed when Parse runs.
        this.IsSelected = BCModel.Api.Player.InfoBase.AchievementTitleID == this.Id;
    }
}

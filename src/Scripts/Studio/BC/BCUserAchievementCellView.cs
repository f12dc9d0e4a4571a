/*
 * Row in the achievement list. It fills the trophy, a localized description, a progress bar with
 * "current/quantity" text and a reward strip. The receive button is enabled only when the goal is
 * reached and not yet claimed. Its click hands this cell to OnClickReceiveAction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

using WELRALIX.DynamicScroller;
namespace Studio.BC
{
public class BCUserAchievementCellView : DynamicScrollerCellView {
    public BCTrophyView Trophy;
    public Text2 txtDesc;
    public Slider progressExp;
    public Text txtProgress;
    public BCUserInfoAchievementRewardView rewardView;
    public Button btnReceive;

    public Action<BCUserAchievementCellView> OnClickReceiveAction;
    public AchievementItemData Data;


    void Awake()
    {
        btnReceive.AddClickListener(GetType().Name, OnClickReceive);
        
    }

    public void SetData(AchievementItemData data)
    {
        Data = data;

        var iconEffect = btnReceive.transform.Find("gift_open");
        if (iconEffect != null)
            Destroy(iconEffect.gameObject);
        // true makes the trophy icon full colour here whatever the received state.
        Trophy.SetData(data, true);
        string[] param = new string[1];
        // The quest point and invite types, and any type not listed, leave param[0] null, so the
        // plain description key is used without a parameter.
        switch (data.Type)
        {
            case (int)Constants.Achievement.RecieveQuestPoint:break;
            case (int)Constants.Achievement.UseBooster:
                    // Casting Target to the enum makes the key carry the enum member's name rather
                    // than the raw number.
                    param[0] = LanguageManager.api.GetKey("ID_GUI_"+(EnumUserResourceType)data.Target);
                break;
            case (int)Constants.Achievement.FeatureInteract:
                param[0] = LanguageManager.api.GetKey("ID_GUI_NONBATTLE_NAME_"+(EnumNonBattleType)data.Target);
                break;
            case (int)Constants.Achievement.UnlockSkill:
                param[0] = LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_NAME_"+data.Target);
                break;
            case (int)Constants.Achievement.RankUp:
                param[0] = LanguageManager.api.GetKey("ID_GUI_"+(EnumUserResourceType)data.Target);
                break;
            case (int)Constants.Achievement.InviteFriends:
                break;
            case (int)Constants.Achievement.Hunger:
                param[0] = LanguageManager.api.GetKey("ID_GUI_FISH_NAME_"+data.Target);
                break;
        }
        if (!string.IsNullOrEmpty(param[0]))
        {
            txtDesc.SetLocalize("ID_GUI_ACHIEVEMENT_DESC_" + data.Type, param);
        }
        else
        {
            txtDesc.SetLocalize("ID_GUI_ACHIEVEMENT_DESC_" + data.Type);
        }

        //slider process
        float process = ((float)data.Current) / data.Quantity;
        // Example: Current 3 and Quantity 10 give a bar at 0.3 and the text "3/10".
        progressExp.value = process;
        txtProgress.text = data.Current + "/" + data.Quantity;

        List<ItemData> itemData = BCCache.Api.DataConfig.GetSuiteCommonRewards(data.SuiteCommonId);
        // The reward view is only refilled when the suite has at least one reward.
        if (itemData.Count > 0)
        {
            rewardView.SetData(itemData);
        }
        // Enabled only when not received and Current is at least Quantity: 10/10 unreceived
        // enables it, 9/10 does not.
        btnReceive.interactable = !data.IsReceived && !(data.Current<data.Quantity);
        
    }

    void OnClickReceive(){
        if(OnClickReceiveAction!=null){
            OnClickReceiveAction.Invoke(this);
        }
    }
}
}

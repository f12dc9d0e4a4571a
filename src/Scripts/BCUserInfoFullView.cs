/*
 * Hosts the user info popup, with profile, quest, achievement and border panels switched by tabs.
 * OnClickTab hides every panel and shows the one for the chosen tab. The quest and achievement
 * panels load from the server on first opening, then reuse that data through their IsFirstLoadData
 * flags. OpenFeature opens a tab, then asks the server which tabs should show a notify marker.
 * Closing or disabling clears the quest notification when no tab marker is visible, and disabling
 * also resets the load flags so the next opening fetches fresh data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using UnityEngine;

namespace Studio.BC
{
    public class BCUserInfoFullView : BaseView
    {
        public BCUserInfoView UserInfo;
        public BCUserInfoAchievementView Achievement;
        public BCUserInfoBorderView Border;
        public BCUserInfoQuestView Quest;
        public List<BCTabView> Tabs;
        public BCChargeView ChargeView;

        /// <summary>
        /// Rebinds tab clicks each time the popup is enabled.
        /// </summary>
        void OnEnable()
        {
            foreach (BCTabView view in Tabs)
            {
                view.OnClickAction = OnClickTab;
            }
        }

        /// <summary>
        /// Resetting both flags makes the next OnClickTab for those tabs request data again.
        /// </summary>
        void OnDisable()
        {
            Quest.IsFirstLoadData = false;
            Achievement.IsFirstLoadData = false;
            // The test passes when a tab's marker is active in the hierarchy; the quest
            // notification is cleared only when no tab shows one.
            bool isNotifyQuest = Tabs.Any(x =>
            {
                bool con = true;
                return x.QuestNotify != null && x.QuestNotify.activeInHierarchy == con;
            });
            if (!isNotifyQuest)
            {
                BCNotifyController.Api.DoneNotify(EnumNotifyType.Quest);
            }
        }

        /// <summary>
        /// Switches tabs before the notify request, and a feature with no matching tab only skips
        /// the switch. A nonzero "ec" leaves the markers as they are. Otherwise the "quest" and
        /// "achievement" integers set the markers on those two tabs, both of which must exist in
        /// Tabs.
        /// </summary>
        public void OpenFeature(EnumFeature feature)
        {
            BCTabView tabView = Tabs.Find(x => x.Type == feature);
            if (tabView != null)
            {
                OnClickTab(tabView);
            }
            BCGameService.Api.GetUserInfoFullViewNotify((dataResponse) =>
            {
                int ec = dataResponse.Get<int>("ec", true);
                if (ec != 0)
                {
                    return;
                }
                bool quest = dataResponse.Get<int>("quest", true).ToBool();
                bool achievement = dataResponse.Get<int>("achievement", true).ToBool();
                Tabs.Find(x => x.Type == EnumFeature.UserInfoQuest).QuestNotify.SetActive(quest);
                Tabs.Find(x => x.Type == EnumFeature.UserInfoAchievement).QuestNotify.SetActive(achievement);
            });
        }

        /// <summary>
        /// Runs only while a quest notification is pending. For the achievement tab with quests not
        /// loaded, it loads quests; for the quest tab with achievements not loaded, it loads
        /// achievements. In every other case it loads each of the two panels that is not yet
        /// loaded.
        /// </summary>
        void PrepareForNotify(EnumFeature feature)
        {
            // Each loader shows the overlay and calls SetData without activating the panel, so
            // data arrives while the panel stays hidden.
            Action onQuestLoadFailed = () =>
            {
                BCViewHelper.Api.ShowLoading();
                BCGameService.Api.GetLifeQuest((response) =>
                {
                    Quest.SetData(response);
                    BCViewHelper.Api.HideLoading();
                });
            };
            Action onAchievementLoadFailed = () =>
            {
                BCViewHelper.Api.ShowLoading();
                BCGameService.Api.GetListAchievement((response) =>
                {
                    Achievement.SetData(response);
                    BCViewHelper.Api.HideLoading();
                });
            };
            if (BCNotifyController.Api.IsHaveNotify(EnumNotifyType.Quest))
            {
                if (feature == EnumFeature.UserInfoAchievement && !Quest.IsFirstLoadData)
                {
                    onQuestLoadFailed();
                }
                else if (feature == EnumFeature.UserInfoQuest && !Achievement.IsFirstLoadData)
                {
                    onAchievementLoadFailed();
                }
                else
                {
                    if (!Quest.IsFirstLoadData)
                    {
                        onQuestLoadFailed();
                    }
                    if (!Achievement.IsFirstLoadData)
                    {
                        onAchievementLoadFailed();
                    }
                }
            }
        }

        /// <summary>
        /// The sound plays even for a null tab, which then returns before anything changes. Hide
        /// runs before the switch so only the chosen panel ends up active.
        /// </summary>
        void OnClickTab(BCTabView tab)
        {
            BCSound.Api.PlaySound("change");
            if (tab == null)
            {
                return;
            }
            foreach (BCTabView view in Tabs)
            {
                view.EnableSelected(false);
            }
            tab.EnableSelected(true);
            Hide();
            switch (tab.Type)
            {
                case EnumFeature.UserInfo:
                    UserInfo.gameObject.SetActive(true);
                    break;
                case EnumFeature.UserInfoQuest:
                    // On first visit the panel is activated only inside the callback, after data
                    // arrives, and SetData then fills and reloads it. Later visits show the stored
                    // data without a request.
                    if (!Quest.IsFirstLoadData)
                    {
                        BCViewHelper.Api.ShowLoading();
                        BCGameService.Api.GetLifeQuest((reponse) =>
                        {
                            Quest.gameObject.SetActive(true);
                            Quest.SetData(reponse);
                            BCViewHelper.Api.HideLoading();
                        });
                    }
                    else
                    {
                        Quest.Show();
                    }
                    break;
                case EnumFeature.UserInfoAchievement:
                    if (!Achievement.IsFirstLoadData)
                    {
                        BCViewHelper.Api.ShowLoading();
                        BCGameService.Api.GetListAchievement((reponse) =>
                        {
                            Achievement.gameObject.SetActive(true);
                            Achievement.SetData(reponse);
                            BCViewHelper.Api.HideLoading();
                        });
                    }
                    else
                    {
                        Achievement.Show();
                    }
                    break;
                // The border and profile panels need no loading.
                case EnumFeature.UserInfoBorder:
                    Border.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        void Hide()
        {
            UserInfo.gameObject.SetActive(false);
            Achievement.gameObject.SetActive(false);
            Border.gameObject.SetActive(false);
            Quest.gameObject.SetActive(false);
        }

        /// <summary>
        /// Scans the markers as OnDisable does. When none is visible it clears the quest
        /// notification, and also the notify on the player's own seat, found by station id, when a
        /// battle state is active and the battle controller exists.
        /// </summary>
        public void OnClickClose()
        {
            bool isNotifyQuest = false;
            foreach (BCTabView view in Tabs)
            {
                if (view.QuestNotify != null)
                {
                    if (view.QuestNotify.activeInHierarchy)
                    {
                        isNotifyQuest = true;
                    }
                }
            }
            if (!isNotifyQuest)
            {
                BCNotifyController.Api.DoneNotify(EnumNotifyType.Quest);
                if (BCConfig.Api.AllBattleGameState() && BCBattleController.Api != null)
                {
                    BCBattleController.Api.BattleView.UserInDeskList[BCBattleController.Api.MySelfInfo.StationId].ShowNotify(false);
                }
            }
            BCViewHelper.Api.Popup.Hide("UserInfoFullView", false, false);
        }

    }
}

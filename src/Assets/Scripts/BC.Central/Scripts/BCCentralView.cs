/*
 * Builds the lobby screen and routes clicks on its feature buttons. On Awake it sets up the centre
 * and bottom buttons from the cached data config, using each entry's ID as an index into
 * ButtonControllers, points every BCButtonFeature at OnClickFeature, and finishes preload.
 * OnEnable sets the game state to tournament or lobby and registers the view with the PK
 * controller, and OnDisable removes that registration. OnClickFeature hands each click to one
 * handler, which opens a popup, changes game state or starts the LoadMG coroutine. LoadMG loads an
 * assembly and a prefab by the configured MG name and runs the loaded type's Init through the
 * CLRSharp interpreter, while BCCentralViewData parses one button row from a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CLRSharp;
using UnityEngine;
using UnityEngine.UI;
namespace Studio.BC
{
    public class BCCentralView : BaseView
    {
        /// <summary>
        /// Awake replaces each button's click action with OnClickFeature, and each button's Feature
        /// value picks the handler there.
        /// </summary>
        public List<BCButtonFeature> BtnFeatures;

        /// <summary>
        /// Awake indexes this list by BCCentralViewData.ID, so every ID in the centre and bottom
        /// button data must be a valid index here.
        /// </summary>
        public List<BCCentralButtonController> ButtonControllers;

        public BCPlayerInfoView PlayerInfo;

        public BCChargeBarView ChargeGold;

        public BCChargeBarView ChargeDiamond;

        public BCChargeBarView ChargeTicket;

        public BCChargeBarView ChargeMedal;

        /// <summary>
        /// Clicks on the Gift feature call ShowAds on this controller.
        /// </summary>
        public BCAdsController AdsButton;

        /// <summary>
        /// ShowPlayableTime activates this object, and it needs a direct child named Text that
        /// carries a Text component.
        /// </summary>
        public GameObject PlayableTime;

        public GameObject Warning;


        protected override void Awake()
        {
            // Only enabled centre entries are set up; disabled ones are skipped and keep whatever
            // state their controller already has.
            for (int i = 0; i < BCCache.Api.DataConfig.CenterButtonViewDatas.Count; ++i)
            {

                BCCentralViewData data = BCCache.Api.DataConfig.CenterButtonViewDatas[i];
                if (data.IsEnable)
                {
                    ButtonControllers[data.ID].SetUpCenterButtonData(data);
                }
            }
            // Unlike the centre entries, bottom entries switch the controller's GameObject either
            // way, so a disabled entry hides its button.
            foreach (var data in BCCache.Api.DataConfig.BottomButtonViewDatas.Values)
            {
                ButtonControllers[data.ID].gameObject.SetActive(data.IsEnable);
            }

			BCNotifyController.Api.EnableAllNotify();
            // The handler is assigned rather than added with +=, so OnClickFeature becomes the
            // only action on each button.
            foreach (var btn in BtnFeatures)
            {
                btn.OnClickAction = OnClickFeature;
            }
            // IsPreload is cleared before OnPreloadComplete runs, so anything that call triggers
            // already sees it as false.
            IsPreload = false;
            OnPreloadComplete();
            // The warning object follows BCConfig.Api.IsReview and is set only once, here.
            Warning.SetActive(BCConfig.Api.IsReview);
            // The BCCode component is added only when the build is not a server QC build.
            if (BCConfig.Api.IsBuildServerQC == false)
            {
                gameObject.AddComponent<BCCode>();
            }
            BCGameController.Api.ShowEvents();
            BCViewHelper.Api.IngameLoadingResource();
  
        }

        protected override void OnEnable()
        {
            BCViewHelper.Api.HideLoading();
            BCSound.Api.PlayMusic("Lobby");
            // The tournament state wins when the tournament controller reports it is initialised;
            // otherwise, coming back to this view resets the state to LOBBY.
            if (BCTournamentController.Api.IsInit())
            {
                BCConfig.Api.GameState = GAME_STATE.TOURNAMENT;
            }
            else
            {
                BCConfig.Api.GameState = GAME_STATE.LOBBY;
            }
            // The PK controller may not exist; when it does, it keeps a reference to this view
            // until OnDisable clears it.
            if (BCPKController.Api != null)
            {
                BCPKController.Api.CentralView = this;
                BCPKController.Api.ShowPKButton();
            }

        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // This clears the reference set in OnEnable, so the PK controller no longer points at
            // a disabled view.
            if (BCPKController.Api != null)
            {
                BCPKController.Api.CentralView = null;
            }
        }

        public void ShowPlayableTime(long playTime)
        {
            PlayableTime.SetActive(true);
            // Transform.Find with a plain name searches direct children only, and the value is
            // written as a raw number with no time formatting.
            Text time = PlayableTime.transform.Find("Text").GetComponent<Text>();
            time.text = playTime.ToString();
        }
        private void OnClickFeature(BCButtonFeature btn)
        {
            // Clicks are ignored in every battle state except tournament, which is why lobby
            // buttons still work after OnEnable sets TOURNAMENT.
            if (BCConfig.Api.AllBattleGameState() && !BCConfig.Api.TournamentGameState())
            {
                return;
            }
            // None, and any feature value not listed here, does nothing.
            switch (btn.Feature)
            {
                case EnumFeature.None:
                    break;
                case EnumFeature.Inventory:
                    OnInventoryButtonClick();
                    break;
                case EnumFeature.Quest:
                    OnQuestButtonClick();
                    break;
                case EnumFeature.Mail:
                    OnMailButtonClick();
                    break;
                case EnumFeature.Friend:
                    OnFriendButtonClick();
                    break;
                case EnumFeature.Event:
                    OnEventButtonClick();
                    break;
                case EnumFeature.LeaderBoard:
                    OnLeaderBoardButtonClick();
                    break;
                case EnumFeature.Weapon:
                    OnWeaponButtonClick();
                    break;
                case EnumFeature.Charge:
                    OnChargeButtonClick();
                    break;
                case EnumFeature.Shop:
                    OnShopButtonClick();
                    break;
                case EnumFeature.Setting:
                    OnSettingButtonClick();
                    break;
                case EnumFeature.Help:
                    onHelpButtonClick();
                    break;
                case EnumFeature.Gift:
                    OnGiftButtonClick();
                    break;

                case EnumFeature.BanCa:
                    OnBanCaButtonClick();
                    break;
                case EnumFeature.ThachDau:
                    OnChallengeMenuButtonClick();
                    break;
                case EnumFeature.MiniGame:
                    OnMiniGameButtonClick();
                    break;
                case EnumFeature.ShowUserInfo:
                    OnShowUserButtonClick();
                    break;
            }
        }

        /// <summary>
        /// Runs as a coroutine that OnMiniGameButtonClick starts by name. It loads an assembly text
        /// asset and then a prefab, both found through BCConfig.Api.MGName; for a name X the paths
        /// are X/X and X/prefabs/X. The bytes go into a new CLRSharp environment, and the prefab
        /// instance is shown as a popup. The type named X is then built with its parameterless
        /// constructor and given the instance and the name through Init(GameObject, string).
        /// </summary>
        private IEnumerator LoadMG()
        {
            BCViewHelper.Api.ShowLoading();
            TextAsset dllLoader = null;
            // The callback stores the asset in the local variable, and the null check below reads
            // it after the yield resumes.
            yield return BCResource.Api.LoadMGS(BCConfig.Api.MGName + "/" + BCConfig.Api.MGName, BCConfig.Api.MGName, delegate (TextAsset resultTextAsset)
            {
                dllLoader = resultTextAsset;
            });
            // If the assembly is missing, the coroutine hides the loading indicator and ends
            // before any prefab is loaded.
            if (dllLoader == null)
            {
                BCViewHelper.Api.HideLoading();
                yield break;
            }
            CLRSharp_Environment env = new CLRSharp_Environment(new CLRLogger());
            System.IO.MemoryStream msDll = new System.IO.MemoryStream(dllLoader.bytes);
            env.LoadModule(msDll);

            GameObject prefabLoader = null;
            yield return BCResource.Api.LoadMGPrefab(BCConfig.Api.MGName + "/prefabs/" + BCConfig.Api.MGName, BCConfig.Api.MGName, delegate (GameObject goResult)
            {
                prefabLoader = goResult;
            });

            GameObject go = Instantiate(prefabLoader);

            if (go != null)
            {
                go.name = prefabLoader.name;
                BCViewHelper.Api.Popup.Show(go, null, true, null, true, false);
            }

            ThreadContext context = new ThreadContext(env);

            ICLRType wantType = env.GetType(BCConfig.Api.MGName);

            // ".ctor" is the metadata name of an instance constructor, so the loaded type must
            // have a parameterless one.
            IMethod methodctor = wantType.GetMethod(".ctor", MethodParamList.constEmpty());

            object typeObj = methodctor.Invoke(context, null, null);

            // Init is looked up by its exact signature (GameObject, string), so the loaded type
            // must declare that overload.
            MethodParamList initParams = MethodParamList.Make(new ICLRType[] { env.GetType(typeof(GameObject)), env.GetType(typeof(string)) });
            IMethod initMethod = wantType.GetMethod("Init", initParams);
            initMethod.Invoke(context, typeObj, new object[] { go, BCConfig.Api.MGName });

            // The loading indicator shown at the start is hidden only here or in the early exit
            // above.
            BCViewHelper.Api.HideLoading();
        }

        /// <summary>
        /// Follows the LoadMG sequence but uses fixed asset names and an init method named
        /// YourInitMethod. It does not show the instance as a popup, and it hides the loading
        /// indicator only when the assembly is missing.
        /// </summary>
        private IEnumerator LoadDLL()
        {
            BCViewHelper.Api.ShowLoading();
            TextAsset dllLoader = null;
            yield return BCResource.Api.LoadMGS("dllDir", "dllName", delegate (TextAsset resultTextAsset)
            {
                dllLoader = resultTextAsset;
            });
            if (dllLoader == null)
            {
                BCViewHelper.Api.HideLoading();
                yield break;
            }
            CLRSharp_Environment env = new CLRSharp_Environment(new CLRLogger());
            System.IO.MemoryStream msDll = new System.IO.MemoryStream(dllLoader.bytes);
            env.LoadModule(msDll);

            GameObject prefabLoader = null;
            yield return BCResource.Api.LoadMGPrefab("prefabDir", "prefabName", delegate (GameObject goResult)
            {
                prefabLoader = goResult;
            });

            GameObject go = Instantiate(prefabLoader);
            if (go != null)
            {
                go.name = prefabLoader.name;
            }

            ThreadContext context = new ThreadContext(env);

            ICLRType wantType = env.GetType(BCConfig.Api.MGName);

            IMethod methodctor = wantType.GetMethod(".ctor", MethodParamList.constEmpty());

            object typeObj = methodctor.Invoke(context, null, null);


            MethodParamList listParam = MethodParamList.Make(new ICLRType[] { env.GetType(typeof(GameObject)), env.GetType(typeof(string)) });
            IMethod initMethod = wantType.GetMethod("YourInitMethod", listParam);
            initMethod.Invoke(context, typeObj, new object[] { go, BCConfig.Api.MGName });
        }

        #region ButtonFeatureClick
        private void OnBanCaButtonClick()
        {
            // The battle entry logic is passed as a callback to the config's block check, along
            // with the target BATTLE state.
            BCConfig.Api.CheckBlockFromAllBattleAndMinigame(GAME_STATE.BATTLE, () =>
            {
				BCViewHelper.Api.ShowLoading();
				// Entering needs at least the Money of the first bullet multiple of the active
				// gun. For example, with a cost of 100, gold of 100 enters the battle and gold of
				// 99 gets the confirm box.
				if (BCModel.Api.Player.InfoBase.Gold >= BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(BCModel.Api.Player.InfoBase.Active_Gun).BulletMultiple[0].Money)
				{
					// On this path the loading indicator shown above stays up; only the
					// not-enough-gold branch hides it here.
					BCConfig.Api.GameState = GAME_STATE.BATTLE;
                    BCViewHelper.Api.ShowBattle(true, null, "Central");
				}
				else
				{
					BCViewHelper.Api.HideLoading();
					// Confirming opens the diamond purchase view; cancelling does nothing.
					BCViewHelper.Api.ShowConfirmBox(LanguageManager.api.GetKey("ID_GUI_BATTLE_NOT_ENOUGH_MONEY"), () =>
					{
						BCGameController.Api.ShowGemView(EnumChargeUnit.Diamond, null);
					}, () =>
					{

					});
				}
			}, false);
        }
        private void OnChallengeMenuButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            // The callback receives the popup instance and gives it the cached NonBattleDatas.
            BCViewHelper.Api.Popup.Show("NonBattleView", go =>
            {
                NonBattleView view = go.GetComponent<NonBattleView>();
                view.SetData(BCCache.Api.DataConfig.NonBattleDatas);
            }, true, null, true, true, false );


        }
        private void OnMiniGameButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            BCConfig.Api.CheckBlockFromAllBattleAndMinigame(GAME_STATE.MINIGAME, () =>
             {
                 // StartCoroutine with a string finds LoadMG by name at runtime, so the compiler
                 // would not catch a renamed method.
                 StartCoroutine("LoadMG");
             }, false);
        }
        private void OnGiftButtonClick()
        {
            AdsButton.ShowAds();
        }
        private void OnChargeButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            BCGameController.Api.ShowGemView(EnumChargeUnit.Diamond, null);
        }
        private void OnWeaponButtonClick()
        {

            // This check stops a second click from restarting the demo while the state is already
            // DEMO.
            if (!BCConfig.Api.DemoGameState())
            {
                BCConfig.Api.GameState = GAME_STATE.DEMO;
                BCViewHelper.Api.ShowBattleDemo(true, null, "Central");
            }

        }
        private void OnMailButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            // The world position of the player info panel is passed to the mail view.
            BCGameController.Api.ShowMailView(PlayerInfo.gameObject.transform.position);
        }
        private void OnQuestButtonClick()
        {
            // Uses the same UserInfoFullView popup as OnShowUserButtonClick; the only difference
            // is that this one opens the quest feature.
            BCViewHelper.Api.Popup.Show("UserInfoFullView", go =>
            {
                BCUserInfoFullView userView = go.GetComponent<BCUserInfoFullView>();
                if (userView != null)
                {
                    userView.OpenFeature(EnumFeature.UserInfoQuest);
                }
            }, true, null, true, true, false);
        }
        private void OnFriendButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            BCGameController.Api.ShowFriend();
        }

        private void OnSettingButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            BCViewHelper.Api.Popup.Show("SettingView", null, true, null, true, true, false);
        }
        private void OnEventButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            BCGameController.Api.ShowEvents();
        }
        private void OnInventoryButtonClick()
        {
            BCViewHelper.Api.Popup.Show("InventoryView", null, true, null, true, true, false);
        }

        private void OnLeaderBoardButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            // The leaderboard always opens on the level type.
            BCGameController.Api.ShowLeaderBoard(EnumLeaderboardType.Level);
        }
        private void OnShopButtonClick()
        {
            BCViewHelper.Api.Popup.Show("ShopView", null, true, null, true, true, false);
        }

        private void onHelpButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            // Shows the localized ID_GUI_CSKH text with no callbacks.
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_CSKH"), null, null);
        }
        private void OnShowUserButtonClick()
        {
            BCViewHelper.Api.Popup.Show("UserInfoFullView", go =>
            {
                BCUserInfoFullView userView = go.GetComponent<BCUserInfoFullView>();
                if (userView != null)
                {
                    userView.OpenFeature(EnumFeature.UserInfo);
                }
            }, true, null, true, true, false);
        }

        #endregion
    }

    /// <summary>
    /// Holds one button row of the lobby layout, and its ID is the index into
    /// BCCentralView.ButtonControllers.
    /// </summary>
    [Serializable]
    public class BCCentralViewData
    {
        public int ID;
        public bool IsEnable;
        public string Name;
        public string Asset2d;
        public string IconName;
        public string Localize;
        public Vector2 Size;
        public int Pos;
        public int FeatureID;
        public List<int> NotifyIDs;
        public int LimitFunctionID;

        /// <summary>
        /// Fills this instance from a dictionary row and returns it so calls can be chained.
        /// Several keys differ from the field names: loc_id, size, position and asset2d. IsEnable
        /// is true only when the stored int equals 1, so both 0 and 2 give false.
        /// </summary>
        public BCCentralViewData Parse(Dictionary<string, object> data)
        {
            ID = Utils.Get<int>(data, "ID");
            IsEnable = Utils.Get<int>(data, "IsEnable") == 1;
            Name = Utils.Get<string>(data, "Name");
            // asset2d and IconName are read only when their keys are present; otherwise the fields
            // keep their current values.
            if (data.ContainsKey("asset2d"))
            {
                Asset2d = Utils.Get<string>(data, "asset2d");
            }
            if (data.ContainsKey("IconName"))
            {
                IconName = Utils.Get<string>(data, "IconName");
            }
            Localize = Utils.Get<string>(data, "loc_id");
            Size = Utils.ToVector2(Utils.Get<string>(data, "size"));
            Pos = Utils.Get<int>(data, "position");
            FeatureID = Utils.Get<int>(data, "FeatureID");
            // NotifyIDs is replaced on every parse, so it stays empty when the value read is null.
            // Each element goes through Utils.ToInt with 0 as the fallback.
            NotifyIDs = new List<int>();
            List<object> notifyIDs = Utils.Get<List<object>>(data, "NotifyIDs");
            if (notifyIDs != null)
            {
                foreach (object o in notifyIDs)
                {
                    NotifyIDs.Add(Utils.ToInt(o, 0));
                }
            }
            LimitFunctionID = Utils.Get<int>(data, "LimitFunctionID");
            return this;
        }

    }
}

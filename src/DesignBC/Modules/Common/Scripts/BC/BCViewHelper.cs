/*
 * Central UI helper for this scene. It owns the loading spinner, the message and confirm dialogs,
 * the broadcast banner and floating text, and it switches between the lobby's Main views and the
 * Battle views. Awake sends the player to the BCLoading scene until the game controller reports it
 * is initialised; otherwise it publishes itself through the static Api. Entering a battle needs
 * IngameLoadingResource to have run first, because ShowBattle and ShowBattleDemo read the
 * IngameLoading component it stores. Leaving a battle shows the chosen Main state, and only in
 * that callback hides the battle canvas and destroys the battle state.
 */
using Studio.BC;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Studio.BC
{
	public class BCViewHelper : ViewHelper
	{
		/// <summary>
		/// Static handle to the live helper. It is set only in Awake after the init check passes,
		/// so it stays unassigned when Awake redirects to BCLoading.
		/// </summary>
		public static BCViewHelper Api;

		public StateView Web;

		public Camera MainCamera;

		public Camera BattleCamera;

		public GameObject LoadingGo;

		public GameObject LobbyEffect;

		public GameObject BattleCanvasGo;

        public BCBroadcast BroadcastView;

        /// <summary>
        /// Lazily created spinner instance that ShowLoading and HideLoading share.
        /// </summary>
        private GameObject _loadingGo;

		/// <summary>
		/// Cleared by IngameLoadingResource; while it is false, ShowBattle and ShowBattleDemo check
		/// IngameLoading.ResourceComplete before entering.
		/// </summary>
		public bool isLoadedIngameResource = false;

		/// <summary>
		/// Assigned inside the InGameLoading show callback, and dereferenced by the battle methods
		/// while isLoadedIngameResource is false.
		/// </summary>
		private BCIngameLoading IngameLoading;

		protected override void Awake()
		{
			// Without an initialised controller the scene defers to BCLoading and skips base
			// setup, so Api is not assigned on this path.
			if (!BCGameController.Api.IsInit)
			{
				ChangeScene("BCLoading");
				return;
			}
			base.Awake();
			Api = this;
		}

		protected override void Start()
		{
			base.Start();
			// BCLoading is unloaded in the Login show callback, after Login has been shown.
			Main.Show("Login", (go) => RemoveScene("BCLoading"));
		}

		/// <summary>
		/// Extends the base reset by calling HideAll on the Web and Battle views and deactivating
		/// the battle canvas.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			Web.HideAll();
			BattleCanvasGo.SetActive(false);
			Battle.HideAll();
		}

		/// <summary>
		/// Returns true only when Result equals 1. Any other value, e.g. 0, hides the spinner and
		/// shows the response's Message in a message box before returning false.
		/// </summary>
		public bool CheckWebApiResult(Dictionary<string, object> dataResponse)
		{
			var result = Utils.Get<int>(dataResponse, "Result") == 1;
			if (!result)
			{
				var message = Utils.Get<string>(dataResponse, "Message");
				HideLoading();
				ShowMessageBox(message);
			}

			return result;
		}

		/// <summary>
		/// Instantiates a new MessageBox prefab under the System root on each call, then
		/// initialises it with the text and the close callback.
		/// </summary>
		public BCMessageBox ShowMessageBox(string message, Action onCloseClickAction = null, Transform parent = null)
		{
			GameObject prefab = Resources.Load<GameObject>("MessageBox");
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			go.name = "MessageBox";
			go.transform.SetParent(System.transform, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			BCMessageBox bcMessageBox = go.GetComponent<BCMessageBox>();
			bcMessageBox.Init(message, onCloseClickAction);
			return bcMessageBox;
		}

		public void ShowLoading()
		{
			// The spinner is created once and placed as last sibling among the System children;
			// later calls only reactivate it.
			if (_loadingGo == null)
			{
				_loadingGo = Instantiate(Resources.Load<GameObject>("Loading"));
				_loadingGo.transform.SetParent(System.transform, false);
				_loadingGo.transform.localScale = Vector3.one;
				_loadingGo.transform.localPosition = Vector3.zero;
				_loadingGo.transform.SetAsLastSibling();
			}

			_loadingGo.SetActive(true);
			// Init runs on every show, passing the configured loading timeout to the view.
			_loadingGo.GetComponent<BCLoadingView>().Init(BCConfig.Api.M_LoadingTimeout);
		}

		public void HideLoading()
		{
			// Before ShowLoading has created the spinner there is nothing to hide.
			if (_loadingGo != null)
			{
				_loadingGo.SetActive(false);
			}
		}

		public void IngameLoadingResource()
		{
			isLoadedIngameResource = false;
			System.Show("InGameLoading", delegate (GameObject go)
			{
				go.SetActive(true);
				// Stores the loader so the battle methods can inspect ResourceComplete; the
				// LoadResources coroutine runs on this helper, not on the loader.
				IngameLoading = go.GetComponent<BCIngameLoading>();
				IngameLoading.HideLoading();
				StartCoroutine(IngameLoading.LoadResources());
			}, false);
		}

		public void ShowBattle(bool isShow = false, Action<GameObject> onShowCompleted = null, string stateName = "Central")
		{
			if (isShow)
			{
				if (!isLoadedIngameResource)
				{
					HideLoading();
					// If any entry is still false, the call's arguments are saved on the loader,
					// ShowBattle is registered as its completion callback and the loader is shown,
					// so ShowBattle runs again later. If all entries are true, entry continues
					// below.
					foreach (var item in IngameLoading.ResourceComplete)
					{
						if (!item.Value)
						{
							IngameLoading.SetAfterLoadResourceParams(isShow, onShowCompleted, stateName);
							IngameLoading.AfterLoadResourceAction = new BCIngameLoading.AfterLoadResourceDelegate(ShowBattle);
							IngameLoading.ShowLoading();
							return;
						}
					}
				}

				BattleCanvasGo.SetActive(true);
				Battle.Show("Battle", (go) =>
				{
					if (onShowCompleted != null)
					{
						onShowCompleted(go);
					}
					var bcBattleController = go.GetComponent<BCBattleController>();
					// The popups and the lobby state are hidden only once the battle controller
					// reports initialisation, not when the view is shown, so Main stays visible
					// during battle setup.
					bcBattleController.OnInitCompleted = () =>
					{
						Popup.Hide();
						PopupNotify.Hide();
						Main.Hide(stateName);
					};
					go.SetActive(true);
				}, true, null, true, false);
			}
			else
			{
				// On return, popups are cleared only when NonBattleGameState returns false.
				if (!BCConfig.Api.NonBattleGameState())
				{
					Popup.Hide();
					PopupNotify.Hide();
				}

				// Unused assets are released and a garbage collection is forced before the lobby
				// state is shown.
				Resources.UnloadUnusedAssets();
				GC.Collect();
				// Teardown runs inside the Main show callback, so the battle canvas stays up until
				// the lobby state is ready.
				Main.Show(stateName, delegate (GameObject go)
				{
					BattleCanvasGo.SetActive(false);
					Battle.DestroyState("Battle");
				});
			}
		}

		/// <summary>
		/// Uses the same resource gate and teardown as ShowBattle, but for the BattleShopDemo
		/// state. Here Main is hidden as soon as the state is shown, and popups are left untouched
		/// on exit.
		/// </summary>
		public void ShowBattleDemo(bool isShow, Action<GameObject> onShowCompleted = null, string stateName = "Central")
		{
			if (isShow)
			{
				if (!isLoadedIngameResource)
				{
					HideLoading();
					foreach (var item in IngameLoading.ResourceComplete)
					{
						if (!item.Value)
						{
							IngameLoading.SetAfterLoadResourceParams(isShow, onShowCompleted, stateName);
							IngameLoading.AfterLoadResourceAction = new BCIngameLoading.AfterLoadResourceDelegate(ShowBattleDemo);
							IngameLoading.ShowLoading();
							return;
						}
					}
				}

				BattleCanvasGo.SetActive(true);
				Battle.Show("BattleShopDemo", (go) => Main.Hide(stateName), true, null, true, false);
			}
			else
			{
				Resources.UnloadUnusedAssets();
				GC.Collect();
				Main.Show(stateName, delegate (GameObject go)
				{
					BattleCanvasGo.SetActive(false);
					Battle.DestroyState("BattleShopDemo");
				});
			}
		}

		public BCConfirmBox ShowConfirmBox(string message, Action onConfirmAction = null, Action onCloseAction = null)
		{
			GameObject prefab = Resources.Load<GameObject>("ConfirmBox");
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			go.transform.SetParent(System.transform, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			BCConfirmBox confim = go.GetComponent<BCConfirmBox>();
			confim.Init(message, onConfirmAction, onCloseAction);
			return confim;
		}

		/// <summary>
		/// Only GUN and WING map to a prefab; any other type returns without showing anything. The
		/// effect prefab arrives asynchronously from BCCache and is instantiated under System with
		/// its transform reset.
		/// </summary>
		public void ShowEquipmentUnlockSuccess(int id, EQUIPMENT_TYPE type, int expValue = 0, bool canUse = false)
		{
			string prefab = "";
			switch (type)
			{
				case EQUIPMENT_TYPE.GUN: prefab = "NewGun"; break;
				case EQUIPMENT_TYPE.WING: prefab = "NewWing"; break;
			}
			if (string.IsNullOrEmpty(prefab))
			{
				return;
			}
			BCCache.Api.GetEffectPrefabAsync(prefab, (go) =>
			{
				GameObject effect = UnityEngine.Object.Instantiate(go);
				effect.transform.SetParent(System.transform, false);
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localEulerAngles = Vector3.zero;
				effect.transform.localScale = Vector3.one;
				BCEquipmentUnlockSuccess equipUnlock = effect.GetComponent<BCEquipmentUnlockSuccess>();
				equipUnlock.Init(id, type, expValue, canUse);
			});
		}

        public void ShowBroadcast(BroadcastInfo data)
        {
            // The banner is built once and reused; later broadcasts only pass new data to Show.
            if (BroadcastView == null)
            {
                GameObject prefab = Resources.Load<GameObject>("BroadCast");
                GameObject go = UnityEngine.Object.Instantiate(prefab);
                go.name = "BroadCast";
                go.transform.SetParent(System.transform, false);
                go.transform.localScale = Vector3.one;
                go.SetActive(true);
                BroadcastView = go.GetComponent<BCBroadcast>();
                BroadcastView.Init();
            }
            BroadcastView.Show(data);
        }


		/// <summary>
		/// Returns the battle camera's orthographic view size in world units. For example,
		/// orthographicSize 5 with aspect 16/9 gives a height of 10 and a width of about 17.78.
		/// </summary>
		public Vector2 GetMainSize()
		{
			var height = 2f * BattleCamera.orthographicSize;
			var width = height * BattleCamera.aspect;
			return new Vector2(width, height);
		}

		public void ResetBattleCamera()
		{
			BattleCamera.ResetAspect();
		}

		/// <summary>
		/// Waits for the async load, then passes the asset to the callback; if the asset is not a
		/// GameObject, the callback receives null.
		/// </summary>
		private IEnumerator LoadPrefab(string prefabName, System.Action<GameObject> onCompleteAction)
		{
			ResourceRequest request = Resources.LoadAsync<GameObject>(prefabName);
			yield return request;
			onCompleteAction(request.asset as GameObject);
		}

		/// <summary>
		/// Parent defaults to the System root of the static Api instance. The text is placed at the
		/// world origin, tweened on local Y to its y plus offsetY over duration seconds, and
		/// destroyed when the tween ends.
		/// </summary>
		public void ShowFlyText(string text, Color fontColor, int fontSize = 30, float duration = 2.0f, float offsetY = 100, Transform parent = null)
		{
			if(parent == null)
			{
				parent = Api.System.transform;
			}
			StartCoroutine(LoadPrefab("__flyText", delegate (GameObject goFly)
			{
				BCFlyText text2 = UnityEngine.Object.Instantiate(goFly, parent).GetComponent<BCFlyText>();
				if (text2 != null)
				{
					text2.SetData(text, fontColor, fontSize);
					text2.transform.position = Vector2.zero;
					LeanTween.moveLocalY(text2.gameObject, text2.transform.position.y + offsetY, duration).setEase(LeanTweenType.easeInOutCirc).setDestroyOnComplete(true);
				}
			}));
		}

		/// <summary>
		/// Static variant that needs no helper instance; the box goes under the given parent as its
		/// last sibling. Its close handler destroys a child of parent found by the name
		/// MessageBoxStatic, if one exists, and then runs the caller's callback.
		/// </summary>
		public static void ShowMessageBoxStatic(string message, Transform parent, Action onCloseClickAction = null)
		{
			GameObject prefab = Resources.Load<GameObject>("MessageBoxStatic");
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.SetAsLastSibling();
			BCMessageBox mess = go.GetComponent<BCMessageBox>();
			mess.Init(message, () =>
			{
				var tran = parent.Find("MessageBoxStatic");
				if (tran != null)
				{
					Destroy(tran.gameObject);
				}
				if (onCloseClickAction != null)
				{
					onCloseClickAction();
				}
			});
		}

		/// <summary>
		/// Static confirm box parented to the caller's transform and drawn last; its confirm and
		/// close handling is left to BCConfirmBox.
		/// </summary>
		public static void ShowConfirmBoxStatic(string message, Transform parent, Action onConfirmAction = null, Action onCloseAction = null)
		{
			GameObject prefab = Resources.Load<GameObject>("ConfirmBoxStatic");
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.SetAsLastSibling();
			BCConfirmBox confim = go.GetComponent<BCConfirmBox>();
			confim.Init(message, onConfirmAction, onCloseAction);
		}

		public static void LoadScene(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}

		public static void LoadSceneAdditive(string sceneName)
		{
			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}

		/// <summary>
		/// Subscribes before starting the asynchronous unload so the handler receives the unload
		/// event.
		/// </summary>
		public static void RemoveScene(string sceneName)
		{
			SceneManager.sceneUnloaded += OnSceneUnloaded;
			SceneManager.UnloadSceneAsync(sceneName);
		}

		/// <summary>
		/// Unsubscribes itself on the first unload it sees, then toggles the EventSystem off and on
		/// to re-enable it after the scene change.
		/// </summary>
		private static void OnSceneUnloaded(Scene scene)
		{
			SceneManager.sceneUnloaded -= OnSceneUnloaded;
			var system = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
			if (system != null)
			{
				system.enabled = false;
				system.enabled = true;
			}
		}
	}
}

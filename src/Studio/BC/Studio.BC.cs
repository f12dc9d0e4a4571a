/*
 * Holds several menu UI components that read player and config data from the BCModel and BCCache
 * singletons. The settings popup binds its sliders and toggles to BCSound. The VIP view pages
 * cyclically through the configured VIP levels. The broadcast ticker scrolls queued messages
 * leftward, reusing pooled objects and ordering waiting messages by priority. The avatar
 * components turn an avatar id into either a configured asset or a Facebook picture, and the
 * feature button drops clicks that come less than a second after the last accepted one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sfs2X.Requests;
using Sfs2X.Util;
using Studio.Sound;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Text = UnityEngine.UI.Text;

namespace Studio.BC
{
    public class BCSettingView : MonoBehaviour
    {
        public Slider SoundSlider;
        public Toggle SoundMuteToggle;
        public Slider MusicSlider;

        public Toggle MusicMuteToggle;

        private void Start()
        {
            // Current values are assigned before the listeners are attached, because setting a
            // slider or toggle value fires onValueChanged and would otherwise write the same
            // values straight back to BCSound.
            SoundSlider.value = BCSound.Api.GetVolume(TypeSoundX.Sound);
            MusicSlider.value = BCSound.Api.GetVolume(TypeSoundX.Music);
            SoundMuteToggle.isOn = BCSound.Api.IsSoundMute;
            MusicMuteToggle.isOn =  BCSound.Api.IsMusicMute;
            // Clearing first leaves exactly one handler per control, whatever was wired before.
            SoundSlider.onValueChanged.RemoveAllListeners();
            SoundSlider.onValueChanged.AddListener(value => { BCSound.Api.SetVolume(TypeSoundX.Sound, value); });
            MusicSlider.onValueChanged.RemoveAllListeners();
            MusicSlider.onValueChanged.AddListener(value => { BCSound.Api.SetVolume(TypeSoundX.Music, value); });
            SoundMuteToggle.onValueChanged.RemoveAllListeners();
            SoundMuteToggle.onValueChanged.AddListener(value => { BCSound.Api.SetMute(TypeSoundX.Sound, value); });
            MusicMuteToggle.onValueChanged.RemoveAllListeners();
            MusicMuteToggle.onValueChanged.AddListener(value => { BCSound.Api.SetMute(TypeSoundX.Music, value); });
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.Popup.Hide("SettingView");
        }

        /// <summary>
        /// The popup is hidden before Logout runs.
        /// </summary>
        public void OnClickLogout()
        {
            BCSound.Api.PlaySound("button3");
            OnClickClose();
            BCGameController.Api.Logout();
        }

        public void OnClickFish()
        {
            BCSound.Api.PlaySound("button3");
            BCViewHelper.Api.PopupNotify.Show("FishWikiView");
        }
    }


    public class BCVipInfoView : BaseView
    {
        public GameObject iconVip2;
        public Text txtVip1;
        public Text txtVip2;
        public Text2 txtRequired;
        public Slider sliderExp;
        public Text txtExp;
        public Button btnUse;
        public BCDynamicImage GunImage;
        public Text2 txtGunName;
        public Text2 txtGunSkill;
        public Text2 txtGunUnlock;
        public Text2 txtGunBounce;
        public Text2 txtVipN;
        public Text2 txtVipDesc;
        public Button btnNext;
        public Button btnPrevious;
        public Button btnCharge;
        public BCChargeView Charge;

        private List<VipItemData> _items;

        /// <summary>
        /// Created on first access, so Open and the paging handlers never see a null list.
        /// </summary>
        private List<VipItemData> items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<VipItemData>();
                }

                return _items;
            }
        }

        private void Awake()
        {
            sliderExp.interactable = false;
            btnNext.AddClickListener(GetType().Name, OnClickNext);
            btnPrevious.AddClickListener(GetType().Name, OnClickPrevious);
            btnCharge.AddClickListener(GetType().Name, OnClickCharge);
            btnUse.AddClickListener(GetType().Name, OnClickUse);
        }

        /// <summary>
        /// A positive vipExpRequire fills the requirement line with the formatted amount and the
        /// next VIP level. Zero or a negative value hides the line.
        /// </summary>
        public void Open(int vipExpRequire)
        {
            if (vipExpRequire > 0)
            {
                txtRequired.SetTokens(new string[] { Utils.ToQuantityFormat(vipExpRequire, false), (BCModel.Api.Player.InfoBase.VIPLevel + 1).ToString() });
            }
            else
            {
                txtRequired.gameObject.SetActive(false);
            }
            items.Clear();
            // The list follows the config dictionary's value order, and the detail page always
            // starts at its first entry rather than at the player's level. VipInfo must contain at
            // least one entry, or items[0] throws.
            items.AddRange(BCCache.Api.DataConfig.VipInfo.Values);
            SetData(items[0]);
            var currentLevel = BCModel.Api.Player.InfoBase.VIPLevel;
            var currentVipTemp = items.Find(x => x.Level == currentLevel);
            var nextVipTemp = items.Find(x => x.Level == currentLevel + 1);
            // When no entry exists for the next level, the player is at the top configured level,
            // so the next-level number and icon are hidden.
            if (nextVipTemp == null)
            {
                txtVip2.gameObject.SetActive(false);
                iconVip2.gameObject.SetActive(false);
            }
            else
            {
                txtVip2.gameObject.SetActive(true);
                iconVip2.gameObject.SetActive(true);
                txtVip2.text = (currentLevel + 1).ToString();
            }
            txtVip1.text = currentLevel.ToString();
            txtExp.text = BCModel.Api.Player.InfoBase.VIPExp + "/" + BCModel.Api.Player.InfoBase.VipLevelTotalExp;
            // The float cast avoids integer division. For example, 250 exp out of 1000 gives 0.25
            // instead of 0.
            sliderExp.value = (float)BCModel.Api.Player.InfoBase.VIPExp / BCModel.Api.Player.InfoBase.VipLevelTotalExp;
        }

        private VipItemData currentVip;

        /// <summary>
        /// Fills only the paged detail area, not the header. Gun ID 0 means the level has no gun,
        /// so the image and name are hidden. Otherwise the name key is built from the id, for
        /// example gun 3 gives "ID_ITEM_GUN_NAME_3".
        /// </summary>
        private void SetData(VipItemData data)
        {
            currentVip = data;
            GunImage.gameObject.SetActive(data.Gun.ID != 0);
            txtGunName.gameObject.SetActive(data.Gun.ID != 0);
            txtGunName.SetLocalize("ID_ITEM_GUN_NAME_" + data.Gun.ID);
            GunImage.SetImage(data.Gun.Asset, false);
            txtVipN.SetLocalize("ID_GUI_VIP_N", new string[] { data.Level.ToString() });
            txtVipDesc.SetLocalize(data.Desc, data.LocParams.ToArray());
        }

        private void OnClickUse()
        {
            
        }

        private void OnClickCharge()
        {
            BCSound.Api.PlaySound("button3");
            BCGameController.Api.ShowGemView(EnumChargeUnit.Diamond);
        }

        /// <summary>
        /// Wraps from the last entry to the first, so with 4 items index 3 goes to 0. If currentVip
        /// is not found, FindIndex returns -1, which becomes 0.
        /// </summary>
        private void OnClickNext()
        {
            var indexOfCurrent = items.FindIndex(x => x.Equals(currentVip));
            if (indexOfCurrent >= items.Count - 1)
            {
                indexOfCurrent = 0;
            }
            else
            {
                indexOfCurrent++;
            }
            SetData(items[indexOfCurrent]);
        }

        /// <summary>
        /// Index 0, or -1 when currentVip is missing, wraps to the last entry, so with 4 items
        /// index 0 goes to 3.
        /// </summary>
        private void OnClickPrevious()
        {
            var indexOfCurrent = items.FindIndex(x => x.Equals(currentVip));
            if (indexOfCurrent > 0)
            {
                indexOfCurrent--;
            }
            else
            {
                indexOfCurrent = items.Count - 1;
            }
            SetData(items[indexOfCurrent]);
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.PopupNotify.Hide("VipInfoView");
        }

        public override void OnBackFunction()
        {
            base.OnBackFunction();
            OnClickClose();
        }
    }


    public class BCBroadcast : MonoBehaviour
    {
        /// <summary>
        /// One queued message. Time counts the passes it still has to make across the ticker, and
        /// View is null while the message is off screen.
        /// </summary>
        private class BroadcastView
        {
            public int Time;
            public BroadcastInfo Data;
            public RectTransform View;

            /// <summary>
            /// Always moves the view first, then reports false once its right edge plus a 10-unit
            /// margin has passed x = 0, and uses up one pass. For example, x = -95 and width 80
            /// give -5, so the message is finished.
            /// </summary>
            public bool CanMove(float distance)
            {
                var position = View.localPosition;
                position.x += distance;
                View.localPosition = position;
                if ((position.x + View.sizeDelta.x + 10) < 0)
                {
                    Time--;
                    return false;
                }
                return true;
            }

            public void SetPosX(float x)
            {
                View.localPosition = new Vector3(x, 0, 0);
            }

            /// <summary>
            /// Returns the right edge, which is where the next message is spawned so that it
            /// follows this one.
            /// </summary>
            public float GetPosX()
            {
                return View.localPosition.x + View.sizeDelta.x;
            }
        }

        public RectTransform BroadcastParent;
        public GameObject BroadcastPrefab;
        public Transform Start;
        public Transform End;

        /// <summary>
        /// Only the first _maxBroadcast entries are visited each frame. Entries after them wait and
        /// are ordered by SortBroadcast.
        /// </summary>
        private List<BroadcastView> _broadcastMessageList;
        private List<GameObject> _messagePoolList;
        private bool _isInit;
        private float _speed;
        private float _currentPosX;
        private float _posXDefault;
        /// <summary>
        /// The most recently spawned message. A null value makes the next spawn start at
        /// _posXDefault.
        /// </summary>
        private BroadcastView _lastBroadcatView;

        private int _maxBroadcast = 3;
        private readonly object _lock = new object();
        /// <summary>
        /// Each frame moves the visited messages left by deltaTime times speed, for example 0.02 s
        /// at speed 100 gives 2 units. i advances only when an entry keeps moving, because RemoveAt
        /// shifts the next entry into slot i.
        /// </summary>
        private void Update()
        {
            if (!_isInit)
            {
                return;
            }
            if (_broadcastMessageList == null)
            {
                return;
            }
            lock (_lock)
            {
                var distance = Time.deltaTime*_speed;
                var index = 0;
                for (int i = 0; i < _broadcastMessageList.Count;)
                {
                    if (++index > _maxBroadcast)
                    {
                        break;
                    }
                    var broadcast = _broadcastMessageList[i];
                    if (broadcast.View == null)
                    {
                        // The first entry without a view is spawned right after the last spawned
                        // message, and the loop stops there. So at most one message appears per
                        // frame, and entries after it do not move that frame.
                        var posX = _lastBroadcatView == null ? _posXDefault : _lastBroadcatView.GetPosX();
                        var displayGo = InstanceBroadcastGo(broadcast.Data, posX);
                        broadcast.View = displayGo.GetComponent<RectTransform>();
                        _lastBroadcatView = broadcast;
                        break;
                    }
                    else
                    {
                        if (!broadcast.CanMove(-distance))
                        {
                            // A finished message leaves its slot. If passes remain, it is
                            // re-queued at the end and the waiting part is re-sorted. Either way
                            // its object returns to the pool.
                            _broadcastMessageList.RemoveAt(i);
                            if (broadcast.Time > 0)
                            {
                                _broadcastMessageList.Add(broadcast);
                                SortBroadcast();
                            }
                            PushBroadcast(broadcast.View.gameObject);
                            broadcast.View = null;
                            // Clearing this stops the next spawn from being placed against a view
                            // that is back in the pool.
                            if (broadcast == _lastBroadcatView)
                            {
                                _lastBroadcatView = null;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                if (_broadcastMessageList.Count == 0)
                {
                    // Update stops running while the object is inactive, and Show reactivates it.
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Must run before Show, which adds to the list created here. Views still on screen go back
        /// to the pool before the list is replaced, so a repeated Init reuses them. The default
        /// spawn x is the world distance between the Start and End markers.
        /// </summary>
        public void Init()
        {
            if (_messagePoolList == null)
            {
                _messagePoolList = new List<GameObject>();
            }
            if (_broadcastMessageList != null)
            {
                foreach (var broadcast in _broadcastMessageList)
                {
                    if (broadcast.View != null)
                    {
                        PushBroadcast(broadcast.View.gameObject);
                    }
                }
            }
            _broadcastMessageList = new List<BroadcastView>();
            _posXDefault = (Start.position - End.position).magnitude;
            _currentPosX = _posXDefault;
            _speed = BCConfig.Api.M_BroadcastSpeed;
            _isInit = true;
        }

        /// <summary>
        /// Reactivates the object so Update resumes. Each message begins with the configured number
        /// of passes.
        /// </summary>
        public void Show(BroadcastInfo broadcastInfo)
        {
            lock (_lock)
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                _broadcastMessageList.Add(new BroadcastView
                {
                    Time = BCConfig.Api.M_BroadcastMessageLoop,
                    Data = broadcastInfo,
                    View = null,
                });
                SortBroadcast();
            }
        }

        /// <summary>
        /// Sorts only when more than _maxBroadcast + 2 (5) entries are queued, and only from index
        /// _maxBroadcast onward, highest Priority first. The first entries, which may be on screen,
        /// keep their order. For example, priorities 1, 5, 3 at indices 3 to 5 become 5, 3, 1.
        /// </summary>
        private void SortBroadcast()
        {
            if (_broadcastMessageList.Count > _maxBroadcast + 2)
            {
                for (int i = _maxBroadcast; i < _broadcastMessageList.Count - 1; i++)
                {
                    for (int j = i + 1; j < _broadcastMessageList.Count; j++)
                    {
                        if (_broadcastMessageList[j].Data.Priority > _broadcastMessageList[i].Data.Priority)
                        {
                            var tmp = _broadcastMessageList[i];
                            _broadcastMessageList[i] = _broadcastMessageList[j];
                            _broadcastMessageList[j] = tmp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the object 10 units past posX, giving a gap after the previous message. The click
        /// listener captures the link, and raycasts and the button are enabled only when a link
        /// exists.
        /// </summary>
        private GameObject InstanceBroadcastGo(BroadcastInfo broadcastInfo, float posX)
        {
            var go = GetBroadcastPrefab();
            go.transform.SetParent(BroadcastParent, false);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(posX + 10, 0, 0);
            go.SetActive(true);
            var txtDes = go.GetComponent<Text>();
            if (txtDes != null)
            {
                txtDes.text = broadcastInfo.Message;
            }
            var btn = go.GetComponent<Button>();
            if (btn != null)
            {
                var urlTemp = broadcastInfo.UrlLink;
                btn.AddClickListener(GetType().Name, () =>
                {
                    if (!string.IsNullOrEmpty(urlTemp))
                    {
                        Utils.OpenURL(urlTemp);
                    }
                });
            }
            txtDes.raycastTarget = !string.IsNullOrEmpty(broadcastInfo.UrlLink);
            btn.enabled = !string.IsNullOrEmpty(broadcastInfo.UrlLink);
            return go;
        }

        /// <summary>
        /// Takes the oldest pooled object and instantiates the prefab only when the pool is empty.
        /// </summary>
        private GameObject GetBroadcastPrefab()
        {
            GameObject go = null;
            if (_messagePoolList.Count > 0)
            {
                go = _messagePoolList[0];
                _messagePoolList.RemoveAt(0);
            }
            if (go == null)
            {
                go = Instantiate(BroadcastPrefab);
            }
            return go;
        }

        /// <summary>
        /// Deactivated objects wait in the pool until GetBroadcastPrefab takes them again.
        /// </summary>
        private void PushBroadcast(GameObject go)
        {
            go.SetActive(false);
            _messagePoolList.Add(go);
        }
    }


    public class BCAvatarCellView : DynamicScrollerCellView
    {
        public BCDynamicImage Image;
        public GameObject goTick;
        public Button SelectButton;
        public Action<BCAvatarCellView> OnClickAction;

        [HideInInspector] public string id;
        private string asset;

        /// <summary>
        /// The tick is cleared on every bind, so a reused cell never shows a stale selection. An id
        /// equal to the player's own Facebook id loads the Facebook picture instead of the asset.
        /// </summary>
        public void SetData(string id, string asset)
        {
            this.id = id;
            this.asset = asset;
            goTick.gameObject.SetActive(false);
            if (id.Equals(BCModel.Api.AccountInfo.FBId))
            {
                Image.SetFacebookAvatar(BCModel.Api.AccountInfo.FBId);
            }
            else
            {
                Image.SetImage(asset);
            }
           
        }

        /// <summary>
        /// The button is renamed after the asset, and its listener is registered under
        /// "ChangeAvatar".
        /// </summary>
        public void SetData(Asset2dData data)
        {
            SetData(data.Id, data.Asset);
            SelectButton.name = data.Asset;
            SelectButton.AddClickListener("ChangeAvatar", OnClickMe);
        }
        /// <summary>
        /// Passes the cell itself, so the handler can read its id and call EnableSelected.
        /// </summary>
        public void OnClickMe()
        {
            if (OnClickAction != null)
            {
                OnClickAction.Invoke(this);
            }
        }

        public void EnableSelected(bool isEnable)
        {
            goTick.gameObject.SetActive(isEnable);
        }
    }

    public class BCAvatarView : MonoBehaviour
    {
        public BCDynamicImage Border;
        public BCDynamicImage Avatar;

        /// <summary>
        /// An avatar id that is not among the configured avatar assets is treated as a Facebook id.
        /// The numeric border id is compared as a string, and an unknown border leaves the current
        /// border image unchanged.
        /// </summary>
        public void SetData(PlayerBaseInfo data)
        {
            var avatarTemp = BCCache.Api.DataConfig.Asset2d[EnumDynamicImageType.Avatar].Find(x => x.Id == data.Avatar);
            if (avatarTemp != null)
            {
                Avatar.SetImage(avatarTemp.Asset);
            }
            else
            {
                Avatar.SetFacebookAvatar(data.Avatar);
            }
            var borderId = data.AvatarBorder.ToString();
            var borderTemp = BCCache.Api.DataConfig.Asset2d[EnumDynamicImageType.Border].Find(x => x.Id == borderId);
            if (borderTemp != null)
            {
                Border.SetImage(borderTemp.Asset);
            }
        }
    }
	
	    public class BCButtonFeature : MonoBehaviour
    {
        public EnumFeature Feature;

        public Text2 text;

        public Action<BCButtonFeature> OnClickAction;

        private Button btn;
        /// <summary>
        /// Seconds since the last accepted click. Because it starts at 0, clicks in the first
        /// second after creation are ignored.
        /// </summary>
        private float _delayClick = 0;

        /// <summary>
        /// Uses the existing Button on the object, or adds one if none exists, and registers the
        /// click handler once.
        /// </summary>
        private void Awake()
        {
            if (btn == null)
            {
                btn = gameObject.GetComponent<Button>();
                if (btn == null)
                {
                    btn = gameObject.AddComponent<Button>();
                }
                btn.name = gameObject.name;
            }
            btn.AddClickListener("Main Menu", OnClickMe);
        }

        private void Update()
        {
            _delayClick += Time.deltaTime;
        }

        /// <summary>
        /// The key is built from the enum's numeric value, for example feature 4 gives
        /// "ID_GUI_FEATURE_NAME_4".
        /// </summary>
        public void ChangeText()
        {
            if (text != null)
                text.SetLocalize("ID_GUI_FEATURE_NAME_" + (int) Feature);
        }

        /// <summary>
        /// Accepts a click only when at least one second has passed since the last accepted click.
        /// Accepting it resets the timer, so rapid taps trigger the handler once.
        /// </summary>
        public void OnClickMe()
        {
            if (OnClickAction != null && _delayClick >= 1.0f)
            {
                _delayClick = 0;
                OnClickAction.Invoke(this);
            }
        }
    }
}

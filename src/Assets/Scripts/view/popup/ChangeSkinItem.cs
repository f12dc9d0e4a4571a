/*
 * Shows one skin as a scroller cell built from a ChangeSkinItemData: its image, lock, in-use tick,
 * selection marker and a countdown of the remaining time. Update reads the data's decaying
 * ExpValue each frame and, once it reaches zero, hides the countdown and shows the lock. The
 * selection marker is loaded from the object pool on first need; until it arrives, the wanted
 * state is kept on the data and applied in the load callback. Clicks are passed on to
 * OnClickAction.
 */
using System;
using UnityEngine;
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

namespace Studio.BC
{
    public class ChangeSkinItem : DynamicScrollerCellView
    {
        public Action<ChangeSkinItem> OnClickAction;
        public Action<ChangeSkinItem> OnExpAction;
    
        public int ItemID;
        public EnumDynamicImageType ItemType;
        public BCDynamicImage SkinImage;
        public GameObject LockIcon;
        public GameObject TickIcon;
        public GameObject SelectedIcon;
        public GameObject ExpGo;
        public Text ExpValueText;

        public Button ItemButton;
        private bool _hasExp;

        private bool _isInit;

        public ChangeSkinItemData _itemData;

        /// <summary>
        /// Runs only while time remains; after the first zero reading _hasExp stays false, so the
        /// lock is switched on once.
        /// </summary>
        private void Update()
        {
            if (_itemData != null && _hasExp)
            {
                _hasExp = _itemData.ExpValue > 0;
                ExpValueText.text = Utils.GetTimeFormatString(_itemData.ExpValue);
                if (!_hasExp)
                {
                    ExpGo.SetActive(false);
                    LockIcon.SetActive(true);
                }
            }
        }

        public void InitSkinItem(ChangeSkinItemData itemData)
        {
            _itemData = itemData;
            // Uses the raw stored value, not the decayed one, so an item whose time ran out still
            // starts with the countdown shown until the first Update.
            _hasExp = itemData.GetRealExpValue() > 0;
            ItemID = itemData.ItemID;
            ItemType = itemData.ItemType;
            ExpGo.SetActive(_hasExp);
            ExpValueText.text = Utils.GetTimeFormatString(itemData.ExpValue);
            SkinImage.Type = ItemType;
            SkinImage.SetImage(itemData.SkinID);
            LockIcon.SetActive(itemData.IsLock);
            TickIcon.SetActive(itemData.IsInUse);
            SelectItem(itemData.IsSelected);
            // Scale depends on the image type; any other type keeps its current scale.
            switch (itemData.ItemType)
            {
                case EnumDynamicImageType.Gun:
                    SkinImage.gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    break;
                case EnumDynamicImageType.Wing:
                    SkinImage.gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    break;
                case EnumDynamicImageType.Frame:
                    SkinImage.gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                    break;
                case EnumDynamicImageType.Border:
                    SkinImage.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    break;
            }
            

            ItemButton.name = "ClickItem_" + itemData.SkinID;
            BCUtils.AddClickListener(ItemButton, BCConfig.Api.GameState.ToString(), OnItemClick);
        }

        public void SelectItem(bool isSelect)
        {
            _itemData.IsSelected = isSelect;
            if (SelectedIcon == null)
            {
                // _isInit keeps a second pool request from starting while the first is still
                // pending.
                if (!_isInit)
                {
                    _isInit = true;
                    BCObjectPool.Api.GetEffectAsync("fx_selected", go =>
                    {
                        go.transform.SetParent(gameObject.transform, false);
                        SelectedIcon = go;
                        // Reads IsSelected from the data when the marker arrives, so the latest
                        // SelectItem call wins over the one that started the load.
                        selectIcon();
                    });
                }

            }
            else
            {
                SelectedIcon.SetActive(isSelect);
            }
        }

        private void selectIcon()
        {
            SelectedIcon.SetActive(_itemData.IsSelected);
        }

        public void OnItemClick()
        {
            if (OnClickAction != null)
            {
                OnClickAction(this);
            }
        }
    }
}

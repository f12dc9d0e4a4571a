/*
 * A scroller cell showing one item: its image through BCDynamicImage, a quantity, a localized name
 * and optional effect children found by name. Both item-data overloads end in
 * SetData(ItemBaseData, ...), which also reapplies the effects, while SetData(string) only swaps
 * the image.
 */
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    public class BCItemView : DynamicScrollerCellView
    {
        public BCDynamicImage Item;
        public Text QuantityText;
        public Text2 NameText;

        /// <summary>
        /// When false, EnableSelected only toggles a SelectedFX child that already exists and never
        /// creates one.
        /// </summary>
        public bool IsAutoCreateSelectedFX = true;

        private bool _isAllowClick = true;

        public ItemData Data { get; private set; }

        /// <summary>
        /// Setting it also toggles the Button on this object, if there is one; the getter returns
        /// the stored flag even without a Button.
        /// </summary>
        public bool IsAllowClick
        {
            get { return _isAllowClick; }
            set
            {
                _isAllowClick = value;
                var button = GetComponent<Button>();
                if (button != null)
                {
                    button.interactable = value;
                }
            }
        }

        public void SetData(ItemBaseData item, bool isShowQuantity = true, bool isBonusItem = false, bool isAddEffect = false)
        {
            // An ItemData is kept as given, and any other ItemBaseData is wrapped in a new
            // ItemData.
            Data = item as ItemData ?? new ItemData(item);
            // Reset on every call, so a type set through ChangeItemImageType lasts only until the
            // next SetData with item data.
            Item.Type = EnumDynamicImageType.ItemInventory;
            SetData(Data.Asset);
            // Empty when hidden or when the quantity is 0 or less; otherwise "x" followed by the
            // formatted count.
            QuantityText.text = isShowQuantity && Data.Quantity > 0 ? "x" + Utils.ToQuantityFormat(Data.Quantity) : string.Empty;
            if (string.IsNullOrEmpty(Data.LocId))
            {
                NameText.text = string.Empty;
            }
            else
            {
                // A LocId of "12" looks up ID_GUI_ITEM_NAME_12.
                NameText.SetLocalize("ID_GUI_ITEM_NAME_" + Data.LocId);
            }
            SetFX("BonusFX", isBonusItem);
            SetFX("EffectFX", isAddEffect);
        }

        /// <summary>
        /// Always shows the quantity; the two flags first move this cell and its image to their
        /// parents' origin.
        /// </summary>
        public void SetData(bool originAtZero, ItemData itemReward, bool isOriginZeroPoint = false, bool isBonusItem = false, bool isAddEffect = false)
        {
            if (originAtZero)
            {
                transform.localPosition = Vector3.zero;
            }
            if (isOriginZeroPoint)
            {
                Item.transform.localPosition = Vector3.zero;
            }
            SetData(itemReward, true, isBonusItem, isAddEffect);
        }

        public void SetData(string asset)
        {
            Item.SetImage(asset);
        }

        public void ChangeItemImageType(EnumDynamicImageType type)
        {
            Item.Type = type;
        }

        public void EnableSelected(bool isSelected)
        {
            SetFX("SelectedFX", isSelected, IsAutoCreateSelectedFX);
        }

        /// <summary>
        /// A missing effect child is created empty only when it is to be enabled and creation is
        /// allowed, so later calls find it by name; turning off a missing one does nothing.
        /// </summary>
        private void SetFX(string fxName, bool isEnable, bool isAutoCreate = true)
        {
            var fx = transform.Find(fxName);
            if (fx == null)
            {
                if (!isEnable || !isAutoCreate)
                {
                    return;
                }
                fx = new GameObject(fxName).transform;
                // false keeps the new object's local position, rotation and scale as they are
                // instead of holding its world placement.
                fx.SetParent(transform, false);
            }
            fx.gameObject.SetActive(isEnable);
        }
    }
}

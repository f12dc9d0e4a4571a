/*
 * Lists the player's consumables as rows cloned from a hidden prefab and rebuilds them whenever
 * OnUpdateInventory is raised while the popup is enabled. Each row keeps its item and hands it
 * back to the view's use handler. That handler shows the loading overlay and asks the game service
 * to use one unit; the overlay is hidden when the service's callback runs. The empty label shows
 * only when there are no consumables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    // The "InventoryView" popup (Central's Inventory feature): one row per consumable of the player's Inventory, whose use
    // button sends USE_CONSUMABLE_ITEM; the rows follow the server's UPDATE_INVENTORY.
    public class BCInventoryView : MonoBehaviour
    {
        public Transform Content;
        public BCInventoryItemView PrefabItem;
        public Text txtEmpty;
        public Button btnClose;

        /// <summary>
        /// The rows made by the last Reload; each Reload destroys and rebuilds all of them.
        /// </summary>
        private readonly List<BCInventoryItemView> _rows = new List<BCInventoryItemView>();

        void Awake()
        {
            // The prefab stays in the scene only as a template; each clone is activated on its
            // own.
            PrefabItem.gameObject.SetActive(false);
            BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
        }

        void OnEnable()
        {
            // The handler is attached only while the popup is enabled, and the list is refreshed
            // at once so a reopened popup shows the current inventory; OnDisable removes the
            // handler so a hidden popup does not rebuild.
            BCGameController.Api.OnUpdateInventory += Reload;
            Reload();
        }

        void OnDisable()
        {
            BCGameController.Api.OnUpdateInventory -= Reload;
        }

        public void Reload()
        {
            foreach (var row in _rows)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old rows can sit
                // beside the new ones for that frame.
                Destroy(row.gameObject);
            }
            _rows.Clear();
            List<ItemData> items = BCModel.Api.Player.Inventory.GetItems(EnumItemType.Consumable);
            foreach (ItemData item in items)
            {
                BCInventoryItemView row = Instantiate(PrefabItem);
                row.name = "Item_" + item.Id;
                row.transform.SetParent(Content, false);
                row.gameObject.SetActive(true);
                // The cast expects every item returned for EnumItemType.Consumable to be a
                // ConsumableItemData.
                row.SetData((ConsumableItemData)item, OnClickUse);
                _rows.Add(row);
            }
            txtEmpty.gameObject.SetActive(items.Count == 0);
        }

        private void OnClickUse(ConsumableItemData item)
        {
            BCSound.Api.PlaySound("button3");
            BCViewHelper.Api.ShowLoading();
            // Asks to use one unit; the rows are not touched here and change only when the
            // inventory update arrives.
            BCGameService.Api.InventoryUseItem(item.Id, 1, EnumItemType.Consumable, delegate (Dictionary<string, object> response)
            {
                BCViewHelper.Api.HideLoading();
            });
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.Popup.Hide("InventoryView");
        }
    }

    /// <summary>
    /// One inventory row: it shows a consumable's localized name and quantity, and a use button
    /// only for usable items; the button passes the stored item to the callback given in SetData.
    /// </summary>
    public class BCInventoryItemView : MonoBehaviour
    {
        public Text txtName;
        public Text txtQuantity;
        public Button btnUse;

        private ConsumableItemData _data;
        private System.Action<ConsumableItemData> _onUse;

        void Awake()
        {
            BCUtils.AddClickListener(btnUse, GetType().Name, OnClickUse);
        }

        public void SetData(ConsumableItemData data, System.Action<ConsumableItemData> onUse)
        {
            _data = data;
            _onUse = onUse;
            // The name key is built from LocId, so LocId 5 gives "ID_GUI_ITEM_NAME_5".
            txtName.text = LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + data.LocId);
            txtQuantity.text = Utils.ToQuantityFormat(data.Quantity, false);
            btnUse.gameObject.SetActive(data.IsUsable);
        }

        private void OnClickUse()
        {
            if (_onUse != null)
            {
                _onUse(_data);
            }
        }
    }
}

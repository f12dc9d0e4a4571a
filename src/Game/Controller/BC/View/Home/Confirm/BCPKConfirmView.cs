using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Studio.BC;

#pragma warning disable 0649
namespace Studio.BC
{
    /// <summary>
    /// Example view confirm create room PK
    /// </summary>
    public class BCPKConfirmView : MonoBehaviour
    {
        /// <summary>
        /// Fee of room
        /// </summary>
        public Text2 Money;
        /// <summary>
        /// Currency image
        /// </summary>
        public BCDynamicImage Image;

        /// <summary>
        /// Price on all rank in this room
        /// </summary>
        public Transform PricePool;
        /// <summary>
        /// Prefab price on one rank
        /// </summary>
        public BCPKConfirmItem PricePrefab;

        /// <summary>
        /// Accept button
        /// </summary>
        public Button AccepButton;
        /// <summary>
        /// Cancel button
        /// </summary>
        public Button CancelButton;

        /// <summary>
        /// Callback
        /// </summary>
        public Action OnAccepButtonClick;
        /// <summary>
        /// Callback
        /// </summary>
        public Action OnCancelButtonClick;

        private void Awake()
        {
            // Listeners are added once and call whatever delegates SetData stored last. SetData
            // must run before the buttons are clicked.
            BCUtils.AddClickListener(AccepButton, GetType().Name, delegate
            {
                OnAccepButtonClick();
            });
            BCUtils.AddClickListener(CancelButton, GetType().Name, delegate
            {
                OnCancelButtonClick();
            });
        }

        /// <summary>
        /// Set data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="accept"></param>
        /// <param name="cancel"></param>
        public void SetData(BCPKData data, Action accept, Action cancel)
        {
            OnAccepButtonClick = accept;
            OnCancelButtonClick = cancel;

            Money.text = Utils.ToMoneyFormat(data.Fee);
            Image.Type = EnumDynamicImageType.Currency;
            Image.SetImage("h_icon_" + data.FeeType);

            // Copies inherit the template's inactive state, so each row is switched on after it is
            // instantiated.
            PricePrefab.gameObject.SetActive(false);

            if (PricePool.childCount > 0)
            {
                // Old rows are removed so calling SetData again replaces the list instead of
                // growing it.
                Utils.ClearAllChild(PricePool);
            }

            // Rows appear in the dictionary's enumeration order, and each row is named after its
            // LocID.
            foreach (KeyValuePair<int, BCPKPriceData> item in data.PricePool)
            {
                BCPKConfirmItem instanceItem = Instantiate<BCPKConfirmItem>(PricePrefab, PricePool);
                instanceItem.name = item.Value.LocID;
                instanceItem.gameObject.SetActive(true);
                BCPKConfirmItem pkCi = instanceItem.GetComponent<BCPKConfirmItem>();
                pkCi.SetData(item.Value);
            }
        }
    }
}
#pragma warning restore 0649

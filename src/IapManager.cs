// Billing stand-in for the store plug-in (Unity IAP) the game wraps: there is no store here, so every BuyProductID answers
// "not paid" through its callback, unless a test has first set a purchase with SetTestPurchase (stand-in only).
using System;
using System.Collections.Generic;

namespace Studio.BC
{
    public class IapManager
    {
        private static IapManager _api;
        public static IapManager Api
        {
            get
            {
                if (_api == null)
                {
                    _api = new IapManager();
                }
                return _api;
            }
        }

        private readonly Dictionary<string, string> _testPurchases = new Dictionary<string, string>();

        public void BuyProductID(string productId, Action<bool, string> onCompleteAction)
        {
            string receiptId = null;
            // A null id is never paid. A test purchase is used up by one buy, so buying the same
            // id again reports not paid.
            bool isPaid = productId != null && _testPurchases.TryGetValue(productId, out receiptId);
            if (isPaid)
            {
                _testPurchases.Remove(productId);
            }
            if (onCompleteAction != null)
            {
                // The receipt is empty whenever the buy is not paid.
                onCompleteAction(isPaid, isPaid ? receiptId : string.Empty);
            }
        }

        public void SetTestPurchase(string productId, string receiptId)
        {
            // Setting the same product again replaces its receipt.
            _testPurchases[productId] = receiptId;
        }
    }
}

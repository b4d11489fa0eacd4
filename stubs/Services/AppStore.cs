// Stand-in for the app store's billing service: not its code.
using System;
using UnityEngine;

namespace Services
{
    // Answers unpaid: every purchase fails on the next frame. Only a test may set
    // testApprovesPurchases, which makes purchases succeed with a plain receipt (never signed).
    public static class AppStore
    {
        public static bool testApprovesPurchases;

        public static void Purchase(string productId, Action<bool, string> onResult)
        {
            bool paid = testApprovesPurchases;
            string receipt = paid ? "{\"productId\":\"" + productId + "\",\"orderId\":\"" + Guid.NewGuid() + "\"}" : null;
            Debug.Log("AppStore: purchase of " + productId + (paid ? " paid" : " failed: not paid"));
            EngineLoop.Post(() => onResult(paid, receipt));
        }
    }
}

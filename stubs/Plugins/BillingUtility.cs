// Stand-in for the billing (in-app purchase) service: every purchase and restore answers unpaid; only a test's own call can change that.
using System;
using UnityEngine;

public static class BillingUtility
{
    private static bool _answerPaid;
    private static bool _answerNotSupported;

    public static event Action<string, bool> PurchaseCompleted;
    public static event Action<bool> RestorePurchasesCompleted;
    public static event Action BillingNotSupported;

    public static void Purchase(string sku)
    {
        Debug.Log("Billing: Purchase " + sku);
        bool paid = Answer();
        if (PurchaseCompleted != null)
        {
            PurchaseCompleted(sku, paid);
        }
    }

    public static void RestorePurchases()
    {
        Debug.Log("Billing: RestorePurchases");
        bool paid = Answer();
        if (RestorePurchasesCompleted != null)
        {
            RestorePurchasesCompleted(paid);
        }
    }

    // Test hook (tests only): later purchases and restores answer paid (true) or unpaid (false).
    public static void AnswerPaidForTests(bool paid)
    {
        _answerPaid = paid;
    }

    // Test hook (tests only): the next purchase or restore raises BillingNotSupported, then answers unpaid.
    public static void AnswerNotSupportedForTests()
    {
        _answerNotSupported = true;
    }

    private static bool Answer()
    {
        if (!_answerNotSupported)
        {
            return _answerPaid;
        }

        _answerNotSupported = false;
        Debug.Log("Billing: not supported");
        if (BillingNotSupported != null)
        {
            BillingNotSupported();
        }

        return false;
    }
}

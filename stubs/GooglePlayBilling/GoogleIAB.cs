// Stand-in for the Google Play in-app billing plug-in (a billing service): answers unpaid. Billing is
// supported, the inventory holds no purchase and a purchase fails, unless a test's own call makes it paid.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
	public enum GooglePurchaseState
	{
		Purchased,
		Canceled,
		Refunded,
	}

	public string productId;
	public string purchaseToken;
	public GooglePurchaseState purchaseState;
}

public class GoogleSkuInfo
{
	public string productId;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
	}

	internal static void PurchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
	}

	internal static void PurchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
	}

	internal static void ConsumePurchaseSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}

	internal static void ConsumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
	}
}

public static class GoogleIAB
{
	static bool m_bPaid;
	static readonly List<GooglePurchase> m_Inventory = new List<GooglePurchase>();

	// Only a test calls this: purchases then go through and stay in the inventory until consumed.
	public static void AnswerPaidForTest(bool paid)
	{
		m_bPaid = paid;
		m_Inventory.Clear();
	}

	// Only a test calls this: a paid purchase left unconsumed in the inventory.
	public static void LeavePurchaseForTest(string sku)
	{
		m_Inventory.Add(NewPurchase(sku));
	}

	/// <summary>
	/// This stub ignores publicKey and raises billingSupportedEvent before init returns, where the
	/// real plug-in connects to Google Play billing and answers later with billingSupportedEvent or
	/// billingNotSupportedEvent.
	/// </summary>
	public static void init(string publicKey)
	{
		UnityEngine.Debug.Log("GoogleIAB.init");
		GoogleIABManager.BillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		UnityEngine.Debug.Log("GoogleIAB.queryInventory " + string.Join(",", skus));
		// The SKU list here is always empty, whatever skus names, where the real plug-in returns
		// details for the requested products.
		GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(m_Inventory), new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		UnityEngine.Debug.Log("GoogleIAB.purchaseProduct " + sku + (m_bPaid ? " paid" : " unpaid"));
		if (!m_bPaid)
		{
			GoogleIABManager.PurchaseFailed("Unable to buy item (response: 3:Billing Unavailable)", 3);
			return;
		}
		GooglePurchase purchase = NewPurchase(sku);
		m_Inventory.Add(purchase);
		GoogleIABManager.PurchaseSucceeded(purchase);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = m_Inventory.Find(p => p.productId == sku);
		if (purchase == null)
		{
			GoogleIABManager.ConsumePurchaseFailed("Item not owned: " + sku);
			return;
		}
		m_Inventory.Remove(purchase);
		GoogleIABManager.ConsumePurchaseSucceeded(purchase);
	}

	static GooglePurchase NewPurchase(string sku)
	{
		GooglePurchase purchase = new GooglePurchase();
		purchase.productId = sku;
		purchase.purchaseToken = "token-" + Guid.NewGuid().ToString("N");
		purchase.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
		return purchase;
	}
}

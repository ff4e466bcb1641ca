/*
 * Runs the store screen: it lists revive packs and a full-game offer, starts purchases and
 * restores through BillingUtility behind a wait screen, and reports results in a message window.
 * Init fills labels and wires button and billing events once; Show hides the calling window and
 * Hide brings it back. The offer shows the sale price while the current time is before the sale
 * expiry, and its detail controls are hidden once Settings records the game as bought.
 */
using System;
using UnityEngine;

public class StoreWindow : WindowSingletonBehaviour<StoreWindow>
{
	public const string FullGameSku = "aroundthewire.fullgame";
	public const string SaleGamePrice = "0.99 $";
	public const string ActualGamePrice = "1.99 $";

	/// <summary>
	/// One revive pack set up in the inspector; Sku is sent to billing and matched against purchase
	/// results to name the pack.
	/// </summary>
	[Serializable]
	public class RevivePackDetail
	{
		public int ReviveCount;
		public string Price;
		public string Sku;
		public tk2dUIUpDownButton BuyButton;
		public tk2dTextMesh Label;
		public tk2dTextMesh MultiplierLabel;
		public tk2dTextMesh MultiplierShadowLabel;
	}

#pragma warning disable 649
	[SerializeField]
	private tk2dSprite _fullGameIcon;

	[SerializeField]
	private tk2dTextMesh _disableAdsLabel;

	[SerializeField]
	private tk2dTextMesh _fullVersionHeaderLabel;

	[SerializeField]
	private tk2dTextMesh _fullVersionDetailLabel;

	[SerializeField]
	private GameObject _saleDetail;

	[SerializeField]
	private tk2dTextMesh _originalPriceLabel;

	[SerializeField]
	private GameObject[] _fullGameDetail;

	[SerializeField]
	private tk2dUIUpDownButton _backButton;

	[SerializeField]
	private RevivePackDetail[] _reviveDetails;

	[SerializeField]
	private tk2dUIUpDownButton _fullGameButton;

	[SerializeField]
	private tk2dUIUpDownButton _restorePurchasesButton;
#pragma warning restore 649

	public static readonly DateTime SaleExprireDate = new DateTime(0);

	[NonSerialized]
	private bool _isInitialized;
	[NonSerialized]
	private GameObject _windowToReturn;

	/// <summary>
	/// Static, so shared by all instances; Init sets it, and it picks the name announced for a
	/// full-game purchase.
	/// </summary>
	[NonSerialized]
	private static bool _hasAdsPurchase = false;

	public RevivePackDetail[] RevivePacks
	{
		get
		{
			return _reviveDetails;
		}
	}

	public static bool IsSaleActive
	{
		get
		{
			return DateTime.Now < SaleExprireDate;
		}
	}

	public void Init()
	{
		if (_isInitialized)
			return;
		_isInitialized = true;

		// The full-game offer is presented as ad removal: the ads label and icon are shown and the
		// full-version labels hidden.
		_disableAdsLabel.gameObject.SetActive(true);
		_fullVersionDetailLabel.gameObject.SetActive(false);
		_fullVersionHeaderLabel.gameObject.SetActive(false);
		_fullGameIcon.SetSprite("StoreDisableAds");

		_hasAdsPurchase = true;

		foreach (RevivePackDetail revivePackDetail in _reviveDetails)
		{
			// The label text serves as a format template with {0} for the count, e.g. "{0}
			// revives" with 5 becomes "5 revives"; the init flag keeps it from being formatted
			// twice.
			revivePackDetail.Label.text = string.Format(revivePackDetail.Label.text, revivePackDetail.ReviveCount);
			revivePackDetail.BuyButton.Label.text = revivePackDetail.Price;
			// All buy buttons share one handler, which finds the pack by its UI item.
			revivePackDetail.BuyButton.uiItem.OnClickUIItem += ReviveBuyButton_OnClick;
			revivePackDetail.MultiplierLabel.text = "x" + revivePackDetail.ReviveCount;
			revivePackDetail.MultiplierShadowLabel.text = revivePackDetail.MultiplierLabel.text;
		}

		_fullVersionDetailLabel.text = string.Format(_fullVersionDetailLabel.text, Consts.Levels.List.Length);

		_fullGameButton.uiItem.OnClick += _fullGameButton_OnClick;
		_restorePurchasesButton.uiItem.OnClick += _restorePurchasesButton_OnClick;
		_backButton.uiItem.OnClick += _backButton_OnClick;

		// Billing events are static; nothing here unsubscribes from them.
		BillingUtility.BillingNotSupported += BillingUtility_BillingNotSupported;
		BillingUtility.PurchaseCompleted += BillingUtility_PurchaseCompleted;
		BillingUtility.RestorePurchasesCompleted += BillingUtility_RestorePurchasesCompleted;
	}

	public void Show(GameObject windowToReturn)
	{
		gameObject.SetActive(true);
		_windowToReturn = windowToReturn;
		// With a null return window, Hide only deactivates the store.
		if (windowToReturn != null)
			windowToReturn.gameObject.SetActive(false);
		_fullGameButton.Label.text = IsSaleActive ? SaleGamePrice : ActualGamePrice;
		_originalPriceLabel.text = ActualGamePrice;
		UpdateControlsVisibility();

		Analytics.changeScreen(GetType().Name);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		if (_windowToReturn != null)
		{
			_windowToReturn.gameObject.SetActive(true);
			_windowToReturn = null;
		}
	}

	public override void OnBackClick()
	{
		SoundManager.Instance.PlayClick();
		Hide();
	}

	private void UpdateControlsVisibility()
	{
		foreach (var detail in _fullGameDetail)
		{
			detail.SetActive(!Settings.IsGameBought);
		}
		// The sale detail needs both an unbought game and an active sale.
		_saleDetail.gameObject.SetActive(!Settings.IsGameBought && IsSaleActive);
	}

	private void _backButton_OnClick()
	{
		OnBackClick();
	}

	private void _fullGameButton_OnClick()
	{
		UI.ShowWaitScreen();
		BillingUtility.Purchase(FullGameSku);
	}

	private void ReviveBuyButton_OnClick(tk2dUIItem item)
	{

		// An item matching no pack starts nothing and shows no wait screen.
		foreach (var detail in _reviveDetails)
		{
			if (detail.BuyButton.uiItem == item)
			{	
				UI.ShowWaitScreen();
				BillingUtility.Purchase(detail.Sku);
				break;
			}
		}
	}

	private void _restorePurchasesButton_OnClick()
	{
		UI.ShowWaitScreen();
		BillingUtility.RestorePurchases();
	}

	private void BillingUtility_RestorePurchasesCompleted(bool isSucccess)
	{
		// The wait screen is cleared on success and failure alike; only success refreshes the
		// controls.
		UI.HideWaitScreen();
		if (isSucccess)
		{
			UpdateControlsVisibility();
		}
	}

	private void BillingUtility_PurchaseCompleted(string sku, bool isSucccess)
	{
		UI.HideWaitScreen();

		if (isSucccess)
		{
			UpdateControlsVisibility();
			string purchasedItem = null;
			if (sku == FullGameSku)
			{
				if (_hasAdsPurchase)
					purchasedItem = "No Ads";
				else
					purchasedItem = "Full Game";
			}
			else
			{
				// No break, so with duplicate SKUs the last matching pack's label is used.
				foreach (var detail in _reviveDetails)
				{
					if (detail.Sku == sku)
					{
						purchasedItem = detail.Label.text;
					}
				}
			}

			// An unmatched SKU logs an error instead of showing a message.
			if (purchasedItem != null)
			{
				SingletonBehaviour<MessageWindow>.Instance.Show(string.Format("Congratulations, you've got {0}", purchasedItem));
			}
			else
			{
				Debug.LogError(string.Format("Unknown sku: {0}", sku));
			}
		}
	}

	private void BillingUtility_BillingNotSupported()
	{
		SingletonBehaviour<MessageWindow>.Instance.Show(Locale.Game.BillingNotSupported);
	}
}

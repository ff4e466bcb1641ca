/*
 * Offers the full game for purchase. Show skips when the game is already bought, and the buy
 * button starts a purchase behind the wait screen, whose result arrives through
 * BillingUtility.PurchaseCompleted.
 */
using UnityEngine;

public class OfferWindow : WindowSingletonBehaviour<OfferWindow>
{
    [SerializeField]
    private GameObject _saleDetail;
    [SerializeField]
    private tk2dTextMesh _salePriceLabel;
    [SerializeField]
    private tk2dTextMesh _actualPriceLabel;
    [SerializeField]
    private tk2dUIUpDownButton _backButton;
    [SerializeField]
    private tk2dUIUpDownButton _buyButton;
    [SerializeField]
    private tk2dTextMesh _detailLabel;

    bool _isInitialized;

    public void Init()
    {
        if (_isInitialized)
        {
            return;
        }
        _isInitialized = true;

        // The label text is a format template filled with the level count; the guard above keeps a
        // second call from formatting the already filled text.
        _detailLabel.text = string.Format(_detailLabel.text, Consts.Levels.List.Length);

        _salePriceLabel.text = "0.99 $";
        _actualPriceLabel.text = "1.99 $";

        _buyButton.uiItem.OnClick += _buyButton_OnClick;
        _backButton.uiItem.OnClick += _backButton_OnClick;

        BillingUtility.PurchaseCompleted += BillingUtility_PurchaseCompleted;
    }

    public bool Show()
    {
        if (Settings.IsGameBought)
        {
            // Returns false when the game is already bought, so callers know nothing was shown.
            return false;
        }

        gameObject.SetActive(true);

        // The sale price block appears only while StoreWindow reports a sale.
        _saleDetail.SetActive(StoreWindow.IsSaleActive);

        Analytics.changeScreen(GetType().Name);

        return true;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public override void OnBackClick()
    {
        SoundManager.Instance.PlayClick();
        Hide();
    }

    private void _backButton_OnClick()
    {
        OnBackClick();
    }

    private void _buyButton_OnClick()
    {
        UI.ShowWaitScreen();
        BillingUtility.Purchase("aroundthewire.fullgame");
    }

    private void BillingUtility_PurchaseCompleted(string sku, bool isSucccess)
    {
        // The wait screen closes on any result; the window closes only on success.
        UI.HideWaitScreen();

        if (isSucccess)
        {
            Hide();
        }
    }
}

/*
 * Builds the model for the Telvilor payment-info view. PayIn3 and PayIn4 are checked on their own;
 * each one that TelvilorHelper reports may be shown in the cart gets a titled checkout-type widget
 * config built from its cart-page settings. The cart total from TelvilorHelper is then attached
 * and PaymentInfo.cshtml is rendered. Both products share the working-language locale, but each
 * uses its own live flag to pick its merchant token and environment.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Payments.Telvilor.Code;
using Nop.Plugin.Payments.Telvilor.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Components;

namespace Nop.Plugin.Payments.Telvilor.Components;

/// <summary>
/// Represents the view component to show payment info on cart and checkout page
/// </summary>
[ViewComponent(Name = "PaymentTelvilor")]
public class PaymentInfoViewComponent(IWorkContext workContext, TelvilorPaymentSettings telvilorPaymentSettings, ILocalizationService localizationService) : NopViewComponent
{
    #region Methods

    /// <summary>
    /// Invoke view component
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional parameters</param>
    /// <returns>Invoked task of view component as an asynchronous operation</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        //prepare models
        var products = new Dictionary<Product, PaymentInfoWidgetConfigModel>();

        // The working language may be null, and then the locale falls back to "IT". The same
        // locale string goes into every widget config built below.
        var currentLanguage = await workContext.GetWorkingLanguageAsync();
        var locale = currentLanguage?.UniqueSeoCode ?? "IT";

        // The dictionary can end with zero, one or both entries. Each key is added at most once
        // per call, so Add never meets a duplicate.
        if (await TelvilorHelper.CouldBeShownPaymentMethodInCartAsync(Product.PayIn3))
        {
            // In live mode the configured MerchantToken is sent with a null Environment. Otherwise
            // the literal test token and "integration" are used. Style is an empty string here
            // rather than a setting.
            products.Add(Product.PayIn3, new PaymentInfoWidgetConfigModel
            {
                Title = await localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayIn3"),
                Config = new WidgetConfigModel
                {
                    Type = WidgetType.Checkout,
                    Locale = locale,
                    CurrencyDisplay = telvilorPaymentSettings.PayIn3CartPageCurrencyDisplay,
                    CurrencyPosition = telvilorPaymentSettings.PayIn3CartPageCurrencyPosition,
                    MerchantToken = telvilorPaymentSettings.PayIn3LiveMode ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
                    Environment = telvilorPaymentSettings.PayIn3LiveMode ? null : "integration",
                    Style = ""
                }
            });
        }

        // This mirrors the PayIn3 block but reads only PayIn4 settings, including PayIn4LiveMode,
        // so one product can run live while the other stays in integration.
        if (await TelvilorHelper.CouldBeShownPaymentMethodInCartAsync(Product.PayIn4))
        {
            products.Add(Product.PayIn4, new PaymentInfoWidgetConfigModel
            {
                Title = await localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayIn4"),
                Config = new WidgetConfigModel
                {
                    Type = WidgetType.Checkout,
                    Locale = locale,
                    CurrencyDisplay = telvilorPaymentSettings.PayIn4CartPageCurrencyDisplay,
                    CurrencyPosition = telvilorPaymentSettings.PayIn4CartPageCurrencyPosition,
                    MerchantToken = telvilorPaymentSettings.PayIn4LiveMode ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
                    Environment = telvilorPaymentSettings.PayIn4LiveMode ? null : "integration",
                    Style = ""
                }
            });
        }

        // The total is taken after the product checks and goes into the model even when no product
        // was added, so the view always receives an amount.
        var totalAmount = await TelvilorHelper.GetCartTotalAsync();

        var model = new PaymentInfoModel
        {
            Products = products,
            TotalAmount = totalAmount
        };

        return View("~/Plugins/Payments.Telvilor/Views/PaymentInfo.cshtml", model);
    }

    #endregion
}

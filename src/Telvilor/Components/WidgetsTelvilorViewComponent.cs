/*
 * Renders the Telvilor promotional widgets, but only on product, shopping-cart and checkout pages;
 * on any other controller it returns empty content. InvokeAsync reads the controller name from
 * route data, starts a config holding the script flag and custom CSS, and passes it to the
 * matching page method. That method adds a widget entry for PayIn3 and/or PayIn4 when
 * TelvilorHelper allows it. Each entry comes from a factory that copies that product's
 * page-specific settings, splits its quoted amount selectors, and picks the token and environment
 * from that product's live flag.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Payments.Telvilor.Code;
using Nop.Plugin.Payments.Telvilor.Models;
using Nop.Web.Framework.Components;

namespace Nop.Plugin.Payments.Telvilor.Components;

/// <summary>
/// Represents the view component to show Telvilor Widgets
/// </summary>
[ViewComponent(Name = "WidgetsTelvilor")]
public class WidgetsTelvilorViewComponent(
    TelvilorPaymentSettings telvilorPaymentSettings,
    IWorkContext workContext)
    : NopViewComponent
{
    /// <summary>
    /// Invoke view component
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional parameters</param>
    /// <returns>Invoked task of view component as an asynchronous operation</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // The route value is lower-cased, so "ShoppingCart" compares equal to "shoppingcart". A
        // missing value becomes an empty string, which fails all three checks and exits early.
        var currentControllerName = Url.ActionContext.RouteData.Values["controller"]?.ToString()?.ToLower() ?? "";
        if (!currentControllerName.Equals("shoppingcart") &&
            !currentControllerName.Equals("product") &&
            !currentControllerName.Equals("checkout"))
            return Content(string.Empty);
        
        //prepare models
        var config = new TelvilorWidgetConfigModel
        {
            LoadJavascript = telvilorPaymentSettings.LoadJavascript,
            Css = telvilorPaymentSettings.CustomCss,
            Widgets = new Dictionary<Product, WidgetConfigModel>()
        };
        
        // UniqueSeoCode may be null, and then the locale falls back to "it". The code reads
        // UniqueSeoCode directly, with no null check on the language itself.
        var currentLanguage = workContext.GetWorkingLanguageAsync().Result;
        var locale = currentLanguage.UniqueSeoCode ?? "it";

        // The guard above limits the name to these three cases, so one branch always runs. Each
        // branch only adds entries to config.Widgets. If none qualifies, the view still renders
        // with the script flag and CSS and an empty widget map.
        switch (currentControllerName)
        {
            case "product":
                await TelvilorWidgetConfigForProductPageAsync(config, locale);
                break;
            case "shoppingcart":
                await TelvilorWidgetConfigForCartPageAsync(config, locale);
                break;
            case "checkout":
                await TelvilorWidgetConfigForCheckoutPageAsync(config, locale);
                break;
        }

        return View("~/Plugins/Payments.Telvilor/Views/VariantText.cshtml", config);
    }

    #region Helper

    /// <summary>
    /// Turns a settings string into a list of the texts found between pairs of double quotes;
    /// anything outside quotes is ignored. For example, ".price", "#total" becomes [".price",
    /// "#total"]. A null input gives an empty list.
    /// </summary>
    private static List<string> ParseAmountSelectors(string raw)
    {
        // The lazy group stops at the nearest closing quote, so each pair yields one entry. An
        // unmatched trailing quote produces nothing, and an empty pair produces an empty string.
        return Regex.Matches(raw ?? string.Empty, "\"(.*?)\"", RegexOptions.IgnoreCase)
            .Select(x => x.Groups[1].Value).ToList();
    }

    /// <summary>
    /// Product widgets are keyed on the product id in the route. The two products are checked
    /// separately, so a page can get one, both or neither.
    /// </summary>
    private async Task TelvilorWidgetConfigForProductPageAsync(TelvilorWidgetConfigModel config, string locale)
    {
        // Without a "productid" route value the method returns with no widgets added.
        var productId = Url.ActionContext.RouteData.Values["productid"]?.ToString() ?? string.Empty;
        if (string.IsNullOrEmpty(productId))
            return;
        
        // A value that is not an integer, or one that parses to 0, is rejected. For example, "abc"
        // and "0" both leave Widgets empty.
        if (!int.TryParse(productId, out var productIdInt) || productIdInt == 0)
            return;
        
        // The id is passed as a one-element collection with null as the other argument. Only a
        // true result adds the entry.
        if (await TelvilorHelper.CouldBeUsedProductAsync(Product.PayIn3, null, [productIdInt]))
            config.Widgets.Add(Product.PayIn3, CreateWidgetConfigForPayIn3ProductPage(locale));

        if (await TelvilorHelper.CouldBeUsedProductAsync(Product.PayIn4, null, [productIdInt]))
            config.Widgets.Add(Product.PayIn4, CreateWidgetConfigForPayIn4ProductPage(locale));
    }

    /// <summary>
    /// The cart page uses the cart-page factories. Each product's entry depends only on its own
    /// helper result.
    /// </summary>
    private async Task TelvilorWidgetConfigForCartPageAsync(TelvilorWidgetConfigModel config, string locale)
    {
        if (await TelvilorHelper.CouldBeShownWidgetInCartPageForProductAsync(Product.PayIn3))
            config.Widgets.Add(Product.PayIn3, CreateWidgetConfigForPayIn3CartPage(locale));

        if (await TelvilorHelper.CouldBeShownWidgetInCartPageForProductAsync(Product.PayIn4))
            config.Widgets.Add(Product.PayIn4, CreateWidgetConfigForPayIn4CartPage(locale));
    }

    /// <summary>
    /// The checkout page uses the same helper check as the cart page, but builds its entries with
    /// the checkout factories.
    /// </summary>
    private async Task TelvilorWidgetConfigForCheckoutPageAsync(TelvilorWidgetConfigModel config, string locale)
    {
        if (await TelvilorHelper.CouldBeShownWidgetInCartPageForProductAsync(Product.PayIn3))
            config.Widgets.Add(Product.PayIn3, CreateWidgetConfigForPayIn3CheckoutPage(locale));

        if (await TelvilorHelper.CouldBeShownWidgetInCartPageForProductAsync(Product.PayIn4))
            config.Widgets.Add(Product.PayIn4, CreateWidgetConfigForPayIn4CheckoutPage(locale));
    }

    private WidgetConfigModel CreateWidgetConfigForPayIn4CartPage(string locale)
    {
        // The product's own live flag switches its widget to the real token with no environment;
        // otherwise the test token and the "integration" environment are used.
        var isLive = telvilorPaymentSettings.PayIn4LiveMode;
        
        // Every field comes from PayIn4 settings: position, selectors, currency options,
        // installment and widget hiding, and style from the cart-page group. Min and max amounts
        // come from the product-wide PayIn4 limits.
        return new WidgetConfigModel
        {
            Type = WidgetType.Product,
            Position = telvilorPaymentSettings.PayIn4CartPagePosition,
            AmountSelectors = ParseAmountSelectors(telvilorPaymentSettings.PayIn4CartPageAmountSelectors),
            CurrencyDisplay = telvilorPaymentSettings.PayIn4CartPageCurrencyDisplay,
            CurrencyPosition = telvilorPaymentSettings.PayIn4CartPageCurrencyPosition,
            HideInstallments = telvilorPaymentSettings.PayIn4CartPageHideInstallmentAmount,
            Style = telvilorPaymentSettings.PayIn4CartPageStyle,
            HideWidget = telvilorPaymentSettings.PayIn4CartPageHideWidget,
            MinAmount = telvilorPaymentSettings.PayIn4Min,
            MaxAmount = telvilorPaymentSettings.PayIn4Max,
            Locale = locale,
            MerchantToken = isLive ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
            Environment = isLive ? null : "integration",
        };
    }

    /// <summary>
    /// Same shape as the PayIn4 cart factory, but reading only PayIn3 settings and PayIn3LiveMode.
    /// </summary>
    private WidgetConfigModel CreateWidgetConfigForPayIn3CartPage(string locale)
    {
        var isLive = telvilorPaymentSettings.PayIn3LiveMode;
        
        return new WidgetConfigModel
        {
            Type = WidgetType.Product,
            Position = telvilorPaymentSettings.PayIn3CartPagePosition,
            AmountSelectors = ParseAmountSelectors(telvilorPaymentSettings.PayIn3CartPageAmountSelectors),
            CurrencyDisplay = telvilorPaymentSettings.PayIn3CartPageCurrencyDisplay,
            CurrencyPosition = telvilorPaymentSettings.PayIn3CartPageCurrencyPosition,
            HideInstallments = telvilorPaymentSettings.PayIn3CartPageHideInstallmentAmount,
            Style = telvilorPaymentSettings.PayIn3CartPageStyle,
            HideWidget = telvilorPaymentSettings.PayIn3CartPageHideWidget,
            MinAmount = telvilorPaymentSettings.PayIn3Min,
            MaxAmount = telvilorPaymentSettings.PayIn3Max,
            Locale = locale,
            MerchantToken = isLive ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
            Environment = isLive ? null : "integration",
        };
    }

    /// <summary>
    /// The product-page variant adds AfterWidgetText and reads the ProductPage settings group for
    /// position, selectors, currency, hiding and style. It shares the product-wide min and max with
    /// the cart variant.
    /// </summary>
    private WidgetConfigModel CreateWidgetConfigForPayIn4ProductPage(string locale)
    {
        var isLive = telvilorPaymentSettings.PayIn4LiveMode;
        
        return new WidgetConfigModel
        {
            Type = WidgetType.Product,
            Position = telvilorPaymentSettings.PayIn4ProductPagePosition,
            AfterWidgetText = telvilorPaymentSettings.PayIn4ProductPageAfterWidgetText,
            AmountSelectors =  ParseAmountSelectors(telvilorPaymentSettings.PayIn4ProductPageAmountSelectors),
            CurrencyDisplay =  telvilorPaymentSettings.PayIn4ProductPageCurrencyDisplay,
            CurrencyPosition =  telvilorPaymentSettings.PayIn4ProductPageCurrencyPosition,
            HideInstallments = telvilorPaymentSettings.PayIn4ProductPageHideInstallmentAmount,
            Style = telvilorPaymentSettings.PayIn4ProductPageStyle,
            HideWidget = telvilorPaymentSettings.PayIn4ProductPageHideWidget,
            MinAmount = telvilorPaymentSettings.PayIn4Min,
            MaxAmount = telvilorPaymentSettings.PayIn4Max,
            Locale = locale,
            MerchantToken = isLive ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
            Environment = isLive ? null : "integration",
        };
    }

    /// <summary>
    /// PayIn3 counterpart of the product-page factory. It reads PayIn3 product-page settings and
    /// PayIn3LiveMode for the token and environment.
    /// </summary>
    private WidgetConfigModel CreateWidgetConfigForPayIn3ProductPage(string locale)
    {
        var isLive = telvilorPaymentSettings.PayIn3LiveMode;
        
        return new WidgetConfigModel
        {
            Type = WidgetType.Product,
            Position = telvilorPaymentSettings.PayIn3ProductPagePosition,
            AfterWidgetText = telvilorPaymentSettings.PayIn3ProductPageAfterWidgetText,
            AmountSelectors =  ParseAmountSelectors(telvilorPaymentSettings.PayIn3ProductPageAmountSelectors),
            CurrencyDisplay =  telvilorPaymentSettings.PayIn3ProductPageCurrencyDisplay,
            CurrencyPosition =  telvilorPaymentSettings.PayIn3ProductPageCurrencyPosition,
            HideInstallments = telvilorPaymentSettings.PayIn3ProductPageHideInstallmentAmount,
            Style = telvilorPaymentSettings.PayIn3ProductPageStyle,
            HideWidget = telvilorPaymentSettings.PayIn3ProductPageHideWidget,
            MinAmount = telvilorPaymentSettings.PayIn3Min,
            MaxAmount = telvilorPaymentSettings.PayIn3Max,
            Locale = locale,
            MerchantToken = isLive ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
            Environment = isLive ? null : "integration",
        };
    }

    /// <summary>
    /// The checkout entry reuses the PayIn3 cart-page position, selectors and installment flag. It
    /// sets no currency options, style, hide-widget flag or after-text, so those keep the model's
    /// defaults.
    /// </summary>
    private WidgetConfigModel CreateWidgetConfigForPayIn3CheckoutPage(string locale)
    {
        var isLive = telvilorPaymentSettings.PayIn3LiveMode;
        
        return new WidgetConfigModel
        {
            Type = WidgetType.Checkout,
            Position = telvilorPaymentSettings.PayIn3CartPagePosition,
            AmountSelectors =  ParseAmountSelectors(telvilorPaymentSettings.PayIn3CartPageAmountSelectors),
            HideInstallments = telvilorPaymentSettings.PayIn3CartPageHideInstallmentAmount,
            MinAmount = telvilorPaymentSettings.PayIn3Min,
            MaxAmount = telvilorPaymentSettings.PayIn3Max,
            Locale = locale,
            MerchantToken = isLive ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
            Environment = isLive ? null : "integration",
        };
    }

    /// <summary>
    /// PayIn4 counterpart of the checkout factory. It draws from the PayIn4 cart-page settings and
    /// PayIn4LiveMode, and leaves the same fields unset.
    /// </summary>
    private WidgetConfigModel CreateWidgetConfigForPayIn4CheckoutPage(string locale)
    {
        var isLive = telvilorPaymentSettings.PayIn4LiveMode;
        
        return new WidgetConfigModel
        {
            Type = WidgetType.Checkout,
            Position = telvilorPaymentSettings.PayIn4CartPagePosition,
            AmountSelectors =  ParseAmountSelectors(telvilorPaymentSettings.PayIn4CartPageAmountSelectors),
            HideInstallments = telvilorPaymentSettings.PayIn4CartPageHideInstallmentAmount,
            MinAmount = telvilorPaymentSettings.PayIn4Min,
            MaxAmount = telvilorPaymentSettings.PayIn4Max,
            Locale = locale,
            MerchantToken = isLive ? telvilorPaymentSettings.MerchantToken : "TEST_MERCHANT_TOKEN",
            Environment = isLive ? null : "integration",
        };
    }

    #endregion
}

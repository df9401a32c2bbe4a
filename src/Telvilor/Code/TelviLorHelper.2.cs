/*
 * Decides whether the TelviLor payment option may be shown, loads the active TelviLor processor
 * and its JSON configuration, and builds the site base URL and the current cart total.
 * GetTelviLorConfiguration goes through GetPaymentProcessor, so a missing or inactive module
 * surfaces as an exception rather than a null configuration. The cart total is computed in the
 * primary store currency, converted to the customer's working currency and rounded to two
 * decimals.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Payments.TelviLor.Models;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Topics;
using Newtonsoft.Json;

namespace Nop.Plugin.Payments.TelviLor.Code;

internal class TelviLorHelper
{
    /// <summary>
    /// The language, currency and country lists are split on commas without trimming, so each entry
    /// must equal the code exactly; for example, SelectedLanguages "en,de" with working code "fr"
    /// hides the option. The country check applies only at CheckoutPage and ActionFilter, so other
    /// locations ignore country.
    /// </summary>
    public static bool ShowPaymentMethodAdminConfig(TelviLorPaymentSettings telviLorPaymentSettings, Language workingLanguage, Currency workingCurrency, Location location, string countryCode)
    {
        // The checks run in order and the first failing one hides the option; a null language,
        // currency or country list counts as no restriction.
        if (!telviLorPaymentSettings.Enable)
            return false;
        else if ((!telviLorPaymentSettings.AllLanguages && telviLorPaymentSettings.SelectedLanguages != null) && (!telviLorPaymentSettings.SelectedLanguages.Split(',').ToList().Contains(workingLanguage.UniqueSeoCode)))
            return false;
        else if ((!telviLorPaymentSettings.AllCurrencies && telviLorPaymentSettings.SelectedCurrencies != null) && (!telviLorPaymentSettings.SelectedCurrencies.Split(',').ToList().Contains(workingCurrency.CurrencyCode)))
            return false;
        else if ((location.Equals(Location.CheckoutPage) || location.Equals(Location.ActionFilter)) && (!telviLorPaymentSettings.AllCountries && countryCode != null && telviLorPaymentSettings.SelectedCountries != null) && (!telviLorPaymentSettings.SelectedCountries.Split(',').ToList().Contains(countryCode)))
            return false;
        else
            return true;
    }

    public static async Task<TelviLorPaymentProcessor> GetPaymentProcessor(IPaymentPluginManager paymentPluginManager)
    {
        // Throws instead of returning null when the module is missing, not a TelviLor processor,
        // or inactive, so callers never see null.
        if (await paymentPluginManager.LoadPluginBySystemNameAsync("Payments.TelviLor") is not TelviLorPaymentProcessor processor ||
            !paymentPluginManager.IsPluginActive(processor))
            throw new NopException("Telvilor module cannot be loaded");

        return processor;
    }

    public static async Task<TelviLorConfiguration> GetTelviLorConfiguration(IPaymentPluginManager paymentPluginManager, Location location)
    {
        var processor = await GetPaymentProcessor(paymentPluginManager);

        // GetConfigDetails fills configString for the given location; when it reports false, the
        // default null is returned, so callers must handle a missing configuration.
        if (processor != null && processor.GetConfigDetails(out string configString, location))
        {
            return JsonConvert.DeserializeObject<TelviLorConfiguration>(configString);
        }
        return default;
    }

    public static string GetSiteUrl(IHttpContextAccessor httpContextAccessor)
    {
        var req = httpContextAccessor.HttpContext.Request;
        // Only scheme and host, with the port when present; no path base or trailing slash.
        return $"{req.Scheme}://{req.Host.Value}";
    }

    public static async Task<decimal> GetCheckoutOrderTotal(IStoreContext storeContext, IOrderTotalCalculationService orderTotalCalculationService, ICurrencyService currencyService, IWorkContext workContext, IShoppingCartService shoppingCartService)
    {
        decimal shoppingCartTotal = default;

        // Uses the current customer's regular cart in the current store.
        var cart = await shoppingCartService.GetShoppingCartAsync(await workContext.GetCurrentCustomerAsync(),
            shoppingCartType: ShoppingCartType.ShoppingCart,
            storeId: (await storeContext.GetCurrentStoreAsync()).Id);

        var (shoppingCartTotalBase, _, _, _, _, _) = await orderTotalCalculationService.GetShoppingCartTotalAsync(cart);
        // When the total cannot be calculated, the result stays 0.
        if (shoppingCartTotalBase.HasValue)
        {
            shoppingCartTotal = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(shoppingCartTotalBase.Value, await workContext.GetWorkingCurrencyAsync());
        }

        // Math.Round uses midpoint-to-even by default, so 10.125 becomes 10.12.
        return Math.Round(shoppingCartTotal, 2);
    }
}

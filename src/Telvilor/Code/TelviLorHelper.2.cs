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
    public static bool ShowPaymentMethodAdminConfig(TelviLorPaymentSettings _telviLorPaymentSettings, Language _workingLanguage, Currency _workingCurrency, Location _location, string countryCode)
    {
        // The checks run in order and the first failing one hides the option; a null language,
        // currency or country list counts as no restriction.
        if (!_telviLorPaymentSettings.Enable)
            return false;
        else if ((!_telviLorPaymentSettings.AllLanguages && _telviLorPaymentSettings.SelectedLanguages != null) && (!_telviLorPaymentSettings.SelectedLanguages.Split(',').ToList().Contains(_workingLanguage.UniqueSeoCode)))
            return false;
        else if ((!_telviLorPaymentSettings.AllCurrencies && _telviLorPaymentSettings.SelectedCurrencies != null) && (!_telviLorPaymentSettings.SelectedCurrencies.Split(',').ToList().Contains(_workingCurrency.CurrencyCode)))
            return false;
        else if ((_location.Equals(Location.CheckoutPage) || _location.Equals(Location.ActionFilter)) && (!_telviLorPaymentSettings.AllCountries && countryCode != null && _telviLorPaymentSettings.SelectedCountries != null) && (!_telviLorPaymentSettings.SelectedCountries.Split(',').ToList().Contains(countryCode)))
            return false;
        else
            return true;
    }

    public static async Task<TelviLorPaymentProcessor> GetPaymentProcesser(IPaymentPluginManager _paymentPluginManager)
    {
        // Throws instead of returning null when the module is missing, not a TelviLor processor,
        // or inactive, so callers never see null.
        if (await (_paymentPluginManager).LoadPluginBySystemNameAsync("Payments.TelviLor") is not TelviLorPaymentProcessor processor ||
            !_paymentPluginManager.IsPluginActive(processor))
            throw new NopException("Telvilor module cannot be loaded");

        return processor;
    }

    public static async Task<TelviLorConfiguration> GetTelviLorConfiguration(IPaymentPluginManager paymentPluginManager, Location location)
    {
        var processor = await GetPaymentProcesser(paymentPluginManager);

        // Returns default, null for this class, when no config details exist for the location.
        if (processor != null && processor.GetConfigDetails(out string configString, location))
        {
            return JsonConvert.DeserializeObject<TelviLorConfiguration>(configString);
        }
        return default;
    }

    public static string GetSiteUrl(IHttpContextAccessor httpContextAccessor)
    {
        var req = httpContextAccessor.HttpContext.Request;
        return $"{req.Scheme}://{req.Host.Value}";
    }

    public static async Task<decimal> GetCheckoutOrderTotal(IStoreContext _storeContext, IOrderTotalCalculationService _orderTotalCalculationService, ICurrencyService _currencyService, IWorkContext _workContext, IShoppingCartService _shoppingCartService)
    {
        decimal shoppingCartTotal = default;

        var cart = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(),
            shoppingCartType: ShoppingCartType.ShoppingCart,
            storeId: (await _storeContext.GetCurrentStoreAsync()).Id);

        // Only the total is used; a null total leaves the result at zero.
        var (shoppingCartTotalBase, _, _, _, _, _) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart);
        if (shoppingCartTotalBase.HasValue)
        {
            shoppingCartTotal = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(shoppingCartTotalBase.Value, await _workContext.GetWorkingCurrencyAsync());
        }

        // Rounds to two decimals after conversion, e.g. 123.456 becomes 123.46 using banker's
        // rounding.
        return await Task.FromResult(Math.Round(shoppingCartTotal, 2));
    }
}

/*
 * Decides whether either of two installment payment products, PayIn3 and PayIn4, may be offered to
 * the current customer, and installs the plugin's locale strings. The two cart entry points load
 * the current customer's cart for the current store and pass its product ids to
 * CouldBeUsedProductAsync. One passes no amount and the other passes the converted cart total from
 * GetCartTotalAsync. CouldBeUsedProductAsync gathers the cart's categories with all their
 * ancestors and reads the working currency, working language and billing country. It then runs the
 * matching IsPayIn3Enabled or IsPayIn4Enabled check against TelvilorPaymentSettings. Every method
 * resolves its services from EngineContext on each call, so the class holds no state of its own.
 */
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Plugin.Payments.Telvilor.Models;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Plugin.Payments.Telvilor.Code
{
    internal static class TelvilorHelper
    {
        /// <summary>
        /// Checks for the cart-page widget. It passes a null amount, so the min/max range in the
        /// settings is skipped and only the enable flag and the disabled lists decide. It returns
        /// false when there is no current customer. An empty cart yields no categories, which
        /// passes the category test.
        /// </summary>
        public static async Task<bool> CouldBeShownWidgetInCartPageForProductAsync(Product telvilorProduct)
        {
            var shoppingCartService = EngineContext.Current.Resolve<IShoppingCartService>();
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();

            var customer = await workContext.GetCurrentCustomerAsync();
            if (customer is null)
            {
                return false;
            }

            // The cart is scoped to the current store's id, so items the customer holds in other
            // stores do not affect the category check.
            var shoppingCart = await shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeContext.GetCurrentStoreAsync().Result.Id);

            // Only product ids go forward; quantities and prices play no part in the widget
            // decision.
            return await CouldBeUsedProductAsync(telvilorProduct, null, shoppingCart.Select(x => x.ProductId).ToList());
        }

        /// <summary>
        /// Checks the payment method, not the widget. It passes the rounded cart total in the
        /// working currency, so the PayIn3/PayIn4 Min and Max bounds apply here, unlike in the
        /// widget check.
        /// </summary>
        public static async Task<bool> CouldBeShownPaymentMethodInCartAsync(Product telvilorProduct)
        {
            var shoppingCartService = EngineContext.Current.Resolve<IShoppingCartService>();
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();

            var customer = await workContext.GetCurrentCustomerAsync();
            if (customer is null)
            {
                return false;
            }

            var shoppingCart = await shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeContext.GetCurrentStoreAsync().Result.Id);

            return await CouldBeUsedProductAsync(telvilorProduct, await GetCartTotalAsync(), shoppingCart.Select(x => x.ProductId).ToList());
        }

        /// <summary>
        /// Shared gate for both entry points. A null amount turns off the range check, and an empty
        /// products list leaves the category restriction with nothing to reject. Any Product value
        /// other than PayIn3 or PayIn4 returns false.
        /// </summary>
        public static async Task<bool> CouldBeUsedProductAsync(Product telvilorProduct, decimal? amount, IReadOnlyCollection<int> products)
        {
            var addressService = EngineContext.Current.Resolve<IAddressService>();
            var countryService = EngineContext.Current.Resolve<ICountryService>();
            var categoryService = EngineContext.Current.Resolve<ICategoryService>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();
            var telvilorPaymentSettings = EngineContext.Current.Resolve<TelvilorPaymentSettings>();

            // For each product id it fetches that product's category ids, which come back as a
            // dictionary keyed by product id, and flattens the value arrays. It loads each
            // category and drops ids that resolve to nothing. It then expands every remaining id
            // to itself plus its ancestors and removes duplicates. For example, products in
            // categories 12 and 14 that share parent 5, whose own parent lookup yields null, give
            // [12, 5, 14]. A disabled parent category therefore blocks products filed in any of
            // its subcategories.
            var categories = products.Select(x => categoryService.GetProductCategoryIdsAsync(new[] { x }).Result)
                .Where(x => x is not null).SelectMany(x => x.Values).SelectMany(x => x)
                .Select(x => categoryService.GetCategoryByIdAsync(x).Result)
                .Where(x => x is not null).Select(x => x.Id).ToList()
                .Select(x => ExpandToParentCategoriesAsync(x, categoryService).Result).SelectMany(x => x)
                .Distinct().ToList();

            var workingLanguage = await workContext.GetWorkingLanguageAsync();
            var workingCurrency = await workContext.GetWorkingCurrencyAsync();
            var customer = await workContext.GetCurrentCustomerAsync();
            // The country comes from the customer's billing address. With no customer the address
            // id falls back to 0. If no country is found, customerCountry is null and the country
            // restriction is skipped rather than failing.
            var customerCountry = await countryService.GetCountryByAddressAsync(await addressService.GetAddressByIdAsync(customer?.BillingAddressId ?? 0));

            // The currency is matched by its currency code, the language by its UniqueSeoCode, and
            // the country by its two-letter ISO code. These are the values the disabled lists are
            // compared against.
            return telvilorProduct switch
            {
                Product.PayIn3 => IsPayIn3Enabled(telvilorPaymentSettings, amount, categories, workingCurrency.CurrencyCode, customerCountry?.TwoLetterIsoCode, workingLanguage.UniqueSeoCode),
                Product.PayIn4 => IsPayIn4Enabled(telvilorPaymentSettings, amount, categories, workingCurrency.CurrencyCode, customerCountry?.TwoLetterIsoCode, workingLanguage.UniqueSeoCode),
                _ => false
            };
        }

        /// <summary>
        /// Returns the cart total in the customer's working currency, or 0 when there is no current
        /// customer or store. Callers that check the Min bound will then see 0, so a positive
        /// minimum rejects it.
        /// </summary>
        public static async Task<decimal> GetCartTotalAsync()
        {
            var workContext = EngineContext.Current.Resolve<IWorkContext>();
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
            var shoppingCartService = EngineContext.Current.Resolve<IShoppingCartService>();
            var orderTotalCalculationService = EngineContext.Current.Resolve<IOrderTotalCalculationService>();

            var customer = await workContext.GetCurrentCustomerAsync();
            var store = await storeContext.GetCurrentStoreAsync();

            if (customer is null)
                return default;

            if (store is null)
                return default;

            var shoppingCart = await shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, store.Id);

            // The total includes the payment method's additional fee. Only the base total is kept
            // from the returned tuple.
            var (shoppingCartTotalBase, _, _, _, _, _) = await orderTotalCalculationService.GetShoppingCartTotalAsync(shoppingCart, usePaymentMethodAdditionalFee: true);
            // Computed on every call, but it is used only when the full total above is null. In
            // that case the subtotal without discounts stands in for it.
            var (_, _, _, subTotalWithoutDiscountBase, _) = await orderTotalCalculationService.GetShoppingCartSubTotalAsync(shoppingCart, true);

            // The order totals come back in the primary store currency. Converting them to the
            // working currency puts the amount on the same scale as the other values the checks
            // read from the working context.
            var total = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(shoppingCartTotalBase ?? subTotalWithoutDiscountBase, await workContext.GetWorkingCurrencyAsync());

            // Math.Round with no mode uses banker's rounding, so 10.125 becomes 10.12 and 10.135
            // becomes 10.14.
            return Math.Round(total, 2);
        }

        /// <summary>
        /// Runs its checks in order and stops at the first failure. The order is the enable flag,
        /// then the amount range, then the combined category, country, currency and language test.
        /// Every restriction must pass for the method to return true.
        /// </summary>
        private static bool IsPayIn3Enabled(
            TelvilorPaymentSettings telvilorPaymentSettings,
            decimal? amount,
            IReadOnlyCollection<int> categories,
            string currencyCode,
            string countryCode,
            string languageCode)
        {
            if (!telvilorPaymentSettings.PayIn3Enable)
            {
                return false;
            }

            // Both bounds are inclusive. With PayIn3Min 100 and PayIn3Max 2000, an amount of 99.99
            // or 2000.01 is rejected, while 100 and 2000 pass. With no amount, the range is not
            // checked at all.
            if (amount.HasValue && (telvilorPaymentSettings.PayIn3Min > amount || telvilorPaymentSettings.PayIn3Max < amount))
            {
                return false;
            }

            // A single match of any cart category, ancestors included, against the disabled
            // categories rejects the method. A null country, currency or language code skips that
            // test, while a code found in its disabled list rejects the method. String matches use
            // ==, which is exact and case-sensitive, so "IT" and "it" are different codes.
            if ((categories.Count == 0 || !categories.Any(x => telvilorPaymentSettings.PayIn3DisabledCategoriesStringified.Any(y => x == y))) && (countryCode is null || telvilorPaymentSettings.PayIn3DisabledCountriesStringified.All(c => c != countryCode)) && (currencyCode is null || telvilorPaymentSettings.PayIn3DisabledCurrenciesStringified.All(c => c != currencyCode)) && (languageCode is null || telvilorPaymentSettings.PayIn3DisabledLanguagesStringified.All(c => c != languageCode)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same rules as IsPayIn3Enabled, reading the PayIn4 settings instead. Changes
        /// to either method's rules need mirroring in the other to keep the two products
        /// consistent.
        /// </summary>
        private static bool IsPayIn4Enabled(
            TelvilorPaymentSettings telvilorPaymentSettings,
            decimal? amount,
            IReadOnlyCollection<int> categories,
            string currencyCode,
            string countryCode,
            string languageCode)
        {
            if (!telvilorPaymentSettings.PayIn4Enable)
            {
                return false;
            }

            // Both bounds are inclusive, as for PayIn3. With PayIn4Min 200, an amount of exactly
            // 200 passes and 199.99 is rejected.
            if (amount.HasValue && (telvilorPaymentSettings.PayIn4Min > amount || telvilorPaymentSettings.PayIn4Max < amount))
            {
                return false;
            }

            // The test !categories.Any() is equivalent to the Count == 0 test used for PayIn3. An
            // empty category list therefore lets this clause pass.
            if ((!categories.Any() || !categories.Any(x => telvilorPaymentSettings.PayIn4DisabledCategoriesStringified.Any(y => x == y))) && (countryCode is null || telvilorPaymentSettings.PayIn4DisabledCountriesStringified.All(c => c != countryCode)) && (currencyCode is null || telvilorPaymentSettings.PayIn4DisabledCurrenciesStringified.All(c => c != currencyCode)) && (languageCode is null || telvilorPaymentSettings.PayIn4DisabledLanguagesStringified.All(c => c != languageCode)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds or updates every plugin resource string in one call, keyed by resource name.
        /// Running it again overwrites the values with the ones below. The customer-facing checkout
        /// texts default to Italian and the admin labels to English. Keys must stay unique, because
        /// a duplicate key in this collection initializer makes Dictionary.Add throw before
        /// anything is saved.
        /// </summary>
        public static async Task InstallTranslationsAsync(ILocalizationService localizationService)
        {
            await localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                {"Plugins.Payments.Telvilor.Fields.RedirectionTip", "Verrai reindirizzato al sito Telvilor per completare l'ordine."},
                {"Plugins.Payments.Telvilor.Fields.PayIn3CheckoutDescription", "Paga in 3 rate da senza interessi"},
                {"Plugins.Payments.Telvilor.Fields.PayIn4CheckoutDescription", "Paga in 4 rate da senza interessi"},
                {"Plugins.Payments.Telvilor.Fields.PayInBothCheckoutDescription", "Paga in 3 o 4 rate da senza interessi"},
                {"Plugins.Payments.Telvilor.Fields.ErrorMessage", "Errore durante il pagamento. Riprovare e se il problema persiste utilizzare un'altro metodo di pagamento."},
                {"Plugins.Payments.Telvilor.Fields.FrontendPaymentInformationMessage", "Sarai reindirizzato sul sito Telvilor per completare l’ordine."},
                {"Plugins.Payments.Telvilor.RefundPayment.InvalidAmount", "Amount to refund must be greater than zero."},
                {"Plugins.Payments.Telvilor.RefundPayment.InvalidStatus", "Invalid Order state to perform the refund."},
                {"Plugins.Payments.Telvilor.Fields.PayIn3", "Telvilor Pay in 3"},
                {"Plugins.Payments.Telvilor.Fields.PayIn4", "Telvilor Pay in 4"},
                {"Plugins.Payments.Telvilor.Fields.ProductionUrl", "Production Url"},
                {"Plugins.Payments.Telvilor.Fields.TestUrl", "Test Url"},
                {"Plugins.Payments.Telvilor.Fields.TestApiKey", "Test Api Key"},
                {"Plugins.Payments.Telvilor.Fields.LiveApiKey", "Live Api Key"},
                {"Plugins.Payments.Telvilor.Fields.CustomCss", "Custom Css"},
                {"Plugins.Payments.Telvilor.Fields.CustomCss.Hint", "Custom CSS for Telvilor Widget on Product, Cart and Checkout pages"},
                {"Plugins.Payments.Telvilor.Fields.LoadJavascript", "Load Javascript"},
                {"Plugins.Payments.Telvilor.Fields.LoadJavascript.Hint", "Load Widget javascript on Product, Cart and Checkout pages"},
                {"Plugins.Payments.Telvilor.Fields.ExtraMerchantData", "Extra Merchant Data"},
                {"Plugins.Payments.Telvilor.Fields.ExtraMerchantData.Hint", "Pass extra merchant data to Telvilor"},
                {"Plugins.Payments.Telvilor.Fields.Hook", "Hook"},
                {"Plugins.Payments.Telvilor.Fields.Hook.Hint", "Hook to use to load scripts on the Frontend. Default: HeadHtmlTag"},
                {"Plugins.Payments.Telvilor.Fields.Enable", "Enable"},
                {"Plugins.Payments.Telvilor.Fields.Enable.Hint", "Enabled Payment"},
                {"Plugins.Payments.Telvilor.Fields.LiveMode", "Live Mode"},
                {"Plugins.Payments.Telvilor.Fields.LiveMode.Hint", "Enable Payment in Live mode"},
                {"Plugins.Payments.Telvilor.Fields.OrderStatus", "Order Status"},
                {"Plugins.Payments.Telvilor.Fields.OrderStatus.Hint", "Order Status to set after order is paid using Telvilor"},
                {"Plugins.Payments.Telvilor.Fields.Min", "Minimum Amount"},
                {"Plugins.Payments.Telvilor.Fields.Min.Hint", "Min Amount to enable Telvilor"},
                {"Plugins.Payments.Telvilor.Fields.Max", "Maximum Amount"},
                {"Plugins.Payments.Telvilor.Fields.Max.Hint", "Max Amount to enable Telvilor"},
                {"Plugins.Payments.Telvilor.Fields.DisabledCategories", "Disabled Categories"},
                {"Plugins.Payments.Telvilor.Fields.DisabledCountries", "Disabled Countries"},
                {"Plugins.Payments.Telvilor.Fields.DisabledLanguages", "Disabled Languages"},
                {"Plugins.Payments.Telvilor.Fields.DisabledCurrencies", "Disabled Currency"},
                {"Plugins.Payments.Telvilor.Fields.AmountSelectors", "Amount Selectors"},
                {"Plugins.Payments.Telvilor.Fields.AmountSelectors.Hint", "CSS selectors where to get the price. Need to be a list, separated by comma. Ex: \"#price-container .special-price > span\", \".prices .product-price > span\""},
                {"Plugins.Payments.Telvilor.Fields.Position", "Position"},
                {"Plugins.Payments.Telvilor.Fields.Position.Hint", "Set widget positions on product page based on classes used in front-end. Example: \"#product-details-form .product-essential .overview .prices\""},
                {"Plugins.Payments.Telvilor.Fields.HideInstallmentAmount", "Hide Installment"},
                {"Plugins.Payments.Telvilor.Fields.Style", "CSS Style"},
                {"Plugins.Payments.Telvilor.Fields.CurrencyPosition", "Currency Position"},
                {"Plugins.Payments.Telvilor.Fields.CurrencyDisplay", "Currency Display"},
                {"Plugins.Payments.Telvilor.Fields.LogoSize", "Logo Dimension"},
                {"Plugins.Payments.Telvilor.Fields.HideWidget", "Hide Widget"},
                {"Plugins.Payments.Telvilor.Fields.AfterWidgetText", "Below Widget Text"},
                {"Plugins.Payments.Telvilor.Fields.AfterWidgetText.Hint", "Text to add under the Widget. Leave empty to disable."},                
                {"Plugins.Payments.Telvilor.Fields.Hook.Required", "Valid Hook is required"},
                {"Plugins.Payments.Telvilor.Fields.RequireLiveApiKey", "Live api key is required for Production"},
                {"Plugins.Payments.Telvilor.Fields.Min.GreaterThanMax", "Min cannot be greater than Max"},
                {"Plugins.Payments.Telvilor.Fields.Max.LessThanMin", "Max cannot be less than Min"},
                {"Plugins.Payments.Telvilor.Fields.Max.LessThan0", "Max cannot be less than 0"},
                {"Plugins.Payments.Telvilor.Fields.Min.LessThan0", "Min cannot be less than 0"},
                {"Plugins.Payments.Telvilor.Fields.AmountSelectors.Required", "Amount Selectors is required"},
                {"Plugins.Payments.Telvilor.Fields.Position.Required", "Position is required"},
                {"Plugins.Payments.Telvilor.Fields.TransactModeValues", "Transaction mode"},
                {"Plugins.Payments.Telvilor.Fields.TransactModeValues.Hint", "Choose transaction mode."},
                {"Plugins.Payments.Telvilor.Fields.MerchantToken", "Merchant token"},
                {"Plugins.Payments.Telvilor.Fields.MerchantToken.Hint", "Enter your Telvilor merchant token."},
                {"Plugins.Payments.Telvilor.Fields.MerchantToken.Required", "Merchant token is required"},               
                {"Plugins.Payments.Telvilor.Fields.Categories.NoCategoriesAvailable", "No categories available."},                
                {"Plugins.Payments.Telvilor.Fields.Languages.NoLanguagesAvailable", "No languages available."},                
                {"Plugins.Payments.Telvilor.Fields.Countries.NoCountriesAvailable", "No countries available."},                
                {"Plugins.Payments.Telvilor.Fields.Currencies.NoCurrenciesAvailable", "No currencies available."},
                {"Plugins.Payments.Telvilor.Fields.TestApiKey.Hint", "Enter your Telvilor test api key."},
                {"Plugins.Payments.Telvilor.Fields.LiveApiKey.Hint", "Enter your Telvilor live api key."},
                {"Plugins.Payments.Telvilor.Fields.TestUrl.Hint", "Telvilor test url."},
                {"Plugins.Payments.Telvilor.Fields.ProductionUrl.Hint", "Telvilor production url."},
                {"Plugins.Payments.Telvilor.Configuration.UpdateTranslations", "Update translations"},
                {"Plugins.Payments.Telvilor.Configuration.Save", "Save settings"},
                {"Plugins.Payments.Telvilor.Configuration.Tab.General", "General"},
                {"Plugins.Payments.Telvilor.Configuration.Tab.PayIn3", "Pay in 3"},
                {"Plugins.Payments.Telvilor.Configuration.Tab.PayIn4", "Pay in 4"},
                {"Plugins.Payments.Telvilor.Configuration.Section.PayIn3RestrictionSettings", "Pay in 3 - Restriction settings"},
                {"Plugins.Payments.Telvilor.Configuration.Section.PayIn4RestrictionSettings", "Pay in 4 - Restriction settings"},
                {"Plugins.Payments.Telvilor.Configuration.Section.PayIn3ProductPageSettings", "Pay in 3 - Product page settings"},
                {"Plugins.Payments.Telvilor.Configuration.Section.PayIn4ProductPageSettings", "Pay in 4 - Product page settings"},
                {"Plugins.Payments.Telvilor.Configuration.Section.PayIn3CartPageSettings", "Pay in 3 - Cart page settings"},
                {"Plugins.Payments.Telvilor.Configuration.Section.PayIn4CartPageSettings", "Pay in 4 - Cart page settings"},
            });
        }

        /// <summary>
        /// Walks up the parent chain from the given category, adding each id it visits, child
        /// first. It stops at the first lookup that returns null. An id that does not resolve gives
        /// an empty list. For category 12 with parent 5, where the lookup of 5's parent returns
        /// null, the result is [12, 5].
        /// </summary>
        private static async Task<IReadOnlyCollection<int>> ExpandToParentCategoriesAsync(int categoryId, ICategoryService categoryService)
        {
            var categories = new List<int>();

            var category = await categoryService.GetCategoryByIdAsync(categoryId);
            while (category is not null)
            {
                categories.Add(category.Id);
                // Each step issues a separate category lookup, so the number of calls grows with
                // the depth of the category tree.
                category = await categoryService.GetCategoryByIdAsync(category.ParentCategoryId);
            }

            return categories;
        }
    }
}

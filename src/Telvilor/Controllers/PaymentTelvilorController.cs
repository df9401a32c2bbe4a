/*
 * Serves the admin configuration page for the Telvilor PayIn3/PayIn4 payment plugin, plus the two
 * browser endpoints a customer returns to after paying or cancelling at Telvilor. The GET
 * Configure action loads the settings for the active store scope, copies them into a
 * ConfigurationModel and fills its dropdowns through the private Prepare helpers. The save and
 * install-languages posts change stored data and then rebuild the page by calling that same GET
 * action. TelvilorHandler and CancelOrder read status, orderToken and product from the query
 * string and build a TelvilorHttpClient for that product. They resolve the local order through
 * GetOrderByTelvilorTokenAsync, then capture, authorize or cancel it, catching and logging
 * failures from that work before redirecting.
 */
using System.ComponentModel;
using System.Reflection;
using LinqToDB;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Telvilor.Api;
using Nop.Plugin.Payments.Telvilor.Api.Models.Requests;
using Nop.Plugin.Payments.Telvilor.Code;
using Nop.Plugin.Payments.Telvilor.Models;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Payments.Telvilor.Controllers
{
    /// <summary>
    /// SaveSelectedTab is the nopCommerce admin filter that remembers which tab of the
    /// configuration page was active, so the page reopens on that tab after a post.
    /// </summary>
    [SaveSelectedTab]
    public class PaymentTelvilorController : BasePaymentController
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly ICountryService _countryService;
        private readonly ILanguageService _languageService;
        private readonly ICurrencyService _currencyService;
        /// <summary>
        /// Settings instance supplied by dependency injection. The return endpoints read it
        /// directly, while the Configure actions load their own copy for the active store scope.
        /// </summary>
        private readonly TelvilorPaymentSettings _telvilorPaymentSettings;
        private readonly ILocalizationService _localizationService;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Used only to fill the two category dropdowns with the store's category list.
        /// </summary>
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;

        #endregion

        #region Ctor

        /// <summary>
        /// All dependencies come from the container; the constructor only stores them and does no
        /// other work.
        /// </summary>
        public PaymentTelvilorController(ISettingService settingService,
            TelvilorPaymentSettings telvilorPaymentSettings,
            ICountryService countryService,
            ILanguageService languageService,
            ICurrencyService currencyService,
            ILocalizationService localizationService,
            IStoreContext storeContext,
            INotificationService notificationService,
            IWebHelper webHelper,
            IOrderService orderService,
            ILogger logger,
            IOrderProcessingService orderProcessingService,
            IBaseAdminModelFactory baseAdminModelFactory)
        {
            _settingService = settingService;
            _telvilorPaymentSettings = telvilorPaymentSettings;
            _countryService = countryService;
            _languageService = languageService;
            _currencyService = currencyService;
            _localizationService = localizationService;
            _storeContext = storeContext;
            _notificationService = notificationService;
            _webHelper = webHelper;
            _orderService = orderService;
            _orderProcessingService = orderProcessingService;
            _logger = logger;
            _baseAdminModelFactory = baseAdminModelFactory;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Maps a Telvilor order token back to the local order. It asks Telvilor for the status of
        /// the token and takes the merchant reference it reports as the nopCommerce order id. It
        /// then loads that order and requires that the order's AuthorizationTransactionId equals
        /// the same token, so a token whose reported reference points at a different order is
        /// refused. Every failure surfaces as an exception for the calling endpoint to catch and
        /// log.
        /// </summary>
        private async Task<Order> GetOrderByTelvilorTokenAsync(TelvilorHttpClient client, string orderToken)
        {
            StatusResponse getStatusResponse;

            // Any transport or API error from the status call is rethrown, wrapped, with the token
            // in the message, so the log shows which token failed.
            try
            {
                // Only OrderDetails.MerchantReference is used from the status response.
                getStatusResponse = await client.GetStatusAsync(orderToken);
            }
            catch (Exception e)
            {
                throw new Exception($"Error Trying to get the status from order Telvilor Token ({orderToken})", e);
            }

            // MerchantReference must be the decimal order id; for example "1042" loads order 1042.
            // A non-numeric reference makes int.Parse throw a FormatException and a null one an
            // ArgumentNullException, and neither is wrapped here. A missing order becomes a
            // NopException through the null-coalescing throw.
            var order = await _orderService.GetOrderByIdAsync(int.Parse(getStatusResponse.OrderDetails.MerchantReference))
                ?? throw new NopException("Order not found in database.");

            // Ordinal, case-sensitive comparison: the check passes only when the stored
            // AuthorizationTransactionId is exactly the token, character for character.
            if (orderToken != order.AuthorizationTransactionId)
            {
                throw new NopException("AuthorizationTransactionId order differ from orderToken.");
            }

            return order;
        }

        /// <summary>
        /// Appends, without clearing the list first, one item per country that is enabled for
        /// shipping, not hidden and in the fixed ISO list below. Value is the two-letter code,
        /// which is what the disabled-country settings store and what Configure matches against.
        /// </summary>
        private async Task PrepareCountriesAsync(IList<SelectListItem> countries)
        {
            // Only these nine ISO codes can ever appear in the country dropdowns. A listed code is
            // still left out if the store has no shipping country with that code.
            var allowedCountriesIso = new List<string> { "AT", "BE", "FI", "FR", "DE", "IT", "NL", "PT", "ES" };

            // showHidden false means hidden countries never appear, even when their code is in the
            // allowed list.
            foreach (var c in (await _countryService.GetAllCountriesForShippingAsync(showHidden: false)).Where(c => allowedCountriesIso.Contains(c.TwoLetterIsoCode)))
            {
                countries.Add(new SelectListItem
                {
                    Text = c.Name,
                    Value = c.TwoLetterIsoCode
                });
            }
        }

        /// <summary>
        /// Appends every language, hidden ones included, keyed by UniqueSeoCode. The
        /// disabled-language settings are matched against this code, so a language whose SEO code
        /// changes no longer shows as selected.
        /// </summary>
        private async Task PrepareLanguagesAsync(IList<SelectListItem> languages)
        {

            foreach (var l in await _languageService.GetAllLanguagesAsync(showHidden: true))
            {
                languages.Add(new SelectListItem
                {
                    Text = l.Name,
                    Value = l.UniqueSeoCode
                });
            }
        }

        /// <summary>
        /// Appends only currencies whose CurrencyCode is in the allowed list, hidden ones included.
        /// With the single entry EUR, the dropdown holds the store's EUR currency records and is
        /// empty if the store has none.
        /// </summary>
        private async Task PrepareCurrenciesAsync(IList<SelectListItem> currencies)
        {

            var allowedCurrenciesIso = new List<string> { "EUR" };

            foreach (var c in (await _currencyService.GetAllCurrenciesAsync(showHidden: true)).Where(c => allowedCurrenciesIso.Contains(c.CurrencyCode)))
            {
                currencies.Add(new SelectListItem
                {
                    Text = c.Name,
                    Value = c.CurrencyCode
                });
            }
        }

        /// <summary>
        /// Builds the widget-zone dropdown by reflection. Each public static property of
        /// PublicWidgetZones becomes an item: Text is the property name and Value is the zone
        /// string the property returns. The item whose value equals the stored hook is preselected,
        /// so Hook must hold the zone string, not the property name.
        /// </summary>
        private void PreparePublicWidgetZones(IList<SelectListItem> items, string hook)
        {
            // GetValue(null) reads a static property. It is called twice per property, once for
            // Value and once for the selected check.
            typeof(PublicWidgetZones).GetProperties(BindingFlags.Public | BindingFlags.Static).ToList().ForEach(f =>
            {
                items.Add(new SelectListItem
                {
                    Value = f?.GetValue(null)?.ToString(),
                    Text = f.Name,
                    Selected = f?.GetValue(null)?.ToString() == hook
                });
            });
        }

        /// <summary>
        /// Turns any enum into dropdown items. Value is the member name from ToString, and Text is
        /// the member's Description attribute when present, otherwise the same name. Callers pass
        /// the stored setting's ToString as selectedItem; for example, a PayIn3OrderStatus of
        /// Complete selects the item whose Value is "Complete". Items are appended in the order
        /// Enum.GetValues returns them.
        /// </summary>
        private void PrepareSelectList(Type enumType, IList<SelectListItem> items, string selectedItem)
        {
            foreach (var item in (from item in Enum.GetValues(enumType).Cast<object>()
                                  let fi = enumType.GetField(item.ToString() ?? string.Empty)
                                  let attribute = fi.GetCustomAttributes(typeof(DescriptionAttribute), true).FirstOrDefault()
                                  let title = attribute == null ? item.ToString() : ((DescriptionAttribute)attribute).Description
                                  select new SelectListItem
                                  {
                                      // Value is the enum member name, not its number, so the
                                      // selection match below compares names.
                                      Value = item.ToString(),
                                      Text = title
                                  })
                         .ToList())
            {
                // Exact, case-sensitive string comparison. A null selectedItem selects nothing,
                // because every Value is a non-null name.
                item.Selected = item.Value == selectedItem;
                items.Add(item);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Second POST handler for the Configure action. FormValueRequired routes the post here
        /// only when the form contains the install-languages field, while the save handler requires
        /// save. It installs the plugin's localization resources and then re-renders the page
        /// through GET Configure, so edits posted alongside this button are not written to
        /// settings.
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [AutoValidateAntiforgeryToken]
        [HttpPost, ActionName("Configure")]
        [FormValueRequired("install-languages")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> InstallLanguages()
        {
            await TelvilorHelper.InstallTranslationsAsync(_localizationService);
            // Rebuilds the page from stored settings through the GET action.
            return await Configure();
        }

        /// <summary>
        /// Builds the configuration page for the active store scope. Scalar settings are copied
        /// into the model, then each dropdown list is filled and its items are marked selected from
        /// the stored values. Both POST handlers call this method to redisplay the page, so the
        /// page always shows what is stored, not what was posted.
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> Configure()
        {
            // In nopCommerce a scope of 0 means all stores; a store id loads that store's
            // overrides on top of the shared values.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // This is a fresh, scope-specific copy, separate from the injected
            // _telvilorPaymentSettings that the return endpoints use.
            var telviLorPaymentSettings = await _settingService.LoadSettingAsync<TelvilorPaymentSettings>(storeScope);
            // A TransactMode stored as 0 or below, such as an unset value, is shown as
            // AuthorizeAndCapture, the same fallback TelvilorHandler applies when processing
            // payments. An empty MerchantToken is replaced in the form by a fixed default token,
            // which becomes stored only if the admin then saves the form.
            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                TransactModeId = (int)telviLorPaymentSettings.TransactMode > 0 ? (int)telviLorPaymentSettings.TransactMode : (int)TransactMode.AuthorizeAndCapture,
                TransactModeValues = await telviLorPaymentSettings.TransactMode.ToSelectListAsync(),
                ProductionUrl = telviLorPaymentSettings.ProductionUrl,
                TestUrl = telviLorPaymentSettings.TestUrl,
                TestApiKey = telviLorPaymentSettings.TestApiKey,
                LiveApiKey = telviLorPaymentSettings.LiveApiKey,
                MerchantToken = !string.IsNullOrEmpty(telviLorPaymentSettings.MerchantToken) ? telviLorPaymentSettings.MerchantToken : "8KDS3SPEL",
                CustomCss = telviLorPaymentSettings.CustomCss,
                Hook = telviLorPaymentSettings.Hook,
                LoadJavascript = telviLorPaymentSettings.LoadJavascript,
                ExtraMerchantData = telviLorPaymentSettings.ExtraMerchantData,
                PayIn3Min = telviLorPaymentSettings.PayIn3Min,
                PayIn4Min = telviLorPaymentSettings.PayIn4Min,
                PayIn3Max = telviLorPaymentSettings.PayIn3Max,
                PayIn4Max = telviLorPaymentSettings.PayIn4Max,
                PayIn3Enable = telviLorPaymentSettings.PayIn3Enable,
                PayIn4Enable = telviLorPaymentSettings.PayIn4Enable,
                PayIn3LiveMode = telviLorPaymentSettings.PayIn3LiveMode,
                PayIn4LiveMode = telviLorPaymentSettings.PayIn4LiveMode,
                PayIn3OrderStatus = telviLorPaymentSettings.PayIn3OrderStatus,
                PayIn4OrderStatus = telviLorPaymentSettings.PayIn4OrderStatus,
                PayIn3DisabledCategoryIds = telviLorPaymentSettings.PayIn3DisabledCategoriesStringified,
                PayIn4DisabledCategoryIds = telviLorPaymentSettings.PayIn4DisabledCategoriesStringified,
                PayIn3DisabledCountries = telviLorPaymentSettings.PayIn3DisabledCountriesStringified,
                PayIn4DisabledCountries = telviLorPaymentSettings.PayIn4DisabledCountriesStringified,
                PayIn3DisabledCurrencies = telviLorPaymentSettings.PayIn3DisabledCurrenciesStringified,
                PayIn4DisabledCurrencies = telviLorPaymentSettings.PayIn4DisabledCurrenciesStringified,
                PayIn3DisabledLanguages = telviLorPaymentSettings.PayIn3DisabledLanguagesStringified,
                PayIn4DisabledLanguages = telviLorPaymentSettings.PayIn4DisabledLanguagesStringified,
                PayIn3ProductPageAmountSelectors = telviLorPaymentSettings.PayIn3ProductPageAmountSelectors,
                PayIn4ProductPageAmountSelectors = telviLorPaymentSettings.PayIn4ProductPageAmountSelectors,
                PayIn3ProductPagePosition = telviLorPaymentSettings.PayIn3ProductPagePosition,
                PayIn4ProductPagePosition = telviLorPaymentSettings.PayIn4ProductPagePosition,
                PayIn3ProductPageHideInstallmentAmount = telviLorPaymentSettings.PayIn3ProductPageHideInstallmentAmount,
                PayIn4ProductPageHideInstallmentAmount = telviLorPaymentSettings.PayIn4ProductPageHideInstallmentAmount,
                PayIn3ProductPageCurrencyPosition = telviLorPaymentSettings.PayIn3ProductPageCurrencyPosition,
                PayIn4ProductPageCurrencyPosition = telviLorPaymentSettings.PayIn4ProductPageCurrencyPosition,
                PayIn3ProductPageCurrencyDisplay = telviLorPaymentSettings.PayIn3ProductPageCurrencyDisplay,
                PayIn4ProductPageCurrencyDisplay = telviLorPaymentSettings.PayIn4ProductPageCurrencyDisplay,
                PayIn3ProductPageAfterWidgetText = telviLorPaymentSettings.PayIn3ProductPageAfterWidgetText,
                PayIn4ProductPageAfterWidgetText = telviLorPaymentSettings.PayIn4ProductPageAfterWidgetText,
                PayIn3ProductPageStyle = telviLorPaymentSettings.PayIn3ProductPageStyle,
                PayIn4ProductPageStyle = telviLorPaymentSettings.PayIn4ProductPageStyle,
                PayIn3ProductPageHideWidget = telviLorPaymentSettings.PayIn3ProductPageHideWidget,
                PayIn4ProductPageHideWidget = telviLorPaymentSettings.PayIn4ProductPageHideWidget,
                PayIn3CartPageAmountSelectors = telviLorPaymentSettings.PayIn3CartPageAmountSelectors,
                PayIn4CartPageAmountSelectors = telviLorPaymentSettings.PayIn4CartPageAmountSelectors,
                PayIn3CartPagePosition = telviLorPaymentSettings.PayIn3CartPagePosition,
                PayIn4CartPagePosition = telviLorPaymentSettings.PayIn4CartPagePosition,
                PayIn3CartPageHideInstallmentAmount = telviLorPaymentSettings.PayIn3CartPageHideInstallmentAmount,
                PayIn4CartPageHideInstallmentAmount = telviLorPaymentSettings.PayIn4CartPageHideInstallmentAmount,
                PayIn3CartPageCurrencyPosition = telviLorPaymentSettings.PayIn3CartPageCurrencyPosition,
                PayIn4CartPageCurrencyPosition = telviLorPaymentSettings.PayIn4CartPageCurrencyPosition,
                PayIn3CartPageCurrencyDisplay = telviLorPaymentSettings.PayIn3CartPageCurrencyDisplay,
                PayIn4CartPageCurrencyDisplay = telviLorPaymentSettings.PayIn4CartPageCurrencyDisplay,
                PayIn3CartPageStyle = telviLorPaymentSettings.PayIn3CartPageStyle,
                PayIn4CartPageStyle = telviLorPaymentSettings.PayIn4CartPageStyle,
                PayIn3CartPageHideWidget = telviLorPaymentSettings.PayIn3CartPageHideWidget,
                PayIn4CartPageHideWidget = telviLorPaymentSettings.PayIn4CartPageHideWidget
            };

            // From here on the dropdowns are filled. Each Prepare helper appends to a model list,
            // and each list is filled once per request.
            PreparePublicWidgetZones(model.AvailableWidgetZones, telviLorPaymentSettings.Hook);
            // Order statuses are matched by enum name through PrepareSelectList, for the PayIn3
            // and PayIn4 lists separately.
            PrepareSelectList(typeof(OrderStatus), model.PayIn3AvailableOrderStatuses, telviLorPaymentSettings.PayIn3OrderStatus.ToString());
            PrepareSelectList(typeof(OrderStatus), model.PayIn4AvailableOrderStatuses, telviLorPaymentSettings.PayIn4OrderStatus.ToString());
            // The product-page and cart-page currency position and display lists work the same
            // way, each against its own stored value.
            PrepareSelectList(typeof(WidgetCurrencyPosition), model.PayIn3AvailableProductPageCurrencyPositions, telviLorPaymentSettings.PayIn3ProductPageCurrencyPosition.ToString());
            PrepareSelectList(typeof(WidgetCurrencyPosition), model.PayIn4AvailableProductPageCurrencyPositions, telviLorPaymentSettings.PayIn4ProductPageCurrencyPosition.ToString());
            PrepareSelectList(typeof(WidgetCurrencyDisplay), model.PayIn3AvailableProductPageCurrencyDisplays, telviLorPaymentSettings.PayIn3ProductPageCurrencyDisplay.ToString());
            PrepareSelectList(typeof(WidgetCurrencyDisplay), model.PayIn4AvailableProductPageCurrencyDisplays, telviLorPaymentSettings.PayIn4ProductPageCurrencyDisplay.ToString());
            PrepareSelectList(typeof(WidgetCurrencyPosition), model.PayIn3AvailableCartPageCurrencyPositions, telviLorPaymentSettings.PayIn3CartPageCurrencyPosition.ToString());
            PrepareSelectList(typeof(WidgetCurrencyPosition), model.PayIn4AvailableCartPageCurrencyPositions, telviLorPaymentSettings.PayIn4CartPageCurrencyPosition.ToString());
            PrepareSelectList(typeof(WidgetCurrencyDisplay), model.PayIn3AvailableCartPageCurrencyDisplays, telviLorPaymentSettings.PayIn3CartPageCurrencyDisplay.ToString());
            PrepareSelectList(typeof(WidgetCurrencyDisplay), model.PayIn4AvailableCartPageCurrencyDisplays, telviLorPaymentSettings.PayIn4CartPageCurrencyDisplay.ToString());

            // Categories come from the admin model factory. An item counts as disabled only if its
            // Value parses as an integer id found in the stored list, so an item with a
            // non-numeric value is never preselected.
            await _baseAdminModelFactory.PrepareCategoriesAsync(model.PayIn3AvailableCategories);
            foreach (var item in model.PayIn3AvailableCategories)
                item.Selected = int.TryParse(item.Value, out var id) && model.PayIn3DisabledCategoryIds.Contains(id);

            // Same marking for the PayIn4 category list, against its own stored ids.
            await _baseAdminModelFactory.PrepareCategoriesAsync(model.PayIn4AvailableCategories);
            foreach (var item in model.PayIn4AvailableCategories)
                item.Selected = int.TryParse(item.Value, out var id) && model.PayIn4DisabledCategoryIds.Contains(id);

            // Countries are matched by two-letter code; for example, DE is selected when "DE" is
            // among the disabled PayIn3 countries.
            await PrepareCountriesAsync(model.PayIn3AvailableCountries);
            foreach (var item in model.PayIn3AvailableCountries)
                item.Selected = model.PayIn3DisabledCountries.Contains(item.Value);

            // Same matching for PayIn4, against its own stored country codes.
            await PrepareCountriesAsync(model.PayIn4AvailableCountries);
            foreach (var item in model.PayIn4AvailableCountries)
                item.Selected = model.PayIn4DisabledCountries.Contains(item.Value);

            // Currencies are matched by currency code against the stored disabled list.
            await PrepareCurrenciesAsync(model.PayIn3AvailableCurrencies);
            foreach (var item in model.PayIn3AvailableCurrencies)
                item.Selected = model.PayIn3DisabledCurrencies.Contains(item.Value);

            // Same matching for PayIn4 currencies.
            await PrepareCurrenciesAsync(model.PayIn4AvailableCurrencies);
            foreach (var item in model.PayIn4AvailableCurrencies)
                item.Selected = model.PayIn4DisabledCurrencies.Contains(item.Value);

            // Languages are matched by UniqueSeoCode, the value PrepareLanguagesAsync puts on each
            // item.
            await PrepareLanguagesAsync(model.PayIn3AvailableLanguages);
            foreach (var item in model.PayIn3AvailableLanguages)
                item.Selected = model.PayIn3DisabledLanguages.Contains(item.Value);

            // Same matching for PayIn4 languages.
            await PrepareLanguagesAsync(model.PayIn4AvailableLanguages);
            foreach (var item in model.PayIn4AvailableLanguages)
                item.Selected = model.PayIn4DisabledLanguages.Contains(item.Value);

            // The full view path points into the plugin's own Views folder.
            return View("~/Plugins/Payments.Telvilor/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// Save handler, chosen by the save field through FormValueRequired. It copies every posted
        /// field onto the settings loaded for the active store scope. It then persists each one
        /// with its override flag, clears the setting cache once and redisplays the page.
        /// </summary>
        [HttpPost, ActionName("Configure")]
        [FormValueRequired("save")]
        [AuthorizeAdmin]
        [Area(AreaNames.ADMIN)]
        [AutoValidateAntiforgeryToken]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // On validation errors the page is rebuilt from stored settings through the GET
            // action, so the posted values are dropped from the form and nothing is saved.
            if (!ModelState.IsValid)
                return await Configure();

            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // Loaded for the same scope the page showed. Every property below is then overwritten
            // from the model and written back one key at a time.
            var telviLorPaymentSettings = await _settingService.LoadSettingAsync<TelvilorPaymentSettings>(storeScope);

            //save settings
            telviLorPaymentSettings.TransactMode = (TransactMode)model.TransactModeId;
            telviLorPaymentSettings.ProductionUrl = model.ProductionUrl;
            telviLorPaymentSettings.TestUrl = model.TestUrl;
            telviLorPaymentSettings.LiveApiKey = model.LiveApiKey;
            telviLorPaymentSettings.TestApiKey = model.TestApiKey;
            // An admin who keeps the default token shown by GET Configure stores it here as a real
            // value.
            telviLorPaymentSettings.MerchantToken = model.MerchantToken;
            telviLorPaymentSettings.CustomCss = model.CustomCss;
            telviLorPaymentSettings.LoadJavascript = model.LoadJavascript;
            telviLorPaymentSettings.ExtraMerchantData = model.ExtraMerchantData;
            // Hook stores the zone string chosen in the widget-zone dropdown.
            telviLorPaymentSettings.Hook = model.Hook;
            telviLorPaymentSettings.PayIn3Enable = model.PayIn3Enable;
            telviLorPaymentSettings.PayIn3LiveMode = model.PayIn3LiveMode;
            telviLorPaymentSettings.PayIn3OrderStatus = model.PayIn3OrderStatus;
            telviLorPaymentSettings.PayIn3Min = model.PayIn3Min;
            telviLorPaymentSettings.PayIn3Max = model.PayIn3Max;
            // ToList creates a new list, so the settings object holds its own collection rather
            // than the model's.
            telviLorPaymentSettings.PayIn3DisabledCategoriesStringified = model.PayIn3DisabledCategoryIds.ToList();
            telviLorPaymentSettings.PayIn3DisabledLanguagesStringified = model.PayIn3DisabledLanguages.ToList();
            telviLorPaymentSettings.PayIn3DisabledCountriesStringified = model.PayIn3DisabledCountries.ToList();
            telviLorPaymentSettings.PayIn3DisabledCurrenciesStringified = model.PayIn3DisabledCurrencies.ToList();
            telviLorPaymentSettings.PayIn3ProductPageAmountSelectors = model.PayIn3ProductPageAmountSelectors;
            telviLorPaymentSettings.PayIn3ProductPagePosition = model.PayIn3ProductPagePosition;
            telviLorPaymentSettings.PayIn3ProductPageHideInstallmentAmount = model.PayIn3ProductPageHideInstallmentAmount;
            telviLorPaymentSettings.PayIn3ProductPageCurrencyPosition = model.PayIn3ProductPageCurrencyPosition;
            telviLorPaymentSettings.PayIn3ProductPageCurrencyDisplay = model.PayIn3ProductPageCurrencyDisplay;
            telviLorPaymentSettings.PayIn3ProductPageAfterWidgetText = model.PayIn3ProductPageAfterWidgetText;
            telviLorPaymentSettings.PayIn3ProductPageStyle = model.PayIn3ProductPageStyle;
            telviLorPaymentSettings.PayIn3ProductPageHideWidget = model.PayIn3ProductPageHideWidget;
            telviLorPaymentSettings.PayIn3CartPageAmountSelectors = model.PayIn3CartPageAmountSelectors;
            telviLorPaymentSettings.PayIn3CartPagePosition = model.PayIn3CartPagePosition;
            telviLorPaymentSettings.PayIn3CartPageHideInstallmentAmount = model.PayIn3CartPageHideInstallmentAmount;
            telviLorPaymentSettings.PayIn3CartPageCurrencyPosition = model.PayIn3CartPageCurrencyPosition;
            telviLorPaymentSettings.PayIn3CartPageCurrencyDisplay = model.PayIn3CartPageCurrencyDisplay;
            telviLorPaymentSettings.PayIn3CartPageStyle = model.PayIn3CartPageStyle;
            telviLorPaymentSettings.PayIn3CartPageHideWidget = model.PayIn3CartPageHideWidget;
            telviLorPaymentSettings.PayIn4Enable = model.PayIn4Enable;
            telviLorPaymentSettings.PayIn4LiveMode = model.PayIn4LiveMode;
            telviLorPaymentSettings.PayIn4OrderStatus = model.PayIn4OrderStatus;
            telviLorPaymentSettings.PayIn4Min = model.PayIn4Min;
            telviLorPaymentSettings.PayIn4Max = model.PayIn4Max;
            telviLorPaymentSettings.PayIn4DisabledCategoriesStringified = model.PayIn4DisabledCategoryIds.ToList();
            telviLorPaymentSettings.PayIn4DisabledLanguagesStringified = model.PayIn4DisabledLanguages.ToList();
            telviLorPaymentSettings.PayIn4DisabledCountriesStringified = model.PayIn4DisabledCountries.ToList();
            telviLorPaymentSettings.PayIn4DisabledCurrenciesStringified = model.PayIn4DisabledCurrencies.ToList();
            telviLorPaymentSettings.PayIn4ProductPageAmountSelectors = model.PayIn4ProductPageAmountSelectors;
            telviLorPaymentSettings.PayIn4ProductPagePosition = model.PayIn4ProductPagePosition;
            telviLorPaymentSettings.PayIn4ProductPageHideInstallmentAmount = model.PayIn4ProductPageHideInstallmentAmount;
            telviLorPaymentSettings.PayIn4ProductPageCurrencyPosition = model.PayIn4ProductPageCurrencyPosition;
            telviLorPaymentSettings.PayIn4ProductPageCurrencyDisplay = model.PayIn4ProductPageCurrencyDisplay;
            telviLorPaymentSettings.PayIn4ProductPageAfterWidgetText = model.PayIn4ProductPageAfterWidgetText;
            telviLorPaymentSettings.PayIn4ProductPageStyle = model.PayIn4ProductPageStyle;
            telviLorPaymentSettings.PayIn4ProductPageHideWidget = model.PayIn4ProductPageHideWidget;
            telviLorPaymentSettings.PayIn4CartPageAmountSelectors = model.PayIn4CartPageAmountSelectors;
            telviLorPaymentSettings.PayIn4CartPagePosition = model.PayIn4CartPagePosition;
            telviLorPaymentSettings.PayIn4CartPageHideInstallmentAmount = model.PayIn4CartPageHideInstallmentAmount;
            telviLorPaymentSettings.PayIn4CartPageCurrencyPosition = model.PayIn4CartPageCurrencyPosition;
            telviLorPaymentSettings.PayIn4CartPageCurrencyDisplay = model.PayIn4CartPageCurrencyDisplay;
            telviLorPaymentSettings.PayIn4CartPageStyle = model.PayIn4CartPageStyle;
            telviLorPaymentSettings.PayIn4CartPageHideWidget = model.PayIn4CartPageHideWidget;

            // Each call writes one key. In nopCommerce, a true override flag or a scope of 0
            // stores the value for that scope, while a false flag under a store scope deletes the
            // store-specific value so the store falls back to the shared one. The final false
            // argument skips clearing the cache on every call.
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TransactMode, model.TransactModeId_OverrideForStore, storeScope, false);
            // ProductionUrl and TestUrl pass a constant true instead of a posted override flag.
            // They are therefore always written for the current scope, including as a
            // store-specific copy when a store is selected.
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductionUrl, true, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TestUrl, true, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TestApiKey, model.TestApiKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.LiveApiKey, model.LiveApiKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.MerchantToken, model.MerchantToken_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CustomCss, model.CustomCss_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.LoadJavascript, model.LoadJavascript_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ExtraMerchantData, model.ExtraMerchantData_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.Hook, model.Hook_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3Enable, model.PayIn3Enable_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3LiveMode, model.PayIn3LiveMode_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3OrderStatus, model.PayIn3OrderStatus_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3Min, model.PayIn3Min_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3Max, model.PayIn3Max_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3DisabledCategoriesStringified, model.PayIn3DisabledCategoryIds_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3DisabledLanguagesStringified, model.PayIn3DisabledLanguages_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3DisabledCountriesStringified, model.PayIn3DisabledCountries_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3DisabledCurrenciesStringified, model.PayIn3DisabledCurrencies_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageAmountSelectors, model.PayIn3ProductPageAmountSelectors_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPagePosition, model.PayIn3ProductPagePosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageHideInstallmentAmount, model.PayIn3ProductPageHideInstallmentAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageCurrencyPosition, model.PayIn3ProductPageCurrencyPosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageCurrencyDisplay, model.PayIn3ProductPageCurrencyDisplay_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageAfterWidgetText, model.PayIn3ProductPageAfterWidgetText_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageStyle, model.PayIn3ProductPageStyle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3ProductPageHideWidget, model.PayIn3ProductPageHideWidget_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPageAmountSelectors, model.PayIn3CartPageAmountSelectors_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPagePosition, model.PayIn3CartPagePosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPageHideInstallmentAmount, model.PayIn3CartPageHideInstallmentAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPageCurrencyPosition, model.PayIn3CartPageCurrencyPosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPageCurrencyDisplay, model.PayIn3CartPageCurrencyDisplay_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPageStyle, model.PayIn3CartPageStyle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn3CartPageHideWidget, model.PayIn3CartPageHideWidget_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4Enable, model.PayIn4Enable_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4LiveMode, model.PayIn4LiveMode_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4OrderStatus, model.PayIn4OrderStatus_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4Min, model.PayIn4Min_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4Max, model.PayIn4Max_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4DisabledCategoriesStringified, model.PayIn4DisabledCategoryIds_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4DisabledLanguagesStringified, model.PayIn4DisabledLanguages_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4DisabledCountriesStringified, model.PayIn4DisabledCountries_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4DisabledCurrenciesStringified, model.PayIn4DisabledCurrencies_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageAmountSelectors, model.PayIn4ProductPageAmountSelectors_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPagePosition, model.PayIn4ProductPagePosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageHideInstallmentAmount, model.PayIn4ProductPageHideInstallmentAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageCurrencyPosition, model.PayIn4ProductPageCurrencyPosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageCurrencyDisplay, model.PayIn4ProductPageCurrencyDisplay_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageAfterWidgetText, model.PayIn4ProductPageAfterWidgetText_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageStyle, model.PayIn4ProductPageStyle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4ProductPageHideWidget, model.PayIn4ProductPageHideWidget_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPageAmountSelectors, model.PayIn4CartPageAmountSelectors_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPagePosition, model.PayIn4CartPagePosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPageHideInstallmentAmount, model.PayIn4CartPageHideInstallmentAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPageCurrencyPosition, model.PayIn4CartPageCurrencyPosition_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPageCurrencyDisplay, model.PayIn4CartPageCurrencyDisplay_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPageStyle, model.PayIn4CartPageStyle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.PayIn4CartPageHideWidget, model.PayIn4CartPageHideWidget_OverrideForStore, storeScope, false);

            // One cache clear after all writes, so the page rebuilt below reads the new values.
            await _settingService.ClearCacheAsync();

            // The success message is queued before the redisplay and is shown on the rendered
            // page.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            return await Configure();
        }

        /// <summary>
        /// Return URL for a payment made at Telvilor. It accepts only a success status and a PayIn3
        /// or PayIn4 product, then resolves the order from the token. It then either authorizes the
        /// order (TransactMode Authorize, through a delay call) or captures it, marks it paid when
        /// allowed and sets the order status configured for that product. On success the customer
        /// goes to the checkout-completed page; any exception ends in the outer catch.
        /// </summary>
        public virtual async Task<ActionResult> TelvilorHandler()
        {
            // Query values are read once up front; a missing status or orderToken arrives as null.
            var status = _webHelper.QueryString<string>("status");
            var orderToken = _webHelper.QueryString<string>("orderToken");
            var product = _webHelper.QueryString<Product?>("product");

            try
            {
                // Lowercasing makes the check case-insensitive, so "SUCCESS" passes and anything
                // else, such as "cancelled", fails. A null status throws on ToLowerInvariant and
                // ends in the outer catch like any other failure.
                if (!status.ToLowerInvariant().Equals("success"))
                {
                    throw new NopException("The payment was not successful. Choose another payment method.");
                }

                // NotIn comes from LinqToDB. A missing or unparsable product yields null,
                // which is in neither list and is rejected here. That is what makes product!.Value
                // below non-null.
                if (product.NotIn(Product.PayIn3, Product.PayIn4))
                {
                    throw new NopException($"Product {product} not valid.");
                }

                // The client is built per request for the validated product, using the injected
                // settings rather than a store-scoped load.
                var client = new TelvilorHttpClient(product!.Value, _telvilorPaymentSettings, _logger);

                // Throws when Telvilor does not know the token, when the reference matches no
                // order, or when the order carries a different token.
                var order = await GetOrderByTelvilorTokenAsync(client, orderToken);

                // Same fallback as the configuration page: a TransactMode of 0 or below is treated
                // as AuthorizeAndCapture.
                var transactMode = (int)_telvilorPaymentSettings.TransactMode > 0 ? _telvilorPaymentSettings.TransactMode : TransactMode.AuthorizeAndCapture;

                // Authorize only: the payment is delayed at Telvilor and the order is marked
                // Authorized. No capture id, paid marking or configured order status is applied on
                // this path.
                if (transactMode == TransactMode.Authorize)
                {
                    try
                    {
                        // The delay call and the order update share one try block, so a failing
                        // update is reported with the same delay message.
                        await client.DelayPaymentAsync(new()
                        {
                            Token = order.AuthorizationTransactionId,
                            MerchantReference = order.Id.ToString()
                        });

                        order.PaymentStatus = PaymentStatus.Authorized;
                        await _orderService.UpdateOrderAsync(order);
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Error Trying to delay the order ({order.Id}) - Telvilor Token ({orderToken})", e);
                    }

                    return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id });
                }

                // AuthorizeAndCapture path: the capture request reuses the authorization token and
                // sends the order id as the merchant reference.
                try
                {
                    await client.CapturePaymentAsync(new()
                    {
                        Token = order.AuthorizationTransactionId,
                        MerchantReference = order.Id.ToString()
                    });
                }
                catch (Exception e)
                {
                    throw new Exception($"Error Trying to capture the order ({order.Id}) - Telvilor Token ({orderToken})", e);
                }

                // The token doubles as the capture id, and the order is saved before it is marked
                // paid.
                order.CaptureTransactionId = order.AuthorizationTransactionId;
                await _orderService.UpdateOrderAsync(order);

                // If the order cannot be marked paid, for example because it is already paid, this
                // step is skipped and the flow continues.
                if (_orderProcessingService.CanMarkOrderAsPaid(order))
                {
                    await _orderProcessingService.MarkOrderAsPaidAsync(order);
                }

                // The configured status for the product is applied last, so it replaces whatever
                // status marking the order paid produced. The default arm cannot be reached,
                // because product was restricted to PayIn3 or PayIn4 above.
                var orderStatus = product switch
                {
                    Product.PayIn3 => _telvilorPaymentSettings.PayIn3OrderStatus,
                    Product.PayIn4 => _telvilorPaymentSettings.PayIn4OrderStatus,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // The extra write happens only when the status actually differs.
                if (order.OrderStatus != orderStatus)
                {
                    order.OrderStatus = orderStatus;
                    await _orderService.UpdateOrderAsync(order);
                }

                return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id });
            }
            catch (Exception e)
            {
                // Every failure ends here: a bad status, an invalid product, or a lookup, delay or
                // capture error. The exception is logged with its inner exception, the customer is
                // sent to the home page with a generic message, and the order keeps whatever
                // changes were saved before the failure.
                await _logger.ErrorAsync(e.Message, e);
                _notificationService.ErrorNotification("There where some problem with completing the order. Retry later.");
                return RedirectToRoute("Homepage");
            }
        }

        /// <summary>
        /// Return URL for a cancelled Telvilor payment. It resolves the order from the token and
        /// cancels it when the order processing service allows. Whatever happens, including a
        /// failure that is only logged, the customer sees the same warning and lands on the home
        /// page.
        /// </summary>
        public async Task<IActionResult> CancelOrder()
        {
            var orderToken = _webHelper.QueryString<string>("orderToken");
            var product = _webHelper.QueryString<Product?>("product");

            try
            {
                // Both values are required; a product that cannot be parsed also arrives as null
                // and is refused here.
                if (orderToken is null || product is null)
                {
                    throw new Exception("OrderToken or Product not found in query string.");
                }

                var client = new TelvilorHttpClient(product.Value, _telvilorPaymentSettings, _logger);

                // The order is not cancelled when the token does not match its stored
                // AuthorizationTransactionId, because the lookup throws first.
                var order = await GetOrderByTelvilorTokenAsync(client, orderToken);

                // The true argument asks the order processing service to notify the customer. An
                // order that cannot be cancelled, such as one already cancelled, is left
                // untouched.
                if (_orderProcessingService.CanCancelOrder(order))
                {
                    await _orderProcessingService.CancelOrderAsync(order, true);
                }

            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the customer still reaches the warning and
                // redirect below.
                await _logger.ErrorAsync(e.Message, e);
            }

            _notificationService.WarningNotification("You returned back from Telvilor. The order was not completed.");
            return RedirectToRoute("Homepage");
        }

        #endregion
    }
}

/*
 * Lets an admin view and save this payment plugin's settings per store, and handles the customer's
 * return from the payment gateway and order cancellation. Configure (GET) loads the settings for
 * the active store scope and fills a ConfigurationModel through PopulateViewModel and the private
 * list builders. Configure (POST) copies the posted values onto those settings, saves each
 * property with its per-store override flag, clears the settings cache once and then re-renders by
 * calling the GET action. TelviLorHandler reads the gateway's query-string values, has the payment
 * processor capture the payment, checks the returned total against the order total and marks the
 * order paid. CancelOrder cancels the first order found for the current customer and store when
 * the order processing service allows it.
 */
#region Import Libraries

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Plugin.Payments.TelviLor.Code;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Languages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Plugin.Payments.TelviLor.Models;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Controllers;
using System.Collections.Generic;
using System.Linq;
using System;
using Nop.Core.Domain.Tax;
using System.Threading.Tasks;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;

#endregion Import Libraries

namespace Nop.Plugin.Payments.TelviLor.Controllers
{
    /// <summary>
    /// Payment controller for the plugin. It holds no mutable state of its own; every action works
    /// through the injected services and settings.
    /// </summary>
    public class PaymentTelviLorController : BasePaymentController
    {
        #region Fields
        /// <summary>
        /// Loads and saves the plugin settings per store scope and reports whether a store-specific
        /// value exists, which drives the override checkboxes.
        /// </summary>
        private readonly ISettingService _settingService;
        private readonly TaxSettings _taxSettings;
        private readonly IWorkContext _workContext;
        private readonly IStoreService _storeService;
        private readonly ICountryService _countryService;
        private readonly ILanguageService _languageService;
        private readonly IProductService _productService;
        private readonly ICurrencyService _currencyService;
        /// <summary>
        /// Settings instance injected at construction. TelviLorHandler reads NewOrderStatus from
        /// it, while both Configure actions load their own copy for the active store scope instead.
        /// </summary>
        private readonly TelviLorPaymentSettings _telviLorPaymentSettings;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Supplies the localized "saved" message shown after a successful POST.
        /// </summary>
        private readonly ILocalizationService _localizationService;
        private readonly ITaxService _taxService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly CatalogSettings _catalogSettings;
        private readonly IPaymentService _paymentService;
        private readonly PaymentSettings _paymentSettings;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        /// <summary>
        /// Gives the active store scope for the admin pages and the current store for CancelOrder.
        /// </summary>
        private readonly IStoreContext _storeContext;
        private readonly IPictureService _pictureService;
        /// <summary>
        /// Source of the status, orderToken, orderTotal and orderId query-string values in
        /// TelviLorHandler.
        /// </summary>
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Loads the order before capture, saves it after it is marked paid, and searches orders in
        /// CancelOrder.
        /// </summary>
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;
        private readonly IShoppingCartService _shoppingCartService;
        /// <summary>
        /// Passed to TelviLorHelper.GetPaymentProcessor to resolve the processor that performs the
        /// capture call.
        /// </summary>
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// Decides whether an order may be marked paid or cancelled and carries out those changes.
        /// </summary>
        private readonly IOrderProcessingService _orderProcessingService;
        /// <summary>
        /// Shows the success message on the admin page after settings are saved.
        /// </summary>
        private readonly INotificationService _notificationService;


        #endregion

        #region Ctor

        /// <summary>
        /// All dependencies come from the dependency injection container, and each one is kept in a
        /// readonly field for use by the actions and helpers below.
        /// </summary>
        public PaymentTelviLorController(ISettingService settingService,
            TelviLorPaymentSettings telviLorPaymentSettings, IWorkContext workContext,
            IStoreService storeService, ICountryService countryService, ILanguageService languageService,
            ICurrencyService currencyService, IProductService productService,
            IPermissionService permissionService, ITaxService taxService,
            ILocalizationService localizationService,
            IPriceCalculationService priceCalculationService,
            CatalogSettings catalogSettings, IPriceFormatter priceFormatter,
            IPaymentService paymentService, PaymentSettings paymentSettings,
            TaxSettings taxSettings, IOrderTotalCalculationService orderTotalCalculationService,
            IStoreContext storeContext, INotificationService notificationService,
            IPictureService pictureService,
            IWebHelper webHelper,
            IOrderService orderService,
            ILogger logger, IShoppingCartService shoppingCartService,
            IPaymentPluginManager paymentPluginManager, ICategoryService categoryService,
            IOrderProcessingService orderProcessingService)
        {
            // Assignments only; no service is called here, so construction has no side effects.
            this._settingService = settingService;
            this._telviLorPaymentSettings = telviLorPaymentSettings;
            this._workContext = workContext;
            this._storeService = storeService;
            this._countryService = countryService;
            this._languageService = languageService;
            this._currencyService = currencyService;
            this._productService = productService;
            this._permissionService = permissionService;
            this._localizationService = localizationService;
            this._taxService = taxService;
            this._priceCalculationService = priceCalculationService;
            this._catalogSettings = catalogSettings;
            this._priceFormatter = priceFormatter;
            this._paymentService = paymentService;
            this._paymentSettings = paymentSettings;
            this._taxSettings = taxSettings;
            this._orderTotalCalculationService = orderTotalCalculationService;
            this._storeContext = storeContext;
            this._notificationService = notificationService;
            this._pictureService = pictureService;
            this._webHelper = webHelper;
            this._orderService = orderService;
            this._logger = logger;
            this._shoppingCartService = shoppingCartService;
            this._paymentPluginManager = paymentPluginManager;
            this._categoryService = categoryService;
            this._orderProcessingService = orderProcessingService;
        }
        #endregion

        /// <summary>
        /// Admin GET action. Besides the attribute, it checks the ManagePaymentMethods permission
        /// explicitly before it reads any settings.
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        public async Task<IActionResult> Configure()
        {
            //Admin Accessibility CHECK
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
            {
                // Stops before any settings are read, so a user without the permission never sees
                // stored values such as API keys.
                return AccessDeniedView();
            }


            //Get store Id
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            //get the payment setings for the active store scope
            var telviLorPaymentSettings = await _settingService.LoadSettingAsync<TelviLorPaymentSettings>(storeScope);



            // PopulateViewModel copies the scalar settings and, for a specific store, the override
            // flags. The list-type properties below are added afterward because PopulateViewModel
            // does not build them.
            ConfigurationModel model = await PopulateViewModel(telviLorPaymentSettings, storeScope);


            // CreateSelectList makes one item for each OrderStatus member, using its Description
            // text when present. The stored NewOrderStatus name marks the selected item; for
            // example "Processing" preselects the Processing entry.
            model.OrderStatuses = new SelectList(CreateSelectList(typeof(OrderStatus), telviLorPaymentSettings.NewOrderStatus), "Value", "Text", telviLorPaymentSettings.NewOrderStatus);
            model.AllOrSpecific = AllOrSpecific();
            model.ShowOrHide = ShowOrHide();
            model.NumberOfPaymentsDropdown = NumberOfPaymentsDropdown();
            // The selected ids are stored as one comma-separated string, and each list builder
            // splits that string again to mark its items as selected.
            model.CategoriesList = GetCategoriesList(telviLorPaymentSettings.SelectedCategories);
            model.CountriesList = GetCountriesList(telviLorPaymentSettings.SelectedCountries);
            model.LanguagesList = GetLanguagesList(telviLorPaymentSettings.SelectedLanguages);
            model.CurrenciesList = GetCurrenciesList(telviLorPaymentSettings.SelectedCurrencies);
            // GetWidgetZonesList returns the product-page zones for ProductPage and the
            // order-summary zones for CartPage.
            model.ProductPageWidgetZonesList = GetWidgetZonesList(telviLorPaymentSettings.ProductPageWidgetZones, Location.ProductPage);
            model.CartPageWidgetZonesList = GetWidgetZonesList(telviLorPaymentSettings.CartPageWidgetZones, Location.CartPage);
            // GetWidgetZonesList has no branch for CheckoutPage, so this call returns a list with
            // no items.
            model.CheckoutPageWidgetZonesList = GetWidgetZonesList(telviLorPaymentSettings.CheckoutPageWidgetZones, Location.CheckoutPage);
            model.ProductPageHideLogo = telviLorPaymentSettings.ProductPageHideLogo;
            model.CartPageHideLogo = telviLorPaymentSettings.CartPageHideLogo;
            model.ProductPageHidePrice = telviLorPaymentSettings.ProductPageHidePrice;
            model.CartPageHidePrice = telviLorPaymentSettings.CartPageHidePrice;

            // Uses the full view path inside the plugin folder, so the view is found without the
            // normal controller-based view lookup.
            return View("~/Plugins/Payments.TelviLor/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// Save action. It requires an admin, a valid antiforgery token and a POST request.
        /// </summary>
        [Area(AreaNames.Admin)]
        [AuthorizeAdmin]
        [AutoValidateAntiforgeryToken]
        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // The permission is checked again here because a POST can be sent without first
            // loading the GET page.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
            {
                return AccessDeniedView();
            }

            // When validation fails nothing is saved, and the page is built again by the GET
            // action from the stored settings.
            if (!ModelState.IsValid)
            {
                // The GET action runs its own permission check and loads its own data, so this
                // branch needs nothing extra.
                return await Configure();
            }

            //get the active store scope configuration
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            //get payment settings for the active store scope
            var telviLorPaymentSettings = await _settingService.LoadSettingAsync<TelviLorPaymentSettings>(storeScope);


            //change settings
            telviLorPaymentSettings.SortOrder = model.SortOrder;
            // Each posted value is written onto the settings object loaded for this scope. Nothing
            // reaches storage until the save calls below.
            telviLorPaymentSettings.Enable = model.Enable;
            telviLorPaymentSettings.LiveMode = model.LiveMode;
            telviLorPaymentSettings.ProductionUrl = model.ProductionUrl;
            telviLorPaymentSettings.TestUrl = model.TestUrl;
            telviLorPaymentSettings.Title = model.Title;
            telviLorPaymentSettings.SiteUrl = model.SiteUrl;
            // The status is stored as text. TelviLorHandler and PopulateViewModel later turn it
            // back into an OrderStatus with a case-insensitive Enum.Parse, so the value must match
            // an OrderStatus member name.
            telviLorPaymentSettings.NewOrderStatus = model.NewOrderStatus.ToString();
            telviLorPaymentSettings.TestAPIKey = model.TestAPIKey;
            telviLorPaymentSettings.LiveAPIKey = model.LiveAPIKey;
            telviLorPaymentSettings.StyleTelviLorProductCartDescription = model.StyleTelviLorProductCartDescription;
            telviLorPaymentSettings.ErrorMessage = model.ErrorMessage;
            telviLorPaymentSettings.AllCategories = model.AllCategories;
            // Multi-select values are joined with commas; for example, selected ids 5 and 12
            // become "5,12". The "0" placeholder item can be selected and stored in the same way.
            telviLorPaymentSettings.SelectedCategories = string.Join(",", model.SelectedCategories);
            telviLorPaymentSettings.AllCountries = model.AllCountries;
            // Countries are stored as their two-letter ISO codes, since those are the item values
            // GetCountriesList produces, for example "US,DE".
            telviLorPaymentSettings.SelectedCountries = string.Join(",", model.SelectedCountries);
            telviLorPaymentSettings.AllLanguages = model.AllLanguages;
            // Languages are stored as their unique SEO codes, the item values produced by
            // GetLanguagesList.
            telviLorPaymentSettings.SelectedLanguages = string.Join(",", model.SelectedLanguages);
            telviLorPaymentSettings.AllCurrencies = model.AllCurrencies;
            // Currencies are stored as currency codes, the item values produced by
            // GetCurrenciesList.
            telviLorPaymentSettings.SelectedCurrencies = string.Join(",", model.SelectedCurrencies);
            // Each page's widget zone is a single selected zone name, not a list.
            telviLorPaymentSettings.ProductPageWidgetZones = model.ProductPageWidgetZones;
            telviLorPaymentSettings.CartPageWidgetZones = model.CartPageWidgetZones;
            telviLorPaymentSettings.CheckoutPageWidgetZones = model.CheckoutPageWidgetZones;
            // The minimum and maximum amounts and the number of payments are copied without any
            // range check in this action; only model validation applies.
            telviLorPaymentSettings.TelviLorMinimumAmount = model.TelviLorMinimumAmount;
            telviLorPaymentSettings.TelviLorMaximumAmount = model.TelviLorMaximumAmount;
            telviLorPaymentSettings.TelviLorNumberOfPayments = model.TelviLorNumberOfPayments;
            telviLorPaymentSettings.ProductPageHideLogo = model.ProductPageHideLogo;
            telviLorPaymentSettings.ProductPageHidePrice = model.ProductPageHidePrice;
            telviLorPaymentSettings.ProductPageSize = model.ProductPageSize;
            telviLorPaymentSettings.ProductPagePriceColor = model.ProductPagePriceColor;
            telviLorPaymentSettings.ProductPageLogoColor = model.ProductPageLogoColor;
            telviLorPaymentSettings.ProductPageLogoSize = model.ProductPageLogoSize;
            telviLorPaymentSettings.ProductPageLogoAlignment = model.ProductPageLogoAlignment;
            telviLorPaymentSettings.ProductPagePriceSelector = model.ProductPagePriceSelector;
            telviLorPaymentSettings.ProductPagePriceBoxSelector = model.ProductPagePriceBoxSelector;
            telviLorPaymentSettings.ProductPageApplyMinOrderValue = model.ProductPageApplyMinOrderValue;
            telviLorPaymentSettings.CartPageHideLogo = model.CartPageHideLogo;
            telviLorPaymentSettings.CartPageHidePrice = model.CartPageHidePrice;
            telviLorPaymentSettings.CartPageSize = model.CartPageSize;
            telviLorPaymentSettings.CartPagePriceColor = model.CartPagePriceColor;
            telviLorPaymentSettings.CartPageLogoColor = model.CartPageLogoColor;
            telviLorPaymentSettings.CartPageLogoSize = model.CartPageLogoSize;
            telviLorPaymentSettings.CartPageLogoAlignment = model.CartPageLogoAlignment;
            telviLorPaymentSettings.CartPagePriceSelector = model.CartPagePriceSelector;
            telviLorPaymentSettings.CartPagePriceBoxSelector = model.CartPagePriceBoxSelector;
            telviLorPaymentSettings.CartPageApplyMinOrderValue = model.CartPageApplyMinOrderValue;

            /* We do not clear cache after each setting update.
             * This behavior can increase performance because cached settings will not be cleared 
             * and loaded from database after each update */
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.SortOrder, model.SortOrder_OverrideForStore, storeScope, false);
            // For a specific store, a value is saved only when its override box is checked;
            // otherwise the store-level value is removed so the shared default applies. With scope
            // 0 the value is saved as the default for all stores.
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.Enable, model.Enable_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.LiveMode, model.LiveMode_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductionUrl, model.ProductionUrl_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TestUrl, model.TestUrl_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.Title, model.Title_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.SiteUrl, model.SiteUrl_OverrideForStore, storeScope, false);
            // NewOrderStatus follows the same override rule, so different stores can give paid
            // orders different statuses.
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.NewOrderStatus, model.NewOrderStatus_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TestAPIKey, model.TestAPIKey_OverrideForStore, storeScope, false);
            // The live and test keys are saved per store like every other property. Leaving the
            // override box unchecked makes a store fall back to the shared key.
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.LiveAPIKey, model.LiveAPIKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.StyleTelviLorProductCartDescription, model.StyleTelviLorProductCartDescription_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ErrorMessage, model.ErrorMessage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.AllCategories, model.AllCategories_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.SelectedCategories, model.SelectedCategories_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.AllCountries, model.AllCountries_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.SelectedCountries, model.SelectedCountries_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.AllLanguages, model.AllLanguages_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.SelectedLanguages, model.SelectedLanguages_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.AllCurrencies, model.AllCurrencies_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.SelectedCurrencies, model.SelectedCurrencies_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageWidgetZones, model.ProductPageWidgetZones_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageWidgetZones, model.CartPageWidgetZones_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CheckoutPageWidgetZones, model.CheckoutPageWidgetZones_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TelviLorMinimumAmount, model.TelviLorMinimumAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TelviLorMaximumAmount, model.TelviLorMaximumAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.TelviLorNumberOfPayments, model.TelviLorNumberOfPayments_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageHideLogo, model.ProductPageHideLogo_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageHidePrice, model.ProductPageHidePrice_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageSize, model.ProductPageSize_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPagePriceColor, model.ProductPagePriceColor_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageLogoColor, model.ProductPageLogoColor_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageLogoSize, model.ProductPageLogoSize_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageLogoAlignment, model.ProductPageLogoAlignment_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPagePriceSelector, model.ProductPagePriceSelector_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPagePriceBoxSelector, model.ProductPagePriceBoxSelector_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.ProductPageApplyMinOrderValue, model.ProductPageApplyMinOrderValue_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageHideLogo, model.CartPageHideLogo_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageHidePrice, model.CartPageHidePrice_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageSize, model.CartPageSize_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPagePriceColor, model.CartPagePriceColor_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageLogoColor, model.CartPageLogoColor_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageLogoSize, model.CartPageLogoSize_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageLogoAlignment, model.CartPageLogoAlignment_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPagePriceSelector, model.CartPagePriceSelector_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPagePriceBoxSelector, model.CartPagePriceBoxSelector_OverrideForStore, storeScope, false);
            // A new setting must be added in four places: the copy block above, this save block,
            // PopulateViewModel's value copy and its SettingExistsAsync block. Otherwise its value
            // or override flag will not round-trip.
            await _settingService.SaveSettingOverridablePerStoreAsync(telviLorPaymentSettings, x => x.CartPageApplyMinOrderValue, model.CartPageApplyMinOrderValue_OverrideForStore, storeScope, false);

            //now clear settings cache
            await _settingService.ClearCacheAsync();

            // Shows the localized "Admin.Plugins.Saved" resource as a success notification.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            // Rendering through the GET action reloads the saved values, so the page shows what
            // was stored, including the recomputed override flags.
            return await Configure();
        }

        /// <summary>
        /// Return endpoint for the payment gateway. It carries no authorization attribute and takes
        /// its inputs from the query string. It captures the payment, checks the total, updates the
        /// order, and either redirects, returns empty content or throws.
        /// </summary>
        public virtual async Task<ActionResult> TelviLorHandler()
        {
            // The gateway's outcome word; only "success" in any letter case leads to a capture.
            var status = _webHelper.QueryString<String>("status");
            // The token identifying the gateway transaction, which is passed to the capture call.
            var orderToken = _webHelper.QueryString<String>("orderToken");
            // The total as reported back in the query string. It is kept as text because it is
            // compared as a string with the formatted order total.
            var orderTotal = _webHelper.QueryString<String>("orderTotal");
            // Converted to int by the web helper, then used both to load the order and in the
            // capture request.
            var orderId = _webHelper.QueryString<int>("orderId");

            // ToLowerInvariant makes the check case-insensitive, so "Success" and "SUCCESS" also
            // pass. Any other value goes to the exception at the end of the method.
            if (status.ToLowerInvariant().Equals("success"))
            {
                // The order is loaded before the capture so that its total and currency are ready
                // for the check that follows approval.
                var order = await _orderService.GetOrderByIdAsync(orderId);

                // GetPaymentProcessor resolves the plugin's processor through the plugin manager.
                // Its capture call then sends the token and order id to the gateway. Two awaits
                // are needed because both the lookup and the capture are asynchronous.
                TelviLorCaptureResponse telviLorCaptureResponse = await (await TelviLorHelper.GetPaymentProcessor(_paymentPluginManager)).CaptureTelviLorPayment(orderToken, orderId);

                // A non-empty error code aborts with the gateway's message, and the order is left
                // unchanged.
                if (!String.IsNullOrEmpty(telviLorCaptureResponse.errorCode))
                {
                    throw new NopException(telviLorCaptureResponse.message);
                }

                // Only an "approved" status, in any letter case, updates the order. An empty or
                // different status falls through to the empty response below.
                if (!String.IsNullOrEmpty(telviLorCaptureResponse.status) &&
                    telviLorCaptureResponse.status.ToLowerInvariant().Equals("approved"))
                {
                    // The order total is kept in the primary store currency, converted into the
                    // customer's currency, rounded to two decimals and formatted with en-US rules
                    // so that the decimal separator is a dot. For example, a converted 45.6789
                    // becomes "45.68".
                    string convertedOrderTotal = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(order.OrderTotal, await _currencyService.GetCurrencyByCodeAsync(order.CustomerCurrencyCode)), 2).ToString(CultureInfo.CreateSpecificCulture("en-US"));
                    // Exact ordinal string comparison: "45.68" and "45.680" count as different. On
                    // a mismatch the exception is thrown before any order field is changed.
                    if (!orderTotal.Equals(convertedOrderTotal))
                    {
                        throw new NopException(telviLorCaptureResponse.message);
                    }

                    // Fallback status used when no new order status has been configured.
                    var orderStatusProcess = "Processing";
                    // Reads the injected settings rather than a store-scoped load, and uses
                    // "Processing" when the setting is null or empty.
                    var newPaymentStatus = string.IsNullOrEmpty(_telviLorPaymentSettings.NewOrderStatus) ? orderStatusProcess : _telviLorPaymentSettings.NewOrderStatus;
                    // The parse ignores case, so "processing" yields OrderStatus.Processing. A
                    // stored name that is not an OrderStatus member makes Enum.Parse throw.
                    order.OrderStatus = (OrderStatus)Enum.Parse(typeof(OrderStatus), newPaymentStatus, true);

                    // When the order processing service allows it, the order goes through its
                    // mark-as-paid workflow. Otherwise only the PaymentStatus field is set
                    // directly.
                    if (_orderProcessingService.CanMarkOrderAsPaid(order))
                    {
                        await _orderProcessingService.MarkOrderAsPaidAsync(order);
                    }
                    else
                    {
                        // This path skips the mark-as-paid workflow and only changes the field, so
                        // its change is persisted by the update call below.
                        order.PaymentStatus = PaymentStatus.Paid;
                    }

                    // Saves the status assigned above and any direct PaymentStatus change.
                    await _orderService.UpdateOrderAsync(order);

                    // Sends the customer to the checkout-completed page, passing the order id and
                    // isPaymentCompleted = 1 as route values.
                    return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id, isPaymentCompleted = 1 });
                }
                else
                {
                    // A capture with any status other than approved returns an empty response
                    // body, and the order is left as it was.
                    return Content("");
                }


            }
            else
            {
                // A non-success status from the gateway ends the request with this fixed message,
                // and no capture is attempted.
                throw new NopException("The payment was not successful. Choose another payment method.");
            }
        }

        /// <summary>
        /// Cancels an order for the current customer and then redirects. The order is whichever one
        /// the search returns first for the current store and customer.
        /// </summary>
        public async Task<IActionResult> CancelOrder()
        {
            // The search is filtered by the current store id and customer id, and pageSize 1
            // limits the result to at most one order.
            var order = (await _orderService.SearchOrdersAsync((await _storeContext.GetCurrentStoreAsync()).Id,
                customerId: (await _workContext.GetCurrentCustomerAsync()).Id, pageSize: 1))
                .FirstOrDefault();

            // Cancellation runs only when the order processing service says the order can be
            // cancelled. The second argument, true, asks it to notify the customer.
            if (order != null && _orderProcessingService.CanCancelOrder(order))
            {
                // Cancellation goes through the order processing service, which applies the
                // platform's cancel workflow instead of changing the status field directly.
                await _orderProcessingService.CancelOrderAsync(order, true);
            }

            if (order != null)
            {
                // Any found order leads to its details page, whether or not it could be cancelled.
                return RedirectToRoute("OrderDetails", new { orderId = order.Id });
            }

            // With no order found, the customer is sent to the home page.
            return RedirectToRoute("Homepage");
        }

        #region Utilities

        /// <summary>
        /// Method to get the category list
        /// </summary>
        /// <param name="selectedCategories">Selected Categories</param>
        /// <returns>MultiSelectList</returns>
        private MultiSelectList GetCategoriesList(string selectedCategories)
        {

            // The "0" placeholder comes first and is a selectable item, so "0" can end up in the
            // stored selection.
            var lstCategories = new List<SelectListItem>();
            lstCategories.Add(new SelectListItem { Text = "Select Category", Value = "0" });

            // Blocks on the async calls with .Result. Only root categories (ParentCategoryId 0)
            // start a branch, and their children are added right after each one, so the list comes
            // out in tree order.
            foreach (var item in _categoryService.GetAllCategoriesAsync(0, false).Result.Where(c => c.ParentCategoryId == 0))
            {
                lstCategories.Add(new SelectListItem { Text = item.Name, Value = item.Id.ToString() });
                // The first level of children under this root. The null and count check skips the
                // inner loop for leaf categories.
                var lstSubCategories = _categoryService.GetAllCategoriesByParentCategoryIdAsync(item.Id, true).Result;
                if (lstSubCategories != null && lstSubCategories.Count() > 0)
                {
                    foreach (var itemSub in lstSubCategories)
                    {
                        // The display text carries the path; for example, root "Clothing" with
                        // child "Shoes" gives "Clothing >> Shoes".
                        var txt = item.Name + " >> " + itemSub.Name;
                        var newItem = new SelectListItem { Text = txt, Value = itemSub.Id.ToString() };
                        lstCategories.Add(newItem);
                        // Third-level categories are added with the full path, for example
                        // "Clothing >> Shoes >> Sneakers". Categories deeper than three levels are
                        // not listed.
                        var itemSub2ndLevels = _categoryService.GetAllCategoriesByParentCategoryIdAsync(itemSub.Id, true).Result;
                        foreach (var itemSub2ndLevel in itemSub2ndLevels)
                        {
                            lstCategories.Add(new SelectListItem { Text = txt + " >> " + itemSub2ndLevel.Name, Value = itemSub2ndLevel.Id.ToString() });
                        }
                    }
                }
            }
            // A null or empty selection leaves every item unselected. Otherwise the comma-split
            // ids are matched against the item values.
            if (string.IsNullOrEmpty(selectedCategories))
            {
                return new MultiSelectList(lstCategories, "Value", "Text");
            }
            else
            {
                return new MultiSelectList(lstCategories, "Value", "Text", selectedCategories.Split(','));
            }
        }

        /// <summary>
        /// Method to get the country list
        /// </summary>
        /// <param name="selectedCountries">Selected Countries</param>
        /// <returns>MultiSelectList</returns>
        private MultiSelectList GetCountriesList(string selectedCountries)
        {
            // Country items use the two-letter ISO code as their value, so stored selections hold
            // codes, not ids.
            List<SelectListItem> lstCountries = new List<SelectListItem>();
            lstCountries.Add(new SelectListItem { Text = "Select Countries", Value = "0" });
            // Countries come from the service's shipping-country query, with .Result blocking
            // until it completes.
            foreach (var item in _countryService.GetAllCountriesForShippingAsync(0, false).Result)
            {
                lstCountries.Add(new SelectListItem { Text = item.Name, Value = item.TwoLetterIsoCode.ToString() });
            }
            // The stored codes are split on commas and matched against item values; for example,
            // "US,DE" preselects both of those countries.
            if (string.IsNullOrEmpty(selectedCountries))
            {
                return new MultiSelectList(lstCountries, "Value", "Text");
            }
            else
            {
                return new MultiSelectList(lstCountries, "Value", "Text", selectedCountries.Split(','));
            }
        }

        /// <summary>
        /// Method to get the Widget Zones list
        /// </summary>
        /// <param name="selectedZone">Selected Zones</param>
        /// <param name="filterVariable">Filter Variable</param>
        /// <returns>SelectList</returns>
        private SelectList GetWidgetZonesList(string selectedZone, Location filterVariable)
        {
            // Returns a single-select list of widget zone names for one page type. ProductPage and
            // VariantProduct share the same product zones, CartPage gets four order-summary zones,
            // and any other location gets an empty list.
            List<SelectListItem> lstWidgetZones = new List<SelectListItem>();
            if (filterVariable.Equals(Location.ProductPage) || filterVariable.Equals(Location.VariantProduct))
            {

                // The Value is the zone name that is saved, and the Text is only the label shown
                // to the admin.
                lstWidgetZones.Add(new SelectListItem { Text = "Product Box Add Info After ", Value = "ProductBoxAddinfoAfter" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Box Add Info Before", Value = "ProductBoxAddinfoBefore" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Box Add InfovMiddle", Value = "ProductBoxAddinfoMiddle" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Breadcrumb After", Value = "ProductBreadcrumbAfter" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Breadcrumb Before", Value = "ProductBreadcrumbBefore" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Add Info", Value = "ProductDetailsAddInfo" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details After Breadcrumb", Value = "ProductDetailsAfterBreadcrumb" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details After Pictures", Value = "ProductDetailsAfterPictures" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Before Collateral", Value = "ProductDetailsBeforeCollateral" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Before Pictures", Value = "ProductDetailsBeforePictures" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Bottom", Value = "ProductDetailsBottom" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Essential Bottom", Value = "ProductDetailsEssentialBottom" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Essential Top", Value = "ProductDetailsEssentialTop" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Inside Overview Buttons After", Value = "ProductDetailsInsideOverviewButtonsAfter" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Inside Overview Buttons Before", Value = "ProductDetailsInsideOverviewButtonsBefore" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details OverviewBottom", Value = "ProductDetailsOverviewBottom" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Overview Top", Value = "ProductDetailsOverviewTop" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Details Top", Value = "ProductDetailsTop" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Reviews Page Bottom", Value = "ProductReviewsPageBottom" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Reviews Page Inside Review", Value = "ProductReviewsPageInsideReview" });
                lstWidgetZones.Add(new SelectListItem { Text = "Product Reviews Page Top", Value = "ProductReviewsPageTop" });
                lstWidgetZones.Add(new SelectListItem { Text = "Products By Tag Before Product List", Value = "ProductsByTagBeforeProductList" });
                lstWidgetZones.Add(new SelectListItem { Text = "Products By Tag Bottom", Value = "ProductsByTagBottom" });
            }
            else if (filterVariable.Equals(Location.CartPage))
            {
                // Order-summary zones are offered for the cart page.
                lstWidgetZones.Add(new SelectListItem { Text = "Order Summary Cart Footer", Value = "OrderSummaryCartFooter" });
                lstWidgetZones.Add(new SelectListItem { Text = "Order Summary Content After", Value = "OrderSummaryContentAfter" });
                lstWidgetZones.Add(new SelectListItem { Text = "Order Summary Content Before", Value = "OrderSummaryContentBefore" });
                lstWidgetZones.Add(new SelectListItem { Text = "Order Summary Content Deals", Value = "OrderSummaryContentDeals" });
            }
            // The stored zone name is matched against the item values. An empty value, or a name
            // not in the list, leaves nothing preselected.
            if (string.IsNullOrEmpty(selectedZone))
            {
                return new SelectList(lstWidgetZones, "Value", "Text");
            }
            else
            {
                return new SelectList(lstWidgetZones, "Value", "Text", selectedZone);
            }
        }

        /// <summary>
        /// Method to get the language list
        /// </summary>
        /// <param name="selectedLanguages">Selected Languages</param>
        /// <returns>MultiSelectList</returns>
        private MultiSelectList GetLanguagesList(string selectedLanguages)
        {
            // Language items use UniqueSeoCode as their value, so stored selections hold these
            // codes.
            List<SelectListItem> lstLanguages = new List<SelectListItem>
            {
                new SelectListItem { Text = "Select Languages", Value = "0" }
            };
            // Blocks on the async language query with .Result, adding one item for each language
            // returned.
            foreach (var item in _languageService.GetAllLanguagesAsync(false, 0).Result)
            {
                lstLanguages.Add(new SelectListItem { Text = item.Name, Value = item.UniqueSeoCode.ToString() });
            }
            // The stored codes are split on commas to mark the matching items as selected.
            if (string.IsNullOrEmpty(selectedLanguages))
            {
                return new MultiSelectList(lstLanguages, "Value", "Text");
            }
            else
            {
                return new MultiSelectList(lstLanguages, "Value", "Text", selectedLanguages.Split(','));
            }
        }

        /// <summary>
        /// Method to get the currency list
        /// </summary>
        /// <param name="selectedCurrencies">Selected Currencies</param>
        /// <returns>MultiSelectList</returns>
        private MultiSelectList GetCurrenciesList(string selectedCurrencies)
        {
            // Currency items use CurrencyCode as their value, for example "USD", so stored
            // selections hold codes.
            List<SelectListItem> lstCurrencies = new List<SelectListItem>
            {
                new SelectListItem { Text = "Select Currencies", Value = "0" }
            };
            // Blocks on the async currency query with .Result, adding one item for each currency
            // returned.
            foreach (var item in _currencyService.GetAllCurrenciesAsync(false, 0).Result)
            {
                lstCurrencies.Add(new SelectListItem { Text = item.Name, Value = item.CurrencyCode.ToString() });
            }
            // The stored codes are split on commas to mark the matching items as selected.
            if (string.IsNullOrEmpty(selectedCurrencies))
            {
                return new MultiSelectList(lstCurrencies, "Value", "Text");
            }
            else
            {
                return new MultiSelectList(lstCurrencies, "Value", "Text", selectedCurrencies.Split(','));
            }
        }

        /// <summary>
        /// Returns all or specified item
        /// </summary>
        /// <returns>SelectList</returns>
        private SelectList AllOrSpecific()
        {
            // Two options whose values are the strings "true" and "false", so they bind to boolean
            // "all" flags. No selected value is passed here.
            List<SelectListItem> lstItems = new List<SelectListItem>
            {
                new SelectListItem { Text = "All", Value = "true" },
                new SelectListItem { Text = "Specific", Value = "false" }
            };
            return new SelectList(lstItems, "Value", "Text");
        }

        /// <summary>
        /// Returns show or hide item
        /// </summary>
        /// <returns>SelectList</returns>
        private SelectList ShowOrHide()
        {
            // A yes/no pair with the values "true" and "false", built the same way as
            // AllOrSpecific and with no preselection.
            List<SelectListItem> lstItems = new List<SelectListItem>
            {
                new SelectListItem { Text = "Yes", Value = "true" },
                new SelectListItem { Text = "No", Value = "false" }
            };
            return new SelectList(lstItems, "Value", "Text");
        }

        /// <summary>
        /// Returns List SelectListItem
        /// </summary>
        /// <returns>SelectList</returns>
        private List<SelectListItem> NumberOfPaymentsDropdown()
        {
            // Offers only 3 and 4 as the number of payments, returned as a plain item list rather
            // than a SelectList.
            List<SelectListItem> lstItems = new List<SelectListItem>
            {
                new SelectListItem { Value = "3",Text = "3"},
                new SelectListItem { Value = "4",Text = "4"}
            };
            return lstItems;
        }

        /// <summary>
        /// Returns order status
        /// </summary>
        /// <param name="newOrderStatus">New Order Status</param>
        /// <returns>SelectList</returns>
        private SelectList GetOrderStatuses(string newOrderStatus)
        {
            // A fixed four-item status list whose values equal their texts. The given status
            // string picks the selected item.
            List<SelectListItem> lstItems = new List<SelectListItem>
            {
                new SelectListItem { Text = "Processing", Value = "Processing" },
                new SelectListItem { Text = "Pending", Value = "Pending" },
                new SelectListItem { Text = "Completed", Value = "Completed" },
                new SelectListItem { Text = "Finished", Value = "Finished" }
            };
            // The selection matches by Value, so newOrderStatus must equal one of the four strings
            // exactly to be preselected.
            return new SelectList(lstItems, "Value", "Text",newOrderStatus);
        }

        /// <summary>
        /// Method to populate ViewModel
        /// </summary>
        /// <param name="telviLorPaymentSettings">TelviLor payment setings</param>
        /// <param name="storeScope">Store Scope</param>
        /// <returns>ConfigurationModel</returns>
        private async Task<ConfigurationModel> PopulateViewModel(TelviLorPaymentSettings telviLorPaymentSettings, int storeScope)
        {
            // When NewOrderStatus is empty, the enum field defaults to Complete, while
            // TelviLorHandler falls back to Processing in the same case. A non-empty value is
            // parsed case-insensitively and throws if it is not an OrderStatus member name.
            ConfigurationModel model = new ConfigurationModel
            {
                SortOrder = telviLorPaymentSettings.SortOrder,
                Enable = telviLorPaymentSettings.Enable,
                LiveMode = telviLorPaymentSettings.LiveMode,
                SiteUrl = telviLorPaymentSettings.SiteUrl,
                NewOrderStatus = telviLorPaymentSettings.NewOrderStatus,
                OrderStatus = string.IsNullOrEmpty(telviLorPaymentSettings.NewOrderStatus) ? OrderStatus.Complete : (OrderStatus)Enum.Parse(typeof(OrderStatus), telviLorPaymentSettings.NewOrderStatus, true),
                ErrorMessage = telviLorPaymentSettings.ErrorMessage
            };

            // Optional text fields are copied only when non-empty, so an empty stored value leaves
            // the model property at its initial value from ConfigurationModel.
            if (!string.IsNullOrEmpty(telviLorPaymentSettings.TestAPIKey))
            {
                model.TestAPIKey = telviLorPaymentSettings.TestAPIKey;
            }
            if (!string.IsNullOrEmpty(telviLorPaymentSettings.LiveAPIKey))
            {
                model.LiveAPIKey = telviLorPaymentSettings.LiveAPIKey;
            }
            if (!string.IsNullOrEmpty(telviLorPaymentSettings.StyleTelviLorProductCartDescription))
            {
                model.StyleTelviLorProductCartDescription = telviLorPaymentSettings.StyleTelviLorProductCartDescription;
            }
            if (!string.IsNullOrEmpty(telviLorPaymentSettings.ProductionUrl))
            {
                model.ProductionUrl = telviLorPaymentSettings.ProductionUrl;
            }
            if (!string.IsNullOrEmpty(telviLorPaymentSettings.TestUrl))
            {
                model.TestUrl = telviLorPaymentSettings.TestUrl;
            }
            if (!string.IsNullOrEmpty(telviLorPaymentSettings.Title))
            {
                model.Title = telviLorPaymentSettings.Title;
            }
            model.AllCategories = telviLorPaymentSettings.AllCategories;
            // Count() here counts the characters of the string, so this is a non-empty check. A
            // stored "5,12" becomes the array ["5","12"].
            if (telviLorPaymentSettings.SelectedCategories != null && telviLorPaymentSettings.SelectedCategories.Count() > 0)
            {
                model.SelectedCategories = telviLorPaymentSettings.SelectedCategories.Split(',');
            }
            model.AllCountries = telviLorPaymentSettings.AllCountries;
            // Same split for country codes; a null or empty string leaves the model's array
            // untouched.
            if (telviLorPaymentSettings.SelectedCountries != null && telviLorPaymentSettings.SelectedCountries.Count() > 0)
            {
                model.SelectedCountries = telviLorPaymentSettings.SelectedCountries.Split(',');
            }
            model.AllLanguages = telviLorPaymentSettings.AllLanguages;
            if (telviLorPaymentSettings.SelectedLanguages != null && telviLorPaymentSettings.SelectedLanguages.Count() > 0)
            {
                model.SelectedLanguages = telviLorPaymentSettings.SelectedLanguages.Split(',');
            }
            model.AllCurrencies = telviLorPaymentSettings.AllCurrencies;
            if (telviLorPaymentSettings.SelectedCurrencies != null && telviLorPaymentSettings.SelectedCurrencies.Count() > 0)
            {
                model.SelectedCurrencies = telviLorPaymentSettings.SelectedCurrencies.Split(',');
            }
            // Widget zones and amounts are copied as stored, with no empty check.
            model.ProductPageWidgetZones = telviLorPaymentSettings.ProductPageWidgetZones;
            model.CartPageWidgetZones = telviLorPaymentSettings.CartPageWidgetZones;
            model.CheckoutPageWidgetZones = telviLorPaymentSettings.CheckoutPageWidgetZones;
            model.TelviLorMinimumAmount = telviLorPaymentSettings.TelviLorMinimumAmount;
            model.TelviLorMaximumAmount = telviLorPaymentSettings.TelviLorMaximumAmount;
            model.TelviLorNumberOfPayments = telviLorPaymentSettings.TelviLorNumberOfPayments;

            // Display options for the product and cart pages are copied one-to-one from the
            // settings.
            model.ProductPageHideLogo = telviLorPaymentSettings.ProductPageHideLogo;
            model.ProductPageHidePrice = telviLorPaymentSettings.ProductPageHidePrice;
            model.ProductPageSize = telviLorPaymentSettings.ProductPageSize;
            model.ProductPagePriceColor = telviLorPaymentSettings.ProductPagePriceColor;
            model.ProductPageLogoColor = telviLorPaymentSettings.ProductPageLogoColor;
            model.ProductPageLogoSize = telviLorPaymentSettings.ProductPageLogoSize;
            model.ProductPageLogoAlignment = telviLorPaymentSettings.ProductPageLogoAlignment;
            model.ProductPagePriceSelector = telviLorPaymentSettings.ProductPagePriceSelector;
            model.ProductPagePriceBoxSelector = telviLorPaymentSettings.ProductPagePriceBoxSelector;
            model.ProductPageApplyMinOrderValue = telviLorPaymentSettings.ProductPageApplyMinOrderValue;
            model.CartPageHideLogo = telviLorPaymentSettings.CartPageHideLogo;
            model.CartPageHidePrice = telviLorPaymentSettings.CartPageHidePrice;
            model.CartPageSize = telviLorPaymentSettings.CartPageSize;
            model.CartPagePriceColor = telviLorPaymentSettings.CartPagePriceColor;
            model.CartPageLogoColor = telviLorPaymentSettings.CartPageLogoColor;
            model.CartPageLogoSize = telviLorPaymentSettings.CartPageLogoSize;
            model.CartPageLogoAlignment = telviLorPaymentSettings.CartPageLogoAlignment;
            model.CartPagePriceSelector = telviLorPaymentSettings.CartPagePriceSelector;
            model.CartPagePriceBoxSelector = telviLorPaymentSettings.CartPagePriceBoxSelector;
            model.CartPageApplyMinOrderValue = telviLorPaymentSettings.CartPageApplyMinOrderValue;
            // Tells the view which store scope is active, so it knows whether to show the
            // per-store override checkboxes.
            model.ActiveStoreScopeConfiguration = storeScope;

            // Scope 0 means the shared default configuration, where overrides do not apply, so the
            // flags are looked up only for a specific store. Each flag is true when a
            // store-specific value for that property exists.
            if (storeScope > 0)
            {
                model.SortOrder_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.SortOrder, storeScope);
                model.Enable_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.Enable, storeScope);
                model.LiveMode_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.LiveMode, storeScope);
                model.ProductionUrl_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductionUrl, storeScope);
                model.TestUrl_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.TestUrl, storeScope);
                model.Title_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.Title, storeScope);
                model.SiteUrl_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.SiteUrl, storeScope);
                model.NewOrderStatus_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.NewOrderStatus, storeScope);
                model.TestAPIKey_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.TestAPIKey, storeScope);
                model.LiveAPIKey_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.LiveAPIKey, storeScope);
                model.ErrorMessage_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ErrorMessage, storeScope);
                model.AllCategories_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.AllCategories, storeScope);
                model.SelectedCategories_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.SelectedCategories, storeScope);
                model.AllCountries_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.AllCountries, storeScope);
                model.SelectedCountries_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.SelectedCountries, storeScope);
                model.AllLanguages_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.AllLanguages, storeScope);
                model.SelectedLanguages_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.SelectedLanguages, storeScope);
                model.AllCurrencies_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.AllCurrencies, storeScope);
                model.SelectedCurrencies_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.SelectedCurrencies, storeScope);
                // Every property saved in the POST action needs a matching SettingExistsAsync line
                // here, or its override box will always show as unchecked.
                model.StyleTelviLorProductCartDescription_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.StyleTelviLorProductCartDescription, storeScope);
                model.ProductPageWidgetZones_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageWidgetZones, storeScope);
                model.CartPageWidgetZones_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageWidgetZones, storeScope);
                model.CheckoutPageWidgetZones_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CheckoutPageWidgetZones, storeScope);
                model.TelviLorMinimumAmount_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.TelviLorMinimumAmount, storeScope);
                model.TelviLorMaximumAmount_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.TelviLorMaximumAmount, storeScope);
                model.TelviLorNumberOfPayments_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.TelviLorNumberOfPayments, storeScope);
                model.ProductPageHideLogo_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageHideLogo, storeScope);
                model.ProductPageHidePrice_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageHidePrice, storeScope);
                model.ProductPageSize_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageSize, storeScope);
                model.ProductPagePriceColor_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPagePriceColor, storeScope);
                model.ProductPageLogoColor_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageLogoColor, storeScope);
                model.ProductPageLogoSize_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageLogoSize, storeScope);
                model.ProductPageLogoAlignment_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageLogoAlignment, storeScope);
                model.ProductPagePriceSelector_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPagePriceSelector, storeScope);
                model.ProductPagePriceBoxSelector_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPagePriceBoxSelector, storeScope);
                model.ProductPageApplyMinOrderValue_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.ProductPageApplyMinOrderValue, storeScope);
                model.CartPageHideLogo_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageHideLogo, storeScope);
                model.CartPageHidePrice_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageHidePrice, storeScope);
                model.CartPageSize_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageSize, storeScope);
                model.CartPagePriceColor_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPagePriceColor, storeScope);
                model.CartPageLogoColor_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageLogoColor, storeScope);
                model.CartPageLogoSize_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageLogoSize, storeScope);
                model.CartPageLogoAlignment_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageLogoAlignment, storeScope);
                model.CartPagePriceSelector_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPagePriceSelector, storeScope);
                model.CartPagePriceBoxSelector_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPagePriceBoxSelector, storeScope);
                // The last override flag. After this the model holds both the values and the
                // override state for the active store.
                model.CartPageApplyMinOrderValue_OverrideForStore = await _settingService.SettingExistsAsync(telviLorPaymentSettings, x => x.CartPageApplyMinOrderValue, storeScope);
            }

            // Returned to Configure, which adds the select lists before rendering.
            return model;           
        }

        /// <summary>
        /// Builds one item for each member of the enum by reflection. The label is the member's
        /// DescriptionAttribute text when present and its name otherwise. Selected is set by an
        /// exact, case-sensitive comparison of the member name with selectedItem.
        /// </summary>
        private static IEnumerable<SelectListItem> CreateSelectList(Type enumType, string selectedItem)
        {
            // GetField uses the member name, which exists for every value returned by
            // Enum.GetValues, so fi is not null here.
            return (from item in Enum.GetValues(enumType).Cast<object>()
                    let fi = enumType.GetField(item.ToString())
                    let attribute = fi.GetCustomAttributes(typeof(DescriptionAttribute), true).FirstOrDefault()
                    let title = attribute == null ? item.ToString() : ((DescriptionAttribute)attribute).Description
                    select new SelectListItem
                    {
                        // The Value is the enum member name, the same form NewOrderStatus is saved
                        // in and later parsed from with Enum.Parse.
                        Value = item.ToString(),
                        Text = title,
                        Selected = selectedItem == item.ToString()
                    }).ToList();
        }
        #endregion
    }
}

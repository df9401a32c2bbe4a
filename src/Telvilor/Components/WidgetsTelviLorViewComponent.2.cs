/*
 * Renders installment-payment text for the TelviLor payment method in storefront product, cart and
 * checkout widget zones. InvokeAsync maps the zone to one of three page handlers, and visibility
 * is mostly decided by ShowPaymentMethodText. That method checks the plugin configuration, the
 * admin settings for the working language and currency, and whether the page amount lies within
 * the configured limits. GetTotalAmount supplies that amount: the discounted product price, the
 * cart total, or the checkout order total, depending on the location. Grouped products get one
 * sub-model per qualifying associated product, rendered with VariantText.cshtml. Every other shown
 * case uses WidgetText.cshtml with styling chosen per page from the settings.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Tax;
using Nop.Plugin.Payments.TelviLor.Code;
using Nop.Plugin.Payments.TelviLor.Models;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Tax;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Plugin.Payments.TelviLor.Components
{
    [ViewComponent(Name = "WidgetsTelviLor")]
    public class WidgetsTelviLorViewComponent : NopViewComponent
    {
        private readonly CurrencySettings _currencySettings;
        /// <summary>
        /// Injected settings instance from which the amounts, installment count and styling in this
        /// class are read; ShowPaymentMethodText loads a separate copy for the active store scope
        /// instead.
        /// </summary>
        private readonly TelviLorPaymentSettings _telviLorPaymentSettings;
        private readonly ICategoryService _categoryService;
        private readonly ICurrencyService _currencyService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ILogger _logger;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly ITaxService _taxService;
        private readonly IPermissionService _permissionService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly TaxSettings _taxSettings;
        private readonly IWebHelper _webHelper;
        private readonly ILocalizationService _localizationService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IDiscountService _discountService;

        public WidgetsTelviLorViewComponent(CurrencySettings currencySettings,
            TelviLorPaymentSettings telviLorPaymentSettings,
            ICategoryService categoryService,
            ICurrencyService currencyService,
            IGenericAttributeService genericAttributeService,
            ILogger logger,
            IOrderService orderService,
            IProductService productService,
            ISettingService settingService,
            IStoreContext storeContext,
            IWorkContext workContext,
            IPriceFormatter priceFormatter,
            IPaymentPluginManager paymentPluginManager,
            IPermissionService permissionService,
            ITaxService taxService,
            IOrderTotalCalculationService orderTotalCalculationService,
            IPriceCalculationService priceCalculationService,
            IShoppingCartService shoppingCartService,
            TaxSettings taxSettings,
            IWebHelper webHelper,
            ILocalizationService localizationService,
            IHttpContextAccessor httpContextAccessor,
            IDiscountService discountService)
        {
            _currencySettings = currencySettings;
            _telviLorPaymentSettings = telviLorPaymentSettings;
            _categoryService = categoryService;
            _currencyService = currencyService;
            _genericAttributeService = genericAttributeService;
            _logger = logger;
            _orderService = orderService;
            _productService = productService;
            _settingService = settingService;
            _storeContext = storeContext;
            _workContext = workContext;
            _priceFormatter = priceFormatter;
            _paymentPluginManager = paymentPluginManager;
            _permissionService = permissionService;
            _taxService = taxService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _priceCalculationService = priceCalculationService;
            _shoppingCartService = shoppingCartService;
            _taxSettings = taxSettings;
            _webHelper = webHelper;
            _localizationService = localizationService;
            _httpContextAccessor = httpContextAccessor;
            _discountService = discountService;
        }

        /// <summary>
        /// Dispatches on widgetZone by string equality with PublicWidgetZones constants: product
        /// detail, product box, breadcrumb, review and tag zones go to ProductPageText, order
        /// summary zones to CartPageText, and the payment-method and one-page-checkout zones to
        /// CheckoutPageText. additionalData is not read.
        /// </summary>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (widgetZone.Equals(PublicWidgetZones.ProductDetailsOverviewBottom) ||
               widgetZone.Equals(PublicWidgetZones.ProductBoxAddinfoAfter) ||
               widgetZone.Equals(PublicWidgetZones.ProductBoxAddinfoBefore) ||
               widgetZone.Equals(PublicWidgetZones.ProductBoxAddinfoMiddle) ||
               widgetZone.Equals(PublicWidgetZones.ProductBreadcrumbAfter) ||
               widgetZone.Equals(PublicWidgetZones.ProductBreadcrumbBefore) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsAddInfo) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsAfterBreadcrumb) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsAfterPictures) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsBeforeCollateral) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsBeforePictures) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsBottom) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsEssentialBottom) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsEssentialTop) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsInsideOverviewButtonsAfter) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsInsideOverviewButtonsBefore) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsOverviewBottom) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsOverviewTop) ||
               widgetZone.Equals(PublicWidgetZones.ProductDetailsTop) ||
               widgetZone.Equals(PublicWidgetZones.ProductReviewsPageBottom) ||
               widgetZone.Equals(PublicWidgetZones.ProductReviewsPageInsideReview) ||
               widgetZone.Equals(PublicWidgetZones.ProductReviewsPageTop) ||
               widgetZone.Equals(PublicWidgetZones.ProductsByTagBeforeProductList) ||
               widgetZone.Equals(PublicWidgetZones.ProductsByTagBottom) ||
               widgetZone.Equals(PublicWidgetZones.ProductsByTagTop))
            {
                return await ProductPageText();
            }

            if (widgetZone.Equals(PublicWidgetZones.OrderSummaryCartFooter) ||
               widgetZone.Equals(PublicWidgetZones.OrderSummaryContentAfter) ||
               widgetZone.Equals(PublicWidgetZones.OrderSummaryContentBefore) ||
               widgetZone.Equals(PublicWidgetZones.OrderSummaryContentDeals))
            {
                return await CartPageText();
            }

            if (widgetZone.Equals(PublicWidgetZones.CheckoutPaymentMethodTop) || widgetZone.Equals(PublicWidgetZones.OpcContentBefore))
            {
                return await CheckoutPageText();
            }
            // Zones outside the three groups produce empty content rather than a view.
            return Content(string.Empty);
        }

        /// <summary>
        /// This function will get the product page headline to show on Product Detail Page
        /// </summary>       
        /// <returns>IViewComponentResult</returns>
        public async Task<IViewComponentResult> ProductPageText()
        {
            // validate wheather to show headline of Product Page or not
            var showPaymentMethodText = false;

            //get current product from route parameters
            var routeData = Url.ActionContext.RouteData;
            // The product comes only from route values, so zones rendered on a route without
            // productId fall through to the empty result at the end of the method.
            if (routeData.Values["productId"] != null)
            {
                var productId = routeData.Values["productId"].ToString();
                // Convert.ToInt32 parses the route string; an id that matches no product leaves
                // product null, which keeps showPaymentMethodText false.
                var product = await _productService.GetProductByIdAsync(Convert.ToInt32(productId));
                showPaymentMethodText = product != null;
                string numberOfInstallments = null;
                decimal minAmount = 0;
                decimal maxAmount = 0;
                decimal productPrice = 0;

                // Simple products, and a missing product, use the single-widget view. All other
                // product types go through the associated products list below.
                if (product == null || product.ProductType == ProductType.SimpleProduct)
                {
                    if (showPaymentMethodText)
                    {
                        showPaymentMethodText = await ShowPaymentMethodText(Location.ProductPage, product, false);
                    }
                    // A null product reaches here with showPaymentMethodText false, so the view
                    // gets a hidden model that still carries product-page styling.
                    return await GetRetailViewModel(showPaymentMethodText, Location.ProductPage, product);
                }
                // Associated products are fetched for the current store; a product with none ends
                // in empty content.
                var associatedProducts = await _productService.GetAssociatedProductsAsync(product.Id, (await _storeContext.GetCurrentStoreAsync()).Id);
                if (associatedProducts != null && associatedProducts.Count > 0)
                {
                    if (showPaymentMethodText)
                    {
                        // With isGrouped true, ShowPaymentMethodText returns right after the
                        // configuration and admin checks, skipping the amount-range test for the
                        // parent; the range is applied to each child in ShowVariantProductText.
                        showPaymentMethodText = await ShowPaymentMethodText(Location.VariantProduct, product, true);
                    }

                    if (showPaymentMethodText)
                    {
                        // The parent model's MinAmount and MaxAmount come from the locals declared
                        // above, which are still 0 at this point.
                        var model = new RetailVariantViewModel
                        {
                            MinAmount = minAmount,
                            MaxAmount = maxAmount,
                            CurrentPage = Location.VariantProduct.ToString(),
                            SubModels = new List<RetailViewModel>(),
                        };
                        foreach (var associatedProduct in associatedProducts)
                        {
                            // Children whose own price falls outside the settings range are left
                            // out of SubModels.
                            if (await ShowVariantProductText(associatedProduct))
                            {
                                // The child is priced again here for its sub-model, after
                                // ShowVariantProductText priced it for the range check.
                                productPrice = await GetCurrentProductPrice(associatedProduct);
                                // Every child gets the same installment count from the settings.
                                numberOfInstallments = _telviLorPaymentSettings.TelviLorNumberOfPayments;
                                var subModel = GetRetailVariantViewModel(productPrice, Location.VariantProduct, numberOfInstallments, associatedProduct);
                                model.SubModels.Add(subModel);
                            }
                        }

                        // When no child qualifies, the view is skipped and the empty result below
                        // is returned.
                        if (model.SubModels.Count > 0)
                        {
                            return View("~/Plugins/Payments.TelviLor/Views/VariantText.cshtml", model);
                        }
                    }
                }
                return Content(string.Empty);
            }
            return Content(string.Empty);
        }

        /// <summary>
        /// This function will get the headline to show on the Cart Page
        /// </summary>       
        /// <returns>IViewComponentResult</returns>
        public async Task<IViewComponentResult> CartPageText()
        {
            // The route action name gates the text: it is shown only when the order summary is
            // rendered by the "cart" action (compared case-insensitively). On other actions, a
            // hidden model is rendered.
            var actionName = Url.ActionContext.RouteData.Values["action"].ToString();
            var showPaymentMethodText = !string.IsNullOrEmpty(actionName) && actionName.ToLowerInvariant().Equals("cart");
            if (showPaymentMethodText)
            {
                showPaymentMethodText = await ShowPaymentMethodText(Location.CartPage);
            }
            return await GetRetailViewModel(showPaymentMethodText, Location.CartPage);
        }

        /// <summary>
        /// Reports whether the current customer's cart has any discount: true when either the
        /// order-total discount or the subtotal discount is above zero. A customer without cart
        /// items, or with an empty cart in the current store, gets false.
        /// </summary>
        public async Task<bool> CheckDiscountApplied()
        {
            var result = false;
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (customer.HasShoppingCartItems)
            {
                var shoppingCart = (await _shoppingCartService.GetShoppingCartAsync
                    (await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, (await _storeContext.GetCurrentStoreAsync()).Id)).ToList();
                // usePaymentMethodAdditionalFee false keeps the payment fee out of the total whose
                // discount is read.
                var cartDiscount = shoppingCart.Count <= 0 ? 0 : (await _orderTotalCalculationService.GetShoppingCartTotalAsync(shoppingCart, usePaymentMethodAdditionalFee: false)).discountAmount;
                if (cartDiscount > decimal.Zero)
                {
                    result = true;
                }

                //get shopping cart sub total discount
                var subTotalDiscount = shoppingCart.Count <= 0 ? 0 : (await _orderTotalCalculationService.GetShoppingCartSubTotalAsync(shoppingCart, false)).discountAmount;
                if (subTotalDiscount > decimal.Zero)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// This function will get the headline to show on the Checkout Page
        /// </summary>       
        /// <returns>IViewComponentResult</returns>
        public async Task<IViewComponentResult> CheckoutPageText()
        {

            // validate wheather to show headline of Checkout Page or not
            var showPaymentMethodText = await ShowPaymentMethodText(Location.CheckoutPage);
            // No route check applies here, unlike the cart page, so both checkout zones show the
            // text whenever ShowPaymentMethodText allows it.
            return await GetRetailViewModel(showPaymentMethodText, Location.CheckoutPage);
        }

        /// <summary>
        /// Builds the WidgetText model. Amount, language code, installment count and product id are
        /// filled only when text is shown. Styling depends on the page: product and variant pages
        /// share the ProductPage settings, the cart page uses its own, and the checkout page gets
        /// no styling values. GetTotalAmount is called again here for the same page
        /// ShowPaymentMethodText already priced.
        /// </summary>
        private async Task<IViewComponentResult> GetRetailViewModel(bool showPaymentMethodText, Location currentPage, Product product = null)
        {
            var model = new RetailViewModel();
            model.ShowText = showPaymentMethodText;

            if (model.ShowText)
            {
                var totalAmount = await GetTotalAmount(currentPage, showPaymentMethodText, product);
                model.CurrentPage = currentPage.ToString();
                // MinAmount and MaxAmount are the admin settings, not the configuration range that
                // ShowPaymentMethodText tested.
                model.MinAmount = _telviLorPaymentSettings.TelviLorMinimumAmount;
                model.MaxAmount = _telviLorPaymentSettings.TelviLorMaximumAmount;
                // UniqueSeoCode of the working language is passed to the view as its language
                // code.
                model.CurrentLanguage = _workContext.GetWorkingLanguageAsync().Result.UniqueSeoCode;
                model.NumberOfInstallments = _telviLorPaymentSettings.TelviLorNumberOfPayments;
                model.Amount = totalAmount;
                // Cart and checkout pages pass no product, so ProductId is 0 there.
                model.ProductId = product == null ? 0 : product.Id;
            }

            if (currentPage.Equals(Location.ProductPage) || currentPage.Equals(Location.VariantProduct))
            {
                model.LogoAlignment = _telviLorPaymentSettings.ProductPageLogoAlignment;
                // The hide flags reach the view as strings from bool.ToString, that is "True" or
                // "False".
                model.ShowHideLogo = _telviLorPaymentSettings.ProductPageHideLogo.ToString();
                model.HidePrice = _telviLorPaymentSettings.ProductPageHidePrice.ToString();
                model.LogoSize = _telviLorPaymentSettings.ProductPageLogoSize;
                model.Size = _telviLorPaymentSettings.ProductPageSize;
                model.PriceColor = _telviLorPaymentSettings.ProductPagePriceColor;
                model.LogoColor = _telviLorPaymentSettings.ProductPageLogoColor;
                model.PriceSelector = _telviLorPaymentSettings.ProductPagePriceSelector;
                model.PriceBoxSelector = _telviLorPaymentSettings.ProductPagePriceBoxSelector;
            }
            else if (currentPage.Equals(Location.CartPage))
            {
                // Same fields as the product block, read from the cart-page settings.
                model.LogoAlignment = _telviLorPaymentSettings.CartPageLogoAlignment;
                model.ShowHideLogo = _telviLorPaymentSettings.CartPageHideLogo.ToString();
                model.HidePrice = _telviLorPaymentSettings.CartPageHidePrice.ToString();
                model.LogoSize = _telviLorPaymentSettings.CartPageLogoSize;
                model.Size = _telviLorPaymentSettings.CartPageSize;
                model.PriceColor = _telviLorPaymentSettings.CartPagePriceColor;
                model.LogoColor = _telviLorPaymentSettings.CartPageLogoColor;
                model.PriceSelector = _telviLorPaymentSettings.CartPagePriceSelector;
                model.PriceBoxSelector = _telviLorPaymentSettings.CartPagePriceBoxSelector;
            }
            return View("~/Plugins/Payments.TelviLor/Views/WidgetText.cshtml", model);

        }

        /// <summary>
        /// Builds one child entry for VariantText using the product-page styling and the settings
        /// range, with the amount and installment count supplied by the caller; ShowText is not
        /// assigned.
        /// </summary>
        private RetailViewModel GetRetailVariantViewModel(decimal totalAmount, Location currentPage, string numberOfInstallments, Product product = null)
        {
            var model = new RetailViewModel
            {
                LogoAlignment = _telviLorPaymentSettings.ProductPageLogoAlignment,
                ShowHideLogo = _telviLorPaymentSettings.ProductPageHideLogo.ToString(),
                HidePrice = _telviLorPaymentSettings.ProductPageHidePrice.ToString(),
                CurrentPage = currentPage.ToString(),
                MinAmount = _telviLorPaymentSettings.TelviLorMinimumAmount,
                MaxAmount = _telviLorPaymentSettings.TelviLorMaximumAmount,
                CurrentLanguage = _workContext.GetWorkingLanguageAsync().Result.UniqueSeoCode,
                NumberOfInstallments = numberOfInstallments,
                Amount = totalAmount,
                ProductId = product == null ? 0 : product.Id,
                LogoSize = _telviLorPaymentSettings.ProductPageLogoSize,
                Size = _telviLorPaymentSettings.ProductPageSize,
                PriceColor = _telviLorPaymentSettings.ProductPagePriceColor,
                LogoColor = _telviLorPaymentSettings.ProductPageLogoColor,
                PriceSelector = _telviLorPaymentSettings.ProductPagePriceSelector,
                PriceBoxSelector = _telviLorPaymentSettings.ProductPagePriceBoxSelector,
            };
            return model;
        }

        /// <summary>
        /// Decides visibility in a fixed order and returns false at the first failure. The TelviLor
        /// configuration for the location must exist, and the admin settings must allow the working
        /// language and currency. Then the page amount must lie within the configuration's
        /// MinimumAmount and MaximumAmount, both ends inclusive. Grouped products return after the
        /// admin check.
        /// </summary>
        public async Task<bool> ShowPaymentMethodText(Location location, Product product = null, bool isGrouped = false)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            // Settings are loaded for the active store scope here, separately from the injected
            // instance used elsewhere in this class.
            var telviLorPaymentSettings = await _settingService.LoadSettingAsync<TelviLorPaymentSettings>(storeScope);
            // The helper resolves the configuration through the payment plugin manager for this
            // location; a null result hides the text.
            var configuration = await TelviLorHelper.GetTelviLorConfiguration(_paymentPluginManager, location);
            if (configuration == null)
            {
                return false;
            }

            var workingLanguage = await _workContext.GetWorkingLanguageAsync();
            var workingCurrency = await _workContext.GetWorkingCurrencyAsync();
            var showText = TelviLorHelper.ShowPaymentMethodAdminConfig(telviLorPaymentSettings, workingLanguage, workingCurrency, location, null);
            if (!showText)
            {
                return false;
            }

            if (isGrouped)
            {
                return showText;
            }

            // The product argument matters only for product and variant locations; cart and
            // checkout read the cart or order total instead.
            var totalAmount = await GetTotalAmount(location, showText, product);
            if (!showText)
            {
                return false;
            }

            // validate wheather to show headline of Product Page or not
            if (configuration.MaximumAmount != null && configuration.MinimumAmount != null)
            {
                // Bounds are inclusive: with a range of 50 to 1000, an amount of 50 or 1000 shows
                // the text and 49.99 hides it.
                if (totalAmount > configuration.MaximumAmount.Amount || totalAmount < configuration.MinimumAmount.Amount)
                {
                    return false;
                }
            }
            else
            {
                // When either bound is missing from the configuration, the text is hidden rather
                // than shown without limits.
                return false;
            }
            return showText;
        }

        /// <summary>
        /// Filters one associated product by its own discounted price against the admin settings
        /// range, which here excludes both ends. With settings of 50 to 1000, a child priced 50 or
        /// 1000 is dropped while 50.01 is kept. The configuration range used by
        /// ShowPaymentMethodText is not consulted.
        /// </summary>
        private async Task<bool> ShowVariantProductText(Product associatedProduct)
        {
            var showText = true;
            var totalAmount = await GetTotalAmount(Location.VariantProduct, showText, associatedProduct);
            if (!showText)
            {
                return false;
            }

            // validate wheather to show headline of Product Page or not
            if (totalAmount >= _telviLorPaymentSettings.TelviLorMaximumAmount || totalAmount <= _telviLorPaymentSettings.TelviLorMinimumAmount)
            {
                return false;
            }
            if (!showText)
            {
                return false;
            }
            return showText;
        }

        /// <summary>
        /// Picks the amount for a location. Product and variant pages use the rounded discounted
        /// product price, and the cart page uses the rounded cart total. Checkout and action-filter
        /// locations use the helper's checkout order total, and any other location yields 0.
        /// </summary>
        private async Task<decimal> GetTotalAmount(Location location, bool showText, Product product)
        {
            var totalAmount = decimal.Zero;
            switch (location)
            {
                case Location.ProductPage:
                    // GetCurrentProductPrice reads product.Id straight away, so the product cases
                    // need a non-null product.
                    totalAmount = await GetCurrentProductPrice(product);
                    break;
                case Location.VariantProduct:
                    totalAmount = await GetCurrentProductPrice(product);
                    break;
                case Location.CartPage:
                    totalAmount = await GetCurrentCartTotal();
                    break;
                case Location.CheckoutPage:
                case Location.ActionFilter:
                    // ActionFilter shares the checkout path, so it is priced from the whole order
                    // total through the helper.
                    totalAmount = await TelviLorHelper.GetCheckoutOrderTotal(_storeContext, _orderTotalCalculationService, _currencyService, _workContext, _shoppingCartService);
                    break;
                default:
                    break;
            }
            return totalAmount;
        }

        /// <summary>
        /// Mirrors the storefront price pipeline to get a display price in the working currency:
        /// raw prices from the price calculation service go through the tax service and then
        /// currency conversion. Only the regular-price branch assigns PriceWithDiscountValue, the
        /// value returned. When prices are hidden by permission, or the product uses
        /// customer-entered or call-for-price, the return is whatever the model starts with.
        /// </summary>
        private async Task<decimal> GetCurrentProductPrice(Product product)
        {
            var priceModel = new ProductPriceModel
            {
                ProductId = product.Id
            };
            if (await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices))
            {
                priceModel.HidePrices = false;
                if (product.CustomerEntersPrice)
                {
                    //we do not calculate price of "customer enters price" option is enabled
                    priceModel.CustomerEntersPrice = true;
                }
                else if (product.CallForPrice)
                {
                    //call for price
                    priceModel.CallForPrice = true;
                }
                else
                {
                    //prices

                    decimal finalPriceWithoutDiscount;
                    decimal finalPriceWithDiscount;
                    var oldPriceBase = (await _taxService.GetProductPriceAsync(product, product.OldPrice)).price;

                    // The first call passes includeDiscounts false and reads priceWithoutDiscounts;
                    // the second uses the default and reads finalPrice. Each result then goes
                    // through the tax service to become a display price.
                    var productPriceWithoutDiscount = (await _priceCalculationService
                        .GetFinalPriceAsync(product, await _workContext.GetCurrentCustomerAsync(), includeDiscounts: false)).priceWithoutDiscounts;
                    var productPriceWithDiscount = (await _priceCalculationService
                        .GetFinalPriceAsync(product, await _workContext.GetCurrentCustomerAsync())).finalPrice;
                    var finalPriceWithoutDiscountBase = (await _taxService.GetProductPriceAsync(product, productPriceWithoutDiscount)).price;
                    var finalPriceWithDiscountBase = (await _taxService.GetProductPriceAsync(product, productPriceWithDiscount)).price;
                    var oldPrice = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(oldPriceBase, await _workContext.GetWorkingCurrencyAsync());
                    finalPriceWithoutDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithoutDiscountBase, await _workContext.GetWorkingCurrencyAsync());
                    finalPriceWithDiscount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPriceWithDiscountBase, await _workContext.GetWorkingCurrencyAsync());
                    // The old price is formatted only when it is positive and differs from the
                    // undiscounted price.
                    if (finalPriceWithoutDiscountBase != oldPriceBase && oldPriceBase > decimal.Zero)
                    {
                        priceModel.OldPrice = await _priceFormatter.FormatPriceAsync(oldPrice);
                    }

                    priceModel.Price = await _priceFormatter.FormatPriceAsync(finalPriceWithoutDiscount);

                    // A separate discounted string is formatted only when discounts changed the
                    // base price.
                    if (finalPriceWithoutDiscountBase != finalPriceWithDiscountBase)
                    {
                        priceModel.PriceWithDiscount = await _priceFormatter.FormatPriceAsync(finalPriceWithDiscount);
                    }

                    priceModel.PriceValue = finalPriceWithoutDiscount;
                    priceModel.PriceWithDiscountValue = finalPriceWithDiscount;
                }
            }
            else
            {
                //hide prices
                priceModel.HidePrices = true;
                priceModel.OldPrice = null;
                priceModel.Price = null;
            }

            // Math.Round on a decimal rounds midpoints to even: 12.345 becomes 12.34 and 19.995
            // becomes 20.00.
            return Math.Round(priceModel.PriceWithDiscountValue, 2);
        }

        /// <summary>
        /// Returns the cart total in the working currency, or 0 when the customer has no items in
        /// the current store's cart.
        /// </summary>
        private async Task<decimal> GetCurrentCartTotal()
        {
            var cartTotal = decimal.Zero;
            var customer = await _workContext.GetCurrentCustomerAsync();

            var store = await _storeContext.GetCurrentStoreAsync();

            // HasShoppingCartItems is checked on the customer before the cart itself is loaded.
            if (customer.HasShoppingCartItems)
            {
                var shoppingCart = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, store.Id);
                if (shoppingCart.Count > 0)
                {
                    //get shopping cart item total
                    var shoppingCartTotal = (await _orderTotalCalculationService.GetShoppingCartTotalAsync(shoppingCart, usePaymentMethodAdditionalFee: false)).shoppingCartTotal;
                    // A null total becomes 0 through GetValueOrDefault; the base amount is rounded
                    // before conversion, and the converted amount is rounded again on return.
                    var cartTotalBase = Math.Round(shoppingCartTotal.GetValueOrDefault(), 2);
                    cartTotal = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(cartTotalBase, await _workContext.GetWorkingCurrencyAsync());
                }
            }
            return Math.Round(cartTotal, 2);
        }
    }
}

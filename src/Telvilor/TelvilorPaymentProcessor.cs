/*
 * Connects nopCommerce checkout to the provider's pay-in-3 and pay-in-4 instalment products, both
 * as a redirection payment method and as a widget. GetPaymentInfoAsync saves the product the
 * customer picked, keyed by customer and store, and ProcessPaymentAsync only leaves the new order
 * Pending. PostProcessPaymentAsync reads that choice, builds the provider order through
 * CreateOrderRequest and the category helpers, stores the returned token in
 * AuthorizationTransactionId, saves the product on the order and then redirects to the provider's
 * checkout URL. Capture, void and refund later read that order attribute and token back to address
 * the same payment. Install and uninstall write or delete the settings and locale resources, and
 * add or remove the widget from the active list.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Plugin.Payments.Telvilor.Api;
using Nop.Plugin.Payments.Telvilor.Api.Models;
using Nop.Plugin.Payments.Telvilor.Api.Models.Requests;
using Nop.Plugin.Payments.Telvilor.Code;
using Nop.Plugin.Payments.Telvilor.Components;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Plugin.Payments.Telvilor;

public class TelvilorPaymentProcessor : BasePlugin, IWidgetPlugin, IPaymentMethod
{
    /// <summary>
    /// Shared by most members: TransactMode decides SupportCapture and SupportVoid, Hook decides
    /// the widget zone, and the whole object is passed to every TelvilorHttpClient this class
    /// creates.
    /// </summary>
    private readonly TelvilorPaymentSettings _telvilorPaymentSettings;
    private readonly IAddressService _addressService;
    private readonly ICustomerService _customerService;
    private readonly ICountryService _countryService;
    private readonly ICategoryService _categoryService;
    private readonly ISettingService _settingService;
    private readonly ICurrencyService _currencyService;
    private readonly IWebHelper _webHelper;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly IWorkContext _workContext;
    private readonly IOrderService _orderService;
    private readonly ILogger _logger;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILocalizationService _localizationService;
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly INotificationService _notificationService;
    private readonly INopUrlHelper _nopUrlHelper;
    private readonly WidgetSettings _widgetSettings;

    /// <summary>
    /// Only stores the injected services. No API client is built here, because each payment call
    /// creates its own TelvilorHttpClient for the product that call needs.
    /// </summary>
    public TelvilorPaymentProcessor(
        TelvilorPaymentSettings telvilorPaymentSettings,
        IAddressService addressService,
        ICustomerService customerService,
        ICountryService countryService,
        IProductService productService,
        ILocalizationService localizationService,
        ISettingService settingService,
        ICurrencyService currencyService,
        IWebHelper webHelper,
        IOrderTotalCalculationService orderTotalCalculationService,
        IWorkContext workContext,
        IOrderService orderService,
        ILogger logger,
        IHttpContextAccessor httpContextAccessor,
        ICategoryService categoryService,
        IStoreContext storeContext,
        IGenericAttributeService genericAttributeService,
        INotificationService notificationService,
        INopUrlHelper nopUrlHelper,
        WidgetSettings widgetSettings)
    {
        _telvilorPaymentSettings = telvilorPaymentSettings;
        _addressService = addressService;
        _customerService = customerService;
        _countryService = countryService;
        _settingService = settingService;
        _currencyService = currencyService;
        _webHelper = webHelper;
        _orderTotalCalculationService = orderTotalCalculationService;
        _httpContextAccessor = httpContextAccessor;
        _workContext = workContext;
        _orderService = orderService;
        _logger = logger;
        _localizationService = localizationService;
        _categoryService = categoryService;
        _productService = productService;
        _storeContext = storeContext;
        _genericAttributeService = genericAttributeService;
        _notificationService = notificationService;
        _nopUrlHelper = nopUrlHelper;
        _widgetSettings = widgetSettings;
    }
    /// <summary>
    /// Builds the provider order from the saved order. Amounts are converted from the primary store
    /// currency into the order's customer currency and rounded to two decimals, and every Currency
    /// field takes that currency's code.
    /// </summary>
    private async Task<CreateOrderRequest> CreateOrderRequest(Product telvilorProduct, PostProcessPaymentRequest postProcessPaymentRequest)
    {
        // The billing address may be null. The fields below read it through ?. so a missing
        // address gives null values rather than an exception, and the consumer email then falls
        // back to the customer record.
        var billingAddress = await _addressService.GetAddressByIdAsync(postProcessPaymentRequest.Order.BillingAddressId);
        // Every Currency field in the request takes this code, so the provider receives amounts in
        // the currency the customer ordered in, not in the store's primary currency.
        var currencyCode = postProcessPaymentRequest.Order.CustomerCurrencyCode;
        var customer = await _customerService.GetCustomerByIdAsync(postProcessPaymentRequest.Order.CustomerId);
        // Math.Round uses banker's rounding by default, so a converted 10.125 becomes 10.12 and
        // 10.135 becomes 10.14. The en-US culture keeps a period as the decimal separator whatever
        // culture the server runs in.
        var orderTotal = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(postProcessPaymentRequest.Order.OrderTotal,
            await _currencyService.GetCurrencyByCodeAsync(postProcessPaymentRequest.Order.CustomerCurrencyCode)), 2)
            .ToString(CultureInfo.CreateSpecificCulture("en-US"));

        // One ItemModel per order item. Each product is loaded on its own, and the category text
        // for each item is built by walking the category tree twice, once for Category and once
        // for Subcategory.
        var orderItemsList = new List<ItemModel>();
        var orderItems = await _orderService.GetOrderItemsAsync(postProcessPaymentRequest.Order.Id);

        foreach (var item in orderItems)
        {
            var product = await _productService.GetProductByIdAsync(item.ProductId);

            // Empty SKU, GTIN and part-number values become null rather than empty strings, and
            // Brand takes ManufacturerPartNumber. The unit price excludes tax, because tax is sent
            // once as TaxAmount. The "0.00" format always gives two decimals: 12.5 becomes
            // "12.50".
            orderItemsList.Add(new ItemModel()
            {
                Name = product.Name,
                Quantity = item.Quantity,
                Sku = string.IsNullOrEmpty(product.Sku) ? null : product.Sku,
                Gtin = string.IsNullOrEmpty(product.Gtin) ? null : product.Gtin,
                Brand = string.IsNullOrEmpty(product.ManufacturerPartNumber) ? null : product.ManufacturerPartNumber,
                Category = await GetListCategories(item.ProductId),
                Subcategory = await GetSubCategories(item.ProductId),
                Price = new AmountModel()
                {
                    Amount = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(item.UnitPriceExclTax,
                            await _currencyService.GetCurrencyByCodeAsync(postProcessPaymentRequest.Order.CustomerCurrencyCode)), 2)
                        .ToString("0.00", CultureInfo.InvariantCulture),
                    Currency = currencyCode
                }
            });
        }

        // Starts as an empty list. An OrderDiscount of zero or less sends no discount entry. A
        // positive discount is sent as a single entry with a fixed display name, converted and
        // rounded like the total.
        var discounts = new List<DiscountModel>();
        if (postProcessPaymentRequest.Order.OrderDiscount > 0)
        {
            discounts = new List<DiscountModel>
            {
                new()
                {
                    Amount = new AmountModel()
                    {
                        Amount = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(
                            postProcessPaymentRequest.Order.OrderDiscount,
                            await _currencyService.GetCurrencyByCodeAsync(postProcessPaymentRequest.Order.CustomerCurrencyCode)), 2)
                            .ToString(CultureInfo.CreateSpecificCulture("en-US")),
                        Currency = currencyCode
                    },
                    DisplayName = "No name"
                }
            };
        }

        // A null name part becomes empty in string.Concat: FirstName "Ana" with LastName null
        // gives "Ana ", and Suburb joins Address2 and City the same way. Both return URLs carry
        // the product as a route value and use the current request's protocol. MerchantReference
        // is the order id, which is the same value later sent with capture, void and refund
        // requests. Any product other than PayIn3 or PayIn4 throws, and the catch in
        // PostProcessPaymentAsync then logs it.
        var orderDetails = new CreateOrderRequest
        {
            TotalAmount = new AmountModel
            {
                Amount = orderTotal,
                Currency = currencyCode
            },
            Consumer = new ConsumerModel
            {
                Email = billingAddress?.Email ?? customer.Email,
                GivenNames = !string.IsNullOrEmpty(billingAddress?.FirstName) ? billingAddress.FirstName : null,
                Surname = !string.IsNullOrEmpty(billingAddress?.LastName) ? billingAddress.LastName : null,
                PhoneNumber = billingAddress?.PhoneNumber
            },
            Billing = new AddressModel
            {
                CountryCode = (await _countryService.GetCountryByAddressAsync(billingAddress))?.TwoLetterIsoCode,
                Line1 = billingAddress?.Address1,
                Name = string.Concat(billingAddress?.FirstName, " ", billingAddress?.LastName),
                PhoneNumber = billingAddress?.PhoneNumber,
                Postcode = billingAddress?.ZipPostalCode,
                Suburb = string.Concat(billingAddress?.Address2, " ", billingAddress?.City),
            },
            Discounts = discounts,
            Items = orderItemsList,
            Merchant = new RedirectUrlsModel
            {
                RedirectConfirmUrl = _nopUrlHelper.RouteUrl(TelvilorDefaults.Route.HANDLER,
                    new { product = telvilorProduct },
                    _webHelper.GetCurrentRequestProtocol()),
                RedirectCancelUrl = _nopUrlHelper.RouteUrl(TelvilorDefaults.Route.CANCEL_ORDER,
                    new { product = telvilorProduct },
                    _webHelper.GetCurrentRequestProtocol())
            },
            MerchantReference = postProcessPaymentRequest.Order.Id.ToString(),
            ShippingAmount = new AmountModel
            {
                Currency = currencyCode,
                Amount = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(postProcessPaymentRequest.Order.OrderShippingExclTax,
                    await _currencyService.GetCurrencyByCodeAsync(postProcessPaymentRequest.Order.CustomerCurrencyCode)), 2).ToString(CultureInfo.CreateSpecificCulture("en-US")),
            },
            TaxAmount = new AmountModel
            {
                Currency = currencyCode,
                Amount = Math.Round(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(postProcessPaymentRequest.Order.OrderTax,
                    await _currencyService.GetCurrencyByCodeAsync(postProcessPaymentRequest.Order.CustomerCurrencyCode)), 2).ToString(CultureInfo.CreateSpecificCulture("en-US")),
            },
            PluginDetails = new PluginDetailsModel
            {
                PluginVersion = PluginDescriptor.Version,
                PlatformVersion = "4.90.4",
                Platform = "NopCommerce"
            },
            Product = telvilorProduct switch
            {
                Product.PayIn3 => "pay-in-3",
                Product.PayIn4 => "pay-in-4",
                _ => throw new ArgumentOutOfRangeException(nameof(telvilorProduct), telvilorProduct, "Invalid product type specified.")
            }
        };

        // A pickup order sends the pickup point as its shipping address, and any other order sends
        // its shipping address. A null id becomes 0 through GetValueOrDefault, and when no address
        // is found, Shipping is left unset on the request.
        var shippingAddress = await _addressService.GetAddressByIdAsync(
            (postProcessPaymentRequest.Order.PickupInStore ? postProcessPaymentRequest.Order.PickupAddressId : postProcessPaymentRequest.Order.ShippingAddressId)
            .GetValueOrDefault());

        if (shippingAddress != null)
        {
            orderDetails.Shipping = new AddressModel
            {
                CountryCode = (await _countryService.GetCountryByAddressAsync(shippingAddress))?.TwoLetterIsoCode,
                Line1 = shippingAddress?.Address1,
                Name = string.Concat(shippingAddress?.FirstName, " ", shippingAddress?.LastName),
                PhoneNumber = shippingAddress?.PhoneNumber,
                Postcode = shippingAddress?.ZipPostalCode,
                Suburb = string.Concat(shippingAddress.Address2, " ", shippingAddress.City)
            };
        }

        return orderDetails;
    }
    /// <summary>
    /// Collects the category and then each parent through ParentCategoryId until a lookup returns
    /// null, then reverses the list so the root comes first. For Smartphones under Phones under
    /// Electronics, it collects [Smartphones, Phones, Electronics] and returns [Electronics,
    /// Phones, Smartphones]. An id that is not found gives an empty list.
    /// </summary>
    private async Task<List<Category>> GetCategoriesFromParent(int categoryId)
    {
        var categories = new List<Category>();
        var category = await _categoryService.GetCategoryByIdAsync(categoryId);

        while (category is not null)
        {
            categories.Add(category);
            category = await _categoryService.GetCategoryByIdAsync(category.ParentCategoryId);
        }

        categories.Reverse();
        return categories;
    }

    /// <summary>
    /// Joins the root-first path: the example above gives "Electronics &gt;&gt;&gt; Phones
    /// &gt;&gt;&gt; Smartphones". An empty path gives an empty string.
    /// </summary>
    private async Task<string> GetLongCategoryName(int categoryId)
    {
        var categoriesFromParent = await GetCategoriesFromParent(categoryId);
        return string.Join(" >>> ", categoriesFromParent.Select(x => x.Name));
    }

    /// <summary>
    /// Builds one full path for each category mapping of the product and joins the paths with a
    /// comma and a space. A product in Phones and in a root category Sale gives "Electronics
    /// &gt;&gt;&gt; Phones, Sale". A product with no categories gives an empty string.
    /// </summary>
    private async Task<string> GetListCategories(int productId)
    {
        var categories = new List<string>();
        var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId);

        if (productCategories == null || !productCategories.Any())
        {
            return string.Empty;
        }

        foreach (var productCategory in productCategories)
        {
            categories.Add(await GetLongCategoryName(productCategory.CategoryId));
        }

        return string.Join(", ", categories);
    }

    /// <summary>
    /// Builds the same paths as GetListCategories but keeps each one as its own list entry. A
    /// product with no categories gives an empty list.
    /// </summary>
    private async Task<List<string>> GetSubCategories(int productId)
    {
        var childCategories = new List<string>();
        var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId);

        if (productCategories == null || !productCategories.Any())
        {
            return [];
        }

        foreach (var productCategory in productCategories)
        {
            childCategories.Add(await GetLongCategoryName(productCategory.CategoryId));
        }

        return childCategories;
    }
    /// <summary>
    /// Process a payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>Process payment result</returns>
    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // No money moves at this step. The order is placed as Pending, and the provider order is
        // only created after the redirect step in PostProcessPaymentAsync.
        return Task.FromResult(new ProcessPaymentResult
        {
            NewPaymentStatus = PaymentStatus.Pending
        });
    }

    /// <summary>
    /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
    /// </summary>
    /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {
        // The customer and the store id are the key under which GetPaymentInfoAsync saved the
        // product selection.
        var customer = await _customerService.GetCustomerByIdAsync(postProcessPaymentRequest.Order.CustomerId);
        var storeId = postProcessPaymentRequest.Order.StoreId;
        // A re-post keeps the product saved on the order. Otherwise it reads the product chosen in
        // GetPaymentInfoAsync for this store, and falls back to pay-in-3 when nothing was saved.
        var product = await _genericAttributeService.GetAttributeAsync<Product>(postProcessPaymentRequest.Order, TelvilorDefaults.ORDER_PRODUCT_ATTRIBUTE, 0,
            await _genericAttributeService.GetAttributeAsync<Product>(customer, TelvilorDefaults.PRODUCT_SELECTED_ATTRIBUTE_NAME, storeId, Product.PayIn3));

        // A failure anywhere in this block is caught below: building the request, an unknown
        // product, or the API call itself. In that case the order gets no token and no redirect
        // happens.
        try
        {
            // A fresh client is built for the chosen product with the shared settings and logger,
            // so later calls for this order must use the same product to reach the same payment.
            var apiClient = new TelvilorHttpClient(product, _telvilorPaymentSettings, _logger);
            var orderRequest = await CreateOrderRequest(product, postProcessPaymentRequest);
            var orderResponse = await apiClient.CreateOrderAsync(orderRequest);

            // The token is the handle for this payment. CaptureAsync and VoidAsync send it back,
            // and RefundAsync uses it both to query the status and to refund, so it must be saved
            // with the order.
            postProcessPaymentRequest.Order.AuthorizationTransactionId = orderResponse.Token;
            await _orderService.UpdateOrderAsync(postProcessPaymentRequest.Order);

            //Save the order product for generic attribute.
            await _genericAttributeService.SaveAttributeAsync(postProcessPaymentRequest.Order, TelvilorDefaults.ORDER_PRODUCT_ATTRIBUTE, product);
            // Saving null replaces the customer's per-store selection so it is not reused for a
            // later order. From now on, the order attribute saved just above carries the product.
            await _genericAttributeService.SaveAttributeAsync<bool?>(customer, TelvilorDefaults.PRODUCT_SELECTED_ATTRIBUTE_NAME, default, storeId);

            //Redirect to the payment page
            _httpContextAccessor?.HttpContext?.Response.Redirect(orderResponse.CheckoutUrl);
        }
        catch (Exception exc)
        {
            // The customer stays on the current page with an error notice. The order stays Pending
            // without a token, and once CanRePostProcessPaymentAsync allows it, the payment can be
            // started again from the order.
            await _logger.ErrorAsync("Telvilor Error Impossible to create order.", exc);
            _notificationService.ErrorNotification("There where some problem with creating the order. Retry later in the order page.");
        }
    }

    /// <summary>
    /// Returns a value indicating whether payment method should be hidden during checkout
    /// </summary>
    /// <param name="cartItems">Shopping cart</param>
    /// <returns>true - hide; false - display.</returns>
    public async Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cartItems)
    {
        // The method is shown when at least one of the two products may be shown. It is hidden
        // only when both checks return false.
        var resultPayIn3 = await TelvilorHelper.CouldBeShownPaymentMethodInCartAsync(Product.PayIn3);
        var resultPayIn4 = await TelvilorHelper.CouldBeShownPaymentMethodInCartAsync(Product.PayIn4);

        return !(resultPayIn3 || resultPayIn4);
    }

    /// <summary>
    /// Gets additional handling fee
    /// </summary>
    /// <param name="cart">Shopping cart</param>
    /// <returns>Additional handling fee</returns>
    public async Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        // Passes a fee of zero as a fixed amount rather than a percentage, so this method adds no
        // handling fee of its own.
        return await _orderTotalCalculationService.CalculatePaymentAdditionalFeeAsync(cart,
            decimal.Zero, false);
    }

    /// <summary>
    /// Captures payment
    /// </summary>
    /// <param name="capturePaymentRequest">Capture payment request</param>
    /// <returns>Capture payment result</returns>
    public async Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        // The result starts with no errors and no new status, so an early return leaves the
        // order's payment status unchanged.
        var result = new CapturePaymentResult();

        try
        {
            // Capture only runs from Authorized. Any other status returns an error without calling
            // the provider. SupportCapture offers capture only when TransactMode is Authorize.
            if (capturePaymentRequest.Order.PaymentStatus != PaymentStatus.Authorized)
            {
                result.AddError("Order is not in Authorized status.");
                return result;
            }

            // Reads the product saved on the order by PostProcessPaymentAsync, with store id 0 as
            // used when it was saved. PayIn3 is the default when the attribute is missing.
            var orderProduct = await _genericAttributeService.GetAttributeAsync<Product>(capturePaymentRequest.Order, TelvilorDefaults.ORDER_PRODUCT_ATTRIBUTE, 0, Product.PayIn3);
            var client = new TelvilorHttpClient(orderProduct, _telvilorPaymentSettings, _logger);

            var captureRequest = new CaptureRequest
            {
                Token = capturePaymentRequest.Order.AuthorizationTransactionId,
                MerchantReference = capturePaymentRequest.Order.Id.ToString()
            };

            var captureResponse = await client.CapturePaymentAsync(captureRequest);
            // Records the provider's capture token and status text on the result, and marks the
            // order Paid.
            result.CaptureTransactionId = captureResponse.Token;
            result.CaptureTransactionResult = captureResponse.Status;
            result.NewPaymentStatus = PaymentStatus.Paid;
        }
        catch (NopException e)
        {
            // Only NopException is turned into an error message here. Other exception types leave
            // this method.
            result.Errors.Add(e.Message);
        }

        return result;
    }

    /// <summary>
    /// Refunds a payment
    /// </summary>
    /// <param name="refundPaymentRequest">Request</param>
    public async Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        // Uses the same product lookup as capture and void, so the refund goes through a client
        // for the product the order was placed with.
        var orderProduct = await _genericAttributeService.GetAttributeAsync<Product>(refundPaymentRequest.Order, TelvilorDefaults.ORDER_PRODUCT_ATTRIBUTE, 0, Product.PayIn3);

        var refundedPaymentResult = new RefundPaymentResult();

        try
        {
            var client = new TelvilorHttpClient(orderProduct, _telvilorPaymentSettings, _logger);

            //First verify that the order is in a refundable state
            var paymentStatus = await client.GetStatusAsync(refundPaymentRequest.Order.AuthorizationTransactionId);
            // The provider must report exactly "charged" or "partially_refunded", compared
            // case-sensitively. For example, a status of "authorized" is rejected with the
            // localized invalid-status message.
            if (!paymentStatus.Status.Equals("charged") && !paymentStatus.Status.Equals("partially_refunded"))
            {
                refundedPaymentResult.AddError(await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.RefundPayment.InvalidStatus"));
                return refundedPaymentResult;
            }

            // Rejects a requested refund of zero or less, and also a payment whose provider total
            // parses to zero or less.
            if (refundPaymentRequest.AmountToRefund <= 0 || decimal.Parse(paymentStatus.TotalAmount.Amount) <= 0)
            {
                refundedPaymentResult.AddError(await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.RefundPayment.InvalidAmount"));
                return refundedPaymentResult;
            }

            //Convert the amount to refund if the currency is different
            var refundAmount = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(refundPaymentRequest.AmountToRefund,
                await _currencyService.GetCurrencyByCodeAsync(paymentStatus.TotalAmount.Currency));

            // The refund amount is converted from the primary store currency into the currency the
            // provider holds the payment in, then rounded to two decimals. For example, 20 in the
            // primary currency at a rate of 1.1 is sent as 22 in the payment's currency code.
            var refundPayment = new RefundRequest
            {
                MerchantReference = refundPaymentRequest.Order.Id.ToString(),
                RefundAmount = new AmountModel
                {
                    Amount = Math.Round(refundAmount, 2).ToString(CultureInfo.CreateSpecificCulture("en-US")),
                    Currency = paymentStatus.TotalAmount.Currency
                }
            };
            // The inner try gives the refund call its own log message, separate from failures in
            // the status lookup. Both paths return the exception text as the error.
            try
            {
                await client.RefundPaymentAsync(refundPaymentRequest.Order.AuthorizationTransactionId, refundPayment);
                // The status follows the request flag: a partial refund gives PartiallyRefunded,
                // and a full refund gives Refunded.
                refundedPaymentResult.NewPaymentStatus =
                    refundPaymentRequest.IsPartialRefund ? PaymentStatus.PartiallyRefunded : PaymentStatus.Refunded;

                return refundedPaymentResult;
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync("Telvilor Error: /v2/payments/{tokenId}/refund call Failed", exc);
                refundedPaymentResult.AddError(exc.Message);

                return refundedPaymentResult;
            }
        }
        catch (Exception exc)
        {
            // Catches failures before the refund call: the status lookup, parsing the provider
            // total, currency lookup and conversion, and building the client.
            await _logger.ErrorAsync("Telvilor Error: /v2/payments/{tokenId} call Failed", exc);
            refundedPaymentResult.AddError(exc.Message);

            return refundedPaymentResult;
        }
    }

    /// <summary>
    /// Voids a payment
    /// </summary>
    /// <param name="voidPaymentRequest">Request</param>
    public async Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        // Follows the same pattern as CaptureAsync. It needs Authorized status, uses the product
        // saved on the order and the stored token, and only catches NopException.
        var result = new VoidPaymentResult();

        try
        {
            if (voidPaymentRequest.Order.PaymentStatus != PaymentStatus.Authorized)
            {
                result.AddError("Order is not in Authorized status.");
                return result;
            }

            var orderProduct = await _genericAttributeService.GetAttributeAsync<Product>(voidPaymentRequest.Order, TelvilorDefaults.ORDER_PRODUCT_ATTRIBUTE, 0, Product.PayIn3);
            var client = new TelvilorHttpClient(orderProduct, _telvilorPaymentSettings, _logger);

            var voidRequest = new VoidRequest
            {
                Token = voidPaymentRequest.Order.AuthorizationTransactionId,
                MerchantReference = voidPaymentRequest.Order.Id.ToString()
            };

            await client.VoidPaymentAsync(voidRequest);
            // Voided is set only after the provider call returns without throwing.
            result.NewPaymentStatus = PaymentStatus.Voided;
        }
        catch (NopException e)
        {
            result.Errors.Add(e.Message);
        }

        return result;
    }

    /// <summary>
    /// Process recurring payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>Process payment result</returns>
    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Recurring payments are refused with an error, which matches RecurringPaymentType being
        // NotSupported.
        var result = new ProcessPaymentResult { Errors = new[] { "Recurring payment not supported" } };
        return Task.FromResult(result);
    }

    /// <summary>
    /// Cancels a recurring payment
    /// </summary>
    /// <param name="cancelPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
    {
        // The same refusal applies to cancelling a recurring payment.
        var result = new CancelRecurringPaymentResult { Errors = new[] { "Recurring payment not supported" } };
        return Task.FromResult(result);
    }

    /// <summary>
    /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>Result</returns>
    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        // Allows a repost only once the order is at least five seconds old: an order created 3
        // seconds ago gives false, and one created 6 seconds ago gives true.
        ArgumentNullException.ThrowIfNull(order);
        return Task.FromResult((DateTime.UtcNow - order.CreatedOnUtc).TotalSeconds >= 5);
    }

    /// <summary>
    /// Validate payment form
    /// </summary>
    /// <param name="form">The parsed form values</param>
    /// <returns>List of validating errors</returns>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        // No form fields are checked here, so validation always passes with an empty error list.
        return Task.FromResult<IList<string>>(new List<string>());
    }

    /// <summary>
    /// Get payment information
    /// </summary>
    /// <param name="form">The parsed form values</param>
    /// <returns>Payment info holder</returns>
    public async Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        // A null form throws at once, before any customer or store lookup.
        ArgumentNullException.ThrowIfNull(form);

        var customer = await _workContext.GetCurrentCustomerAsync();
        var store = await _storeContext.GetCurrentStoreAsync();

        // The form must carry a "Product" field whose value names a Product member, such as
        // "PayIn4". Enum.Parse throws for an empty or unknown value.
        form.TryGetValue("Product", out var productString);

        var product = Enum.Parse<Product>(productString);

        // Saved per store for the current customer. PostProcessPaymentAsync reads this value after
        // the order is placed.
        await _genericAttributeService.SaveAttributeAsync(customer, TelvilorDefaults.PRODUCT_SELECTED_ATTRIBUTE_NAME, product, store.Id);

        // The value comes from the localized resource for the chosen product, and any other
        // product throws.
        var paymentRequest = new ProcessPaymentRequest
        {
            PaymentMethodSystemName = product switch
            {
                Product.PayIn3 => await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayIn3"),
                Product.PayIn4 => await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayIn4"),
                _ => throw new ArgumentOutOfRangeException(nameof(product), product, "Invalid product type specified.")
            }
        };
        return paymentRequest;
    }

    /// <summary>
    /// Gets a type of a view component for displaying plugin in public store
    /// ("payment info" checkout step)
    /// </summary>
    /// <returns>View component type</returns>
    public Type GetPublicViewComponent()
    {
        // The view component that renders this method's payment info step at checkout.
        return typeof(PaymentInfoViewComponent);
    }

    public async Task<string> GetPaymentMethodDescriptionAsync()
    {
        // Both products are checked here in the same way that HidePaymentMethodAsync checks them.
        var payIn4Enabled = await TelvilorHelper.CouldBeShownPaymentMethodInCartAsync(Product.PayIn4);
        var payIn3Enabled = await TelvilorHelper.CouldBeShownPaymentMethodInCartAsync(Product.PayIn3);

        // Only PayIn3 available gives the PayIn3 text, and only PayIn4 available gives the PayIn4
        // text. When both or neither are available, the combined description is used.
        if (!payIn4Enabled && payIn3Enabled)
        {
            return await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayIn3CheckoutDescription");
        }
        else if (payIn4Enabled && !payIn3Enabled)
        {
            return await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayIn4CheckoutDescription");
        }
        return await _localizationService.GetResourceAsync("Plugins.Payments.Telvilor.Fields.PayInBothCheckoutDescription");
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // Returns the same component for every zone, including the configured Hook zone.
        return typeof(WidgetsTelvilorViewComponent);
    }
    public override string GetConfigurationPageUrl()
    {
        // Built from the store location plus the admin configuration route of this plugin.
        return _webHelper.GetStoreLocation() + "Admin/PaymentTelvilor/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // Registers exactly one zone: the configured Hook, or the head HTML tag zone when Hook is
        // null.
        return Task.FromResult<IList<string>>(new List<string>
        {
            _telvilorPaymentSettings.Hook ?? PublicWidgetZones.HeadHtmlTag
        });
    }

    public override async Task InstallAsync()
    {
        // Default values: both products start disabled and not in live mode, and the live key
        // starts empty. The amount ranges do not overlap: 5–899 for PayIn3 and 900–1500 for
        // PayIn4. PayIn3 orders default to Pending and PayIn4 orders to Processing, and the two
        // products share the same widget selectors and styles.
        var telvilorSettings = new TelvilorPaymentSettings
        {
            TransactMode = TransactMode.AuthorizeAndCapture,
            ProductionUrl = "https://api.telvilor.com",
            TestUrl = "https://integration.api.telvilor.com",
            TestApiKey = "YOUR_TEST_API_KEY",
            LiveApiKey = "",
            CustomCss = "",
            LoadJavascript = true,
            ExtraMerchantData = true,
            Hook = PublicWidgetZones.HeadHtmlTag,
            MerchantToken = "YOUR_MERCHANT_TOKEN",

            PayIn3Enable = false,
            PayIn3Max = 899,
            PayIn3Min = 5,
            PayIn3LiveMode = false,
            PayIn3OrderStatus = OrderStatus.Pending,
            PayIn3ProductPageStyle = string.Empty,
            PayIn3ProductPagePosition = "#product-details-form .product-essential .overview .prices",
            PayIn3ProductPageCurrencyDisplay = WidgetCurrencyDisplay.Symbol,
            PayIn3ProductPageCurrencyPosition = WidgetCurrencyPosition.Before,
            PayIn3ProductPageAmountSelectors = "\"#price-container .special-price > span\", \".prices .product-price > span\"",
            PayIn3ProductPageHideWidget = false,
            PayIn3ProductPageAfterWidgetText = "",
            PayIn3ProductPageHideInstallmentAmount = false,
            PayIn3CartPageStyle = "margin-left: 30px; margin-bottom: 20px;",
            PayIn3CartPagePosition = ".cart-footer .totals .total-info",
            PayIn3CartPageCurrencyDisplay = WidgetCurrencyDisplay.Symbol,
            PayIn3CartPageCurrencyPosition = WidgetCurrencyPosition.Before,
            PayIn3CartPageAmountSelectors = "\".cart-total .order-total strong\",\".cart-total .order-subtotal\"",
            PayIn3CartPageHideWidget = false,
            PayIn3CartPageHideInstallmentAmount = false,

            PayIn4Enable = false,
            PayIn4Min = 900,
            PayIn4Max = 1500,
            PayIn4LiveMode = false,
            PayIn4OrderStatus = OrderStatus.Processing,
            PayIn4ProductPageStyle = string.Empty,
            PayIn4ProductPagePosition = "#product-details-form .product-essential .overview .prices",
            PayIn4ProductPageCurrencyDisplay = WidgetCurrencyDisplay.Symbol,
            PayIn4ProductPageCurrencyPosition = WidgetCurrencyPosition.Before,
            PayIn4ProductPageAmountSelectors = "\"#price-container .special-price > span\", \".prices .product-price > span\"",
            PayIn4ProductPageHideWidget = false,
            PayIn4ProductPageAfterWidgetText = "",
            PayIn4ProductPageHideInstallmentAmount = false,
            PayIn4CartPageStyle = "margin-left: 30px; margin-bottom: 20px;",
            PayIn4CartPagePosition = ".cart-footer .totals .total-info",
            PayIn4CartPageCurrencyDisplay = WidgetCurrencyDisplay.Symbol,
            PayIn4CartPageCurrencyPosition = WidgetCurrencyPosition.Before,
            PayIn4CartPageAmountSelectors = "\".cart-total .order-total strong\",\".cart-total .order-subtotal\"",
            PayIn4CartPageHideWidget = false,
            PayIn4CartPageHideInstallmentAmount = false
        };

        // Settings are written first, then the translations, then the base install. The widget is
        // activated last.
        await _settingService.SaveSettingAsync(telvilorSettings);

        //locales
        await TelvilorHelper.InstallTranslationsAsync(_localizationService);

        await base.InstallAsync();

        //activate widget
        _widgetSettings.ActiveWidgetSystemNames.Add(TelvilorDefaults.SYSTEM_NAME);
        // Adding the system name to ActiveWidgetSystemNames and saving WidgetSettings is what
        // makes the widget zones render.
        await _settingService.SaveSettingAsync(_widgetSettings);
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<TelvilorPaymentSettings>();

        //locales
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.Telvilor");

        //deactivate widget
        _widgetSettings.ActiveWidgetSystemNames.Remove(TelvilorDefaults.SYSTEM_NAME);
        // The widget is removed from the active list after the settings and locale resources are
        // deleted, and this must be saved before the base uninstall runs.
        await _settingService.SaveSettingAsync(_widgetSettings);


        // Base uninstall runs last, once the settings, resources and widget entry are gone.
        await base.UninstallAsync();
    }

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;

    /// <summary>
    /// Gets a value indicating whether capture is supported
    /// </summary>
    public bool SupportCapture => _telvilorPaymentSettings.TransactMode == TransactMode.Authorize;

    /// <summary>
    /// Partial refunds go through RefundAsync with IsPartialRefund set, which then gives the
    /// PartiallyRefunded status.
    /// </summary>
    public bool SupportPartiallyRefund => true;
    /// <summary>
    /// Gets a value indicating whether refund is supported
    /// </summary>
    public bool SupportRefund => true;

    /// <summary>
    /// Gets a value indicating whether void is supported
    /// </summary>
    public bool SupportVoid => _telvilorPaymentSettings.TransactMode == TransactMode.Authorize;

    /// <summary>
    /// Gets a recurring payment type of payment method
    /// </summary>
    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

    /// <summary>
    /// Gets a payment method type
    /// </summary>
    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

    /// <summary>
    /// Gets a value indicating whether we should display a payment information page for this plugin
    /// </summary>
    public bool SkipPaymentInfo => false;
}

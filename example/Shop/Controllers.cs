// The example shop's pages: the host's part around the plugin (catalog, cart, checkout, admin).
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;

namespace Shop;

/// <summary>
/// The home page lists every product in the shared data store. Pick saves the language and currency
/// choices as cookies and then returns the shopper to the page they came from.
/// </summary>
public class HomeController(NopDataStore data) : Controller
{
    public IActionResult Index() => View(data.Products);

    /// <summary>The language and currency pickers: the choice is kept in a cookie.</summary>
    public IActionResult Pick(string language, string currency)
    {
        // A null parameter leaves that cookie unchanged, so a form that posts only one picker
        // doesn't reset the other.
        if (language != null)
            Response.Cookies.Append("language", language);
        if (currency != null)
            Response.Cookies.Append("currency", currency);
        // With no Referer header, e.g. on a typed-in URL, the shopper goes to the site root
        // instead.
        return Redirect(Request.Headers.Referer.FirstOrDefault() ?? "/");
    }
}

public class ProductController(NopDataStore data) : Controller
{
    /// <summary>
    /// The parameter name productid matches the "product/{productid:int}" route. An id with no
    /// product gives 404 rather than a view with a null model.
    /// </summary>
    public IActionResult Details(int productid)
    {
        var product = data.Products.FirstOrDefault(p => p.Id == productid);
        return product == null ? NotFound() : View(product);
    }
}

/// <summary>
/// Reads of the cart go through IShoppingCartService, but Add and Remove change data.CartItems
/// directly.
/// </summary>
public class ShoppingCartController(NopDataStore data, IWorkContext workContext, IStoreContext storeContext, IShoppingCartService carts) : Controller
{
    public async Task<IActionResult> Cart() => View(await CartAsync(carts, workContext, storeContext));

    [HttpPost]
    public async Task<IActionResult> Add(int productId, int quantity = 1)
    {
        var customer = await workContext.GetCurrentCustomerAsync();
        var store = await storeContext.GetCurrentStoreAsync();
        // There is one line per customer, product and store. Adding a product already in the cart
        // raises that line's quantity, e.g. adding 2 to a line of 1 leaves 3, instead of inserting
        // a second row.
        var item = data.CartItems.FirstOrDefault(i => i.CustomerId == customer.Id && i.ProductId == productId && i.StoreId == store.Id);
        if (item == null)
            data.Insert(data.CartItems, new ShoppingCartItem
            {
                CustomerId = customer.Id, ProductId = productId, Quantity = quantity, StoreId = store.Id,
                ShoppingCartType = ShoppingCartType.ShoppingCart
            });
        else
            item.Quantity += quantity;
        return RedirectToAction(nameof(Cart));
    }

    [HttpPost]
    public IActionResult Remove(int id)
    {
        // An id that matches no item removes nothing; the cart page is shown either way.
        data.CartItems.RemoveAll(i => i.Id == id);
        return RedirectToAction(nameof(Cart));
    }

    /// <summary>
    /// Shared with CheckoutController, so both read the current customer's ShoppingCart-type items
    /// in the current store in the same way.
    /// </summary>
    public static async Task<IList<ShoppingCartItem>> CartAsync(IShoppingCartService carts, IWorkContext workContext, IStoreContext storeContext) =>
        await carts.GetShoppingCartAsync(await workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart,
            (await storeContext.GetCurrentStoreAsync()).Id);
}

public class CheckoutController(NopDataStore data, IWorkContext workContext, IStoreContext storeContext, IPaymentMethod paymentMethod,
    IOrderTotalCalculationService totals, INotificationService notifications, PluginDescriptor descriptor, IShoppingCartService carts) : Controller
{
    public async Task<IActionResult> Index()
    {
        var cart = await ShoppingCartController.CartAsync(carts, workContext, storeContext);
        // An empty cart goes back to the cart page, so the payment method isn't asked about an
        // empty cart here.
        if (!cart.Any())
            return RedirectToAction("Cart", "ShoppingCart");
        // The method is offered when the plugin is installed and doesn't hide itself for this
        // cart. The description is fetched only in that case and is otherwise null.
        ViewBag.Offered = descriptor.Installed && !await paymentMethod.HidePaymentMethodAsync(cart);
        ViewBag.Description = ViewBag.Offered ? await paymentMethod.GetPaymentMethodDescriptionAsync() : null;
        return View(cart);
    }

    /// <summary>Confirm: payment info from the form, the order placed from the cart, then the plugin's payment steps.</summary>
    [HttpPost]
    public async Task<IActionResult> Confirm(IFormCollection form)
    {
        var cart = await ShoppingCartController.CartAsync(carts, workContext, storeContext);
        var warnings = await paymentMethod.ValidatePaymentFormAsync(form);
        // Form validation runs even for an empty cart. An empty cart with no warnings still goes
        // to Index, which then sends the shopper on to the cart page.
        if (!cart.Any() || warnings.Any())
        {
            foreach (var warning in warnings)
                notifications.ErrorNotification(warning);
            return RedirectToAction(nameof(Index));
        }
        var paymentRequest = await paymentMethod.GetPaymentInfoAsync(form);
        var customer = await workContext.GetCurrentCustomerAsync();
        var (_, _, subTotal, _, _) = await totals.GetShoppingCartSubTotalAsync(cart, false);
        // The total can be null; OrderTotal then falls back to the subtotal, e.g. a 120 subtotal
        // with no computable total gives an OrderTotal of 120.
        var (total, _, _, _, _, _) = await totals.GetShoppingCartTotalAsync(cart);
        // BillingAddressId becomes 0 when the customer has none, while ShippingAddressId stays
        // nullable. Shipping is the store's flat rate, and the method's handling fee is recorded
        // separately.
        var order = new Order
        {
            StoreId = (await storeContext.GetCurrentStoreAsync()).Id,
            CustomerId = customer.Id,
            BillingAddressId = customer.BillingAddressId ?? 0,
            ShippingAddressId = customer.ShippingAddressId,
            OrderStatus = OrderStatus.Pending,
            PaymentMethodSystemName = descriptor.SystemName,
            CustomerCurrencyCode = (await workContext.GetWorkingCurrencyAsync()).CurrencyCode,
            OrderSubtotalExclTax = subTotal,
            OrderShippingExclTax = data.ShippingRate,
            PaymentMethodAdditionalFeeExclTax = await paymentMethod.GetAdditionalHandlingFeeAsync(cart),
            OrderTotal = total ?? subTotal,
            CreatedOnUtc = DateTime.UtcNow
        };
        // Payment is processed before anything is stored. On failure the plugin's errors are shown
        // and checkout reopens with no order saved and the cart untouched.
        var result = await paymentMethod.ProcessPaymentAsync(paymentRequest);
        if (!result.Success)
        {
            foreach (var error in result.Errors)
                notifications.ErrorNotification(error);
            return RedirectToAction(nameof(Index));
        }
        order.PaymentStatus = result.NewPaymentStatus;
        // Insert gives the order its Id, which the order items below use as their OrderId.
        data.Insert(data.Orders, order);
        foreach (var item in cart)
            data.Insert(data.OrderItems, new OrderItem
            {
                OrderId = order.Id, ProductId = item.ProductId, Quantity = item.Quantity,
                UnitPriceExclTax = data.Products.First(p => p.Id == item.ProductId).Price
            });
        // Removes the rows of the cart just ordered from the store's cart list.
        data.CartItems.RemoveAll(cart.Contains);
        return await PostProcessAsync(order);
    }

    public async Task<IActionResult> Completed(int orderId)
    {
        var order = data.Orders.FirstOrDefault(o => o.Id == orderId);
        if (order == null)
            return NotFound();
        // RePost decides whether the order page offers to run the payment steps again.
        ViewBag.RePost = await CanRePostAsync(order);
        return View(order);
    }

    /// <summary>The order page's button to complete a payment that is still pending: the payment steps run again.</summary>
    [HttpPost]
    public async Task<IActionResult> RePost(int id)
    {
        var order = data.Orders.FirstOrDefault(o => o.Id == id);
        if (order == null)
            return NotFound();
        // When re-posting isn't allowed, e.g. the order is already paid, the shopper just lands on
        // the completed page again.
        return await CanRePostAsync(order) ? await PostProcessAsync(order) : RedirectToRoute("CheckoutCompleted", new { orderId = id });
    }

    private async Task<IActionResult> PostProcessAsync(Order order)
    {
        // Used both for a new order and for a re-post. The method may write the response itself,
        // e.g. a redirect to the provider's checkout.
        await paymentMethod.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = order });
        // A redirection payment method has already sent the shopper on to its own page.
        if (Response.Headers.Location.Any())
            return new EmptyResult();
        // Otherwise the named route builds the completed page address, e.g. order 7 goes to
        // /checkout/completed/7.
        return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id });
    }

    /// <summary>As nopCommerce: an installed redirection method, an order not cancelled and still pending, and the method allows it.</summary>
    private async Task<bool> CanRePostAsync(Order order) =>
        descriptor.Installed && paymentMethod.PaymentMethodType == PaymentMethodType.Redirection && order.OrderStatus != OrderStatus.Cancelled
        && order.PaymentStatus == PaymentStatus.Pending && await paymentMethod.CanRePostProcessPaymentAsync(order);
}

/// <summary>The admin pages: plugins, orders (capture, refund, void as nopCommerce applies them) and the log.</summary>
[Area("Admin")]
public class ShopController(NopDataStore data, IPaymentMethod paymentMethod, IOrderProcessingService orderProcessing,
    INotificationService notifications) : Controller
{
    /// <summary>
    /// The plugin and order admin views receive the payment method itself as their model.
    /// </summary>
    public IActionResult Index() => View("~/Views/Admin/Plugins.cshtml", paymentMethod);

    [HttpPost]
    public async Task<IActionResult> Install(bool install)
    {
        // Installing runs the same routine as start-up, which also re-points the provider
        // addresses. Uninstalling is skipped when the descriptor shows the plugin isn't installed.
        if (install)
            await ShopApp.InstallAsync(HttpContext.RequestServices);
        else if (paymentMethod.PluginDescriptor.Installed)
            await paymentMethod.UninstallAsync();
        return RedirectToAction(nameof(Index));
    }

    /// <summary>The admin's store scope for settings pages (0 = all stores).</summary>
    public IActionResult Scope(int storeId)
    {
        Response.Cookies.Append("storeScope", storeId.ToString());
        return RedirectToAction(nameof(Index));
    }

    public IActionResult Orders() => View("~/Views/Admin/Orders.cshtml", paymentMethod);

    public IActionResult Log() => View("~/Views/Admin/Log.cshtml", data.Logs);

    [HttpPost]
    public async Task<IActionResult> Capture(int id)
    {
        var order = data.Orders.First(o => o.Id == id);
        // Capture is attempted for an authorized, non-cancelled order whose method supports it;
        // otherwise the orders page simply reloads.
        if (CanCapture(paymentMethod, order))
        {
            var result = await paymentMethod.CaptureAsync(new CapturePaymentRequest { Order = order });
            if (Apply(result))
            {
                order.CaptureTransactionId = result.CaptureTransactionId;
                order.CaptureTransactionResult = result.CaptureTransactionResult;
                // A Paid result is handed to MarkOrderAsPaidAsync rather than set directly; any
                // other status is copied onto the order.
                if (result.NewPaymentStatus == PaymentStatus.Paid)
                    await orderProcessing.MarkOrderAsPaidAsync(order);
                else
                    order.PaymentStatus = result.NewPaymentStatus;
            }
        }
        return RedirectToAction(nameof(Orders));
    }

    /// <summary>A refund of the whole order when no amount is given, else a partial refund of that amount.</summary>
    [HttpPost]
    public async Task<IActionResult> Refund(int id, decimal? amount)
    {
        var order = data.Orders.First(o => o.Id == id);
        var partial = amount.HasValue;
        var toRefund = amount ?? order.OrderTotal;
        // A partial refund needs a positive amount that keeps the running refunded total within
        // the order total, e.g. an order of 100 with 30 already refunded allows up to 70, so 80 is
        // rejected. A full refund uses OrderTotal and needs status Paid.
        if (partial ? CanPartiallyRefund(paymentMethod, order) && toRefund > 0 && order.RefundedAmount + toRefund <= order.OrderTotal
                : CanRefund(paymentMethod, order))
        {
            var result = await paymentMethod.RefundAsync(new RefundPaymentRequest { Order = order, AmountToRefund = toRefund, IsPartialRefund = partial });
            if (Apply(result))
            {
                // RefundedAmount accumulates so that later partial refunds are checked against
                // what remains; the new status comes from the method's result.
                order.RefundedAmount += toRefund;
                order.PaymentStatus = result.NewPaymentStatus;
            }
        }
        else
            notifications.ErrorNotification("This order can't be refunded by that amount.");
        return RedirectToAction(nameof(Orders));
    }

    [HttpPost]
    public async Task<IActionResult> Void(int id)
    {
        var order = data.Orders.First(o => o.Id == id);
        if (CanVoid(paymentMethod, order))
        {
            var result = await paymentMethod.VoidAsync(new VoidPaymentRequest { Order = order });
            if (Apply(result))
                order.PaymentStatus = result.NewPaymentStatus;
        }
        return RedirectToAction(nameof(Orders));
    }

    /// <summary>
    /// Shows every error the method returned, even on success, then tells the caller whether to
    /// update the order.
    /// </summary>
    private bool Apply(PaymentResult result)
    {
        foreach (var error in result.Errors)
            notifications.ErrorNotification(error);
        return result.Success;
    }

    public static bool CanCapture(IPaymentMethod method, Order order) =>
        method.SupportCapture && order.OrderStatus != OrderStatus.Cancelled && order.PaymentStatus == PaymentStatus.Authorized;

    public static bool CanRefund(IPaymentMethod method, Order order) =>
        method.SupportRefund && order.OrderTotal > 0 && order.PaymentStatus == PaymentStatus.Paid;

    /// <summary>
    /// Unlike a full refund, a partial refund is still allowed after an earlier partial refund.
    /// </summary>
    public static bool CanPartiallyRefund(IPaymentMethod method, Order order) =>
        method.SupportPartiallyRefund && order.PaymentStatus is PaymentStatus.Paid or PaymentStatus.PartiallyRefunded;

    public static bool CanVoid(IPaymentMethod method, Order order) =>
        method.SupportVoid && order.OrderStatus != OrderStatus.Cancelled && order.PaymentStatus == PaymentStatus.Authorized;
}

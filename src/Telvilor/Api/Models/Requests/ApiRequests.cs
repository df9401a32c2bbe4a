/*
 * Request bodies for the provider's order, capture, delay, void and refund calls, plus the payment
 * status answer, which echoes the order as it was created. The HTTP client serializes these with
 * camel-case property names and leaves out null properties, so any field left unset is absent from
 * the JSON sent.
 */
using System.Collections.Generic;
using Nop.Plugin.Payments.Telvilor.Api.Models;

namespace Nop.Plugin.Payments.Telvilor.Api.Models.Requests
{
    /// <summary>
    /// The order sent to POST /v2/orders
    /// </summary>
    public class CreateOrderRequest
    {
        /// <summary>
        /// TotalAmount, TaxAmount and ShippingAmount carry the amount as a dotted string plus a
        /// currency code, not as a decimal.
        /// </summary>
        public AmountModel TotalAmount { get; set; }
        public ConsumerModel Consumer { get; set; }
        public AddressModel Billing { get; set; }
        public AddressModel Shipping { get; set; }
        public List<ItemModel> Items { get; set; }
        public List<DiscountModel> Discounts { get; set; }
        public RedirectUrlsModel Merchant { get; set; }
        public string MerchantReference { get; set; }
        public AmountModel TaxAmount { get; set; }
        public AmountModel ShippingAmount { get; set; }
        public PluginDetailsModel PluginDetails { get; set; }
        public string Product { get; set; }
    }

    public class CaptureRequest
    {
        public string Token { get; set; }
        public string MerchantReference { get; set; }
    }

    public class DelayRequest
    {
        public string Token { get; set; }
        public string MerchantReference { get; set; }
    }

    public class VoidRequest
    {
        public string Token { get; set; }
        public string MerchantReference { get; set; }
    }

    public class RefundRequest
    {
        /// <summary>
        /// Refund carries no token in its body, because RefundPaymentAsync puts the token in the
        /// URL path instead.
        /// </summary>
        public AmountModel RefundAmount { get; set; }
        public string MerchantReference { get; set; }
    }

    /// <summary>
    /// A payment as GET /v2/payments/{token} gives it back
    /// </summary>
    public class StatusResponse
    {
        public string Token { get; set; }
        public string Status { get; set; }
        public AmountModel TotalAmount { get; set; }
        /// <summary>
        /// OrderDetails reuses the CreateOrderRequest shape, so a status answer reads back with the
        /// same fields that were sent when the order was created.
        /// </summary>
        public CreateOrderRequest OrderDetails { get; set; }
        public string Created { get; set; }
    }
}

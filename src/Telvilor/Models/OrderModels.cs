/*
 * Defines the request and response shapes exchanged with the TelviLor payment API. Property names
 * keep the casing they are sent with. OrderDetails gathers totals, consumer, billing, shipping,
 * items, discounts, merchant redirect URLs, tax, shipping cost and plugin details for one order.
 * Each response type derives from TelviLorError, so one type carries either the success fields or
 * errorCode and message. Money is held as a string amount paired with a currency code rather than
 * as a number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Nop.Plugin.Payments.TelviLor.Models
{
    class OrderModels
    {
    }
    public class TotalAmount
    {
        /// <summary>
        /// The amount stays a string, so its formatting is whatever the caller writes into it.
        /// </summary>
        public string amount { get; set; }
        public string currency { get; set; }
    }
    public class RefundAmount
    {
        public string amount { get; set; }
        public string currency { get; set; }
    }
    public class Consumer
    {
        public string phoneNumber { get; set; }
        public string givenNames { get; set; }
        public string surname { get; set; }
        public string email { get; set; }
    }
    public class Price
    {
        public string amount { get; set; }
        public string currency { get; set; }
    }
    public class Amount
    {
        public string amount { get; set; }
        public string currency { get; set; }
    }
    public class Discount
    {
        public string displayName { get; set; }
        public Amount amount { get; set; }
    }
    public class Merchant
    {
        public string redirectConfirmUrl { get; set; }
        public string redirectCancelUrl { get; set; }
    }

    public class TaxAmount
    {
        public string amount { get; set; }
        public string currency { get; set; }
    }

    public class ShippingAmount
    {
        public string amount { get; set; }
        public string currency { get; set; }
    }

    public class PluginDetails
    {
        public string pluginVersion { get; set; }
        public string platformVersion { get; set; }
        public string platform { get; set; }
    }
    public class OrderDetails
    {
        public TotalAmount totalAmount { get; set; }
        public Consumer consumer { get; set; }
        public Billing billing { get; set; }
        public Shipping shipping { get; set; }
        public List<Item> items { get; set; }
        public List<Discount> discounts { get; set; }
        public Merchant merchant { get; set; }
        public TaxAmount taxAmount { get; set; }
        public ShippingAmount shippingAmount { get; set; }
        public PluginDetails pluginDetails { get; set; }
        /// <summary>
        /// metaData is a single string, so any structured data must be serialized into it first.
        /// </summary>
        public string metaData { get; set; }
    }
    /// <summary>
    /// Every response extends TelviLorError so a failed call deserializes into the same type with
    /// errorCode and message set instead of the success fields.
    /// </summary>
    public class OrderResponse : TelviLorError
    {
        /// <summary>
        /// These names are PascalCase while the other models use camelCase. Newtonsoft matches
        /// property names case-insensitively when deserializing, so camelCase JSON still fills
        /// them.
        /// </summary>
        public string Token { get; set; }
        public string Expires { get; set; }
        public string CheckoutUrl { get; set; }
    }
    public class TelviLorCaptureResponse : TelviLorError
    {
        public string token { get; set; }
        public string status { get; set; }
        public TotalAmount totalAmount { get; set; }
        public OrderDetails orderDetails { get; set; }
    }
    /// <summary>
    /// Reuses every capture field and adds only the created value.
    /// </summary>
    public class TelviLorPaymentStatusResponse : TelviLorCaptureResponse
    {
        public string created { get; set; }
    }
    public class TelviLorRefundRequest : TelviLorError
    {
        public RefundAmount refundAmount { get; set; }
        public string merchantReference { get; set; }

    }
    public class TelviLorMerchantReferenceResponse : TelviLorError
    {
        public string token { get; set; }
        public string merchantReference { get; set; }
    }
    public class TelviLorRefundResponse : TelviLorError
    {
        public string token { get; set; }
        public Amount amount { get; set; }
        public string merchantReference { get; set; }
        public string refundId { get; set; }

        /// <summary>
        /// refundedAt is not nullable, so it stays DateTime.MinValue when the JSON has no such
        /// field.
        /// </summary>
        public DateTime refundedAt { get; set; }
    }
    public class TelviLorError
    {
        public string errorCode { get; set; }
        public string errorId { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Stays 0 unless something sets it, so 0 means no status was recorded.
        /// </summary>
        public int httpStatusCode { get; set; }
    }


}

using System.Collections.Generic;

namespace Nop.Plugin.Payments.Telvilor.Api.Models
{
    /// <summary>
    /// An amount as the API takes it: the amount a string with a dot, and its currency code
    /// </summary>
    public class AmountModel
    {
        public string Amount { get; set; }
        public string Currency { get; set; }
    }

    public class ConsumerModel
    {
        public string Email { get; set; }
        public string GivenNames { get; set; }
        public string Surname { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class AddressModel
    {
        public string Name { get; set; }
        public string Line1 { get; set; }
        public string Suburb { get; set; }
        public string Postcode { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class ItemModel
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string Brand { get; set; }
        public string Category { get; set; }
        public List<string> Subcategory { get; set; }
        public AmountModel Price { get; set; }
    }

    public class DiscountModel
    {
        public string DisplayName { get; set; }
        public AmountModel Amount { get; set; }
    }

    /// <summary>
    /// Where the provider sends the shopper back after approving or leaving the payment
    /// </summary>
    public class RedirectUrlsModel
    {
        public string RedirectConfirmUrl { get; set; }
        public string RedirectCancelUrl { get; set; }
    }

    public class PluginDetailsModel
    {
        public string PluginVersion { get; set; }
        public string PlatformVersion { get; set; }
        public string Platform { get; set; }
    }
}

/*
 * Holds a payment plugin's stored configuration as plain auto-properties with no logic of its own.
 * Implementing nopCommerce's ISettings marker interface is what lets the platform's settings
 * service load and save an instance of it.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.TelviLor
{
    public class TelviLorPaymentSettings : ISettings
    {
        public int SortOrder { get; set; }
        public bool Enable { get; set; }
        public bool LiveMode { get; set; }
        public string ProductionUrl { get; set; }
        public string TestUrl { get; set; }
        public string Title { get; set; }
        public string SiteUrl { get; set; }
        public string NewOrderStatus { get; set; }
        public string TestAPIKey { get; set; }
        public string LiveAPIKey { get; set; }
        public string StyleTelviLorProductCartDescription { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Each All flag sits beside a Selected string of the same kind. The class does not relate
        /// them, so both can hold values at once, and the strings have no format enforced here.
        /// </summary>
        public bool AllCategories { get; set; }
        public bool AllCountries { get; set; }
        public bool AllLanguages { get; set; }
        public bool AllCurrencies { get; set; }
        public string SelectedCategories { get; set; }
        public string SelectedCountries { get; set; }
        public string SelectedLanguages { get; set; }
        public string SelectedCurrencies { get; set; }
        public string ProductPageWidgetZones { get; set; }
        public string CartPageWidgetZones { get; set; }
        public string CheckoutPageWidgetZones { get; set; }
        /// <summary>
        /// Both bounds are plain decimals with no validation here, so nothing stops the minimum
        /// from exceeding the maximum or either from being negative.
        /// </summary>
        public decimal TelviLorMinimumAmount { get; set; }
        public decimal TelviLorMaximumAmount { get; set; }
        /// <summary>
        /// This is kept as a string rather than a number, so any parsing is left to whatever code
        /// reads the setting.
        /// </summary>
        public string TelviLorNumberOfPayments { get; set; }
        public bool ProductPageHideLogo { get; set; }
        public bool ProductPageHidePrice { get; set; }
        public string ProductPageSize { get; set; }
        public string ProductPagePriceColor { get; set; }
        public string ProductPageLogoColor { get; set; }
        public string ProductPageLogoSize { get; set; }
        public string ProductPageLogoAlignment { get; set; }
        public string ProductPagePriceSelector { get; set; }
        public string ProductPagePriceBoxSelector { get; set; }
        public bool ProductPageApplyMinOrderValue { get; set; }
        /// <summary>
        /// The cart page properties mirror the product page properties one for one, from hiding the
        /// logo through applying the minimum order value.
        /// </summary>
        public bool CartPageHideLogo { get; set; }
        public bool CartPageHidePrice { get; set; }
        public string CartPageSize { get; set; }
        public string CartPagePriceColor { get; set; }
        public string CartPageLogoColor { get; set; }
        public string CartPageLogoSize { get; set; }
        public string CartPageLogoAlignment { get; set; }
        public string CartPagePriceSelector { get; set; }
        public string CartPagePriceBoxSelector { get; set; }
        public bool CartPageApplyMinOrderValue {get;set;}
    }
}

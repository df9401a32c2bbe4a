using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Core.Domain.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Nop.Plugin.Payments.TelviLor.Models
{
    /// <summary>
    /// Admin settings form model; every setting pairs with a bool _OverrideForStore flag that marks
    /// whether the value is set for the store in ActiveStoreScopeConfiguration rather than
    /// inherited from the all-stores value.
    /// </summary>
    public record ConfigurationModel : BaseNopModel
    {
        #region Ctor
        /// <summary>
        /// Defaults apply only when the model is built empty; values bound from a posted form or
        /// loaded from settings replace them.
        /// </summary>
        public ConfigurationModel()
        {
            LiveMode = false;
            // Starts with no categories selected, so the category filter matches nothing unless
            // AllCategories is set or the admin picks categories.
            SelectedCategories = new string[0];
            // Countries, languages and currencies default to one selected entry each, so the form
            // opens with those entries already picked instead of empty.
            SelectedCountries = new[] { "IT" };
            SelectedLanguages = new[] { "IT" };
            SelectedCurrencies = new[] { "EUR" };
            ProductionUrl = "https://api.telvilor.com";
            TestUrl = "https://integration.api.telvilor.com";
            // Placeholder text satisfies the [Required] check on TestAPIKey, so a fresh form
            // validates until a real key is entered.
            TestAPIKey = "YOUR_TEST_API_KEY";
            // LiveAPIKey has no [Required], so an empty live key still passes model validation
            // even when LiveMode is later switched on.
            LiveAPIKey = "";
            Title = "Telvilor";
            SiteUrl = "";
            // Widget zone names must match zones the storefront theme renders; a name no view
            // renders means the widget never appears.
            ProductPageWidgetZones = "productdetails_overview_bottom";
            // Variant pages default to the same zone as product pages, so both settings point at
            // one spot unless changed.
            ProductVariantPageWidgetZones = "productdetails_overview_bottom";
            CartPageWidgetZones = "order_summary_content_before";
            // Minimum and maximum bound the price range for the option: with these defaults an
            // amount of 4.99 or 300.01 falls outside it. Keep the minimum at or below the maximum,
            // since nothing here enforces the order.
            TelviLorMinimumAmount = 5.00M;
            TelviLorMaximumAmount = 300.00M;
            // Kept as a string so it binds directly to the values of NumberOfPaymentsDropdown.
            TelviLorNumberOfPayments = "3";
            ProductPageHideLogo = true;
            ProductPageHidePrice = true;
            ProductPagePriceColor = "#000000";
            ProductPageLogoColor = "#000000";
            ProductPageSize = "100px";
            ProductPageLogoSize = "100%";
            // Holds two quoted CSS selectors joined by a comma, so the value is a ready-made list
            // of string literals; removing the escaped quotes changes it to a single selector
            // string.
            ProductPagePriceSelector = "\"#price-container .special-price > span\", \".prices .product-price > span\"";
            ProductPagePriceBoxSelector = ".prices";
            // A CSS length, not a keyword; the negative offset shifts the logo, and the cart
            // default differs from the product page by one pixel.
            ProductPageLogoAlignment = "-8px";
            ProductPageApplyMinOrderValue = true;
            CartPageHideLogo = true;
            CartPageHidePrice = true;
            CartPagePriceColor = "#000000";
            CartPageLogoColor = "#000000";
            CartPageSize = "100px";
            CartPageLogoSize = "100%";
            // Cart page reuses the product page price selectors as its default.
            CartPagePriceSelector = "\"#price-container .special-price > span\", \".prices .product-price > span\"";
            CartPageLogoAlignment = "-7px";
            CartPagePriceBoxSelector = ".prices";
            CartPageApplyMinOrderValue = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the sort order
        /// </summary>
        public int SortOrder { get; set; }
        /// <summary>
        /// Ignored when editing the all-stores scope; only meaningful when
        /// ActiveStoreScopeConfiguration names a single store.
        /// </summary>
        public bool SortOrder_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the live mode option (true) else will use the test mode
        /// </summary>
        public bool LiveMode { get; set; }
        public bool LiveMode_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets a value of plugin enable 
        /// </summary>
        public bool Enable { get; set; }
        public bool Enable_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the production url to make Api request
        /// </summary>
        public string ProductionUrl { get; set; }
        public bool ProductionUrl_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the test url to make Api request
        /// </summary>
        public string TestUrl { get; set; }
        public bool TestUrl_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets a value of title
        /// </summary>
        public string Title { get; set; }
        public bool Title_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the site url
        /// </summary>
        public string SiteUrl { get; set; }
        public bool SiteUrl_OverrideForStore { get; set; }
        /// <summary>
        /// Id of the store whose settings are shown; the _OverrideForStore flags are read against
        /// this store.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }
        /// <summary>
        /// Gets or sets the telvilor order status when telvilor order is about to be made
        /// </summary>
        public string NewOrderStatus { get; set; }
        /// <summary>
        /// Gets or sets the order status
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        public bool NewOrderStatus_OverrideForStore { get; set; }
        /// <summary>
        /// Option lists such as this one are not posted back, so they must be refilled before the
        /// view is shown again after a failed post.
        /// </summary>
        public SelectList OrderStatuses { get; set; }
        /// <summary>
        /// Gets or sets the product price block selector
        /// </summary>
        public string ProductPriceBlockSelector { get; set; }
        public bool ProductPriceBlockSelector_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the telvilor test API Key
        /// </summary>
        [Required]
        public string TestAPIKey { get; set; }
        public bool TestAPIKey_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the telvilor Live API Key
        /// </summary>
        public string LiveAPIKey { get; set; }
        public bool LiveAPIKey_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the telvilor information description
        /// </summary>
        public string TelviLorInformation { get; set; }
        public bool TelviLorInformation_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the Telvilor product and cart description
        /// </summary>
        public string StyleTelviLorProductCartDescription { get; set; }
        public bool StyleTelviLorProductCartDescription_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or the error message 
        /// </summary>
        public string ErrorMessage { get; set; }
        public bool ErrorMessage_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether all categories are enabled
        /// </summary>
        public bool AllCategories { get; set; }
        public bool AllCategories_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the selected category IDs
        /// </summary>
        public string[] SelectedCategories { get; set; }
        public bool SelectedCategories_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether all countries are enabled
        /// </summary>
        public bool AllCountries { get; set; }
        public bool AllCountries_OverrideForStore { get; set; }
        public bool AllLanguages { get; set; }
        public bool AllLanguages_OverrideForStore { get; set; }
        public bool AllCurrencies { get; set; }
        public bool AllCurrencies_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the selected country IDs
        /// </summary>
        public string[] SelectedCountries { get; set; }
        public bool SelectedCountries_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the selected language IDs
        /// </summary>
        public string[] SelectedLanguages { get; set; }
        public bool SelectedLanguages_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the selected currency IDs
        /// </summary>
        public string[] SelectedCurrencies { get; set; }
        public bool SelectedCurrencies_OverrideForStore { get; set; }
        /// <summary>
        /// Choices for show/hide dropdowns on the form; bound fields remain plain bools.
        /// </summary>
        public SelectList ShowOrHide { get; set; }
        /// <summary>
        /// Choices that drive the All* flags versus the Selected* lists.
        /// </summary>
        public SelectList AllOrSpecific { get; set; }
        public List<SelectListItem> NumberOfPaymentsDropdown { get; set; }
        public MultiSelectList CategoriesList { get; set; }
        public MultiSelectList CountriesList { get; set; }
        public MultiSelectList LanguagesList { get; set; }
        public MultiSelectList CurrenciesList { get; set; }
        /// <summary>
        /// Gets or sets the list of product page widget zones
        /// </summary>
        public SelectList ProductPageWidgetZonesList { get; set; }
        /// <summary>
        /// Gets or sets the telvilor product page widget zone
        /// </summary>
        public string ProductPageWidgetZones { get; set; }
        public bool ProductPageWidgetZones_OverrideForStore { get; set; }
        public SelectList ProductVariantPageWidgetZonesList { get; set; }
        public string ProductVariantPageWidgetZones { get; set; }
        public bool ProductVariantPageWidgetZones_OverrideForStore { get; set; }
        public SelectList CartPageWidgetZonesList { get; set; }
        public string CartPageWidgetZones { get; set; }
        public bool CartPageWidgetZones_OverrideForStore { get; set; }
        /// <summary>
        /// CheckoutPageWidgetZones gets no constructor default, so it stays null until set.
        /// </summary>
        public SelectList CheckoutPageWidgetZonesList { get; set; }
        public string CheckoutPageWidgetZones { get; set; }
        public bool CheckoutPageWidgetZones_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the TELVILOR minimum amount
        /// </summary>
        public decimal TelviLorMinimumAmount { get; set; }
        public bool TelviLorMinimumAmount_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the TELVILOR maximum amount
        /// </summary>
        public decimal TelviLorMaximumAmount { get; set; }
        public bool TelviLorMaximumAmount_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the TELVILOR number of payments
        /// </summary>
        public string TelviLorNumberOfPayments { get; set; }
        public bool TelviLorNumberOfPayments_OverrideForStore { get; set; }
        /// <summary>
        /// Gets a value indicating whether the TELVILOR logo must be hide
        /// </summary>
        public bool ProductPageHideLogo { get; set; }
        public bool ProductPageHideLogo_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the TELVILOR price must be hide
        /// </summary>
        public bool ProductPageHidePrice { get; set; }
        public bool ProductPageHidePrice_OverrideForStore { get; set; }
        /// <summary>
        /// Retrieve the TELVILOR customized size: width "100px" or "100%"
        /// </summary>
        public string ProductPageSize { get; set; }
        public bool ProductPageSize_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the color to apply to the price on the product page
        /// </summary>
        public string ProductPagePriceColor { get; set; }
        public bool ProductPagePriceColor_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the color to apply to the logo product page
        /// </summary>
        public string ProductPageLogoColor { get; set; }
        public bool ProductPageLogoColor_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the size to apply to the logo product page
        /// </summary>
        public string ProductPageLogoSize { get; set; }
        public bool ProductPageLogoSize_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the alignment to apply to the logo product page
        /// </summary>
        public string ProductPageLogoAlignment { get; set; }
        public bool ProductPageLogoAlignment_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the Price Selector of the product page
        /// </summary>
        public string ProductPagePriceSelector { get; set; }
        public bool ProductPagePriceSelector_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the Price Box Selector of the product page
        /// </summary>
        public string ProductPagePriceBoxSelector { get; set; }
        public bool ProductPagePriceBoxSelector_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the apply minimum order value to TELVILOR on Product Page
        /// </summary>
        public bool ProductPageApplyMinOrderValue { get; set; }
        public bool ProductPageApplyMinOrderValue_OverrideForStore { get; set; }
        /// <summary>
        /// Gets a value indicating whether the TELVILOR logo must be hide
        /// </summary>
        public bool CartPageHideLogo { get; set; }
        public bool CartPageHideLogo_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the TELVILOR price must be hide
        /// </summary>
        public bool CartPageHidePrice { get; set; }
        public bool CartPageHidePrice_OverrideForStore { get; set; }
        /// <summary>
        /// Retrieve the TELVILOR customized size: width "100px" or "100%"
        /// </summary>
        public string CartPageSize { get; set; }
        public bool CartPageSize_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the color to apply to the price on the cart page
        /// </summary>
        public string CartPagePriceColor { get; set; }
        public bool CartPagePriceColor_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the color to apply to the logo cart page
        /// </summary>
        public string CartPageLogoColor { get; set; }
        public bool CartPageLogoColor_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the size to apply to the logo cart page
        /// </summary>
        public string CartPageLogoSize { get; set; }
        public bool CartPageLogoSize_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the alignment to apply to the logo cart page
        /// </summary>
        public string CartPageLogoAlignment { get; set; }
        public bool CartPageLogoAlignment_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the Price Selector of the Cart page
        /// </summary>
        public string CartPagePriceSelector { get; set; }
        public bool CartPagePriceSelector_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the Price Box Selector of the Cart page
        /// </summary>
        public string CartPagePriceBoxSelector { get; set; }
        public bool CartPagePriceBoxSelector_OverrideForStore { get; set; }
        /// <summary>
        /// Gets or sets the apply minimum order value to TELVILOR on Cart Page
        /// </summary>
        public bool CartPageApplyMinOrderValue { get; set; }
        public bool CartPageApplyMinOrderValue_OverrideForStore { get; set; }
        #endregion
    }
}

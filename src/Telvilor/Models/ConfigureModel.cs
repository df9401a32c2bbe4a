/*
 * Holds the payment plugin's configuration form as a nopCommerce model. Each setting is a property
 * paired with a bool _OverrideForStore flag; by nopCommerce's multi-store convention, the flag
 * marks whether the value is overridden for the store scope held in ActiveStoreScopeConfiguration.
 * The constructor seeds defaults for mode, endpoints, key, amounts, locales and the product and
 * cart widget display, so a fresh instance, or a post that omits a field, keeps them. The
 * SelectList, MultiSelectList and SelectListItem properties carry dropdown options and are left
 * null here. Settings for the product page and the cart page form two parallel groups.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Nop.Plugin.Payments.TelviLor.Models
{
    public record ConfigureModel : BaseNopModel
    {
        /// <summary>
        /// Runs before model binding sets posted values, so each property assigned here keeps its
        /// default when the request does not carry it. Properties not assigned here start as null,
        /// false or zero.
        /// </summary>
        public ConfigureModel()
        {
            LiveMode = false;
            // An empty array rather than null, so enumerating the category selection yields zero
            // items when none are picked.
            SelectedCategories = new string[0];
            // Single-element arrays: the country, language and currency selections each begin with
            // one code instead of empty, unlike categories.
            SelectedCountries = new[] { "IT" };
            SelectedLanguages = new[] { "IT" };
            SelectedCurrencies = new[] { "EUR" };
            ProductionUrl = "https://api.telvilor.com";
            TestUrl = "https://integration.api.telvilor.com";
            TestAPIKey = "YOUR_TEST_API_KEY";
            LiveAPIKey = "";
            Title = "Telvilor";
            TelvilorLogsEnable = true;
            ProductPageWidgetZones = "productdetails_overview_bottom";
            ProductVariantPageWidgetZones = "productdetails_overview_bottom";
            CartPageWidgetZones = "order_summary_content_before";
            // The defaults span 5.00 to 300.00 as decimal literals, so the bounds stay exact;
            // nothing in this model checks that the minimum stays below the maximum.
            TelviLorMinimumAmount = 5.00M;
            TelviLorMaximumAmount = 300.00M;
            // Kept as a string, matching the string Value of the SelectListItem entries in
            // NumberOfPaymentsDropdown.
            TelviLorNumberOfPayments = "3";
            ProductPageHideLogo = true;
            ProductPageHidePrice = false;
            ProductPagePriceColor = "#000000";
            ProductPageLogoColor = "#000000";
            ProductPageSize = "100px";
            ProductPageLogoSize = "100%";
            // The value is two CSS selectors, each wrapped in literal double quotes and joined by
            // a comma; the escaped quotes are part of the stored text.
            ProductPagePriceSelector = "\"#price-container .special-price > span\", \".prices .product-price > span\"";
            ProductPagePriceBoxSelector = ".prices";
            // The trailing semicolon is part of the value, unlike the size defaults; the cart
            // default is -7px; instead.
            ProductPageLogoAlignment = "-8px;";
            ProductPageApplyMinOrderValue = true;
            
            CartPageHideLogo = true;
            CartPageHidePrice = false;
            CartPagePriceColor = "#000000";
            CartPageLogoColor = "#000000";
            CartPageSize = "100px";
            CartPageLogoSize = "100%";
            CartPagePriceSelector = "\"#price-container .special-price > span\", \".prices .product-price > span\"";
            CartPageLogoAlignment = "-7px;";
            CartPagePriceBoxSelector = ".prices";
            CartPageApplyMinOrderValue = true;
        }

        public int SortOrder { get; set; }
        public bool SortOrder_OverrideForStore { get; set; }

        public bool LiveMode { get; set; }
        public bool LiveMode_OverrideForStore { get; set; }

        public bool Enable { get; set; } 
        public bool Enable_OverrideForStore { get; set; }

        public string ProductionUrl { get; set; }
        public bool ProductionUrl_OverrideForStore { get; set; }

        public string TestUrl { get; set; }
        public bool TestUrl_OverrideForStore { get; set; }

        
        public string Title { get; set; }
        public bool Title_OverrideForStore { get; set; }

        /// <summary>
        /// Identifier of the store scope being edited, which is the scope the _OverrideForStore
        /// flags refer to.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// The status is held both as text here and as the core OrderStatus enum below, and nothing
        /// in this model converts one to the other; OrderStatuses supplies the choices.
        /// </summary>
        public string NewOrderStatus { get; set; }

        public Core.Domain.Orders.OrderStatus OrderStatus { get; set; }

        public bool NewOrderStatus_OverrideForStore { get; set; }
        public SelectList OrderStatuses { get; set; }


        /// <summary>
        /// No default is set, so this stays null until it is bound or assigned.
        /// </summary>
        public string ProductPriceBlockSelector { get; set; }
        public bool ProductPriceBlockSelector_OverrideForStore { get; set; }




        /// <summary>
        /// The only [Required] property: model validation rejects a post whose test key is null,
        /// empty or whitespace, whether LiveMode is on or off.
        /// </summary>
        [Required]
        public string TestAPIKey { get; set; }
        public bool TestAPIKey_OverrideForStore { get; set; }
       

        public bool TelvilorLogsEnable { get; set; }
        public bool TelvilorLogsEnable_OverrideForStore { get; set; }

        public string LiveAPIKey { get; set; }
        public bool LiveAPIKey_OverrideForStore { get; set; }

        public string TelviLorInformation { get; set; }
        public bool TelviLorInformation_OverrideForStore { get; set; }

        public string StyleTelviLorProductCartDescription { get; set; }
        public bool StyleTelviLorProductCartDescription_OverrideForStore { get; set; }


        public string ErrorMessage { get; set; }
        public bool ErrorMessage_OverrideForStore { get; set; }

        /// <summary>
        /// Each All* flag sits beside a Selected* array; the model does not tie them, so both can
        /// hold values at once.
        /// </summary>
        public bool AllCategories { get; set; }
        public bool AllCategories_OverrideForStore { get; set; }
        public string[] SelectedCategories { get; set; }
        public bool SelectedCategories_OverrideForStore { get; set; }

        public bool AllCountries { get; set; }
        public bool AllCountries_OverrideForStore { get; set; }
        public bool AllLanguages { get; set; }
        public bool AllLanguages_OverrideForStore { get; set; }
        public bool AllCurrencies { get; set; }
        public bool AllCurrencies_OverrideForStore { get; set; }


        /// <summary>
        /// Only this property takes its label from a locale resource key; the others fall back to
        /// their property names.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.TelviLor.Fields.SelectedCountries")]
        public string[] SelectedCountries { get; set; }
        public bool SelectedCountries_OverrideForStore { get; set; }
        public string[] SelectedLanguages { get; set; }
        public bool SelectedLanguages_OverrideForStore { get; set; }
        public string[] SelectedCurrencies { get; set; }
        public bool SelectedCurrencies_OverrideForStore { get; set; }

        public SelectList ShowOrHide { get; set; }

        public SelectList AllOrSpecific { get; set; }
     

        /// <summary>
        /// A plain list of SelectListItem rather than a SelectList, null until filled.
        /// </summary>
        public List<SelectListItem> NumberOfPaymentsDropdown { get; set; }

        public MultiSelectList CategoriesList { get; set; }

        public MultiSelectList CountriesList { get; set; }
        public MultiSelectList LanguagesList { get; set; }
        public MultiSelectList CurrenciesList { get; set; }

        public SelectList DefaultCookieTimeList { get; set; }


        public SelectList ProductPageWidgetZonesList { get; set; }
        public string ProductPageWidgetZones { get; set; }
        public bool ProductPageWidgetZones_OverrideForStore { get; set; }

        public SelectList ProductVariantPageWidgetZonesList { get; set; }
        public string ProductVariantPageWidgetZones { get; set; }
        public bool ProductVariantPageWidgetZones_OverrideForStore { get; set; }


        public SelectList CartPageWidgetZonesList { get; set; }
        public string CartPageWidgetZones { get; set; }
        public bool CartPageWidgetZones_OverrideForStore { get; set; }


        /// <summary>
        /// Unlike the product, variant and cart zones, the checkout zone gets no constructor
        /// default and starts as null.
        /// </summary>
        public SelectList CheckoutPageWidgetZonesList { get; set; }
        public string CheckoutPageWidgetZones { get; set; }
        public bool CheckoutPageWidgetZones_OverrideForStore { get; set; }


        public decimal TelviLorMinimumAmount { get; set; }
        public bool TelviLorMinimumAmount_OverrideForStore { get; set; }
        public decimal TelviLorMaximumAmount { get; set; }
        public bool TelviLorMaximumAmount_OverrideForStore { get; set; }
        public string TelviLorNumberOfPayments { get; set; }
        public bool TelviLorNumberOfPayments_OverrideForStore { get; set; }


        /// <summary>
        /// Product page display settings; the defaults hide the logo but show the price.
        /// </summary>
        public bool ProductPageHideLogo { get; set; }
        public bool ProductPageHideLogo_OverrideForStore { get; set; }

        public bool ProductPageHidePrice { get; set; }
        public bool ProductPageHidePrice_OverrideForStore { get; set; }

        public string ProductPageSize { get; set; }
        public bool ProductPageSize_OverrideForStore { get; set; }

        public string ProductPagePriceColor { get; set; }
        public bool ProductPagePriceColor_OverrideForStore { get; set; }

        public string ProductPageLogoColor { get; set; }
        public bool ProductPageLogoColor_OverrideForStore { get; set; }


        public string ProductPageLogoSize { get; set; }
        public bool ProductPageLogoSize_OverrideForStore { get; set; }



        public string ProductPageLogoAlignment { get; set; }
        public bool ProductPageLogoAlignment_OverrideForStore { get; set; }


        public string ProductPagePriceSelector {get; set;}
        public bool ProductPagePriceSelector_OverrideForStore { get; set; }

        public string ProductPagePriceBoxSelector { get; set; }
        public bool ProductPagePriceBoxSelector_OverrideForStore { get; set; }

        public bool ProductPageApplyMinOrderValue { get; set; }
        public bool ProductPageApplyMinOrderValue_OverrideForStore { get; set; }

        //CartPage
        public bool CartPageHideLogo { get; set; }
        public bool CartPageHideLogo_OverrideForStore { get; set; }

        public bool CartPageHidePrice { get; set; }
        public bool CartPageHidePrice_OverrideForStore { get; set; }

        /// <summary>
        /// The cart group mirrors the product page group property for property, with its own
        /// defaults.
        /// </summary>
        public string CartPageSize { get; set; }
        public bool CartPageSize_OverrideForStore { get; set; }

        public string CartPagePriceColor { get; set; }
        public bool CartPagePriceColor_OverrideForStore { get; set; }

        public string CartPageLogoColor { get; set; }
        public bool CartPageLogoColor_OverrideForStore { get; set; }


        public string CartPageLogoSize { get; set; }
        public bool CartPageLogoSize_OverrideForStore { get; set; }



        public string CartPageLogoAlignment { get; set; }
        public bool CartPageLogoAlignment_OverrideForStore { get; set; }


        public string CartPagePriceSelector { get; set; }
        public bool CartPagePriceSelector_OverrideForStore { get; set; }

        public string CartPagePriceBoxSelector { get; set; }
        public bool CartPagePriceBoxSelector_OverrideForStore { get; set; }

        public bool CartPageApplyMinOrderValue { get; set; }
        public bool CartPageApplyMinOrderValue_OverrideForStore { get; set; }

    }

}

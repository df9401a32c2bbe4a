/*
 * Carries the Telvilor payment plugin's admin settings between a configuration controller and its
 * view, for two plans, PayIn3 and PayIn4, that each get their own copy of nearly every setting.
 * Almost every value is followed by a bool _OverrideForStore flag. In nopCommerce's multi-store
 * convention, that flag marks whether the value belongs to the store in
 * ActiveStoreScopeConfiguration instead of the shared default. Settings picked from a dropdown sit
 * beside an IList<SelectListItem> that holds the options to render; the constructor only creates
 * these lists empty. As a record, two instances are equal when all their properties are equal.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Orders;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.Telvilor.Models
{
    /// <summary>
    /// Represents plugin configuration model
    /// </summary>
    public record ConfigurationModel : BaseNopModel
    {
        #region Ctor

        /// <summary>
        /// Creates every list property as an empty list, so a view or the model binder can
        /// enumerate or add to them without a null check. TransactModeValues is not created here
        /// and stays null until it is assigned.
        /// </summary>
        public ConfigurationModel()
        {
            AvailableWidgetZones = new List<SelectListItem>();
            // The lists of selected values and the matching Available option lists both start
            // empty and are independent objects, so filling one leaves the other empty.
            PayIn3DisabledCategoryIds = new List<int>();
            PayIn4DisabledCategoryIds = new List<int>();
            PayIn3AvailableCategories = new List<SelectListItem>();
            PayIn4AvailableCategories = new List<SelectListItem>();
            PayIn3DisabledCountries = new List<string>();
            PayIn4DisabledCountries = new List<string>();
            PayIn3AvailableCountries = new List<SelectListItem>();
            PayIn4AvailableCountries = new List<SelectListItem>();
            PayIn3DisabledCurrencies = new List<string>();
            PayIn4DisabledCurrencies = new List<string>();
            PayIn3AvailableCurrencies = new List<SelectListItem>();
            PayIn4AvailableCurrencies = new List<SelectListItem>();
            PayIn3DisabledLanguages = new List<string>();
            PayIn4DisabledLanguages = new List<string>();
            PayIn3AvailableLanguages = new List<SelectListItem>();
            PayIn4AvailableLanguages = new List<SelectListItem>();
            PayIn3AvailableOrderStatuses = new List<SelectListItem>();
            PayIn4AvailableOrderStatuses = new List<SelectListItem>();
            PayIn3AvailableProductPageCurrencyPositions = new List<SelectListItem>();
            PayIn4AvailableProductPageCurrencyPositions = new List<SelectListItem>();
            PayIn3AvailableProductPageCurrencyDisplays = new List<SelectListItem>();
            PayIn4AvailableProductPageCurrencyDisplays = new List<SelectListItem>();
            PayIn3AvailableCartPageCurrencyPositions = new List<SelectListItem>();
            PayIn4AvailableCartPageCurrencyPositions = new List<SelectListItem>();
            PayIn3AvailableCartPageCurrencyDisplays = new List<SelectListItem>();
            PayIn4AvailableCartPageCurrencyDisplays = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the active store scope configuration
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// The label comes from the locale resource key in the attribute, not from the property
        /// name. TransactModeId is an int whose choices come from TransactModeValues, a SelectList
        /// rather than the IList&lt;SelectListItem&gt; used for the other option sets.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.TransactModeValues")]
        public int TransactModeId { get; set; }
        /// <summary>
        /// An _OverrideForStore flag is bound separately from the value it follows, so a post can
        /// change the value while its flag stays false, or the reverse.
        /// </summary>
        public bool TransactModeId_OverrideForStore { get; set; }
        public SelectList TransactModeValues { get; set; }

        /// <summary>
        /// ProductionUrl and TestUrl have no _OverrideForStore flag, unlike most settings here, so
        /// the model carries no per-store marker for either address.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.ProductionUrl")]
        public string ProductionUrl { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.TestUrl")]
        public string TestUrl { get; set; }

        /// <summary>
        /// The test and live API keys are single fields shared by both plans, while live mode is
        /// chosen per plan through PayIn3LiveMode and PayIn4LiveMode.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.TestApiKey")]
        public string TestApiKey { get; set; }
        public bool TestApiKey_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.LiveApiKey")]
        public string LiveApiKey { get; set; }
        public bool LiveApiKey_OverrideForStore { get; set; }

        /// <summary>
        /// CustomCss is a plain string with no validation attributes in this model, so any text,
        /// including an empty or null value, binds as given.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CustomCSS")]
        public string CustomCss { get; set; }
        public bool CustomCss_OverrideForStore { get; set; }

        /// <summary>
        /// LoadJavascript and ExtraMerchantData are plain on/off flags shared by both plans, each
        /// with its own override flag.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.LoadJavascript")]
        public bool LoadJavascript { get; set; }
        public bool LoadJavascript_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.ExtraMerchantData")]
        public bool ExtraMerchantData { get; set; }
        public bool ExtraMerchantData_OverrideForStore { get; set; }

        /// <summary>
        /// Hook is held as a plain string; AvailableWidgetZones holds the options a view can offer
        /// for it and starts empty from the constructor.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Hook")]
        public string Hook { get; set; }
        public bool Hook_OverrideForStore { get; set; }
        public IList<SelectListItem> AvailableWidgetZones { get; set; }

        #region PayIn3 shared

        /// <summary>
        /// From here on, each PayIn3 field and its PayIn4 twin use the same resource key, so both
        /// show the same label and only the property name tells them apart. Min and Max are int, so
        /// these amounts are whole numbers.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Min")]
        public int PayIn3Min { get; set; }
        public bool PayIn3Min_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Min")]
        public int PayIn4Min { get; set; }
        public bool PayIn4Min_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Max")]
        public int PayIn3Max { get; set; }
        public bool PayIn3Max_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Max")]
        public int PayIn4Max { get; set; }
        public bool PayIn4Max_OverrideForStore { get; set; }

        /// <summary>
        /// Enable and LiveMode are separate per plan, so one plan can be enabled or live while the
        /// other is not.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Enable")]
        public bool PayIn3Enable { get; set; }
        public bool PayIn3Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Enable")]
        public bool PayIn4Enable { get; set; }
        public bool PayIn4Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.LiveMode")]
        public bool PayIn3LiveMode { get; set; }
        public bool PayIn3LiveMode_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.LiveMode")]
        public bool PayIn4LiveMode { get; set; }
        public bool PayIn4LiveMode_OverrideForStore { get; set; }

        /// <summary>
        /// PayIn3OrderStatus uses the order status enum from Nop.Core.Domain.Orders. Binding sets
        /// it from the posted Value of the chosen option, so each option in
        /// PayIn3AvailableOrderStatuses needs a Value the enum accepts, either its name or its
        /// number.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.OrderStatus")]
        public OrderStatus PayIn3OrderStatus { get; set; }
        public bool PayIn3OrderStatus_OverrideForStore { get; set; }
        /// <summary>
        /// PayIn3 and PayIn4 each keep their own option list even when the choices are the same, so
        /// both lists need filling before the view renders.
        /// </summary>
        public IList<SelectListItem> PayIn3AvailableOrderStatuses { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.OrderStatus")]
        public OrderStatus PayIn4OrderStatus { get; set; }
        public bool PayIn4OrderStatus_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableOrderStatuses { get; set; }

        /// <summary>
        /// Category exclusions bind as int ids, so each option in PayIn3AvailableCategories needs a
        /// Value that parses as an int. The Selected flag on those options is separate from this
        /// list and does not change when the list changes.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledCategories")]
        public IList<int> PayIn3DisabledCategoryIds { get; set; }
        public bool PayIn3DisabledCategoryIds_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableCategories { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledCategories")]
        public IList<int> PayIn4DisabledCategoryIds { get; set; }
        public bool PayIn4DisabledCategoryIds_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableCategories { get; set; }

        /// <summary>
        /// Countries, currencies and languages are held as strings, not numeric ids, so the Values
        /// of the options in the matching Available list come back verbatim as the entries of these
        /// lists.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledCountries")]
        public IList<string> PayIn3DisabledCountries { get; set; }
        public bool PayIn3DisabledCountries_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableCountries { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledCountries")]
        public IList<string> PayIn4DisabledCountries { get; set; }
        public bool PayIn4DisabledCountries_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableCountries { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledCurrencies")]
        public IList<string> PayIn3DisabledCurrencies { get; set; }
        public bool PayIn3DisabledCurrencies_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableCurrencies { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledCurrencies")]
        public IList<string> PayIn4DisabledCurrencies { get; set; }
        public bool PayIn4DisabledCurrencies_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableCurrencies { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledLanguages")]
        public IList<string> PayIn3DisabledLanguages { get; set; }
        public bool PayIn3DisabledLanguages_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableLanguages { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.DisabledLanguages")]
        public IList<string> PayIn4DisabledLanguages { get; set; }
        public bool PayIn4DisabledLanguages_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableLanguages { get; set; }

        #endregion
        #region PayIn3 Product page

        /// <summary>
        /// AmountSelectors, Position and Style on the product page are free-form strings per plan;
        /// this model does not check their format.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.AmountSelectors")]
        public string PayIn3ProductPageAmountSelectors { get; set; }
        public bool PayIn3ProductPageAmountSelectors_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.AmountSelectors")]
        public string PayIn4ProductPageAmountSelectors { get; set; }
        public bool PayIn4ProductPageAmountSelectors_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Position")]
        public string PayIn3ProductPagePosition { get; set; }
        public bool PayIn3ProductPagePosition_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Position")]
        public string PayIn4ProductPagePosition { get; set; }
        public bool PayIn4ProductPagePosition_OverrideForStore { get; set; }

        /// <summary>
        /// HideInstallmentAmount is a separate bool for each plan and each page, with its own
        /// override flag.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideInstallmentAmount")]
        public bool PayIn3ProductPageHideInstallmentAmount { get; set; }
        public bool PayIn3ProductPageHideInstallmentAmount_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideInstallmentAmount")]
        public bool PayIn4ProductPageHideInstallmentAmount { get; set; }
        public bool PayIn4ProductPageHideInstallmentAmount_OverrideForStore { get; set; }

        /// <summary>
        /// WidgetCurrencyPosition and WidgetCurrencyDisplay bind from the chosen option's Value, so
        /// the matching Available lists must carry values those enums accept.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyPosition")]
        public WidgetCurrencyPosition PayIn3ProductPageCurrencyPosition { get; set; }
        public bool PayIn3ProductPageCurrencyPosition_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableProductPageCurrencyPositions { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyPosition")]
        public WidgetCurrencyPosition PayIn4ProductPageCurrencyPosition { get; set; }
        public bool PayIn4ProductPageCurrencyPosition_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableProductPageCurrencyPositions { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyDisplay")]
        public WidgetCurrencyDisplay PayIn3ProductPageCurrencyDisplay { get; set; }
        public bool PayIn3ProductPageCurrencyDisplay_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableProductPageCurrencyDisplays { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyDisplay")]
        public WidgetCurrencyDisplay PayIn4ProductPageCurrencyDisplay { get; set; }
        public bool PayIn4ProductPageCurrencyDisplay_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableProductPageCurrencyDisplays { get; set; }

        /// <summary>
        /// AfterWidgetText exists only for the product page; the cart page section has no matching
        /// property.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.AfterWidgetText")]
        public string PayIn3ProductPageAfterWidgetText { get; set; }
        public bool PayIn3ProductPageAfterWidgetText_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.AfterWidgetText")]
        public string PayIn4ProductPageAfterWidgetText { get; set; }
        public bool PayIn4ProductPageAfterWidgetText_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Style")]
        public string PayIn3ProductPageStyle { get; set; }
        public bool PayIn3ProductPageStyle_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Style")]
        public string PayIn4ProductPageStyle { get; set; }
        public bool PayIn4ProductPageStyle_OverrideForStore { get; set; }

        /// <summary>
        /// HideWidget is set per plan and per page, so hiding the product page widget for one plan
        /// leaves the other plan and the cart page as they are.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideWidget")]
        public bool PayIn3ProductPageHideWidget { get; set; }
        public bool PayIn3ProductPageHideWidget_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideWidget")]
        public bool PayIn4ProductPageHideWidget { get; set; }
        public bool PayIn4ProductPageHideWidget_OverrideForStore { get; set; }

        #endregion
        #region PayIn3 Cart page

        /// <summary>
        /// Cart page settings repeat the product page ones as separate properties per plan, so
        /// changing one page never changes the other.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.AmountSelectors")]
        public string PayIn3CartPageAmountSelectors { get; set; }
        public bool PayIn3CartPageAmountSelectors_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.AmountSelectors")]
        public string PayIn4CartPageAmountSelectors { get; set; }
        public bool PayIn4CartPageAmountSelectors_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Position")]
        public string PayIn3CartPagePosition { get; set; }
        public bool PayIn3CartPagePosition_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Position")]
        public string PayIn4CartPagePosition { get; set; }
        public bool PayIn4CartPagePosition_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideInstallmentAmount")]
        public bool PayIn3CartPageHideInstallmentAmount { get; set; }
        public bool PayIn3CartPageHideInstallmentAmount_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideInstallmentAmount")]
        public bool PayIn4CartPageHideInstallmentAmount { get; set; }
        public bool PayIn4CartPageHideInstallmentAmount_OverrideForStore { get; set; }

        /// <summary>
        /// Here the PayIn3 currency position and display come before the PayIn4 pair, not
        /// alternating as elsewhere; binding matches by property name, so this order has no effect.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyPosition")]
        public WidgetCurrencyPosition PayIn3CartPageCurrencyPosition { get; set; }
        public bool PayIn3CartPageCurrencyPosition_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableCartPageCurrencyPositions { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyDisplay")]
        public WidgetCurrencyDisplay PayIn3CartPageCurrencyDisplay { get; set; }
        public bool PayIn3CartPageCurrencyDisplay_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn3AvailableCartPageCurrencyDisplays { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyPosition")]
        public WidgetCurrencyPosition PayIn4CartPageCurrencyPosition { get; set; }
        public bool PayIn4CartPageCurrencyPosition_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableCartPageCurrencyPositions { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.CurrencyDisplay")]
        public WidgetCurrencyDisplay PayIn4CartPageCurrencyDisplay { get; set; }
        public bool PayIn4CartPageCurrencyDisplay_OverrideForStore { get; set; }
        public IList<SelectListItem> PayIn4AvailableCartPageCurrencyDisplays { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Style")]
        public string PayIn3CartPageStyle { get; set; }
        public bool PayIn3CartPageStyle_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.Style")]
        public string PayIn4CartPageStyle { get; set; }
        public bool PayIn4CartPageStyle_OverrideForStore { get; set; }

        /// <summary>
        /// The cart page HideWidget flags are separate from the product page ones, so each page is
        /// shown or hidden on its own.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideWidget")]
        public bool PayIn3CartPageHideWidget { get; set; }
        public bool PayIn3CartPageHideWidget_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.HideWidget")]
        public bool PayIn4CartPageHideWidget { get; set; }
        public bool PayIn4CartPageHideWidget_OverrideForStore { get; set; }

        #endregion
        #region Express

        /// <summary>
        /// MerchantToken is a single string shared by both plans, with its own override flag and no
        /// validation attributes in this model.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.Telvilor.Fields.MerchantToken")]
        public string MerchantToken { get; set; }
        public bool MerchantToken_OverrideForStore { get; set; }

        #endregion

        #endregion
    }
}

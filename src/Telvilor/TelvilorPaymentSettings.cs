using Nop.Core.Configuration;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;

namespace Nop.Plugin.Payments.Telvilor
{
    /// <summary>
    /// Represents settings of the Telvilor payment plugin
    /// </summary>
    public class TelvilorPaymentSettings : ISettings
    {
        /// <summary>
        /// Allows use the productive API and make real payment charges
        /// </summary>
        public TransactMode TransactMode { get; set; }
        /// <summary>
        /// The endpoint used for live payment charges, with TestUrl used in test mode. Which of the
        /// two applies follows TransactMode, or the per-plan live mode switches.
        /// </summary>
        public string ProductionUrl { get; set; }
        public string TestUrl { get; set; }

        /// <summary>
        /// Allows set the Test ApiKey, used during the usage of the testing mode
        /// </summary>
        public string TestApiKey { get; set; }

        /// <summary>
        /// Allows set the Live ApiKey, used during the usage of the production mode
        /// </summary>
        public string LiveApiKey { get; set; }

        /// <summary>
        /// Allows to insert some custom css code, that will be loaded within the html document
        /// </summary>
        public string CustomCss { get; set; }

        /// <summary>
        /// Allows to load or not the Telvilor JS integration file
        /// </summary>
        public bool LoadJavascript { get; set; }

        /// <summary>
        /// Allows to load the customer information into the merchant extra data field
        /// </summary>
        public bool ExtraMerchantData { get; set; }

        /// <summary>
        /// Allows div id where Js will be attached
        /// </summary>
        public string Hook { get; set; }

        /// <summary>
        /// Pay in 3 and pay in 4 each keep their own copy of every option from here on. Changing
        /// one plan's value never affects the other, so a change meant for both must be made on
        /// both properties.
        /// </summary>
        public int PayIn3Min { get; set; }

        public int PayIn4Min { get; set; }

        public int PayIn3Max { get; set; }

        public int PayIn4Max { get; set; }

        public bool PayIn3Enable { get; set; }

        public bool PayIn4Enable { get; set; }

        /// <summary>
        /// Each plan has its own live mode flag, separate from TransactMode, so one plan can run
        /// live while the other stays in test.
        /// </summary>
        public bool PayIn3LiveMode { get; set; }

        public bool PayIn4LiveMode { get; set; }

        /// <summary>
        /// The status given to an order paid through this plan.
        /// </summary>
        public OrderStatus PayIn3OrderStatus { get; set; }

        public OrderStatus PayIn4OrderStatus { get; set; }

        public string PayIn3ProductPageAmountSelectors { get; set; }

        public string PayIn4ProductPageAmountSelectors { get; set; }

        public string PayIn3ProductPagePosition { get; set; }

        public string PayIn4ProductPagePosition { get; set; }

        public bool PayIn3ProductPageHideInstallmentAmount { get; set; }

        public bool PayIn4ProductPageHideInstallmentAmount { get; set; }

        public WidgetCurrencyPosition PayIn3ProductPageCurrencyPosition { get; set; }

        public WidgetCurrencyPosition PayIn4ProductPageCurrencyPosition { get; set; }

        public WidgetCurrencyDisplay PayIn3ProductPageCurrencyDisplay { get; set; }

        public WidgetCurrencyDisplay PayIn4ProductPageCurrencyDisplay { get; set; }

        public string PayIn3ProductPageAfterWidgetText { get; set; }

        public string PayIn4ProductPageAfterWidgetText { get; set; }

        public string PayIn3ProductPageStyle { get; set; }

        public string PayIn4ProductPageStyle { get; set; }

        public bool PayIn3ProductPageHideWidget { get; set; }

        public bool PayIn4ProductPageHideWidget { get; set; }

        /// <summary>
        /// The cart page options repeat the product page options, but there is no cart page
        /// counterpart to the after-widget text.
        /// </summary>
        public string PayIn3CartPageAmountSelectors { get; set; }

        public string PayIn4CartPageAmountSelectors { get; set; }

        public string PayIn3CartPagePosition { get; set; }

        public string PayIn4CartPagePosition { get; set; }

        public bool PayIn3CartPageHideInstallmentAmount { get; set; }

        public bool PayIn4CartPageHideInstallmentAmount { get; set; }

        public WidgetCurrencyPosition PayIn3CartPageCurrencyPosition { get; set; }

        public WidgetCurrencyPosition PayIn4CartPageCurrencyPosition { get; set; }

        public WidgetCurrencyDisplay PayIn3CartPageCurrencyDisplay { get; set; }

        public WidgetCurrencyDisplay PayIn4CartPageCurrencyDisplay { get; set; }

        public string PayIn3CartPageStyle { get; set; }

        public string PayIn4CartPageStyle { get; set; }

        public bool PayIn3CartPageHideWidget { get; set; }

        public bool PayIn4CartPageHideWidget { get; set; }

        /// <summary>
        /// A credential stored alongside the API keys, separate from both the test and the live
        /// key.
        /// </summary>
        public string MerchantToken { get; set; }

        /// <summary>
        /// Each list starts out empty rather than null, so a store with none of these values saved
        /// can be read as "nothing disabled" without a null check. The category lists hold numeric
        /// ids, while the others hold strings, despite the shared "Stringified" suffix.
        /// </summary>
        public List<int> PayIn3DisabledCategoriesStringified { get; set; } = new List<int>();

        public List<int> PayIn4DisabledCategoriesStringified { get; set; } = new List<int>();

        public List<string> PayIn3DisabledCountriesStringified { get; set; } = new List<string>();

        public List<string> PayIn4DisabledCountriesStringified { get; set; } = new List<string>();

        public List<string> PayIn3DisabledCurrenciesStringified { get; set; } = new List<string>();

        public List<string> PayIn4DisabledCurrenciesStringified { get; set; } = new List<string>();

        public List<string> PayIn3DisabledLanguagesStringified { get; set; } = new List<string>();

        public List<string> PayIn4DisabledLanguagesStringified { get; set; } = new List<string>();
    }
}

/*
 * Defines the widget data shapes. TelvilorWidgetConfigModel holds a script-loading flag, CSS and
 * one WidgetConfigModel per Product. PaymentInfoModel pairs a total amount with a title and config
 * per Product. The enum properties are serialized with Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Nop.Plugin.Payments.Telvilor.Models
{
    public class PaymentInfoWidgetConfigModel
    {
        public string Title { get; set; }
        public WidgetConfigModel Config { get; set; }
    }

    public class PaymentInfoModel
    {
        public decimal TotalAmount { get; set; }
        public Dictionary<Product, PaymentInfoWidgetConfigModel> Products { get; set; }
    }
    
    public class TelvilorWidgetConfigModel
    {
        public bool LoadJavascript { get; set; }
        public string Css { get; set; }
        /// <summary>
        /// Being keyed by Product allows at most one widget configuration per Product key.
        /// </summary>
        public Dictionary<Product, WidgetConfigModel> Widgets { get; set; }
    }

    public class WidgetConfigModel
    {
        public string Position { get; set; }
        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number; the two
        /// currency enums below work the same way, so renaming a member changes the JSON output.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WidgetType Type { get; set; }
        public bool HideWidget { get; set; }
        public string Style { get; set; }
        public string AfterWidgetText { get; set; }
        public string Locale { get; set; }
        /// <summary>
        /// These limits are whole numbers, unlike the decimal limits in the retail models, so
        /// fractional amounts cannot be held here.
        /// </summary>
        public int MinAmount { get; set; }
        public int MaxAmount { get; set; }
        public bool HideInstallments { get; set; }
        public string MerchantToken { get; set; }
        public string Environment { get; set; }
        public bool HideLearnMore { get; set; }
        public string Alignment { get; set; }
        public string DarkMode { get; set; }
        public string AmountSeparator { get; set; }
        public List<string> AmountSelectors { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public WidgetCurrencyPosition CurrencyPosition { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public WidgetCurrencyDisplay CurrencyDisplay { get; set; }
    }
}

/*
 * Carries amount limits, installment count, language and logo or price display options for a
 * retail page. RetailViewModel adds a product id and a text flag for one product.
 * RetailVariantViewModel groups several such per-product models under one set of shared base
 * values.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Payments.Telvilor.Models
{
    public class RetailBaseViewModel
    {
        /// <summary>
        /// These limits are plain decimals with no currency attached, unlike the AmountCurrency
        /// limits in TelvilorConfiguration.
        /// </summary>
        public decimal MaxAmount { get; set; }
        public decimal MinAmount { get; set; }
        public string CurrentPage { get; set; }
        /// <summary>
        /// Held as text, like NumberOfPayments in TelvilorConfiguration.
        /// </summary>
        public string NumberOfInstallments { get; set; }
        public decimal Amount { get; set; }
        public string CurrentLanguage { get; set; }
        /// <summary>
        /// ShowHideLogo and HidePrice are strings, not booleans, so code reading them must compare
        /// text values.
        /// </summary>
        public string ShowHideLogo { get; set; }
        public string HidePrice { get; set; }
        public string Size { get; set; }
        public string PriceColor { get; set; }
        public string LogoColor { get; set; }
        public string LogoSize { get; set; }
        public string LogoAlignment { get; set; }
        public string PriceSelector { get; set; }
        public string PriceBoxSelector { get; set; }
    }

    public class RetailViewModel : RetailBaseViewModel
    {
        public bool ShowText { get; set; }
        public int ProductId { get; set; }
    }

    public class RetailVariantViewModel : RetailBaseViewModel
    {
        public IList<RetailViewModel> SubModels { get; set; }
    }
}


/*
 * Holds what a retail widget view needs: the minimum and maximum amounts it applies to, the number
 * of installments, the amount shown, the language, and display settings for logo, price, size,
 * colors, alignment and page selectors. Most settings are plain strings.
 */
namespace Nop.Plugin.Payments.TelviLor.Models
{
    public class RetailBaseViewModel
    {
        public decimal MaxAmount { get; set; }
        public decimal MinAmount { get; set; }
        
        public string CurrentPage { get; set; }
        public string NumberOfInstallments { get; set; }
        
        public decimal Amount { get; set; }
        public string CurrentLanguage { get; set; }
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
}

/*
 * Holds the configuration: minimum and maximum amounts each paired with a currency, plus the
 * number of payments as a string.
 */
namespace Nop.Plugin.Payments.TelviLor.Models
{
    public class TelviLorConfiguration
    {
        public AmountCurrency MinimumAmount { get; set; }
        public AmountCurrency MaximumAmount { get; set; }
        public string NumberOfPayments { get; set; }
    }
    
    public class AmountCurrency
    {
        public decimal Amount { get; set; }
        public string Currency { get; set; }
    }
}

/*
 * Describes the payment limits as amounts paired with a currency code, and the number of payments
 * as text.
 */
namespace Nop.Plugin.Payments.Telvilor.Models;

public class TelvilorConfiguration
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

/*
 * Holds a product's price for display: the old, current and discounted prices as formatted strings
 * beside their decimal values, plus flags that change how or whether prices appear.
 */
namespace Nop.Plugin.Payments.Telvilor.Models;

public class ProductPriceModel
{
    public string CurrencyCode { get; set; }
    public string OldPrice { get; set; }
    public string Price { get; set; }
    public string PriceWithDiscount { get; set; }
    public decimal PriceValue { get; set; }
    public decimal PriceWithDiscountValue { get; set; }
    public bool CustomerEntersPrice { get; set; }
    public bool CallForPrice { get; set; }
    public int ProductId { get; set; }
    public bool HidePrices { get; set; }
    public bool DisplayTaxShippingInfo { get; set; }
}

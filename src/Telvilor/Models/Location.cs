/*
 * Places where the payment option is evaluated; only CheckoutPage and ActionFilter apply country
 * checks.
 */
namespace Nop.Plugin.Payments.TelviLor.Models;
public enum Location
{
    ProductPage,
    VariantProduct,
    CartPage,
    CheckoutPage,
    ActionFilter
}

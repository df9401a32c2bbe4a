/*
 * Adds per-product fields to the base widget model, and lets a variant model group several product
 * models under SubModels.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Payments.TelviLor.Models
{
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

/*
 * Renders the TelviLor payment information partial from its fixed plugin view path, without
 * passing any model.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

namespace Nop.Plugin.Payments.TelviLor.Components
{
    [ViewComponent(Name = "PaymentTelviLor")]
    public class PaymentTelviLorViewComponent : NopViewComponent
    {
        public IViewComponentResult Invoke() => View("~/Plugins/Payments.TelviLor/Views/PaymentInfo.cshtml");
    }
}

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Payments.TelviLor.Infrastructure
{
    /// <summary>
    /// Represents plugin route provider
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // Fixed paths the checkout service and shopper redirects reach; changing them breaks
            // any URL already built from these paths, such as the confirm and cancel URLs in
            // Merchant.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.TelviLor.TelviLorHandler", "Plugins/PaymentTelviLor/TelviLorHandler",
                 new { controller = "PaymentTelviLor", action = "TelviLorHandler" });

            // Both routes target the PaymentTelviLor controller, so its class and action names
            // must stay in step with these values.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.TelviLor.CancelOrder", "Plugins/PaymentTelviLor/CancelOrder",
               new { controller = "PaymentTelviLor", action = "CancelOrder" });
        }

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => 0;
    }
}

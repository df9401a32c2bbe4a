/*
 * Maps two plugin endpoints, the handler and the cancel-order action on the PaymentTelvilor
 * controller, under the shop's language route pattern. Each route is named by a constant from
 * TelvilorDefaults.Route, so other code can build these links by name.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace Nop.Plugin.Payments.Telvilor.Infrastructure
{
    /// <summary>
    /// Represents plugin route provider
    /// </summary>
    public class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // Both paths start with the pattern from the base provider, so they follow the same
            // language-prefix rule as the shop's other routes.
            var langRoute = GetLanguageRoutePattern();

            endpointRouteBuilder.MapControllerRoute(TelvilorDefaults.Route.HANDLER, $"{langRoute}/Plugins/PaymentTelvilor/TelvilorHandler",
                new { controller = "PaymentTelvilor", action = "TelvilorHandler" });

            endpointRouteBuilder.MapControllerRoute(TelvilorDefaults.Route.CANCEL_ORDER, $"{langRoute}/Plugins/PaymentTelvilor/CancelOrder",
                new { controller = "PaymentTelvilor", action = "CancelOrder" });
        }

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => 0;
    }
}

using Nop.Services.Localization;

namespace Nop.Plugin.Payments.Telvilor;

/// <summary>
/// Represents plugin constants
/// </summary>
public class TelvilorDefaults
{
    /// <summary>
    /// Gets a plugin system name
    /// </summary>
    public const string SYSTEM_NAME = "Payments.Telvilor";

    /// <summary>
    /// Gets a product attribute name
    /// </summary>
    public const string PRODUCT_SELECTED_ATTRIBUTE_NAME = "Telvilor.ProductSelected";

    /// <summary>
    /// Gets a order product attribute name
    /// </summary>
    public const string ORDER_PRODUCT_ATTRIBUTE = "Telvilor.OrderProduct";

    #region Routes

    /// <summary>
    /// Represents names of routes
    /// </summary>
    public static class Route
    {
        /// <summary>
        /// Handler route name
        /// </summary>
        public const string HANDLER = "Plugin.Payments.Telvilor.TelvilorHandler";

        /// <summary>
        /// Cancel order route name
        /// </summary>
        public const string CANCEL_ORDER = "Plugin.Payments.Telvilor.CancelOrder";
    }

    #endregion
}

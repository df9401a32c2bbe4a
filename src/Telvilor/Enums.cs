namespace Nop.Plugin.Payments.Telvilor;

/// <summary>
/// The instalment plans: pay in 3 and pay in 4
/// </summary>
public enum Product
{
    PayIn3,
    PayIn4
}

/// <summary>
/// Whether an approved payment is only authorized (and captured later by the admin) or captured at once
/// </summary>
public enum TransactMode
{
    Authorize = 1,
    AuthorizeAndCapture = 2
}

/// <summary>
/// The page kind a widget is drawn for
/// </summary>
public enum WidgetType
{
    Product,
    Checkout
}

public enum WidgetCurrencyPosition
{
    Before,
    After
}

public enum WidgetCurrencyDisplay
{
    Symbol,
    Code
}

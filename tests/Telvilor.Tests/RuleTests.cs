/*
 * Exercises the Telvilor payment plugin through the running example shop. Each test first calls
 * ResetAsync on the shared fixture with its own settings change. It then either drives the shop
 * over HTTP (cart, checkout, return and cancel handlers, admin pages) or resolves IPaymentMethod
 * and ISettingService in a request scope. It checks the rendered HTML, notifications, log entries
 * and order state. The tests share one fixture through the "shop" collection, so the reset at the
 * start of each test is what keeps one test's settings, cart and cookies out of the next.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Telvilor;
using Nop.Services.Configuration;
using Nop.Services.Payments;
using Xunit;

namespace Telvilor.Tests;

/// <summary>The rules the jobs rest on: plan availability, widget settings, return handler, admin operations, store scope.</summary>
[Collection("shop")]
public class RuleTests(ShopFixture shop)
{
    /// <summary>
    /// PayIn3 counts as offered only when the checkout HTML contains a Product input whose value is
    /// PayIn3. The check is a plain substring match, so a different attribute order or quoting in
    /// the view reads as not offered.
    /// </summary>
    private async Task<bool> PayIn3OfferedAsync() =>
        (await shop.Client.GetStringAsync("/Checkout")).Contains("name=\"Product\" value=\"PayIn3\"");

    /// <summary>
    /// Each row gives a rule name, a change applied on top of the reset settings, and whether
    /// PayIn3 should be offered. The min and max rows fix the product 1 cart total at 125: 125
    /// passes both bounds, while a minimum of 126 or a maximum of 124 hides the plan. The rows also
    /// imply that category 1 is in the product's category chain and 3 is not. The defaults they
    /// assume are billing country IT, currency EUR and language en, and PayIn4's lists have no
    /// effect on PayIn3.
    /// </summary>
    public static TheoryData<string, Action<TelvilorPaymentSettings>, bool> PlanRules => new()
    {
        { "enabled", s => { }, true },
        { "disabled", s => s.PayIn3Enable = false, false },
        { "min equal to the total", s => s.PayIn3Min = 125, true },
        { "min above the total", s => s.PayIn3Min = 126, false },
        { "max equal to the total", s => s.PayIn3Max = 125, true },
        { "max below the total", s => s.PayIn3Max = 124, false },
        { "parent category disabled", s => s.PayIn3DisabledCategoriesStringified = [1], false },
        { "other category disabled", s => s.PayIn3DisabledCategoriesStringified = [3], true },
        { "billing country disabled", s => s.PayIn3DisabledCountriesStringified = ["IT"], false },
        { "currency disabled", s => s.PayIn3DisabledCurrenciesStringified = ["EUR"], false },
        { "language disabled", s => s.PayIn3DisabledLanguagesStringified = ["en"], false },
        { "other plan's lists", s => s.PayIn4DisabledCountriesStringified = ["IT"], true }
    };

    /// <summary>
    /// The rule name is passed as the assertion message, so a failing row is identified by name.
    /// </summary>
    [Theory]
    [MemberData(nameof(PlanRules))]
    public async Task PlanAvailabilityAtCheckout(string rule, Action<TelvilorPaymentSettings> settings, bool offered)
    {
        // The cart is filled after the reset because ResetAsync clears the cart items.
        await shop.ResetAsync(settings);
        await shop.AddToCartAsync(1);
        Assert.True(offered == await PayIn3OfferedAsync(), rule);
    }

    [Fact]
    public async Task CustomerWithoutBillingCountryPassesTheCountryRule()
    {
        await shop.ResetAsync(s => s.PayIn3DisabledCountriesStringified = ["IT"]);
        await shop.AddToCartAsync(1);
        // The billing address is removed after the reset, which would otherwise set it back to
        // address 1. PayIn3 still shows with IT disabled, so the country rule is skipped when
        // there is no billing address.
        shop.Data.Customers[0].BillingAddressId = null;
        Assert.True(await PayIn3OfferedAsync());
    }

    [Fact]
    public async Task PickedCurrencyAndLanguageDecide()
    {
        // USD is disabled, but the cart is priced in the default currency, so the plan is still
        // shown.
        await shop.ResetAsync(s => s.PayIn3DisabledCurrenciesStringified = ["USD"]);
        await shop.AddToCartAsync(1);
        Assert.True(await PayIn3OfferedAsync());
        // Only the cookie changes between the two requests, so the currency the shopper picked,
        // not the store default, decides the currency rule.
        shop.Cookie("currency", "USD");
        Assert.False(await PayIn3OfferedAsync());

        // The second reset gives the client a new cookie container, so the USD cookie from the
        // first half no longer applies.
        await shop.ResetAsync(s => s.PayIn3DisabledLanguagesStringified = ["it"]);
        await shop.AddToCartAsync(1);
        shop.Cookie("language", "it");
        Assert.False(await PayIn3OfferedAsync());
    }

    [Fact]
    public async Task AmountIsConvertedToTheWorkingCurrency()
    {
        // 125 EUR is 137.50 USD, above a maximum of 130.
        await shop.ResetAsync(s => s.PayIn3Max = 130);
        await shop.AddToCartAsync(1);
        // In EUR the 125 total is within the 130 maximum.
        Assert.True(await PayIn3OfferedAsync());
        shop.Cookie("currency", "USD");
        // The comparison uses the amount after conversion into the cookie's currency, not the
        // stored price.
        Assert.False(await PayIn3OfferedAsync());
    }

    [Fact]
    public async Task CartWidgetIgnoresTheAmountButNotTheOtherRules()
    {
        // A maximum of 10 is below the 125 total.
        await shop.ResetAsync(s => s.PayIn3Max = 10);
        await shop.AddToCartAsync(1);
        // The cart widget still renders with the amount outside the range, while checkout hides
        // the plan.
        Assert.Contains("data-product=\"PayIn3\"", await shop.Client.GetStringAsync("/ShoppingCart/Cart"));
        Assert.False(await PayIn3OfferedAsync());

        // SetSettingsAsync keeps the cart, unlike ResetAsync. Disabling category 2 removes the
        // cart widget, so category rules still apply there.
        await shop.SetSettingsAsync(s => s.PayIn3DisabledCategoriesStringified = [2]);
        Assert.DoesNotContain("data-product=\"PayIn3\"", await shop.Client.GetStringAsync("/ShoppingCart/Cart"));
    }

    [Fact]
    public async Task DescriptionForPayIn4Alone()
    {
        // The PayIn4 minimum of 100 is below the 125 total, so PayIn4 stays available.
        await shop.ResetAsync(s => s.PayIn4Min = 100);
        await shop.AddToCartAsync(1);
        await shop.SetSettingsAsync(s => s.PayIn3Enable = false);
        // With PayIn3 disabled, checkout must show the description text used when PayIn4 is the
        // only plan.
        Assert.Contains("payment-description\">Paga in 4 rate da senza interessi<", await shop.Client.GetStringAsync("/Checkout"));
    }

    [Fact]
    public async Task WidgetReadsQuotedAmountSelectorsAndPageSettings()
    {
        await shop.ResetAsync(s =>
        {
            // The selector string mixes two quoted selectors with an unquoted word. The assertion
            // below expects only the quoted parts in the config, so unquoted text is dropped.
            s.PayIn3ProductPageAmountSelectors = "\"#price > span\", ignored \".total\"";
            s.PayIn3ProductPageAfterWidgetText = "After";
            s.PayIn3ProductPageCurrencyDisplay = WidgetCurrencyDisplay.Code;
            // With LoadJavascript off, the page must not reference the widget script.
            s.LoadJavascript = false;
        });
        var html = await shop.Client.GetStringAsync("/product/1");
        // The lazy match takes the JSON inside the first script element tagged with the PayIn3
        // product. Group 1 is empty if there is no match, and the Contains checks then fail.
        var config = Regex.Match(html, "data-product=\"PayIn3\">(.*?)</script>").Groups[1].Value;
        Assert.Contains("\"AmountSelectors\":[\"#price \\u003e span\",\".total\"]", config);
        Assert.Contains("\"AfterWidgetText\":\"After\"", config);
        Assert.Contains("\"CurrencyDisplay\":\"Code\"", config);
        Assert.DoesNotContain("telvilor-widget.js", html);
    }

    /// <summary>
    /// {token} is replaced with the order's own token and {other} with the other order's former
    /// token. The second value is a substring expected in a log entry's short message.
    /// </summary>
    public static TheoryData<string, string> HandlerFailures => new()
    {
        { "product=PayIn3&orderToken={token}&status=FAILURE", "The payment was not successful" },
        { "product=PayIn5&orderToken={token}&status=SUCCESS", "Product  not valid." },
        { "product=PayIn3&orderToken=unknown&status=SUCCESS", "Error Trying to get the status" },
        { "product=PayIn3&orderToken={other}&status=SUCCESS", "AuthorizationTransactionId order differ from orderToken." }
    };

    [Theory]
    [MemberData(nameof(HandlerFailures))]
    public async Task ReturnHandlerFailureLeavesTheOrder(string query, string logged)
    {
        await shop.ResetAsync();
        var (order, page) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(page, "approve");
        // The second order is approved so the provider holds a real payment for it.
        var (other, otherPage) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(otherPage, "approve");
        Assert.Equal(PaymentStatus.Paid, other.PaymentStatus);
        // The other order's payment, pointed at by a token the order no longer holds.
        var otherToken = other.AuthorizationTransactionId;
        // After the replacement no order holds otherToken, yet the provider still knows it. That
        // is what the last row relies on.
        other.AuthorizationTransactionId = "replaced";
        // The status is set to Pending so the final assertion can show that the handler left it
        // untouched.
        order.PaymentStatus = PaymentStatus.Pending;

        var url = "/Plugins/PaymentTelvilor/TelvilorHandler?" + query.Replace("{token}", order.AuthorizationTransactionId).Replace("{other}", otherToken);
        var home = await shop.Client.GetAsync(url);

        // After the redirects are followed, the last request URI must be the shop home page.
        Assert.Equal(new Uri(shop.Shop.Url + "/"), home.RequestMessage.RequestUri);
        Assert.Contains("There where some problem", ShopFixture.Notifications(await home.Content.ReadAsStringAsync()));
        Assert.Contains(shop.Data.Logs, l => l.ShortMessage.Contains(logged));
        Assert.Equal(PaymentStatus.Pending, order.PaymentStatus);
    }

    [Fact]
    public async Task CancelWithoutTokenOnlyWarns()
    {
        await shop.ResetAsync();
        var (order, _) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        // The query has a product but no orderToken.
        var home = await shop.Client.GetAsync("/Plugins/PaymentTelvilor/CancelOrder?product=PayIn3");

        Assert.Contains("You returned back from Telvilor", ShopFixture.Notifications(await home.Content.ReadAsStringAsync()));
        Assert.Contains(shop.Data.Logs, l => l.ShortMessage == "OrderToken or Product not found in query string.");
        // The order keeps its Pending status; only a notification and a log entry result.
        Assert.Equal(OrderStatus.Pending, order.OrderStatus);
    }

    [Fact]
    public async Task CaptureAndVoidNeedAnAuthorizedOrder()
    {
        // In Authorize mode, the order placed without an approval is not in Authorized status.
        await shop.ResetAsync(s => s.TransactMode = TransactMode.Authorize);
        var (order, _) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        var (capture, @void) = await shop.InScopeAsync(async s =>
        {
            var method = s.GetRequiredService<IPaymentMethod>();
            Assert.True(method.SupportCapture && method.SupportVoid);
            return (await method.CaptureAsync(new() { Order = order }), await method.VoidAsync(new() { Order = order }));
        });
        // Capture and void both refuse with the same message before contacting the provider.
        Assert.Equal(["Order is not in Authorized status."], capture.Errors);
        Assert.Equal(["Order is not in Authorized status."], @void.Errors);

        // Authorized here, but the provider has no such payment: its answer becomes the error.
        order.PaymentStatus = PaymentStatus.Authorized;
        var failed = await shop.InScopeAsync(s => s.GetRequiredService<IPaymentMethod>().CaptureAsync(new() { Order = order }));
        // The provider's reply, which says the payment was only created, is passed through as the
        // error text.
        Assert.Equal(["The payment is created, not authorized."], failed.Errors);
    }

    [Fact]
    public async Task RefundChecksStatusAndAmount()
    {
        await shop.ResetAsync(s => s.TransactMode = TransactMode.Authorize);
        var (order, page) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(page, "approve");
        // Each call runs in a fresh scope and asks for a partial refund of the given amount.
        Task<RefundPaymentResult> RefundAsync(decimal amount) => shop.InScopeAsync(s =>
            s.GetRequiredService<IPaymentMethod>().RefundAsync(new() { Order = order, AmountToRefund = amount, IsPartialRefund = true }));

        // After approval in Authorize mode, a refund is refused until the payment is captured.
        Assert.Equal(["Invalid Order state to perform the refund."], (await RefundAsync(10)).Errors);

        // The capture goes through the shop's admin endpoint.
        await shop.PostAsync($"/Admin/Shop/Capture/{order.Id}");
        Assert.Equal(["Amount to refund must be greater than zero."], (await RefundAsync(0)).Errors);
        // 200 is above the 125 order total, so the error names 125.00 as the limit.
        Assert.Contains("at most 125.00", (await RefundAsync(200)).Errors.Single());
        var partial = await RefundAsync(10);
        Assert.True(partial.Success);
        // A refund of 10 out of 125 leaves the payment partially refunded.
        Assert.Equal(PaymentStatus.PartiallyRefunded, partial.NewPaymentStatus);
    }

    [Fact]
    public async Task UnknownPlanInPaymentInfoIsRejected()
    {
        await shop.ResetAsync();
        // PayIn5 is not a known plan, so building the payment info throws ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => shop.InScopeAsync(s => s.GetRequiredService<IPaymentMethod>()
            .GetPaymentInfoAsync(new FormCollection(new() { ["Product"] = new StringValues("PayIn5") }))));
    }

    [Fact]
    public async Task SettingsSavedForTheStoreScope()
    {
        await shop.ResetAsync();
        // A store scope of 1 makes the configure page render the per-store override checkboxes.
        shop.Cookie("storeScope", "1");
        var html = await shop.Client.GetStringAsync("/Admin/PaymentTelvilor/Configure");
        Assert.Contains("name=\"TestApiKey_OverrideForStore\"", html);
        // The antiforgery token from the form must be posted back with the save.
        var token = ShopFixture.Token(html);
        // PayIn3Min is posted without its override flag, while TestApiKey carries one.
        await shop.PostAsync("/Admin/PaymentTelvilor/Configure", ("__RequestVerificationToken", token), ("save", "save"),
            ("TestApiKey", "store-key"), ("TestApiKey_OverrideForStore", "true"), ("PayIn3Min", "7"));

        var (all, store) = await shop.InScopeAsync(async s =>
        {
            var settings = s.GetRequiredService<ISettingService>();
            return (await settings.LoadSettingAsync<TelvilorPaymentSettings>(), await settings.LoadSettingAsync<TelvilorPaymentSettings>(1));
        });
        // The key is stored for store 1 only, and the default scope keeps its installed value.
        Assert.Equal(("YOUR_TEST_API_KEY", "store-key"), (all.TestApiKey, store.TestApiKey));
        // PayIn3Min stays at 5 in both scopes, so in store scope a field posted without its
        // override flag is not written at all.
        Assert.Equal((5, 5), (all.PayIn3Min, store.PayIn3Min));
    }
}

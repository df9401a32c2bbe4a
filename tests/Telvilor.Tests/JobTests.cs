using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System.Text.RegularExpressions;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Telvilor;
using Nop.Plugin.Payments.Telvilor.Migrations;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Xunit;

namespace Telvilor.Tests;

/// <summary>One test for each job of the plugin, through the example shop.</summary>
[Collection("shop")]
public class JobTests(ShopFixture shop)
{
    private async Task<string> GetAsync(string url) => await shop.Client.GetStringAsync(url);

    /// <summary>The plugins page's button, posting its hidden field as the page renders it.</summary>
    private async Task PressInstallButtonAsync() => await shop.PostAsync("/Admin/Shop/Install",
        ("install", Regex.Match(await GetAsync("/Admin/Shop"), "name=\"install\" value=\"(\\w+)\"").Groups[1].Value));

    [Fact]
    public async Task InstallAndUninstall()
    {
        // After a reset the plugin is installed, so the first press uninstalls it. Each press
        // posts back whatever install value the page has just rendered, so the same helper toggles
        // both ways.
        await shop.ResetAsync();
        await PressInstallButtonAsync();
        Assert.DoesNotContain(shop.Data.Settings, s => s.Name.StartsWith("telvilorpaymentsettings."));
        Assert.DoesNotContain(shop.Data.Resources, r => r.ResourceName.StartsWith("Plugins.Payments.Telvilor"));
        var widgets = await shop.InScopeAsync(s => s.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>());
        Assert.DoesNotContain("Payments.Telvilor", widgets.ActiveWidgetSystemNames);

        // The second press installs again: it writes default settings such as payin4max 1500, adds
        // the locale texts and activates the widget.
        await PressInstallButtonAsync();
        Assert.Contains(shop.Data.Settings, s => s.Name == "telvilorpaymentsettings.payin4max" && s.Value == "1500");
        Assert.Contains(shop.Data.Resources, r => r.ResourceName == "Plugins.Payments.Telvilor.Fields.PayIn3");
        widgets = await shop.InScopeAsync(s => s.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>());
        Assert.Contains("Payments.Telvilor", widgets.ActiveWidgetSystemNames);
    }

    [Fact]
    public async Task ConfigurePageShowsStoredSettingsAndPickers()
    {
        // Only these settings are seeded. The selected Hook and order status below come from the
        // defaults.
        await shop.ResetAsync(s =>
        {
            s.TestApiKey = "test-key-1";
            s.TransactMode = TransactMode.Authorize;
            s.PayIn4DisabledCountriesStringified = ["FR"];
            s.PayIn3DisabledCategoriesStringified = [2];
        });
        var html = await GetAsync("/Admin/PaymentTelvilor/Configure");

        Assert.Contains("value=\"test-key-1\"", html);
        // Enum options use the enum's number as value and its name as text, so
        // TransactMode.Authorize renders as value 1.
        Assert.Contains("<option selected=\"selected\" value=\"1\">Authorize</option>", html);
        Assert.Contains("<option selected=\"selected\" value=\"head_html_tag\">HeadHtmlTag</option>", html);
        // Category 2 is listed with its parent's name joined by " >> ", which the HTML encodes as
        // &gt;&gt;. The option value stays the category id.
        Assert.Contains("<option selected=\"selected\" value=\"2\">Clothing &gt;&gt; Shoes</option>", html);
        // Country, currency and language pickers use codes as values. Only stored codes are
        // selected, so EUR and it appear unselected.
        Assert.Contains("<option selected=\"selected\" value=\"FR\">France</option>", html);
        Assert.Contains("<option value=\"EUR\">Euro</option>", html);
        Assert.Contains("<option value=\"it\">Italiano</option>", html);
        Assert.Contains("<option selected=\"selected\" value=\"Processing\">Processing</option>", html);
        Assert.Contains("<option value=\"After\">After</option>", html);
        Assert.Contains("<option value=\"Code\">Code</option>", html);
    }

    [Fact]
    public async Task SaveStoresPostedSettings()
    {
        await shop.ResetAsync();
        // The anti-forgery token must be taken from a rendered page and posted back with the form.
        var token = ShopFixture.Token(await GetAsync("/Admin/PaymentTelvilor/Configure"));
        // The "save" field picks the save action, because actions on this URL are chosen by the
        // submit button name the form carries. TransactModeId 1 maps to Authorize.
        var response = await shop.PostAsync("/Admin/PaymentTelvilor/Configure", ("__RequestVerificationToken", token), ("save", "save"),
            ("TransactModeId", "1"), ("TestApiKey", "posted-key"), ("PayIn3Enable", "true"), ("PayIn3Min", "10"), ("PayIn3Max", "500"),
            ("PayIn4DisabledCurrencies", "EUR"), ("Hook", "footer"), ("PayIn3OrderStatus", "Complete"), ("TestUrl", "http://127.0.0.1:1/test"));
        var html = await response.Content.ReadAsStringAsync();

        var stored = await shop.InScopeAsync(s => s.GetRequiredService<ISettingService>().LoadSettingAsync<TelvilorPaymentSettings>());
        Assert.Equal(TransactMode.Authorize, stored.TransactMode);
        Assert.Equal("posted-key", stored.TestApiKey);
        Assert.Equal((10, 500), (stored.PayIn3Min, stored.PayIn3Max));
        Assert.Equal(["EUR"], stored.PayIn4DisabledCurrenciesStringified);
        Assert.Equal(("footer", OrderStatus.Complete), (stored.Hook, stored.PayIn3OrderStatus));
        Assert.Equal("http://127.0.0.1:1/test", stored.TestUrl);
        // The answer is the configure page again, showing the success notification and the newly
        // stored values.
        Assert.Contains("The plugin has been saved.", ShopFixture.Notifications(html));
        Assert.Contains("value=\"posted-key\"", html);
        Assert.Contains("<option selected=\"selected\" value=\"1\">Authorize</option>", html);
    }

    [Fact]
    public async Task InstallLanguagesRewritesTranslations()
    {
        await shop.ResetAsync();
        var token = ShopFixture.Token(await GetAsync("/Admin/PaymentTelvilor/Configure"));
        // One text is edited and one is deleted, so the checks below show that installing
        // languages both overwrites changed texts and re-adds missing ones.
        shop.Data.Resources.First(r => r.ResourceName == "Plugins.Payments.Telvilor.Configuration.Save").ResourceValue = "edited";
        shop.Data.Resources.RemoveAll(r => r.ResourceName == "Plugins.Payments.Telvilor.Fields.Hook");

        // Posting "install-languages" instead of "save" picks the other action on the same URL.
        // The field's value does not matter.
        var response = await shop.PostAsync("/Admin/PaymentTelvilor/Configure", ("__RequestVerificationToken", token), ("install-languages", "x"));
        var html = await response.Content.ReadAsStringAsync();

        Assert.Contains("Save settings</button>", html);
        Assert.Contains("<label for=\"Hook\">Hook</label>", html);
        Assert.Equal(2, shop.Data.Resources.Count(r => r.ResourceName == "Plugins.Payments.Telvilor.Fields.Hook"));
    }

    [Fact]
    public async Task WidgetConfigsOnProductCartAndCheckoutPagesOnly()
    {
        // Two settings are set through tuple assignment. Live mode is why the PayIn4 config below
        // has a null Environment, while PayIn3 stays on integration with the test merchant token.
        await shop.ResetAsync(s => (s.CustomCss, s.PayIn4LiveMode) = (".telvilor { color: red }", true));
        var product = await GetAsync("/product/1");
        Assert.Matches("data-product=\"PayIn3\">[^<]*\"MerchantToken\":\"TEST_MERCHANT_TOKEN\",\"Environment\":\"integration\"", product);
        Assert.Matches("data-product=\"PayIn4\">[^<]*\"Environment\":null", product);
        Assert.Contains("<style class=\"telvilor-custom-css\">.telvilor { color: red }</style>", product);
        Assert.Contains("data-product=\"PayIn3\">{\"Position\":\"#product-details-form", product);
        Assert.Contains("data-product=\"PayIn4\"", product);
        Assert.Contains("telvilor-widget.js", product);

        // The home page gets no widget config, so widgets render only on the product, cart and
        // checkout pages.
        Assert.DoesNotContain("telvilor-widget-config", await GetAsync("/"));

        await shop.AddToCartAsync(1);
        // Cart and checkout both place the widget in the cart totals. The Type field is Product on
        // the cart and Checkout on the checkout page.
        Assert.Contains("data-product=\"PayIn3\">{\"Position\":\".cart-footer .totals .total-info\",\"Type\":\"Product\"", await GetAsync("/ShoppingCart/Cart"));
        var checkout = await GetAsync("/Checkout");
        Assert.Contains("data-product=\"PayIn4\">{\"Position\":\".cart-footer .totals .total-info\",\"Type\":\"Checkout\"", checkout);
        Assert.Matches("data-product=\"PayIn3\"\\s+data-amount=[^>]*>[^<]*\"Environment\":\"integration\"", checkout);
    }

    [Fact]
    public async Task PaymentMethodOfferedWithDescriptionOrHidden()
    {
        await shop.ResetAsync();
        await shop.AddToCartAsync(1);
        Assert.Contains("payment-description\">Paga in 3 rate da senza interessi<", await GetAsync("/Checkout"));

        // By default only Pay in 3 is described for this cart. Setting PayIn4Max to 2000 and
        // PayIn4Min to 100 adds Pay in 4 to the description.
        await shop.SetSettingsAsync(s => s.PayIn4Max = 2000);
        await shop.SetSettingsAsync(s => s.PayIn4Min = 100);
        Assert.Contains("payment-description\">Paga in 3 o 4 rate da senza interessi<", await GetAsync("/Checkout"));

        // Chained assignment turns off both plans, which leaves the shop with no payment method to
        // offer.
        await shop.SetSettingsAsync(s => s.PayIn3Enable = s.PayIn4Enable = false);
        Assert.Contains("No payment method is available", await GetAsync("/Checkout"));
    }

    [Fact]
    public async Task PaymentInfoListsAllowedPlansAndKeepsTheChoice()
    {
        // A PayIn4Min of 100 lets the 125.00 cart qualify for Pay in 4 too, so both radios appear,
        // with Pay in 3 checked.
        await shop.ResetAsync(s => s.PayIn4Min = 100);
        await shop.AddToCartAsync(1);
        var html = await GetAsync("/Checkout");
        Assert.Contains("<input type=\"radio\" name=\"Product\" value=\"PayIn3\" checked=\"checked\" /> Telvilor Pay in 3", html);
        Assert.Contains("<input type=\"radio\" name=\"Product\" value=\"PayIn4\" /> Telvilor Pay in 4", html);
        Assert.Contains("data-amount=\"125.00\"", html);

        var request = await shop.InScopeAsync(async s =>
        {
            // The payment method is called directly with a posted Product of PayIn4. Validation
            // must return no errors, and the payment info must carry the Pay in 4 system name.
            var method = s.GetRequiredService<IPaymentMethod>();
            var form = new FormCollection(new() { ["Product"] = new StringValues("PayIn4") });
            Assert.Empty(await method.ValidatePaymentFormAsync(form));
            return await method.GetPaymentInfoAsync(form);
        });
        Assert.Equal("Telvilor Pay in 4", request.PaymentMethodSystemName);
        // The default passed here is PayIn3, so reading PayIn4 proves that GetPaymentInfoAsync
        // stored the choice on the first customer.
        var chosen = await shop.InScopeAsync(s => s.GetRequiredService<IGenericAttributeService>()
            .GetAttributeAsync<Product>(shop.Data.Customers[0], TelvilorDefaults.PRODUCT_SELECTED_ATTRIBUTE_NAME, 1, Product.PayIn3));
        Assert.Equal(Product.PayIn4, chosen);
    }

    [Fact]
    public async Task PlaceOrderRedirectsToTheProvider()
    {
        await shop.ResetAsync();
        var (order, page) = await shop.PlaceOrderAsync(2, Product.PayIn4);
        var html = await page.Content.ReadAsStringAsync();

        Assert.StartsWith(shop.Shop.ApiUrl + "/checkout/" + order.AuthorizationTransactionId, page.RequestMessage.RequestUri.ToString());
        Assert.Contains("Telvilor: pay in 4", html);
        Assert.Contains("1205.00 EUR", html);
        // Until the shopper answers at the provider, the order stays pending. The cart is already
        // emptied, though, and the chosen plan is saved on the order.
        Assert.Equal((OrderStatus.Pending, PaymentStatus.Pending), (order.OrderStatus, order.PaymentStatus));
        Assert.Empty(shop.Data.CartItems);
        var orderProduct = await shop.InScopeAsync(s => s.GetRequiredService<IGenericAttributeService>()
            .GetAttributeAsync<Product>(order, TelvilorDefaults.ORDER_PRODUCT_ATTRIBUTE, 0, Product.PayIn3));
        Assert.Equal(Product.PayIn4, orderProduct);
    }

    [Fact]
    public async Task ReturnFromProviderPaysOrAuthorizesTheOrder()
    {
        await shop.ResetAsync();
        var (order, page) = await shop.PlaceOrderAsync(2, Product.PayIn4);
        // Approving redirects back to the shop's completed page. In the default mode the payment
        // is captured at once, so the order is paid and its capture id equals the authorization
        // token.
        var completed = await shop.ChooseAsync(page, "approve");
        Assert.EndsWith("/checkout/completed/" + order.Id, completed.RequestMessage.RequestUri.ToString());
        Assert.Equal((OrderStatus.Processing, PaymentStatus.Paid), (order.OrderStatus, order.PaymentStatus));
        Assert.Equal(order.AuthorizationTransactionId, order.CaptureTransactionId);

        // In Authorize mode the same approval only authorizes the payment: the order stays pending
        // and no capture id is set.
        await shop.SetSettingsAsync(s => s.TransactMode = TransactMode.Authorize);
        (order, page) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(page, "approve");
        Assert.Equal((OrderStatus.Pending, PaymentStatus.Authorized), (order.OrderStatus, order.PaymentStatus));
        Assert.Null(order.CaptureTransactionId);
    }

    [Fact]
    public async Task CancelAtProviderCancelsTheOrder()
    {
        await shop.ResetAsync();
        var (order, page) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        // Cancelling at the provider cancels the order and sends the shopper to the shop home page
        // with a notification.
        var home = await shop.ChooseAsync(page, "cancel");

        Assert.Equal(OrderStatus.Cancelled, order.OrderStatus);
        Assert.Equal(new Uri(shop.Shop.Url + "/"), home.RequestMessage.RequestUri);
        Assert.Contains("You returned back from Telvilor", ShopFixture.Notifications(await home.Content.ReadAsStringAsync()));
    }

    private async Task<Order> AuthorizedOrderAsync()
    {
        await shop.ResetAsync(s => s.TransactMode = TransactMode.Authorize);
        var (order, page) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(page, "approve");
        Assert.Equal(PaymentStatus.Authorized, order.PaymentStatus);
        return order;
    }

    [Fact]
    public async Task AdminCapturePaysTheOrder()
    {
        var order = await AuthorizedOrderAsync();
        Assert.Contains($"action=\"/Admin/Shop/Capture/{order.Id}\"", await GetAsync("/Admin/Shop/Orders"));
        await shop.PostAsync($"/Admin/Shop/Capture/{order.Id}");
        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
        Assert.Equal(order.AuthorizationTransactionId, order.CaptureTransactionId);
        Assert.Equal("charged", order.CaptureTransactionResult);
    }

    [Fact]
    public async Task AdminRefundsPartlyThenFully()
    {
        await shop.ResetAsync();
        var (order, page) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(page, "approve");

        // Refunding 25 of the 125 total leaves the order partially refunded.
        await shop.PostAsync($"/Admin/Shop/Refund/{order.Id}", ("amount", "25"));
        Assert.Equal((PaymentStatus.PartiallyRefunded, 25m), (order.PaymentStatus, order.RefundedAmount));

        var (other, otherPage) = await shop.PlaceOrderAsync(1, Product.PayIn3);
        await shop.ChooseAsync(otherPage, "approve");
        await shop.PostAsync($"/Admin/Shop/Refund/{other.Id}");
        Assert.Equal((PaymentStatus.Refunded, 125m), (other.PaymentStatus, other.RefundedAmount));
        var status = await new HttpClient().SendAsync(new HttpRequestMessage(HttpMethod.Get, $"{shop.Shop.ApiUrl}/v2/payments/{other.AuthorizationTransactionId}")
        {
            Headers = { { "Authorization", "Bearer YOUR_TEST_API_KEY" } }
        });
        Assert.Contains("\"status\":\"refunded\"", await status.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AdminVoidVoidsTheOrder()
    {
        var order = await AuthorizedOrderAsync();
        await shop.PostAsync($"/Admin/Shop/Void/{order.Id}");
        Assert.Equal(PaymentStatus.Voided, order.PaymentStatus);
    }

    [Fact]
    public async Task UpgradeTo109UpdatesAdminTexts()
    {
        await shop.ResetAsync();
        await shop.InScopeAsync(async s =>
        {
            var localization = s.GetRequiredService<Nop.Services.Localization.ILocalizationService>();
            await localization.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Plugins.Payments.Telvilor.Fields.LogoSize"] = "Logo Dimension",
                ["Plugins.Payments.Telvilor.Configuration.Save"] = "old"
            });
            await localization.DeleteLocaleResourcesAsync("Plugins.Payments.Telvilor.Fields.MerchantToken.Hint");
            // The stale texts and the missing hint are set up first, then the migration's Up is
            // run directly. The true returned below only gives InScopeAsync a result and is never
            // checked.
            new UpgradeTo109().Up();
            return true;
        });

        // For language 1 the migration removes the LogoSize text, overwrites the Save text and
        // restores the deleted hint.
        Assert.DoesNotContain(shop.Data.Resources, r => r.ResourceName == "Plugins.Payments.Telvilor.Fields.LogoSize" && r.LanguageId == 1);
        Assert.Equal("Save settings", shop.Data.Resources.Single(r => r.LanguageId == 1 && r.ResourceName == "Plugins.Payments.Telvilor.Configuration.Save").ResourceValue);
        Assert.Contains(shop.Data.Resources, r => r.LanguageId == 1 && r.ResourceName == "Plugins.Payments.Telvilor.Fields.MerchantToken.Hint");
    }

    [Fact]
    public async Task RePostFromTheOrderPageAfterFiveSecondsAndFeeFromHost()
    {
        await shop.ResetAsync();
        var (order, _) = await shop.PlaceOrderAsync(2, Product.PayIn4);
        var firstToken = order.AuthorizationTransactionId;
        // Right after placing the order, the completed page offers no re-post button. Moving
        // CreatedOnUtc five seconds back makes the button appear.
        Assert.DoesNotContain("/Checkout/RePost/", await GetAsync($"/checkout/completed/{order.Id}"));

        order.CreatedOnUtc = DateTime.UtcNow.AddSeconds(-5);
        Assert.Contains($"action=\"/Checkout/RePost/{order.Id}\"", await GetAsync($"/checkout/completed/{order.Id}"));
        // The cookie switches the shopper to USD, yet the re-posted payment still asks for 1205.00
        // EUR, the amount of the order as placed.
        shop.Cookie("currency", "USD");
        var page = await shop.PostAsync($"/Checkout/RePost/{order.Id}");
        Assert.Contains("<h1>Telvilor: pay in 4</h1><p id=\"total\">Total: 1205.00 EUR", await page.Content.ReadAsStringAsync());
        // Re-posting creates a new provider order, so the token changes and approval captures the
        // payment under the new token.
        Assert.NotEqual(firstToken, order.AuthorizationTransactionId);
        Assert.StartsWith(shop.Shop.ApiUrl + "/checkout/" + order.AuthorizationTransactionId, page.RequestMessage.RequestUri.ToString());
        await shop.ChooseAsync(page, "approve");
        Assert.Equal((PaymentStatus.Paid, order.AuthorizationTransactionId), (order.PaymentStatus, order.CaptureTransactionId));

        await shop.AddToCartAsync(1);
        // For a fresh cart, the plugin's handling fee must equal what the host's total calculation
        // returns for the same cart with the arguments 0 and false.
        await shop.InScopeAsync(async s =>
        {
            var cart = shop.Data.CartItems.ToList();
            var hostFee = await s.GetRequiredService<IOrderTotalCalculationService>().CalculatePaymentAdditionalFeeAsync(cart, 0, false);
            Assert.Equal(hostFee, await s.GetRequiredService<IPaymentMethod>().GetAdditionalHandlingFeeAsync(cart));
            return true;
        });
    }
}

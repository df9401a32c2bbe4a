/*
 * Starts the example shop and the API app once on loopback and snapshots the installed settings
 * and locale resources. It then hands tests an HttpClient and helpers for carts, orders, forms and
 * scoped service calls. ResetAsync restores the snapshots and clears the cart, notifications and
 * logs. It also replaces the cookie container and client and enables both plans, so Client and
 * Cookies stay null until the first reset. SetSettingsAsync and InScopeAsync run service code
 * inside a request scope whose HttpContext is set for the length of the call.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Plugin.Payments.Telvilor;
using Nop.Services.Configuration;
using Shop;
using Xunit;

namespace Telvilor.Tests;

/// <summary>The example shop and the API stand-in on free loopback ports, shared by all tests.</summary>
public class ShopFixture : IAsyncLifetime
{
    /// <summary>
    /// Holds copies taken at startup, so later saves that change the live Setting objects do not
    /// change the snapshot.
    /// </summary>
    private List<Setting> _installedSettings;
    private List<(int, string, string)> _installedResources;

    public RunningShop Shop { get; private set; }
    public NopDataStore Data { get; private set; }
    public HttpClient Client { get; private set; }
    public CookieContainer Cookies { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port for both apps. Shop.Url then gives the address
        // actually bound.
        Shop = await ShopApp.StartAsync(["--urls", "http://127.0.0.1:0", "--TelvilorApi:Urls", "http://127.0.0.1:0"]);
        Data = Shop.App.Services.GetRequiredService<NopDataStore>();
        _installedSettings = Data.Settings.Select(s => new Setting { Name = s.Name, Value = s.Value, StoreId = s.StoreId }).ToList();
        _installedResources = Data.Resources.Select(r => (r.LanguageId, r.ResourceName, r.ResourceValue)).ToList();
    }

    public async Task DisposeAsync()
    {
        await Shop.App.StopAsync();
        await Shop.Api.StopAsync();
    }

    /// <summary>Back to the shop as started: settings and texts as installed, both plans enabled, empty cart, new cookies.</summary>
    public async Task ResetAsync(Action<TelvilorPaymentSettings> settings = null)
    {
        Data.Settings.Clear();
        // The settings are copied again on each reset, so the snapshot itself is never handed to
        // the live list.
        Data.Settings.AddRange(_installedSettings.Select(s => new Setting { Name = s.Name, Value = s.Value, StoreId = s.StoreId }));
        Data.Resources.Clear();
        foreach (var (languageId, name, value) in _installedResources)
            Data.Insert(Data.Resources, new() { LanguageId = languageId, ResourceName = name, ResourceValue = value });
        Data.CartItems.Clear();
        Data.Notifications.Clear();
        Data.Logs.Clear();
        // A test clears this address, so the reset restores address 1.
        Data.Customers[0].BillingAddressId = 1;
        // The plugin descriptor is marked installed again on every reset.
        Shop.App.Services.GetRequiredService<Nop.Services.Plugins.PluginDescriptor>().Installed = true;
        // A new container drops any currency, language or storeScope cookies set by an earlier
        // test.
        Cookies = new CookieContainer();
        Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(Shop.Url) };
        await SetSettingsAsync(s =>
        {
            // Both plans are enabled before the caller's change, so a caller can still disable
            // one.
            s.PayIn3Enable = true;
            s.PayIn4Enable = true;
            settings?.Invoke(s);
        });
    }

    /// <summary>
    /// Store 0 is the default scope. The settings are loaded, changed and saved in one scope, and
    /// the true result only satisfies InScopeAsync's generic return.
    /// </summary>
    public Task SetSettingsAsync(Action<TelvilorPaymentSettings> change, int storeId = 0) => InScopeAsync(async services =>
    {
        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<TelvilorPaymentSettings>(storeId);
        change(settings);
        await settingService.SaveSettingAsync(settings, storeId);
        return true;
    });

    /// <summary>Runs work as a request of the shop would, with the services of one request scope.</summary>
    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> work)
    {
        await using var scope = Shop.App.Services.CreateAsyncScope();
        var accessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
        // Services that read the current HttpContext see one whose RequestServices is this scope.
        accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        try
        {
            return await work(scope.ServiceProvider);
        }
        finally
        {
            // The context is cleared even when the work throws, so no later code sees a context
            // tied to the disposed scope.
            accessor.HttpContext = null;
        }
    }

    /// <summary>
    /// The cookie is bound to the shop's URL, so the client sends it on every later request.
    /// </summary>
    public void Cookie(string name, string value) => Cookies.Add(new Uri(Shop.Url), new System.Net.Cookie(name, value));

    public Task<HttpResponseMessage> PostAsync(string url, params (string, string)[] form) =>
        Client.PostAsync(url, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

    public Task AddToCartAsync(int productId) => PostAsync("/ShoppingCart/Add", ("productId", productId.ToString()));

    /// <summary>Cart, checkout with a plan, confirm: the answer is the provider's checkout page.</summary>
    public async Task<(Order Order, HttpResponseMessage CheckoutPage)> PlaceOrderAsync(int productId, Product plan)
    {
        await AddToCartAsync(productId);
        // The plan goes in as the Product form field using the enum's name, for example PayIn3.
        var page = await PostAsync("/Checkout/Confirm", ("Product", plan.ToString()));
        // The order is taken as the last one in the data store, which is assumed to be the one
        // just placed.
        return (Data.Orders.Last(), page);
    }

    /// <summary>The shopper's choice on the provider's checkout page; the answer is where the shop sends them after.</summary>
    public Task<HttpResponseMessage> ChooseAsync(HttpResponseMessage checkoutPage, string choice) =>
        Client.PostAsync(checkoutPage.RequestMessage.RequestUri + "/" + choice, null);

    /// <summary>
    /// Returns the value of the first antiforgery hidden input, or an empty string when there is
    /// none.
    /// </summary>
    public static string Token(string html) =>
        Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Joins the text of every notification paragraph with "|". The lazy match stops at the first
    /// closing paragraph tag.
    /// </summary>
    public static string Notifications(string html) => string.Join("|", Regex.Matches(html, "class=\"notification \\w+\">(.*?)</p>").Select(m => m.Groups[1].Value));
}

/// <summary>
/// Ties ShopFixture to [Collection("shop")], so every test class in the collection shares one
/// instance and their tests do not run in parallel.
/// </summary>
[CollectionDefinition("shop")]
public class ShopCollection : ICollectionFixture<ShopFixture>
{
}

// The example shop's start-up: what nopCommerce does for a plugin, on the in-memory stand-in.
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;

namespace Shop;

/// <summary>
/// StartAsync returns both web apps and the first listen address of each, for the caller to print
/// or wait on.
/// </summary>
public record RunningShop(WebApplication App, WebApplication Api, string Url, string ApiUrl);

/// <summary>
/// Wraps the API address in its own type so it can be registered and resolved from the container
/// without using a plain string service.
/// </summary>
public record ApiAddress(string Url);

public static class ShopApp
{
    /// <summary>Starts the Telvilor API stand-in, then the shop with the plugin installed and seeded data.</summary>
    public static async Task<RunningShop> StartAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        // The API starts first because its bound address is needed for the ApiAddress registration
        // and later for the plugin's settings.
        var api = TelvilorApi.TelvilorApiServer.Build(["--urls", builder.Configuration["TelvilorApi:Urls"]]);
        await api.StartAsync();
        // Read after StartAsync, once the server has bound and filled its address feature.
        var apiUrl = Address(api);

        // The plugin as nopCommerce finds it: plugin.json, then its assembly and classes.
        var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugins", "Payments.Telvilor", "plugin.json")));
        // The assembly is loaded by name: the descriptor's FileName without its extension.
        var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
        // Only concrete classes are kept. They are scanned below for settings, plugins, startups,
        // route providers and migrations.
        var pluginTypes = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();

        // One in-memory store shared as a singleton by every request. ShippingRate 5 is recorded
        // as each order's shipping.
        var data = new NopDataStore { ShippingRate = 5 };
        var services = builder.Services;
        services.AddSingleton(data);
        services.AddSingleton(descriptor);
        services.AddSingleton(new ApiAddress(apiUrl));
        services.AddHttpContextAccessor();
        services.AddScoped<WebWorkContext>();
        // One WebWorkContext per request serves as both the work context and the store context, so
        // both interfaces see the same customer and store.
        services.AddScoped<IWorkContext>(sp => sp.GetRequiredService<WebWorkContext>());
        services.AddScoped<IStoreContext>(sp => sp.GetRequiredService<WebWorkContext>());
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<INopUrlHelper, NopUrlHelper>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<ICountryService, CountryService>();
        services.AddScoped<IAddressService, AddressService>();
        services.AddScoped<IGenericAttributeService, GenericAttributeService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<ICategoryService, CategoryService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<Nop.Services.Logging.ILogger, Logger>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<IOrderProcessingService, OrderProcessingService>();
        services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
        services.AddScoped<IShoppingCartService, ShoppingCartService>();
        services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();
        // The async load is blocked on because a container factory is synchronous. data.Stores[0]
        // is read only at resolution, after Seed has run.
        services.AddScoped(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>(data.Stores[0].Id).Result);

        foreach (var type in pluginTypes)
        {
            // Settings are loaded for the current store on each request.
            if (typeof(ISettings).IsAssignableFrom(type))
                services.AddScoped(type, sp => LoadSettings(sp.GetRequiredService<ISettingService>(), type, data.Stores[0].Id));
            if (typeof(IPlugin).IsAssignableFrom(type))
            {
                // ActivatorUtilities fills the constructor from the container; the instance is
                // then given the descriptor read from plugin.json.
                services.AddScoped(type, sp =>
                {
                    var plugin = (IPlugin)ActivatorUtilities.CreateInstance(sp, type);
                    plugin.PluginDescriptor = descriptor;
                    return plugin;
                });
                // Each IPlugin-derived interface the class implements, including IPlugin itself,
                // resolves to the same scoped instance. As a result, IPaymentMethod in controllers
                // and IPlugin in InstallAsync share one object per request.
                foreach (var contract in type.GetInterfaces().Where(i => typeof(IPlugin).IsAssignableFrom(i)))
                    services.AddScoped(contract, sp => sp.GetRequiredService(type));
            }
        }

        services.AddControllersWithViews()
            .ConfigureApplicationPartManager(m =>
            {
                // The shop's and the plugin's controllers and views, whichever program hosts the shop.
                foreach (var part in new[] { typeof(ShopApp).Assembly, assembly }.Where(a => m.ApplicationParts.All(p => p.Name != a.GetName().Name)))
                    m.ApplicationParts.Add(new AssemblyPart(part));
            })
            .AddRazorRuntimeCompilation();

        // Startups are built with parameterless constructors and sorted by Order. The same sorted
        // list configures services now and the pipeline after Build.
        var startups = pluginTypes.Where(typeof(INopStartup).IsAssignableFrom).Select(t => (INopStartup)Activator.CreateInstance(t))
            .OrderBy(s => s.Order).ToList();
        foreach (var startup in startups)
            startup.ConfigureServices(services, builder.Configuration);

        var app = builder.Build();
        // EngineContext is created from the built provider before the plugins' Configure calls
        // run.
        EngineContext.Create(app.Services);
        app.UseRouting();
        foreach (var startup in startups)
            startup.Configure(app);

        // The route names matter: CheckoutController redirects to "CheckoutCompleted" by name.
        app.MapControllerRoute("Homepage", "", new { controller = "Home", action = "Index" });
        app.MapControllerRoute("Product", "product/{productid:int}", new { controller = "Product", action = "Details" });
        app.MapControllerRoute("CheckoutCompleted", "checkout/completed/{orderId:int}", new { controller = "Checkout", action = "Completed" });
        app.MapAreaControllerRoute("Admin", AreaNames.ADMIN, "Admin/{controller}/{action=Index}/{id?}");
        // Plugin routes are added in descending Priority, after the shop's named routes and before
        // the default pattern, which is mapped last.
        foreach (var routeProvider in pluginTypes.Where(typeof(IRouteProvider).IsAssignableFrom)
                     .Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(r => r.Priority))
            routeProvider.RegisterRoutes(app);
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

        // Seeding comes before the scope below because the settings registrations read
        // data.Stores[0].
        Seed(data);
        await using (var scope = app.Services.CreateAsyncScope())
        {
            // Start-up work runs as a request would, so the plugin resolves the same services.
            var accessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
            // A bare HttpContext whose RequestServices is this scope lets request-bound services
            // such as the work context resolve. It is set back to null afterwards.
            accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            await InstallAsync(scope.ServiceProvider);
            // Each migration class is created and its Up called directly, after installation.
            foreach (var migration in pluginTypes.Where(typeof(FluentMigrator.MigrationBase).IsAssignableFrom))
                ((FluentMigrator.MigrationBase)Activator.CreateInstance(migration)).Up();
            accessor.HttpContext = null;
        }

        await app.StartAsync();
        return new RunningShop(app, api, Address(app), apiUrl);
    }

    /// <summary>Installs the plugin when it isn't, and points the provider's addresses at the API stand-in, as an admin would set them.</summary>
    public static async Task InstallAsync(IServiceProvider services)
    {
        // Takes the first registered IPlugin. Calling this again doesn't reinstall, but it does
        // re-save the addresses.
        var plugin = services.GetServices<IPlugin>().First();
        if (!plugin.PluginDescriptor.Installed)
            await plugin.InstallAsync();
        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<Nop.Plugin.Payments.Telvilor.TelvilorPaymentSettings>();
        // Both the test and production addresses point at the same API, so either live switch
        // reaches it.
        settings.TestUrl = settings.ProductionUrl = services.GetRequiredService<ApiAddress>().Url;
        await settingService.SaveSettingAsync(settings);
    }

    /// <summary>
    /// Takes the first listen address, e.g. the first of several --urls values.
    /// </summary>
    private static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

    private static object LoadSettings(ISettingService settingService, Type type, int storeId)
    {
        // Invokes LoadSettingAsync<T>(storeId) for the run-time type and waits on it.
        // Task<T>.Result is then read by reflection, because T isn't known at compile time.
        var task = (Task)typeof(ISettingService).GetMethod(nameof(ISettingService.LoadSettingAsync)).MakeGenericMethod(type)
            .Invoke(settingService, [storeId]);
        task.GetAwaiter().GetResult();
        return task.GetType().GetProperty("Result").GetValue(task);
    }

    /// <summary>A small catalog: one store, two currencies and languages, four countries, a customer in Italy.</summary>
    private static void Seed(NopDataStore data)
    {
        // Insert returns the stored entity, whose Id later rows use, e.g. Shoes takes Clothing's
        // Id as its ParentCategoryId.
        data.Insert(data.Stores, new Store { Name = "Example shop" });
        data.Insert(data.Currencies, new Currency { Name = "Euro", CurrencyCode = "EUR", Rate = 1 });
        // The rate is relative to EUR's rate of 1, e.g. 120 at rate 1.1 gives 132.
        data.Insert(data.Currencies, new Currency { Name = "US Dollar", CurrencyCode = "USD", Rate = 1.1m });
        data.Insert(data.Languages, new Language { Name = "English", UniqueSeoCode = "en" });
        data.Insert(data.Languages, new Language { Name = "Italiano", UniqueSeoCode = "it" });
        // The host's own text that the plugin shows after saving its settings.
        foreach (var language in data.Languages)
            data.Insert(data.Resources, new LocaleStringResource { LanguageId = language.Id, ResourceName = "Admin.Plugins.Saved", ResourceValue = "The plugin has been saved." });
        // Italy is inserted first, which the addresses below rely on through Countries[0].
        foreach (var (name, code) in new[] { ("Italy", "IT"), ("France", "FR"), ("Germany", "DE"), ("United States", "US") })
            data.Insert(data.Countries, new Country { Name = name, TwoLetterIsoCode = code });

        var clothing = data.Insert(data.Categories, new Category { Name = "Clothing" });
        var shoes = data.Insert(data.Categories, new Category { Name = "Shoes", ParentCategoryId = clothing.Id });
        var electronics = data.Insert(data.Categories, new Category { Name = "Electronics" });
        // Sofa and Sticker have a null category, so they get no ProductCategory row.
        foreach (var (name, price, category, sku) in new[]
                 {
                     ("Running shoes", 120m, shoes, "SHOE-1"), ("Laptop", 1200m, electronics, "LAP-1"),
                     ("Sofa", 2500m, (Category)null, "SOFA-1"), ("Sticker", 2m, (Category)null, "STK-1")
                 })
        {
            var product = data.Insert(data.Products, new Product { Name = name, Price = price, Sku = sku });
            if (category != null)
                data.Insert(data.ProductCategories, new ProductCategory { ProductId = product.Id, CategoryId = category.Id });
        }

        var italy = data.Countries[0];
        var billing = data.Insert(data.Addresses, new Address
        {
            FirstName = "Maria", LastName = "Rossi", Email = "maria.rossi@example.com", PhoneNumber = "+39 02 1234567",
            Address1 = "Via Roma 1", City = "Milano", ZipPostalCode = "20121", CountryId = italy.Id
        });
        var shipping = data.Insert(data.Addresses, new Address
        {
            FirstName = "Maria", LastName = "Rossi", Email = "maria.rossi@example.com", Address1 = "Via Verdi 5",
            City = "Torino", ZipPostalCode = "10121", CountryId = italy.Id
        });
        // The single customer links both addresses, which Confirm later copies onto the order.
        data.Insert(data.Customers, new Customer { Email = billing.Email, BillingAddressId = billing.Id, ShippingAddressId = shipping.Id });
    }
}

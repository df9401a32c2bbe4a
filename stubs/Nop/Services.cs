// Stand-in for nopCommerce: the service interfaces the plugin injects, with plain in-memory
// implementations over NopDataStore.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>Settings per store, store 0 being the fallback; values kept as JSON text.</summary>
    public class SettingService(NopDataStore data) : ISettingService
    {
        private static string Key<T>(string property) => $"{typeof(T).Name}.{property}".ToLowerInvariant();

        private Setting Find(string key, int storeId) =>
            data.Settings.FirstOrDefault(s => s.Name == key && s.StoreId == storeId);

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                var setting = Find(Key<T>(property.Name), storeId) ?? Find(Key<T>(property.Name), 0);
                if (setting != null)
                    property.SetValue(settings, JsonSerializer.Deserialize(setting.Value, property.PropertyType));
            }
            return Task.FromResult(settings);
        }

        /// <summary>
        /// The value is written as JSON, so a string is kept with its quotes; nopCommerce stores
        /// the type converter's invariant text.
        /// </summary>
        private void SetSetting(string key, object value, int storeId)
        {
            var json = JsonSerializer.Serialize(value);
            var setting = Find(key, storeId);
            if (setting == null)
                data.Insert(data.Settings, new Setting { Name = key, Value = json, StoreId = storeId });
            else
                setting.Value = json;
        }

        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead))
                SetSetting(Key<T>(property.Name), property.GetValue(settings), storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            var name = ((MemberExpression)keySelector.Body).Member.Name;
            if (overrideForStore || storeId == 0)
                SetSetting(Key<T>(name), keySelector.Compile()(settings), storeId);
            else
                data.Settings.RemoveAll(s => s.Name == Key<T>(name) && s.StoreId == storeId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes every key beginning with the type name and a dot, in all stores, where
        /// nopCommerce removes only the keys named after the type's properties.
        /// </summary>
        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = typeof(T).Name.ToLowerInvariant() + ".";
            data.Settings.RemoveAll(s => s.Name.StartsWith(prefix));
            return Task.CompletedTask;
        }

        /// <summary>Nothing is cached: settings are loaded from the store on every request.</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        void AddOrUpdateLocaleResource(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
        void DeleteLocaleResources(IList<string> resourceNames, int? languageId = null);
    }

    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public class LanguageService(NopDataStore data) : ILanguageService
    {
        /// <summary>
        /// storeId is ignored here and in GetAllCurrenciesAsync; nopCommerce keeps only items
        /// mapped to that store when storeId is above 0.
        /// </summary>
        public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Language>>(data.Languages.Where(l => showHidden || l.Published).ToList());
    }

    /// <summary>Texts per language; names compare case-insensitively, a missing text gives its key.</summary>
    public class LocalizationService(NopDataStore data, IWorkContext workContext) : ILocalizationService
    {
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var language = await workContext.GetWorkingLanguageAsync();
            return data.Resources.FirstOrDefault(r => r.LanguageId == language?.Id && Same(r.ResourceName, resourceKey))?.ResourceValue
                ?? resourceKey;
        }

        public void AddOrUpdateLocaleResource(IDictionary<string, string> resources, int? languageId = null)
        {
            foreach (var language in data.Languages.Where(l => languageId == null || l.Id == languageId))
                foreach (var (name, value) in resources)
                {
                    var resource = data.Resources.FirstOrDefault(r => r.LanguageId == language.Id && Same(r.ResourceName, name));
                    if (resource == null)
                        data.Insert(data.Resources, new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
                    else
                        resource.ResourceValue = value;
                }
        }

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            AddOrUpdateLocaleResource(resources, languageId);
            return Task.CompletedTask;
        }

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            data.Resources.RemoveAll(r => (languageId == null || r.LanguageId == languageId)
                && r.ResourceName.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        public void DeleteLocaleResources(IList<string> resourceNames, int? languageId = null) =>
            data.Resources.RemoveAll(r => (languageId == null || r.LanguageId == languageId) && resourceNames.Any(n => Same(n, r.ResourceName)));
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
        Task<Currency> GetCurrencyByCodeAsync(string currencyCode);
        Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0);
    }

    public interface ICountryService
    {
        Task<IList<Country>> GetAllCountriesForShippingAsync(int languageId = 0, bool showHidden = false);
        Task<Country> GetCountryByAddressAsync(Address address);
    }

    /// <summary>Rates are per primary-store currency unit; the primary currency has rate 1.</summary>
    public class CurrencyService(NopDataStore data) : ICurrencyService
    {
        /// <summary>
        /// Only multiplies by the target's rate, so 10 at rate 0.9 gives 9; nopCommerce also
        /// divides by the primary currency's own rate, so results match when that rate is 1.
        /// </summary>
        public Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency)
        {
            ArgumentNullException.ThrowIfNull(targetCurrency);
            return Task.FromResult(amount * targetCurrency.Rate);
        }

        public Task<Currency> GetCurrencyByCodeAsync(string currencyCode) =>
            Task.FromResult(data.Currencies.FirstOrDefault(c => string.Equals(c.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase)));

        public Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Currency>>(data.Currencies.Where(c => showHidden || c.Published).ToList());
    }

    public class CountryService(NopDataStore data) : ICountryService
    {
        public Task<IList<Country>> GetAllCountriesForShippingAsync(int languageId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Country>>(data.Countries.Where(c => c.AllowsShipping && (showHidden || c.Published)).ToList());

        public Task<Country> GetCountryByAddressAsync(Address address) =>
            Task.FromResult(address == null ? null : data.Countries.FirstOrDefault(c => c.Id == address.CountryId));
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
    }

    public class AddressService(NopDataStore data) : IAddressService
    {
        public Task<Address> GetAddressByIdAsync(int addressId) => Task.FromResult(data.Addresses.FirstOrDefault(a => a.Id == addressId));
    }

    /// <summary>Values kept as text per entity, key and store; an empty value removes the attribute.</summary>
    public class GenericAttributeService(NopDataStore data) : IGenericAttributeService
    {
        private GenericAttribute Find(BaseEntity entity, string key, int storeId) => data.Attributes.FirstOrDefault(a =>
            a.KeyGroup == entity.GetType().Name && a.EntityId == entity.Id && a.Key == key && a.StoreId == storeId);

        /// <summary>
        /// Keys match case-sensitively here, while nopCommerce compares attribute keys ignoring
        /// case, so Key and key are two attributes in this stub.
        /// </summary>
        public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var attribute = Find(entity, key, storeId);
            return Task.FromResult(attribute == null
                ? defaultValue
                : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }

        public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            var text = value == null ? null : TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = Find(entity, key, storeId);
            if (string.IsNullOrEmpty(text))
            {
                if (attribute != null)
                    data.Attributes.Remove(attribute);
            }
            else if (attribute == null)
                data.Insert(data.Attributes, new GenericAttribute { KeyGroup = entity.GetType().Name, EntityId = entity.Id, Key = key, Value = text, StoreId = storeId });
            else
                attribute.Value = text;
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
    }

    public class CustomerService(NopDataStore data) : ICustomerService
    {
        public Task<Customer> GetCustomerByIdAsync(int customerId) => Task.FromResult(data.Customers.FirstOrDefault(c => c.Id == customerId));
    }
}

namespace Nop.Services.Catalog
{
    public interface ICategoryService
    {
        Task<Category> GetCategoryByIdAsync(int categoryId);
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
        Task<IDictionary<int, int[]>> GetProductCategoryIdsAsync(int[] productIds);
    }

    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public class CategoryService(NopDataStore data) : ICategoryService
    {
        public Task<Category> GetCategoryByIdAsync(int categoryId) => Task.FromResult(data.Categories.FirstOrDefault(c => c.Id == categoryId));

        /// <summary>
        /// showHidden is ignored and every link of the product is returned; nopCommerce with
        /// showHidden false leaves out links to unpublished categories.
        /// </summary>
        public Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
            Task.FromResult<IList<ProductCategory>>(data.ProductCategories.Where(pc => pc.ProductId == productId).ToList());

        /// <summary>
        /// Each distinct id gets an entry, an empty array when the product has no category: ids 3,
        /// 3, 5 with only 3 linked give keys 3 and 5. nopCommerce groups the existing links, so
        /// product 5 would have no key there.
        /// </summary>
        public Task<IDictionary<int, int[]>> GetProductCategoryIdsAsync(int[] productIds) =>
            Task.FromResult<IDictionary<int, int[]>>(productIds.Distinct().ToDictionary(id => id,
                id => data.ProductCategories.Where(pc => pc.ProductId == id).Select(pc => pc.CategoryId).ToArray()));
    }

    public class ProductService(NopDataStore data) : IProductService
    {
        public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(data.Products.FirstOrDefault(p => p.Id == productId));
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class Logger(NopDataStore data) : ILogger
    {
        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
        {
            data.Insert(data.Logs, new Log { ShortMessage = message, FullMessage = exception?.ToString(), CreatedOnUtc = DateTime.UtcNow });
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void WarningNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Queues messages; the next page rendered shows and clears them.</summary>
    public class NotificationService(NopDataStore data) : INotificationService
    {
        /// <summary>
        /// encode is ignored by all three methods and the text is queued as given; nopCommerce
        /// HTML-encodes the message when encode is true.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => data.Notifications.Add(("success", message));
        public void WarningNotification(string message, bool encode = true) => data.Notifications.Add(("warning", message));
        public void ErrorNotification(string message, bool encode = true) => data.Notifications.Add(("error", message));
    }
}

namespace Nop.Services.Orders
{
    using Microsoft.Extensions.DependencyInjection;
    using Nop.Services.Payments;

    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task UpdateOrderAsync(Order order);
    }

    public interface IOrderProcessingService
    {
        bool CanMarkOrderAsPaid(Order order);
        Task MarkOrderAsPaidAsync(Order order);
        bool CanCancelOrder(Order order);
        Task CancelOrderAsync(Order order, bool notifyCustomer);
    }

    public interface IOrderTotalCalculationService
    {
        Task<decimal> CalculatePaymentAdditionalFeeAsync(IList<ShoppingCartItem> cart, decimal fee, bool usePercentage);
        Task<(decimal? shoppingCartTotal, decimal discountAmount, IList<string> appliedDiscounts, IList<string> appliedGiftCards, int redeemedRewardPoints, decimal redeemedRewardPointsAmount)>
            GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart, bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true);
        Task<(decimal discountAmount, IList<string> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount, SortedDictionary<decimal, decimal> taxRates)>
            GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax);
    }

    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0);
    }

    public class OrderService(NopDataStore data) : IOrderService
    {
        public Task<Order> GetOrderByIdAsync(int orderId) => Task.FromResult(data.Orders.FirstOrDefault(o => o.Id == orderId));

        public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
            Task.FromResult<IList<OrderItem>>(data.OrderItems.Where(i => i.OrderId == orderId).ToList());

        /// <summary>Orders are held by reference, so the changed entity is already stored.</summary>
        public Task UpdateOrderAsync(Order order) => Task.CompletedTask;
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        public bool CanMarkOrderAsPaid(Order order) => order.OrderStatus != OrderStatus.Cancelled
            && order.PaymentStatus is not (PaymentStatus.Paid or PaymentStatus.Refunded or PaymentStatus.Voided);

        /// <summary>
        /// No CanMarkOrderAsPaid check is made; nopCommerce throws a NopException for an order that
        /// can't be marked as paid.
        /// </summary>
        public Task MarkOrderAsPaidAsync(Order order)
        {
            order.PaymentStatus = PaymentStatus.Paid;
            order.PaidDateUtc = DateTime.UtcNow;
            if (order.OrderStatus == OrderStatus.Pending)
                order.OrderStatus = OrderStatus.Processing;
            return Task.CompletedTask;
        }

        public bool CanCancelOrder(Order order) => order.OrderStatus != OrderStatus.Cancelled;

        /// <summary>
        /// Only the status changes: notifyCustomer is ignored and nothing is checked, whereas
        /// nopCommerce throws a NopException when CanCancelOrder is false.
        /// </summary>
        public Task CancelOrderAsync(Order order, bool notifyCustomer)
        {
            order.OrderStatus = OrderStatus.Cancelled;
            return Task.CompletedTask;
        }
    }

    /// <summary>Unit price times quantity, plus the flat shipping rate and the payment method's fee.</summary>
    public class OrderTotalCalculationService(NopDataStore data, IServiceProvider services) : IOrderTotalCalculationService
    {
        private decimal SubTotal(IList<ShoppingCartItem> cart) =>
            cart.Sum(i => (data.Products.FirstOrDefault(p => p.Id == i.ProductId)?.Price ?? 0) * i.Quantity);

        /// <summary>
        /// Always rounds to 2 places and takes a percentage of a negative fee too, so 2.5 percent
        /// of a 40 subtotal gives 1.00; nopCommerce returns a fee of zero or less unchanged and
        /// rounds per its price settings.
        /// </summary>
        public Task<decimal> CalculatePaymentAdditionalFeeAsync(IList<ShoppingCartItem> cart, decimal fee, bool usePercentage) =>
            Task.FromResult(Math.Round(usePercentage ? SubTotal(cart) * fee / 100 : fee, 2));

        public async Task<(decimal? shoppingCartTotal, decimal discountAmount, IList<string> appliedDiscounts, IList<string> appliedGiftCards, int redeemedRewardPoints, decimal redeemedRewardPointsAmount)>
            GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart, bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true)
        {
            if (!cart.Any())
                return (null, 0, [], [], 0, 0);
            // The fee comes from whichever IPaymentMethod the container resolves, not the
            // customer's selected method as in nopCommerce; a subtotal of 40, shipping of 5 and a
            // fee of 1 give 46.
            var fee = usePaymentMethodAdditionalFee && services.GetService<IPaymentMethod>() is { } method
                ? await method.GetAdditionalHandlingFeeAsync(cart) : 0;
            return (SubTotal(cart) + data.ShippingRate + fee, 0, [], [], 0, 0);
        }

        public Task<(decimal discountAmount, IList<string> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount, SortedDictionary<decimal, decimal> taxRates)>
            GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax)
        {
            var subTotal = SubTotal(cart);
            return Task.FromResult<(decimal, IList<string>, decimal, decimal, SortedDictionary<decimal, decimal>)>((0, [], subTotal, subTotal, new()));
        }
    }

    public class ShoppingCartService(NopDataStore data) : IShoppingCartService
    {
        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0) =>
            Task.FromResult<IList<ShoppingCartItem>>(data.CartItems.Where(i => i.CustomerId == customer.Id
                && (shoppingCartType == null || i.ShoppingCartType == shoppingCartType) && (storeId == 0 || i.StoreId == storeId)).ToList());
    }
}

namespace Nop.Web.Framework
{
    /// <summary>The signed-in customer (the shop's one customer), and the language and currency the shopper picked.</summary>
    public class WebWorkContext(NopDataStore data, IHttpContextAccessor accessor) : IWorkContext, IStoreContext
    {
        private string Cookie(string name) => accessor.HttpContext?.Request.Cookies[name];

        public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(data.Customers.FirstOrDefault());

        public Task<Language> GetWorkingLanguageAsync() => Task.FromResult(
            data.Languages.FirstOrDefault(l => l.UniqueSeoCode == Cookie("language")) ?? data.Languages.FirstOrDefault());

        public Task<Currency> GetWorkingCurrencyAsync() => Task.FromResult(
            data.Currencies.FirstOrDefault(c => c.CurrencyCode == Cookie("currency")) ?? data.Currencies.FirstOrDefault());

        public Task<Store> GetCurrentStoreAsync() => Task.FromResult(data.Stores.FirstOrDefault());

        /// <summary>
        /// Reads a storeScope cookie and returns its number unchecked, or 0 when it is absent or
        /// not numeric; nopCommerce takes the scope from the customer's saved attribute and gives 0
        /// when fewer than two stores exist.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() =>
            Task.FromResult(int.TryParse(Cookie("storeScope"), out var storeId) ? storeId : 0);
    }
}

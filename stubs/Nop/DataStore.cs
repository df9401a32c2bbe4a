// Stand-in for nopCommerce: the in-memory tables behind the stand-in services (no database).
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace Nop.Data
{
    public class NopDataStore
    {
        public List<Store> Stores { get; } = new();
        public List<Setting> Settings { get; } = new();
        public List<Language> Languages { get; } = new();
        public List<LocaleStringResource> Resources { get; } = new();
        public List<Currency> Currencies { get; } = new();
        public List<Country> Countries { get; } = new();
        public List<Address> Addresses { get; } = new();
        public List<Customer> Customers { get; } = new();
        public List<Category> Categories { get; } = new();
        public List<Product> Products { get; } = new();
        public List<ProductCategory> ProductCategories { get; } = new();
        public List<ShoppingCartItem> CartItems { get; } = new();
        public List<Order> Orders { get; } = new();
        public List<OrderItem> OrderItems { get; } = new();
        public List<GenericAttribute> Attributes { get; } = new();
        public List<Log> Logs { get; } = new();
        public List<(string Type, string Message)> Notifications { get; } = new();

        /// <summary>Flat shipping rate added to a cart's total, in the primary currency.</summary>
        public decimal ShippingRate { get; set; }

        /// <summary>Adds an entity with the next free id of its table.</summary>
        public T Insert<T>(List<T> table, T entity) where T : Core.BaseEntity
        {
            lock (table)
            {
                entity.Id = table.Count == 0 ? 1 : table.Max(e => e.Id) + 1;
                table.Add(entity);
            }
            return entity;
        }
    }

    /// <summary>
    /// IsDatabaseInstalled is a fixed true here, while nopCommerce's DataSettingsManager decides it
    /// from whether a connection string is saved and gives false before installation.
    /// </summary>
    public static class DataSettingsManager
    {
        /// <summary>The in-memory store exists from start-up, so the data is always there.</summary>
        public static bool IsDatabaseInstalled() => true;
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    public class NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
        : FluentMigrator.MigrationAttribute(DateTime.Parse(dateTime, System.Globalization.CultureInfo.InvariantCulture).Ticks, description)
    {
        public MigrationProcessType TargetMigrationProcess { get; } = targetMigrationProcess;
    }
}

// Stand-in for nopCommerce: core contracts (contexts, web helper, engine, settings marker).
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<Language> GetWorkingLanguageAsync();
        Task<Currency> GetWorkingCurrencyAsync();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWebHelper
    {
        T QueryString<T>(string name);
        string GetCurrentRequestProtocol();
        string GetStoreLocation();
    }

    /// <summary>Reads the current request: query values, scheme and the store's base address.</summary>
    public class WebHelper(IHttpContextAccessor accessor) : IWebHelper
    {
        public T QueryString<T>(string name)
        {
            var value = accessor.HttpContext?.Request.Query[name].ToString();
            if (string.IsNullOrEmpty(value))
                return default;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e.InnerException is FormatException)
            {
                return default;
            }
        }

        public string GetCurrentRequestProtocol() => accessor.HttpContext?.Request.Scheme ?? "http";

        public string GetStoreLocation()
        {
            var request = accessor.HttpContext.Request;
            return $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}

namespace Nop.Core.Infrastructure
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.Configuration;

    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Resolves services from the current request's scope, else from the root provider.</summary>
    public class NopEngine(IServiceProvider root)
    {
        /// <summary>
        /// GetRequiredService throws when T is not registered; nopCommerce's engine resolves
        /// through GetService and gives null instead.
        /// </summary>
        public T Resolve<T>()
        {
            var services = root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? root;
            return services.GetRequiredService<T>();
        }
    }

    public static class EngineContext
    {
        /// <summary>
        /// Current stays null until Create is called; in nopCommerce, reading Current creates the
        /// engine when none exists.
        /// </summary>
        public static NopEngine Current { get; private set; }

        public static void Create(IServiceProvider root) => Current = new NopEngine(root);
    }
}

// Stand-in for nopCommerce: the web framework parts the plugin builds on (controllers, view
// components, models, routing, admin attributes, widget zones).
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Configuration
        {
            public const string MANAGE_PAYMENT_METHODS = "Configuration.ManagePaymentMethods";
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    using FluentMigrator;

    public static class NopExtensions
    {
        /// <summary>Options of an enum: its number as value and its name as text, the current one selected.</summary>
        public static Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj) where TEnum : struct, Enum
        {
            var items = Enum.GetValues<TEnum>().Select(e => new { Id = Convert.ToInt32(e), Name = e.ToString() });
            return Task.FromResult(new SelectList(items, "Id", "Name", Convert.ToInt32(enumObj)));
        }

        /// <summary>The id and code of the shop's first language, which migrations write their texts for.</summary>
        public static (int languageId, string languageCode) GetLanguageData(this MigrationBase migration)
        {
            var language = EngineContext.Current.Resolve<NopDataStore>().Languages.First();
            return (language.Id, language.UniqueSeoCode);
        }
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public static string HeadHtmlTag => "head_html_tag";
        public static string BodyStartHtmlTagAfter => "body_start_html_tag_after";
        public static string ProductDetailsOverviewBottom => "productdetails_overview_bottom";
        public static string OrderSummaryContentBefore => "order_summary_content_before";
        public static string OpCheckoutPaymentInfoTop => "op_checkout_payment_info_top";
        public static string Footer => "footer";
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    using Microsoft.AspNetCore.Builder;

    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public interface INopUrlHelper
    {
        string RouteUrl(string routeName, object values = null, string protocol = null, string host = null, string fragment = null);
    }

    /// <summary>Builds URLs of named routes with ASP.NET Core's link generator.</summary>
    public class NopUrlHelper(LinkGenerator linkGenerator, IHttpContextAccessor accessor) : INopUrlHelper
    {
        public string RouteUrl(string routeName, object values = null, string protocol = null, string host = null, string fragment = null)
        {
            var context = accessor.HttpContext;
            var hostString = host == null ? (HostString?)null : new HostString(host);
            var fragmentString = new FragmentString(fragment == null ? "" : "#" + fragment);
            return protocol == null
                ? linkGenerator.GetPathByRouteValues(context, routeName, values, fragment: fragmentString)
                : linkGenerator.GetUriByRouteValues(context, routeName, values, protocol, hostString, fragment: fragmentString);
        }
    }
}

namespace Nop.Web.Infrastructure
{
    public abstract class BaseRouteProvider
    {
        /// <summary>SEO-friendly language URLs are off in this host, so no language segment leads the path.</summary>
        protected string GetLanguageRoutePattern() => string.Empty;
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePaymentController : Controller
    {
    }

    /// <summary>Picks an action by the name of the submit button found in the posted form.</summary>
    public class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
    {
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Sign-in is not rebuilt: the attribute lets every request through.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute { }

    /// <summary>Permissions are not rebuilt: the attribute lets every request through.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class CheckPermissionAttribute(string permissionSystemName) : Attribute
    {
        public string PermissionSystemName { get; } = permissionSystemName;
    }

    /// <summary>Admin tabs are not rebuilt: the attribute changes nothing.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SaveSelectedTabAttribute : Attribute { }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the locale texts of the working language.</summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public string ResourceKey { get; } = resourceKey;

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    using Nop.Services.Catalog;

    public interface IBaseAdminModelFactory
    {
        Task PrepareCategoriesAsync(IList<SelectListItem> items);
    }

    /// <summary>Lists every category with its parents' names before it.</summary>
    public class BaseAdminModelFactory(NopDataStore data, ICategoryService categoryService) : IBaseAdminModelFactory
    {
        public async Task PrepareCategoriesAsync(IList<SelectListItem> items)
        {
            foreach (var category in data.Categories)
            {
                var name = category.Name;
                for (var parent = await categoryService.GetCategoryByIdAsync(category.ParentCategoryId); parent != null;
                     parent = await categoryService.GetCategoryByIdAsync(parent.ParentCategoryId))
                    name = parent.Name + " >> " + name;
                items.Add(new SelectListItem(name, category.Id.ToString()));
            }
        }
    }
}

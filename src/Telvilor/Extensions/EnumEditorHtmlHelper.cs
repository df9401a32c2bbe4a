/*
 * Adds a drop-down editor for enum properties to a strongly typed HtmlHelper. It reads the
 * property's current value from the model and turns it into a string. CreateSelectList then builds
 * one option per enum member and marks the option whose name matches that string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.Rendering;
namespace Nop.Plugin.Payments.TelviLor.Extensions
{
    public static class EnumEditorHtmlHelper
    {
        public static IHtmlContent DropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression) where TModel : class
        {
            // With no model, the expression is never compiled or run, and default(TProperty)
            // stands in as the current value.
            var currentlySelectedOption = htmlHelper.ViewData.Model == null ? default(TProperty) : expression.Compile().Invoke(htmlHelper.ViewData.Model);
            var currentlySelectedOptionString = currentlySelectedOption == null ? string.Empty : currentlySelectedOption.ToString();
            return htmlHelper.DropDownListFor(expression, CreateSelectList(expression.ReturnType, currentlySelectedOptionString));
        }

        private static IEnumerable<SelectListItem> CreateSelectList(Type enumType, string selectedItem)
        {
            // ReturnType must be an enum type, or Enum.GetValues throws. Each option's value is
            // the member name, and its text is the DescriptionAttribute text if present, else the
            // name. A value that matches no member name leaves every option unselected.
            return (from item in Enum.GetValues(enumType).Cast<object>()
                    let fi = enumType.GetField(item.ToString())
                    let attribute = fi.GetCustomAttributes(typeof(DescriptionAttribute), true).FirstOrDefault() as DescriptionAttribute
                    let title = attribute != null ? attribute.Description : item.ToString()
                    select new SelectListItem { Value = item.ToString(), Text = title, Selected = selectedItem == item.ToString() }).ToList();
        }
    }
}

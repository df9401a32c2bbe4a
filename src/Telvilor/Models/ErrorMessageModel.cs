/*
 * Holds a list of warning strings, created empty so callers can add to it without a null check.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.TelviLor.Models
{
    public record ErrorMessageModel : BaseNopModel
    {
        public ErrorMessageModel()
        {
            Warnings = new List<string>();
        }

        public  IList<string>  Warnings { get; set; }


    }
}

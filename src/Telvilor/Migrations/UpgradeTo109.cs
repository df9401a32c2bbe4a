/*
 * Updates the plugin's locale resources. It deletes one key and adds or updates field labels,
 * hints and configuration-screen texts. Up leaves resources alone when no database is installed.
 * All texts are stored under the one language id from GetLanguageData. Down is empty, so rolling
 * back keeps every change made by Up.
 */
using System.Collections.Generic;
using FluentMigrator;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Localization;
using Nop.Web.Framework.Extensions;

namespace Nop.Plugin.Payments.Telvilor.Migrations;

/// <summary>
/// The timestamp string is this migration's identity; changing it makes the runner treat it as a
/// different migration.
/// </summary>
[NopMigration(
    "2026-03-21 00:00:01",
    "Payments.Telvilor 1.0.9. Update Data",
    MigrationProcessType.Update)]
public class UpgradeTo109 : MigrationBase
{
    public override void Up()
    {
        // With no installed database there are no resources to update, so the step ends here.
        if (!DataSettingsManager.IsDatabaseInstalled())
            return;

        // The service is resolved at run time through the global engine rather than injected.
        var localizationService = Core.Infrastructure.EngineContext.Current.Resolve<ILocalizationService>();
        // Only the language id is kept; the second element of the tuple is discarded.
        var (languageId, _) = this.GetLanguageData();

        // This key is not re-added in the dictionary below, so after the migration no resource
        // exists under it.
        localizationService.DeleteLocaleResources(new[]
                                                  {
                                                      "Plugins.Payments.Telvilor.Fields.LogoSize"
                                                  });

        // Add-or-update means existing keys get the new text and missing keys are created, so
        // running Up again leaves the same values.
        localizationService.AddOrUpdateLocaleResource(new Dictionary<string, string>
        {
            ["Plugins.Payments.Telvilor.Fields.TransactModeValues"] = "Transaction mode",
            ["Plugins.Payments.Telvilor.Fields.TransactModeValues.Hint"] = "Choose transaction mode.",
            ["Plugins.Payments.Telvilor.Fields.MerchantToken"] = "Merchant token",
            ["Plugins.Payments.Telvilor.Fields.MerchantToken.Hint"] = "Enter your Telvilor merchant token.",
            ["Plugins.Payments.Telvilor.Fields.MerchantToken.Required"] = "Merchant token is required",
            
            ["Plugins.Payments.Telvilor.Fields.Categories.NoCategoriesAvailable"] = "No categories available.",
            ["Plugins.Payments.Telvilor.Fields.Languages.NoLanguagesAvailable"] = "No languages available.",
            ["Plugins.Payments.Telvilor.Fields.Countries.NoCountriesAvailable"] = "No countries available.",
            ["Plugins.Payments.Telvilor.Fields.Currencies.NoCurrenciesAvailable"] = "No currencies available.",
            
            ["Plugins.Payments.Telvilor.Configuration.UpdateTranslations"] = "Update translations",
            ["Plugins.Payments.Telvilor.Configuration.Save"] = "Save settings",
            ["Plugins.Payments.Telvilor.Configuration.Tab.General"] = "General",
            ["Plugins.Payments.Telvilor.Configuration.Tab.PayIn3"] = "Pay in 3",
            ["Plugins.Payments.Telvilor.Configuration.Tab.PayIn4"] = "Pay in 4",
            ["Plugins.Payments.Telvilor.Configuration.Section.PayIn3RestrictionSettings"] = "Pay in 3 - Restriction settings",
            ["Plugins.Payments.Telvilor.Configuration.Section.PayIn4RestrictionSettings"] = "Pay in 4 - Restriction settings",
            ["Plugins.Payments.Telvilor.Configuration.Section.PayIn3ProductPageSettings"] = "Pay in 3 - Product page settings",
            ["Plugins.Payments.Telvilor.Configuration.Section.PayIn4ProductPageSettings"] = "Pay in 4 - Product page settings",
            ["Plugins.Payments.Telvilor.Configuration.Section.PayIn3CartPageSettings"] = "Pay in 3 - Cart page settings",
            ["Plugins.Payments.Telvilor.Configuration.Section.PayIn4CartPageSettings"] = "Pay in 4 - Cart page settings",
            
            ["Plugins.Payments.Telvilor.Fields.TestApiKey.Hint"] = "Enter your Telvilor test api key.",
            ["Plugins.Payments.Telvilor.Fields.LiveApiKey.Hint"] = "Enter your Telvilor live api key.",
            ["Plugins.Payments.Telvilor.Fields.TestUrl.Hint"] = "Telvilor test url.",
            ["Plugins.Payments.Telvilor.Fields.ProductionUrl.Hint"] = "Telvilor production url."

        }, languageId);
    }

    /// <summary>
    /// Rollback restores neither the deleted key nor the previous texts.
    /// </summary>
    public override void Down()
    {
        // Nothing to rollback
    }
}

/*
 * Drives the SlabPropertyGenerator plugin through ISlabPropertyGenerator against a
 * SlabsmithDBDataContext, covering both the script path and the query path. The plugin's Settings
 * object is reached by reflection and changed in place. The constructor resets UseScript to true
 * and Query to blank for every test, because Settings.Default outlives each test instance. Scripts
 * are stored in database.Scripts under SlabMakerInitializer and SlabMakerValidation; when they are
 * absent, building gives only InventoryID and validation fails.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using ServiceContracts;
using SlabsmithAPI;
using Xunit;

namespace Tests
{
    public class SlabPropertyGeneratorTests
    {
        /// <summary>
        /// The assembly is found through the public ConnectionModel type, since the generator class
        /// itself is not public.
        /// </summary>
        private static readonly Assembly Plugin = typeof(SlabPropertyGenerator.ConnectionModel).Assembly;
        private readonly SlabsmithDBDataContext database = new SlabsmithDBDataContext();
        private readonly ISlabPropertyGenerator generator;

        public SlabPropertyGeneratorTests()
        {
            // Created as the host does: the class is internal and found through its interface.
            generator = (ISlabPropertyGenerator)Activator.CreateInstance(
                Plugin.GetType("SlabPropertyGenerator.SlabPropertyGenerator"), true);
            Settings("UseScript", true);
            Settings("Query", "");
        }

        private static void Settings(string name, object value)
        {
            // Default is a static property, so GetValue takes null, and the indexer changes the
            // value in memory for the whole process.
            var settings = (ApplicationSettingsBase)Plugin.GetType("SlabPropertyGenerator.Properties.Settings").GetProperty("Default").GetValue(null);
            settings[name] = value;
        }

        [Fact]
        public void InitializerScriptBuildsPropertiesFromTheSourceEncoding()
        {
            // The script receives sourceEncoding and defines properties; splitting granite-1234 on
            // '-' gives granite and 1234.
            database.Scripts["SlabMakerInitializer"] =
                "var parts = sourceEncoding.split('-'); var properties = { Material: parts[0], Lot: parts[1], InventoryID: sourceEncoding.toUpperCase() };";
            var properties = generator.BuildSlabProperties("granite-1234", database);
            // The keys are sorted so the check does not depend on dictionary order.
            Assert.Equal(new[] { "InventoryID", "Lot", "Material" }, properties.Keys.OrderBy(k => k));
            Assert.Equal("GRANITE-1234", properties["InventoryID"]);
            Assert.Equal("granite", properties["Material"]);
            Assert.Equal("1234", properties["Lot"]);
        }

        [Fact]
        public void WithoutInitializerScriptOnlyInventoryIDIsBuilt()
        {
            var properties = generator.BuildSlabProperties("granite-1234", database);
            // Without an initializer the single entry holds the source encoding unchanged.
            Assert.Equal("granite-1234", Assert.Single(properties).Value);
        }

        [Fact]
        public void ValidationScriptRejectsWithItsErrorsAndAcceptsTheRest()
        {
            // The script reads properties and reports through validationErrors and invalid.
            database.Scripts["SlabMakerValidation"] =
                "if (properties['Thickness'] < 20) { validationErrors['Thickness'] = 'too thin'; invalid = true; }";
            // A thickness of 12 is below 20 and fails with one error; 30 passes with an empty
            // errors dictionary.
            Assert.False(generator.Validate(new Dictionary<string, dynamic> { ["Thickness"] = 12 }, out var errors, database));
            Assert.Equal("too thin", Assert.Single(errors).Value);
            Assert.True(generator.Validate(new Dictionary<string, dynamic> { ["Thickness"] = 30 }, out errors, database));
            Assert.Empty(errors);
        }

        [Fact]
        public void WithoutValidationScriptPropertiesAreInvalid()
        {
            Assert.False(generator.Validate(new Dictionary<string, dynamic> { ["Thickness"] = 30 }, out _, database));
        }

        [Fact]
        public void WithoutScriptsABlankQueryBuildsNothingAndValidates()
        {
            // With scripts off and a blank Query, nothing is built and an empty dictionary
            // validates.
            Settings("UseScript", false);
            Assert.Empty(generator.BuildSlabProperties("granite-1234", database));
            Assert.True(generator.Validate(new Dictionary<string, dynamic>(), out var errors, database));
            Assert.Empty(errors);
        }

        [Fact]
        public void AFailingQueryGivesOneErrorsEntry()
        {
            Settings("UseScript", false);
            Settings("Query", "SELECT * FROM Slabs WHERE InventoryID = @inventoryID");
            // The query is aimed at port 1 on the local machine, where it cannot connect, and the
            // failure comes back as a single Errors entry instead of an exception.
            Settings("Server", "127.0.0.1,1");
            var properties = generator.BuildSlabProperties("granite-1234", database);
            Assert.Equal("Errors", Assert.Single(properties).Key);
        }
    }
}

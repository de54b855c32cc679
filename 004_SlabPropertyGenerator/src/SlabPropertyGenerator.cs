using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.ClearScript;
using Microsoft.ClearScript.Windows;
using PelleVio;
using SlabLib.Models;
using Console = System.Console;
using SlabsmithAPI;
using ServiceContracts;


namespace SlabPropertyGenerator
{
    /// <summary>
    /// Builds and validates slab properties, either through stored scripts or, when UseScript is
    /// off, through the configured query.
    /// </summary>
    class SlabPropertyGenerator : ISlabPropertyGenerator
    {
        ScriptingModel model;

        /// <summary>
        /// This function will build slab properties based on a
        /// seed string called sourceEncoding.
        ///
        /// sourceEncoding - The seed string used as a decode reference to
        ///                  build the dictionary of properties.
        ///
        /// returns - A dictionary of property names and values.
        /// </summary>
        public Dictionary<string, dynamic> BuildSlabProperties(string sourceEncoding, SlabsmithDBDataContext slabsmithDatabase)
        {
            if (Properties.Settings.Default.UseScript)
            {
                // The model is built once and cached, so the database passed on later calls is not
                // used for script lookup.
                if (model == null)
                {
                    model = new ScriptingModel(slabsmithDatabase);
                }

                // Make empty properties that will be returned from this scipt.
                Dictionary<string, dynamic> properties =
                    new Dictionary<string, dynamic>();

                // Add the sourceEncoding as "InventoryID" to make backward
                // comparability work.
                properties["InventoryID"] = sourceEncoding;

                // Call the scripting model to get the initialization script.
                string initializationScript =
                    model?.GetScript("SlabMakerInitializer");

                // If it exists, execute it.
                if (!string.IsNullOrWhiteSpace(initializationScript))
                {
                    using (var engine = new JScriptEngine())
                    {
                        try
                        {
                            engine.AddHostType("Console", typeof(Console));
                            // The script reads sourceEncoding and must leave a global object named
                            // properties; each of its members is copied.
                            engine.AddHostObject("sourceEncoding", HostItemFlags.DirectAccess, sourceEncoding);
                            engine.Execute(initializationScript);

                            dynamic scriptingDictionary = engine.Script.properties;

                            // Convert the scripting dictionary to a real dictionary.
                            foreach (dynamic key in scriptingDictionary.GetDynamicMemberNames())
                            {
                                // Script entries overwrite keys of the same name, InventoryID
                                // included.
                                properties[key] = scriptingDictionary[key];
                            }
                        }
                        catch (Exception e)
                        {
                            // On failure the error is shown, and whatever was copied so far is
                            // still returned, at least InventoryID.
                            NWDExceptionHelper.DumpToMessageBox(e);
                        }
                    }
                }

                return properties;
            }

            // In query mode a blank query returns an empty dictionary without opening a
            // connection.
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.Query))
            {
                return new Dictionary<string, dynamic>();
            }

            using var context = new PropertyModel(new ConnectionModel());
            return context.GetProperties(sourceEncoding);
        }

        /// <summary>
        /// This function validates a dictionary created in BuildSlabProperties.
        /// </summary>
        /// <param name="properties">A dictionary of property names and values</param>
        /// <param name="validationErrors"></param>
        /// <param name="slabsmithDatabase"></param>
        /// <returns></returns>
        public bool Validate(Dictionary<string, dynamic> properties, out Dictionary<string, dynamic> validationErrors, SlabsmithDBDataContext slabsmithDatabase)
        {
            validationErrors = new Dictionary<string, dynamic>();

            if (Properties.Settings.Default.UseScript)
            {
                // With no validation script, valid stays false, so validation fails.
                bool valid = false;

                if (model == null)
                {
                    model = new ScriptingModel(slabsmithDatabase);
                }

                // Call the scripting model to get the validation script.
                string validationScript =
                    model?.GetScript("SlabMakerValidation");

                // If it exists, execute it.
                if (!string.IsNullOrWhiteSpace(validationScript))
                {
                    using (var engine = new JScriptEngine())
                    {
                        try
                        {
                            engine.AddHostType("Console", typeof(Console));
                            engine.AddHostObject("properties", HostItemFlags.DirectAccess, properties);
                            // The script reports problems by adding entries to validationErrors
                            // directly.
                            engine.AddHostObject("validationErrors", HostItemFlags.DirectAccess, validationErrors);
                            engine.Execute(validationScript);

                            // Only a global invalid set to true fails; any other value, or none,
                            // passes.
                            valid = engine.Script.invalid as bool? != true;
                        }
                        catch (Exception e)
                        {
                            NWDExceptionHelper.DumpToMessageBox(e);
                            // A script error counts as invalid.
                            return false;
                        }
                    }
                }

                return valid;
            }

            // Without scripting, validation always passes with no errors.
            return true;
        }

        public string GetInventoryID()
        {
            return string.Empty;
        }

        public bool ImageFinished(Bitmap image, string inventoryID)
        {
            return false;
        }

        public bool ConfigurationAvailable
        {
            get
            {
                return true;
            }
        }

        public void Configure(SlabsmithDBDataContext slabsmithDatabase)
        {
            Configure configWindow = new Configure();
            configWindow.ShowDialog();
        }
    }
}

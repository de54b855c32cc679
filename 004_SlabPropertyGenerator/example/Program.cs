using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ServiceContracts;
using SlabsmithAPI;

namespace ExampleHost
{
    /// <summary>
    /// A short example of the host's part: it loads the plug-in, puts the stored scripts (the .js
    /// files of a folder, each under its file name) into the context and builds and validates the
    /// properties of one source encoding. The plug-in's settings come from this program's App.config.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: ExampleHost.exe <source encoding> [<scripts folder>]");
                return 1;
            }

            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SlabPropertyGenerator.dll"));
            Type[] types;
            try
            {
                types = plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Under Mono the WPF window's type does not load; the others do.
                types = e.Types;
            }
            var type = types.First(t => t != null && typeof(ISlabPropertyGenerator).IsAssignableFrom(t));
            var generator = (ISlabPropertyGenerator)Activator.CreateInstance(type, true);

            var database = new SlabsmithDBDataContext();
            foreach (var file in args.Length > 1 ? Directory.GetFiles(args[1], "*.js") : new string[0])
            {
                database.Scripts[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
            }

            var properties = generator.BuildSlabProperties(args[0], database);
            foreach (var property in properties)
            {
                Console.WriteLine($"{property.Key} = {property.Value}");
            }

            var valid = generator.Validate(properties, out var validationErrors, database);
            Console.WriteLine($"Valid: {valid}");
            foreach (var error in validationErrors)
            {
                Console.WriteLine($"Error {error.Key}: {error.Value}");
            }
            return 0;
        }
    }
}

// Stand-in for iiko Front, the point-of-sale program that hosts the plugin: the shortest host that loads it,
// keeps its licence check, hands it PluginContext, shows its plugins-menu button and closes the cafe session.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace FrontHost
{
    public static class Program
    {
        // dotnet run --project stubs/FrontHost -- <path of LormeDor.Front.Plugin.RENROREX.dll> <data folder>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: FrontHost <plugin dll> <data folder>");
                return 2;
            }
            var pluginType = FindPlugin(args[0]);
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId ?? 0;
            if (!LicenseServer.IsLicensed(moduleId))
            {
                Console.WriteLine($"Module {moduleId} is not licensed: {pluginType.Name} is not started.");
                return 1;
            }
            new IikoFront(args[1], Console.In, Console.Out).Run(pluginType);
            return 0;
        }

        /// <summary>Loads the plugin assembly (its dependencies sit beside it) and finds its IFrontPlugin class.</summary>
        public static Type FindPlugin(string assemblyPath)
        {
            return Assembly.LoadFrom(Path.GetFullPath(assemblyPath)).GetTypes()
                .First(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
        }
    }

    /// <summary>Stand-in for iiko's licence server: it refuses every module, as iiko's refuses an unlicensed one.</summary>
    static class LicenseServer
    {
        public static bool IsLicensed(int moduleId) => false;
    }
}

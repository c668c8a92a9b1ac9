/*
 * Runs the charger plug-in end to end from the console. It builds the plug-in on an Agent holding
 * a CommonPlatformServices, then prints the plug-in attribute, item ids, JSON telemetry and
 * support check. It then runs the charger test on those ids. Answers to the test screens are read
 * from standard input, and each progress update and final result is written to standard output.
 */
using System.Reflection;
using System.Text.Json;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using UIEngine;

namespace Example
{
    /// <summary>
    /// Does the host's part: loads the charger plug-in and runs each of its jobs on the device file
    /// named by CHARGER_DEVICE. The program's Name=Value arguments are the charger test's parameters.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // The Agent's PluginManager holds the CommonPlatformServices, so a FindPluginsByType
            // lookup for ICommonPlatformServices returns it.
            var plugin = new ChargerDiagnostic(new Agent(new CommonPlatformServices()));
            var attribute = typeof(ChargerDiagnostic).GetCustomAttribute<PluginAttribute>();
            Console.WriteLine($"Loaded {attribute.Name} {attribute.Version}");

            var itemIds = plugin.GetItemIds(ChargerDiagnosticInfo.Guid);
            Console.WriteLine($"Item ids: {string.Join(", ", itemIds)}");

            Console.WriteLine($"Telemetry: {JsonSerializer.Serialize(plugin.CollectData(CancellationToken.None))}");

            var processId = Environment.ProcessId;
            Console.WriteLine($"Supported: {plugin.IsCommodityDiagnosticsSupported(processId)}");

            var arguments = new ChargerDiagnosticArguments()
            {
                AppProcessId = processId,
                UiEngineInterfaceProxy = new uiEngineServerInterfaces(),
                SubTests = new List<SubTestInfo>()
                {
                    new SubTestInfo()
                    {
                        // Each argument splits at its first '=' only: "Watts=90" gives Watts and
                        // 90, "A=b=c" gives A and "b=c", and "Flag" gives Flag with a null value.
                        Key = "idiag.charger.test",
                        Parameters = args.Select(arg => arg.Split('=', 2))
                            .Select(pair => new SubTestParameter() { Name = pair[0], Value = pair.ElementAtOrDefault(1) })
                            .ToList(),
                    },
                },
            };
            // The base class uses reflection to pick the method marked DiagnosticMethod whose
            // return type matches this result type, and calls it with these four values.
            var results = await plugin.RunDiagnosticAsync<ChargerDiagnosticResult>(itemIds, arguments, new ConsoleProgress(), CancellationToken.None);
            foreach (var item in results)
            {
                Console.WriteLine($"{item.ItemId}: {item.Result.OverallResult.ResultString} ({item.Result.OverallResult.Result})");
            }
        }

        /// <summary>
        /// Prints each progress update as it is reported.
        /// </summary>
        private class ConsoleProgress : IProgress<ProgressUpdate>
        {
            public void Report(ProgressUpdate update)
            {
                Console.WriteLine($"Progress {update.DeviceId}: {update.Result} {update.Progress}% (overall {update.OverallProgress}%)");
            }
        }
    }
}

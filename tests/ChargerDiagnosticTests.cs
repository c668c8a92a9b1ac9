using System.Diagnostics;
using System.Text.Json;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.TelemetryData;
using UIEngine;
using Xunit;

// The tests set the process environment and console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChargerDiagnosticPlugin.Tests
{
    /// <summary>
    /// Runs the plug-in as the host joins it, on a device file written by each test.
    /// </summary>
    public class ChargerDiagnosticTests
    {
        /// <summary>
        /// Writes the device file and names it through CHARGER_DEVICE; null names none.
        /// </summary>
        private static void UseDevice(object device)
        {
            string path = null;
            // A null path removes the variable, so DeviceFile.Load returns null: the platform
            // services report no charger and the wrapper no lines.
            if (device != null)
            {
                path = Path.GetTempFileName();
                // The anonymous object's property names match DeviceFile's, and any property left
                // out keeps DeviceFile's default: a null Status and empty Configuration and
                // Results.
                File.WriteAllText(path, JsonSerializer.Serialize(device));
            }

            Environment.SetEnvironmentVariable("CHARGER_DEVICE", path);
        }

        private static ChargerDiagnostic LoadPlugin(ICommonPlatformServices cps)
        {
            return new ChargerDiagnostic(new Agent(cps));
        }

        /// <summary>
        /// Runs the charger test on the given ids, answering the screens with the given lines.
        /// </summary>
        private static (List<DiagnosticsDatatypeItem<ChargerDiagnosticResult>>, List<ProgressUpdate>, string) RunTest(List<string> itemIds, string answers, int processId, CancellationToken cancellationToken = default)
        {
            var screens = new StringWriter();
            // GetTestStatus reads one line per call, so "Pass\nFail\n" answers two screens in
            // order; once the reader runs dry, ReadLine gives null.
            Console.SetIn(new StringReader(answers));
            Console.SetOut(screens);
            // The parameter name carries spaces, yet the screens checked below show "Watts = 90",
            // so the name reaches the screen trimmed.
            var arguments = new ChargerDiagnosticArguments()
            {
                AppProcessId = processId,
                UiEngineInterfaceProxy = new uiEngineServerInterfaces(),
                SubTests = new List<SubTestInfo>()
                {
                    new SubTestInfo() { Key = "idiag.charger.test", Parameters = new List<SubTestParameter>() { new SubTestParameter() { Name = " Watts ", Value = "90" } } },
                },
            };
            var progress = new RecordingProgress();
            var results = LoadPlugin(new CommonPlatformServices()).RunDiagnosticAsync<ChargerDiagnosticResult>(itemIds, arguments, progress, cancellationToken).Result;
            return (results, progress.Updates, screens.ToString());
        }

        private static Process StartProcess(string sshConnection)
        {
            var startInfo = new ProcessStartInfo("sleep", "30") { UseShellExecute = false };
            // Without this, a child would inherit SSH_CONNECTION when the tests themselves run
            // over SSH, and the local process would read as remote.
            startInfo.Environment.Remove("SSH_CONNECTION");
            if (sshConnection != null)
            {
                startInfo.Environment["SSH_CONNECTION"] = sshConnection;
            }

            return Process.Start(startInfo);
        }

        private class RecordingProgress : IProgress<ProgressUpdate>
        {
            public List<ProgressUpdate> Updates { get; } = new List<ProgressUpdate>();

            public void Report(ProgressUpdate value) => Updates.Add(value);
        }

        [Fact]
        public void GetItemIds_GivesOneIdPerEntryWithTwoCommas()
        {
            // Only entries with two commas become ids, numbered in order among those kept: the
            // first and third give Charger_0 and Charger_1, and "Charger,Battery" is skipped.
            UseDevice(new { Configuration = new[] { "Charger,AC,Barrel", "Charger,Battery", "Charger,USB-C,PD" } });

            var itemIds = LoadPlugin(new CommonPlatformServices()).GetItemIds(ChargerDiagnosticInfo.Guid);

            Assert.Equal(new[] { "Charger_0", "Charger_1" }, itemIds);
        }

        [Fact]
        public void CollectData_GivesOneRecordWithTheChargerReadings()
        {
            // Status 1 << 15 is 32768, which sets bit 15 of the status BitArray.
            // ChargerStatusAcPowerPresent is therefore true while AcPresent stays false, which
            // tells the two readings apart.
            UseDevice(new { Status = 1 << 15, DesignPowerStatic = 65, DesignPowerDynamic = 90, PsidValid = true, AcPresent = false });
            var cps = new CommonPlatformServices();

            var record = Assert.Single(LoadPlugin(cps).CollectData(CancellationToken.None));

            Assert.Equal(ChargerDiagnosticInfo.Guid, record.DatatypeGuid);
            // Single also requires ChargerInfoRetriever to list exactly one id for this file, and
            // that id must be the record's instance id.
            Assert.Equal(new ChargerInfoRetriever(new DtpLog("test"), cps).GetValidItemIds().Single(), record.InstanceId);
            var info = Assert.IsType<ChargerDeviceInfo>(record.Info);
            Assert.Equal((65, 90, true, false, true), (info.DesignPowerStaticInWatts, info.DesignPowerDynamicInWatts, info.IsPsidValid, info.IsAcPresent, info.ChargerStatusAcPowerPresent));
        }

        [Fact]
        public void CollectData_IsEmptyWithNoDeviceOrACancelledToken()
        {
            UseDevice(null);
            Assert.Empty(LoadPlugin(new CommonPlatformServices()).CollectData(CancellationToken.None));

            UseDevice(new { Status = 1 << 15 });
            Assert.Empty(LoadPlugin(new CommonPlatformServices()).CollectData(new CancellationToken(true)));
        }

        [Fact]
        public void RemoteSession_IsNotSupportedAndRunsNoTest()
        {
            UseDevice(new { Configuration = new[] { "Charger,AC,Barrel" } });
            using var remote = StartProcess("127.0.0.1 50000 127.0.0.1 22");
            using var local = StartProcess(null);
            try
            {
                var plugin = LoadPlugin(new CommonPlatformServices());
                Assert.False(plugin.IsCommodityDiagnosticsSupported(remote.Id));
                Assert.True(plugin.IsCommodityDiagnosticsSupported(local.Id));

                // AppProcessId names the remote child, so the run yields no result, one
                // NotSupported update and nothing written to the console; the "Pass" answer is
                // never read.
                var (results, updates, screens) = RunTest(new List<string>() { "Charger_0" }, "Pass\n", remote.Id);

                Assert.Empty(results);
                Assert.Equal(ResultType.NotSupported, Assert.Single(updates).Result);
                Assert.Empty(screens);
            }
            finally
            {
                // Disposing a Process does not stop it, so both children are killed here even when
                // an assertion fails.
                remote.Kill();
                local.Kill();
            }
        }

        [Fact]
        public void RunDiagnostic_ShowsEachDeviceAndMapsTheAnswers()
        {
            UseDevice(new { Configuration = new[] { "Charger,AC,Barrel", "Charger,USB-C,PD" } });

            var (results, updates, screens) = RunTest(new List<string>() { "Charger_0", "Charger_1" }, "Pass\nFail\n", Environment.ProcessId);

            Assert.Equal(new[] { ("Charger_0", "Pass", true), ("Charger_1", "Fail", false) },
                results.Select(item => (item.ItemId, item.Result.OverallResult.ResultString, item.Result.OverallResult.Result)));
            // Each device reports Running before its final update, in the order of the ids.
            Assert.Equal(new[] { ResultType.Running, ResultType.Pass, ResultType.Running, ResultType.Fail }, updates.Select(update => update.Result));
            Assert.Contains("device AC\n  Watts = 90", screens);
            Assert.Contains("device USB-C\n  Watts = 90", screens);
        }

        [Fact]
        public async Task RunDiagnostic_ReportsAnAbsentIdAndAsksAgainOnAnEmptyAnswerUntilCancelled()
        {
            UseDevice(new { Configuration = new[] { "Charger,AC,Barrel" } });

            // The first answer is empty, so the screen is asked again and the next line, Pass,
            // becomes its result. Charger_7 is not in the configuration, so it gets a NoDevice
            // update but no result.
            var (results, updates, _) = RunTest(new List<string>() { "Charger_0", "Charger_7" }, "\nPass\n", Environment.ProcessId);

            Assert.True(Assert.Single(results).Result.OverallResult.Result);
            var last = updates.Last();
            Assert.Equal(("Charger_7", ResultType.NoDevice, true), (last.DeviceId, last.Result, last.IsDiagnosticCompleted));

            // A screen that never answers ends in an Error once the run is cancelled.
            var (cancelled, _, _) = await Task.Run(() => RunTest(new List<string>() { "Charger_0" }, new string('\n', 100), Environment.ProcessId, new CancellationTokenSource(TimeSpan.FromSeconds(2)).Token)).WaitAsync(TimeSpan.FromSeconds(10));
            // The blank lines, and the null that ReadLine gives after them, keep the screen
            // unanswered. The 10-second WaitAsync turns a run that ignored the 2-second
            // cancellation into a TimeoutException instead of a hang.
            Assert.Equal("Error", Assert.Single(cancelled).Result.OverallResult.ResultString);
        }

        [Fact]
        public void WrapperHelper_GivesTheDeviceResults()
        {
            // The line is split into at most five fields, so the description keeps its comma.
            UseDevice(new { Results = new[] { "AC,Charger Functional Test,Fail,42,No power, check cable" } });
            var helper = new ChargerDiagWrapperHelper();

            var result = Assert.Single(helper.GetResultList());

            Assert.Equal(("AC", "Charger Functional Test", "Fail", "42", "No power, check cable"), (result.ItemId, result.TestName, result.Result, result.ErrorCode, result.Description));
            Assert.False(helper.Run(0, "AC", null));
        }
    }
}

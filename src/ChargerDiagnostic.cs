using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Sdk.Metadata.Extensions;
using Google.Protobuf.WellKnownTypes;
using UIEngine;
using Utilities;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Plugin for collaboration with the commodity diagnostics plugin
    /// </summary>
    [Plugin("{0b9fabd0-9588-45e9-b718-d02432fcc957}", "Charger Diagnostics Plugin",
        Version = "1.0.0.0",
        Description = "Run the charger diagnostic test")]
    [PluginRequires(Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}")]
    public class ChargerDiagnostic : BaseDiagnosticPlugin
    {
        /// <summary>
        /// Id used for the plugin.
        /// </summary>
        private const string Id = "{0b9fabd0-9588-45e9-b718-d02432fcc957}";

        /// <summary>
        /// Name used in the diagnostics
        /// </summary>
        private const string Name = "Charger Diagnostics Plugin";

        /// <summary>
        /// Logging Id used for the diagnostics
        /// </summary>
        private const string LogId = "ChrgDiag";

        /// <summary>
        /// Version used by the Charger diagnostics.
        /// </summary>
        private const string Version = "1.0.0.0";

        /// <summary>
        /// Diagnostic Id Charger diagnostics.
        /// </summary>
        private const string DiagId = "D2101";

        /// <summary>
        /// Its a key used for getting Resource Entry(RE) from RE DATA base json file 
        /// </summary>
        private const string REKey = "Charger_" + DiagId;

        /// <summary>
        /// Test Key used in Diagcontroller
        /// </summary>
        private const string TestKey = "idiag.charger.test";

        /// <summary>
        /// Description used for the plugin.
        /// </summary>
        private const string Description = "Run the charger diagnostic test";

        /// <summary>
        /// Diagnostic Wrapper, could be the actual one, or the mock one.
        /// </summary>
        private IDiagWrapperHelper _chargerWrapper;

        /// <summary>
        /// Map of all tested item ids for Charger diagnostics.
        /// </summary>
        private Lazy<Dictionary<string, string>> _itemIdMap;

        /// <summary>
        /// Collect Device data by reading the DeviceWrapper struct
        /// </summary>
        private Lazy<ChargerInfoRetriever> _retriever;

        /// <summary>
        /// CPS
        /// </summary>
        private readonly Lazy<ICommonPlatformServices> _cps;

        // Error message from Charger diagnostic
        internal const string ErrorMessage = "Failure during Charger diagnostic";

        // Error message from Charger collect data
        internal const string CollectErrorMessage = "Failure executing the Charger Telemetry Data Collection.";

        /// <summary>
        /// Assigned from the arguments of each diagnostic run; RunTestAsync skips the test and
        /// returns a failed result while this is null.
        /// </summary>
        private uiEngineServerInterfaces _uiEngineInterfaceProxy = null;
        internal const string IdmName = "ChargerIDM";
        /// <summary>
        /// Replaced wholesale by each run with the caller's sub-test list; RunTestAsync reads it to
        /// pick parameters by test key.
        /// </summary>
        private List<SubTestInfo> _allSubTests = new List<SubTestInfo>();

        /// <summary>
        /// Gets the diagnostic wrapper used for collecting and running diagnostics.
        /// </summary>
        private IDiagWrapperHelper ChargerWrapper
        {
            // EnsureInitialized creates the helper once and lets concurrent callers share
            // whichever instance is stored first.
            get
            {
                // Lazy initialization of the backing field
                LazyInitializer.EnsureInitialized(ref _chargerWrapper,
                    () => new ChargerDiagWrapperHelper());
                return _chargerWrapper;
            }
        }

        /// <summary> 
        /// Constructor that includes the logic for using the plugin manager to get 
        /// an instance of the ICommonPlatformServices 
        /// </summary> 
        /// <param name="agent">IAgent object containing the ID and Version</param> 
        public ChargerDiagnostic(IAgent agent)
            : base(LogId, ChargerDiagnosticInfo.Guid)
        {
            _log.Verbose($"Constructed {nameof(ChargerDiagnostic)}");

            //Get CPS
            _cps = new Lazy<ICommonPlatformServices>(() =>
            {
                // Resolving the platform service is deferred until first use, so constructing the
                // plugin does not search the plugin manager.
                return ((IPluginManagerExposer)agent).PluginManager.
                FindPluginsByType<ICommonPlatformServices>(PluginResolution.Local).FirstOrDefault();
            });
            if (_cps == null)
            {
                throw new UnavailablePluginDependencyException(
                    nameof(ChargerDiagnostic) + ":The CPS cannot be resolved.");
            }
            // The retriever is built on first CollectData call and receives the resolved service,
            // or null if no local plugin was found.
            _retriever = new Lazy<ChargerInfoRetriever>(() =>
            {
                return new ChargerInfoRetriever(_log, _cps.Value);
            });
        }

        /// <summary>
        /// Does the heavy lifting, making the call to map to the resource entry ids we support
        /// than building up the map.
        /// </summary>
        /// <returns>A map of Charger_ids to caller provided ids.</returns>
        private Dictionary<string, string> CreateItemIdMap()
        {
            // Keys are positional, so their order follows the order of GetValidItemIds; three ids
            // give Charger_0, Charger_1 and Charger_2.
            Dictionary<string, string> itemIdMap = new Dictionary<string, string>();
            var chargerIds = ChargerWrapper.GetValidItemIds();
            // Zip pairs each id with its index; a duplicate id still gets its own key because the
            // index differs.
            foreach ((string chargerId, int index) in chargerIds.Zip(Enumerable.Range(0, chargerIds.Count)))
            {
                itemIdMap[$"Charger_{index}"] = chargerId;
            }

            return itemIdMap;
        }

        /// <summary>
        /// Retrieves the system device id based on the provide dtp id.
        /// </summary>
        /// <param name="dtpItemId">The id (value) to use for the mapping lookup.</param>
        /// <returns>The id (key) found in the dictionary using the lookup.</returns>
        private string GetItemIdMappedValue(string dtpItemId)
        {
            // Unknown keys fail loudly rather than passing a null device id to the test screen.
            if (!_itemIdMap.Value.ContainsKey(dtpItemId))
            {
                throw new InvalidOperationException($"Invalid DTP item id {dtpItemId}");
            }

            return _itemIdMap.Value[dtpItemId];
        }

        /// <summary>
        /// Returns the device ids for the current WS with Charger diagnostics
        /// </summary>
        /// <param name="diagnosticId">Datatype these item ids belong.</param>
        /// <returns>A list of item ids, null if non can be found for the given datatype.</returns>
        public override List<string> GetItemIds(Guid diagnosticId)
        {
            // A fresh Lazy is created on every call, so each enumeration rebuilds the map and
            // later lookups use the latest device list.
            _itemIdMap = new Lazy<Dictionary<string, string>>(() =>
            {
                return CreateItemIdMap();
            });
            return _itemIdMap?.Value?.Keys?.ToList();
        }

        /// <summary>
        /// Triggers the collection of data for this feature.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token provided by AL.</param>
        /// <returns>A collection of device data objects.</returns>
        public override List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
        {
            return _retriever.Value.CollectData(cancellationToken);
        }

        /// <summary>
        /// Validate if the Charger diagnostic can run, which is not the case in a remote session.
        /// </summary>
        /// <param name="ProcessID">Id of the process used when launching diags.</param>
        /// <returns>True if the diagnostic is able to run, False otherwise</returns>
        public override bool IsCommodityDiagnosticsSupported(int ProcessID)
        {
            // Remote sessions are rejected before any UI is shown, because the test is interactive
            // and needs the local console.
            if (RDPHelper.IsRemoteSession(ProcessID))
            {
                _log.Verbose("Cannot run Charger test in Remote session");
                return false;
            }

            return true;
        }

        private string GetTestName()
        {
            return "Charger - Functional Tests";
        }

        private string GetTestKey()
        {
            return TestKey;
        }

        [BaseDiagnostic.DiagnosticMethod]
        private async Task<List<DiagnosticsDatatypeItem<ChargerDiagnosticResult>>> RunChargerDiagAsync(
                    List<string> itemIDs,
                    ChargerDiagnosticArguments arguments,
                    IProgress<ProgressUpdate> progress,
                    CancellationToken cancellationToken)
        {
            var datatypeGuid = new ChargerDiagnosticResult().Metadata.GetDatatypeGuid();
            // Devices come from the base class for the requested item ids; an empty list ends the
            // run with no results.
            var devices = base.GetDeviceStatus(datatypeGuid, itemIDs, progress, GetTestName(), GetTestKey(), 0);
            if (!devices.Any())
            {
                return new List<DiagnosticsDatatypeItem<ChargerDiagnosticResult>>();
            }

            int deviceIndex = 1;
            int totalDeviceCount = devices.Count();
            // Support is checked once for the whole run, since the process id does not change per
            // device.
            bool isDiagnosticsSupported = IsCommodityDiagnosticsSupported(arguments.AppProcessId);
            _allSubTests = arguments.SubTests;
            _uiEngineInterfaceProxy = arguments.UiEngineInterfaceProxy;

            List<DiagnosticsDatatypeItem<ChargerDiagnosticResult>> results = new List<DiagnosticsDatatypeItem<ChargerDiagnosticResult>>();
            foreach (var device in devices)
            {
                // Computed before the device is handled; with four devices the values are 25, 50,
                // 75 and 100.
                int progressPercentage = deviceIndex * 100 / totalDeviceCount;
                if (!isDiagnosticsSupported)
                {
                    // Unsupported devices get a not-supported progress update but no entry in the
                    // results list; the last flag marks the final device.
                    base.SendCustomProgressUpdate(progress, progressPercentage, 100, ResultType.NotSupported, "NotSupported", GetTestName(), GetTestKey(), "D1610", "NotApplicable", device.ItemId, deviceIndex == totalDeviceCount);
                }
                else if (device.IsConnected)
                {
                    // Each connected device is tested in turn; awaiting here keeps the interactive
                    // screens from overlapping.
                    results.Add(new DiagnosticsDatatypeItem<ChargerDiagnosticResult>(await RunTestAsync(arguments.GetDiagnosticType(), device.ItemId, progress, deviceIndex, totalDeviceCount, cancellationToken), device.ItemId, DateTimeOffset.UtcNow));
                }
                else
                {
                    // Disconnected devices are reported as missing and also add no result.
                    base.SendNoDeviceProgressUpdate(progress, GetTestName(), GetTestKey(), device.ItemId, progressPercentage);
                }

                deviceIndex++;
            }

            return results;
        }

        private async Task<ChargerDiagnosticResult> RunTestAsync(ChargerDiagnosticType diagnosticType, string itemId, IProgress<ProgressUpdate> progress, int deviceIndex, int totalDeviceCount, CancellationToken cancellationToken)
        {
            float percentProgress = 0;
            // The overall result starts as failed, so any early return reports a failure.
            var result = new ChargerDiagnosticResult()
            {
                DiagnosticType = diagnosticType,
                OverallResult = new DiagnosticResult()
                {
                    Iteration = 1,
                    TotalIterations = 1,
                    Result = false,
                    ResultString = String.Empty,
                }
            };

            // StartTime is taken here so the reported duration covers the whole test including the
            // wait for the screen.
            var progressData = new ProgressUpdate()
            {
                OverallProgress = 0,
                Progress = 0,
                StartTime = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow),
                TestName = GetTestName(),
                TestKey=GetTestKey(),
                ErrorCodeDescription = string.Empty,
                Duration = null,
                Result = ResultType.Running,
                ResultKey = GetMappedResultKey(ResultType.Running),
                DeviceId = itemId,
                StatusCode = DiagId,
                REKey = REKey
            };

            // The token is passed to Task.Run; once the body has started, cancellation is observed
            // by InvokeUI and by the wait for the screen's status.
            return await Task.Run(async () =>
            {
                // A clone is reported so later edits to progressData do not change an update the
                // receiver already holds.
                progress?.Report(progressData.Clone());
                _log.Debug($"{nameof(ChargerDiagnostic)}: Starting execution of {nameof(RunTestAsync)}: {percentProgress}% done");

                var status = string.Empty;

                try
                {
                    // Without a UI proxy nothing is run and the initial failed result is returned.
                    if (_uiEngineInterfaceProxy != null)
                    {
                        // Get the list of diagnostics from the collection
                        var diagnostics = GetDiagnostics(COMMODITY_TYPE.CHARGER);

                        if (diagnostics == null)
                        {
                            _log.Error(ErrorMessage).Debug($"Charger diagnostic information was not retrieved.");
                            return result;
                        }

                        // loop through diagnostics list and call diagWrapper for each device
                        for (var index = 0; index < diagnostics.Count; index++)
                        {
                            var diagnosticInfo = diagnostics[index];

                            // Only interactive entries open a screen; others are skipped.
                            if (!diagnosticInfo.IsInteractive)
                            {
                                continue;
                            }

                            var subtestParams = new List<SubTestParam>();
                            // Parameters come from the sub-test whose key matches the diagnostic's
                            // test key; if none match, an empty list is passed.
                            var subTest = _allSubTests?.FirstOrDefault(x => x.Key == diagnosticInfo.DiagTestKey);
                            subTest?.Parameters?.ForEach(parameter =>
                            {
                                subtestParams.Add(new SubTestParam()
                                {
                                    Name = parameter?.Name?.Trim(),
                                    Value = parameter?.Value,
                                });
                            });

                            // The mapped system id is sent to the screen; an unmapped item id
                            // throws and is turned into an Error result below.
                            await _uiEngineInterfaceProxy.InvokeUI(IdmName, 0, GetItemIdMappedValue(itemId), subtestParams, cancellationToken);
                            // Polls once per second until the screen reports a non-empty status or
                            // the run is cancelled.
                            while (status == string.Empty)
                            {
                                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                                status = await _uiEngineInterfaceProxy.GetTestStatus();
                            }

                            await _uiEngineInterfaceProxy.GetTestErrorCodes();

                            // Set the duration
                            progressData.Duration = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow) - progressData.StartTime;
                            // Progress is set to 100 only after a status arrives, marking this
                            // device's test as finished.
                            progressData.Progress = 100;
                            progressData.Result = GetMappedResultType(status);
                            progressData.ResultKey = GetMappedResultKey(progressData.Result);
                            (result.OverallResult.ResultString, result.OverallResult.Result) = EvaluateOverallResult(new () { progressData.ResultKey });
                        }

                        diagnostics = null;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including an invalid item id or a UI engine error, is reported
                    // as Error instead of propagating.
                    progressData.Result = ResultType.Error;
                    progressData.ResultKey = GetMappedResultKey(progressData.Result);
                    (result.OverallResult.ResultString, result.OverallResult.Result) = EvaluateOverallResult(new () { progressData.ResultKey });
                    _log.Error(ErrorMessage).Debug($"Charger diagnostic failed: " + ex.Message);
                }
                finally
                {
                    // Overall progress is this device's share of all devices; with three devices,
                    // device 2 gives 66.
                    progressData.OverallProgress = (int)(((double)deviceIndex / totalDeviceCount) * 100);
                    progressData.IsDiagnosticCompleted = true;

                    // The last device always reports 100 even if rounding left the value lower.
                    if (deviceIndex == totalDeviceCount && progressData.OverallProgress != 100)
                    {
                        progressData.OverallProgress = 100;
                    }

                    // Sent on success, error and early-return paths alike, so the caller always
                    // gets a completed update.
                    progress?.Report(progressData.Clone());
                    _log.Info($"{nameof(ChargerDiagnostic)}: Completed execution of {nameof(RunTestAsync)}: {progressData.OverallProgress}% done with result {result.OverallResult.ResultString}");
                }

                return result;
            }, cancellationToken);
        }

        /// <summary>
        /// Gets the diagnostics of the Charger test
        /// </summary>
        /// <param name="commodityType">COMMODITY_TYPE enumeration having commodity id</param>
        /// <returns>DIAGNOSTIC_INFO structure having Diagnostic details</returns>
        private static List<DIAGNOSTIC_INFO> GetDiagnostics(COMMODITY_TYPE commodityType)
        {
            // Only charger diagnostics are defined here; other commodity types are rejected.
            if (commodityType != COMMODITY_TYPE.CHARGER)
            {
                throw new InvalidOperationException($"Invalid commodity type {commodityType}");
            }

            // A single interactive entry keyed by TestKey, which is the key matched against the
            // caller's sub-tests.
            var diagInfo = new DIAGNOSTIC_INFO(Name, DiagId, 1, REKey, true, TestKey);

            return new List<DIAGNOSTIC_INFO>() { diagInfo };
        }
    }
}

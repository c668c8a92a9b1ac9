// Stand-in for the host SDK's base classes of a diagnostic plug-in, with the host's entry that runs
// a plug-in's diagnostic method.
using System.Reflection;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// Base of a diagnostic: the host runs the method marked with <see cref="DiagnosticMethodAttribute"/>.
    /// </summary>
    public abstract class BaseDiagnostic
    {
        /// <summary>
        /// Marks the method that runs the diagnostic.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        public class DiagnosticMethodAttribute : Attribute
        {
        }

        /// <summary>
        /// Runs the diagnostic method whose results are of type <typeparamref name="T"/> on the given items.
        /// </summary>
        public Task<List<DiagnosticsDatatypeItem<T>>> RunDiagnosticAsync<T>(List<string> itemIds, object arguments, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            var method = GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.GetCustomAttribute<DiagnosticMethodAttribute>() != null
                    && m.ReturnType == typeof(Task<List<DiagnosticsDatatypeItem<T>>>));
            return (Task<List<DiagnosticsDatatypeItem<T>>>)method.Invoke(this, new[] { itemIds, arguments, progress, cancellationToken });
        }
    }

    /// <summary>
    /// Whether one asked item is present on the system.
    /// </summary>
    public class DeviceStatus
    {
        public string ItemId { get; set; }

        public bool IsConnected { get; set; }
    }

    /// <summary>
    /// Base of a diagnostic plug-in that lists its items, collects their telemetry and reports progress.
    /// </summary>
    public abstract class BaseDiagnosticPlugin : BaseDiagnostic
    {
        protected readonly IDtpLog _log;

        /// <param name="logId">Id written on each line of the plug-in's log</param>
        /// <param name="datatypeGuid">Datatype of the plug-in's results</param>
        protected BaseDiagnosticPlugin(string logId, Guid datatypeGuid)
        {
            _log = new DtpLog(logId);
        }

        public abstract List<string> GetItemIds(Guid diagnosticId);

        public abstract List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);

        public abstract bool IsCommodityDiagnosticsSupported(int ProcessID);

        /// <summary>
        /// One entry per asked id, connected when the plug-in lists that id for the datatype.
        /// </summary>
        protected List<DeviceStatus> GetDeviceStatus(Guid datatypeGuid, List<string> itemIds, IProgress<ProgressUpdate> progress, string testName, string testKey, int overallProgress)
        {
            var present = GetItemIds(datatypeGuid) ?? new List<string>();
            return itemIds.Select(id => new DeviceStatus() { ItemId = id, IsConnected = present.Contains(id) }).ToList();
        }

        /// <summary>
        /// Reports one progress update built from the given values.
        /// </summary>
        protected void SendCustomProgressUpdate(IProgress<ProgressUpdate> progress, int overallProgress, int deviceProgress, ResultType result, string resultKey, string testName, string testKey, string statusCode, string errorCodeDescription, string deviceId, bool isDiagnosticCompleted)
        {
            progress?.Report(new ProgressUpdate()
            {
                OverallProgress = overallProgress,
                Progress = deviceProgress,
                Result = result,
                ResultKey = resultKey,
                TestName = testName,
                TestKey = testKey,
                StatusCode = statusCode,
                ErrorCodeDescription = errorCodeDescription,
                DeviceId = deviceId,
                IsDiagnosticCompleted = isDiagnosticCompleted,
            });
        }

        /// <summary>
        /// Reports that the device of the given id is not present, its test completed.
        /// </summary>
        protected void SendNoDeviceProgressUpdate(IProgress<ProgressUpdate> progress, string testName, string testKey, string deviceId, int overallProgress)
        {
            SendCustomProgressUpdate(progress, overallProgress, 100, ResultType.NoDevice, GetMappedResultKey(ResultType.NoDevice), testName, testKey, string.Empty, string.Empty, deviceId, true);
        }

        protected string GetMappedResultKey(ResultType resultType) => resultType.ToString();

        /// <summary>
        /// The result type of the given status name, ignoring case; Error for any other status.
        /// </summary>
        protected ResultType GetMappedResultType(string status)
        {
            return System.Enum.TryParse(status, true, out ResultType result) ? result : ResultType.Error;
        }

        /// <summary>
        /// Pass when every key is Pass, else the first other key, failed.
        /// </summary>
        protected (string, bool) EvaluateOverallResult(List<string> resultKeys)
        {
            var failed = resultKeys.FirstOrDefault(key => key != GetMappedResultKey(ResultType.Pass));
            return failed == null ? (GetMappedResultKey(ResultType.Pass), true) : (failed, false);
        }
    }
}

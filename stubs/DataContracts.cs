// Stand-in for the host SDK's data contracts: metadata, diagnostic results, telemetry records and
// progress updates.
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Sdk.Metadata
{
    /// <summary>
    /// Describes a data contract by the Guid of its datatype.
    /// </summary>
    public class Metadata
    {
        public Metadata(Guid datatypeGuid)
        {
            DatatypeGuid = datatypeGuid;
        }

        public Guid DatatypeGuid { get; }
    }
}

namespace Torritix.TechHub.Sdk.Metadata.Extensions
{
    public static class MetadataExtensions
    {
        /// <summary>
        /// Gets the Guid of the datatype the metadata describes.
        /// </summary>
        public static Guid GetDatatypeGuid(this Metadata metadata) => metadata.DatatypeGuid;
    }
}

namespace Torritix.TechHub.Metadata
{
    /// <summary>
    /// Datatype of the charger diagnostic and its telemetry.
    /// </summary>
    public static class ChargerDiagnosticInfo
    {
        public static readonly Guid Guid = new Guid("fcec2786-40df-4ca6-9f8d-0c2242483820");
    }
}

namespace Torritix.TechHub.DiagnosticResults
{
    using Torritix.TechHub.Metadata;
    using Torritix.TechHub.Sdk.Metadata;
    using UIEngine;

    public enum ChargerDiagnosticType
    {
        Functional
    }

    /// <summary>
    /// Result of one run of the charger diagnostic on one device.
    /// </summary>
    public class ChargerDiagnosticResult
    {
        public Metadata Metadata { get; } = new Metadata(ChargerDiagnosticInfo.Guid);

        public ChargerDiagnosticType DiagnosticType { get; set; }

        public DiagnosticResult OverallResult { get; set; }
    }

    public class DiagnosticResult
    {
        public int Iteration { get; set; }

        public int TotalIterations { get; set; }

        public bool Result { get; set; }

        public string ResultString { get; set; }
    }

    /// <summary>
    /// What the host hands to a charger diagnostic run.
    /// </summary>
    public class ChargerDiagnosticArguments
    {
        public int AppProcessId { get; set; }

        public List<SubTestInfo> SubTests { get; set; } = new List<SubTestInfo>();

        public uiEngineServerInterfaces UiEngineInterfaceProxy { get; set; }

        /// <summary>
        /// The charger diagnostic has one type, its functional test.
        /// </summary>
        public ChargerDiagnosticType GetDiagnosticType() => ChargerDiagnosticType.Functional;
    }

    /// <summary>
    /// The parameters the caller gives to the sub-test of one test key.
    /// </summary>
    public class SubTestInfo
    {
        public string Key { get; set; }

        public List<SubTestParameter> Parameters { get; set; } = new List<SubTestParameter>();
    }

    public class SubTestParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}

namespace Torritix.TechHub.TelemetryData
{
    /// <summary>
    /// Telemetry readings of one charger.
    /// </summary>
    public class ChargerDeviceInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int DesignPowerStaticInWatts { get; set; }

        public int DesignPowerDynamicInWatts { get; set; }

        public bool IsPsidValid { get; set; }

        public bool IsAcPresent { get; set; }

        public bool? ChargerStatusAcPowerPresent { get; set; }

        public List<string> Capability { get; set; } = new List<string>();
    }
}

namespace Torritix.TechHub.Common
{
    using Torritix.TechHub.Sdk.Metadata;
    using Torritix.TechHub.Sdk.Metadata.Extensions;

    /// <summary>
    /// One telemetry record in the host's common format.
    /// </summary>
    public record CommodityDataCommonFormat(Guid DatatypeGuid, string InstanceId, object Info)
    {
        public static CommodityDataCommonFormat GetCommonType(Metadata metadata, object info, string instanceId)
        {
            return new CommodityDataCommonFormat(metadata.GetDatatypeGuid(), instanceId, info);
        }
    }

    public enum COMMODITY_TYPE
    {
        CHARGER
    }

    /// <summary>
    /// Describes one diagnostic of a commodity.
    /// </summary>
    public record struct DIAGNOSTIC_INFO(string Name, string DiagId, int Index, string REKey, bool IsInteractive, string DiagTestKey);

    public enum ResultType
    {
        Running,
        Pass,
        Fail,
        Error,
        NotSupported,
        NoDevice
    }

    /// <summary>
    /// Progress of a diagnostic on one device, as reported to the host.
    /// </summary>
    public class ProgressUpdate
    {
        public int OverallProgress { get; set; }

        public int Progress { get; set; }

        public Timestamp StartTime { get; set; }

        public Duration Duration { get; set; }

        public string TestName { get; set; }

        public string TestKey { get; set; }

        public string ErrorCodeDescription { get; set; }

        public ResultType Result { get; set; }

        public string ResultKey { get; set; }

        public string DeviceId { get; set; }

        public string StatusCode { get; set; }

        public string REKey { get; set; }

        public bool IsDiagnosticCompleted { get; set; }

        public ProgressUpdate Clone() => (ProgressUpdate)MemberwiseClone();
    }

    /// <summary>
    /// The result of a diagnostic on one item.
    /// </summary>
    public record DiagnosticsDatatypeItem<T>(T Result, string ItemId, DateTimeOffset Time);
}

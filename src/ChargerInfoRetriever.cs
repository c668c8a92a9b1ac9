/*
 * Builds one charger telemetry record from readings taken through IChargerDataRetriever and wraps
 * it in the common commodity format. CollectData calls GetChargerInfo and returns a one-item list.
 * It returns an empty list when that info is null or when any exception, including cancellation,
 * is caught. GetChargerInfo logs failures and returns null. The item id is fixed and equals the
 * record's instance id.
 */
using Torritix.TechHub.Common;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.TelemetryData;
using Torritix.TechHub.Sdk.Metadata;
using static Torritix.TechHub.Common.CommodityDataCommonFormat;

namespace Torritix.TechHub.Plugins;

public class ChargerInfoRetriever : DebugExProperty, IChargerInfoRetriever
{
    private readonly IDtpLog _log;
    private readonly IChargerDataRetriever _chargerData;

    private const string ChargerName = "Charger";
    private const string ChargerId = ChargerName + "_0";


    /// <summary>
    /// Public constructor
    /// </summary>
    public ChargerInfoRetriever(IDtpLog log, ICommonPlatformServices cps) : base(log)
    {
        _log = log;
        _chargerData = new ChargerDataRetriever(log, cps);
    }

    #region Public Methods

    /// <summary>
    /// Collects charger data
    /// </summary>
    public List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
    {
        try
        {
            // Cancellation is checked only here; the resulting exception is caught below, so a
            // cancelled call returns an empty list.
            cancellationToken.ThrowIfCancellationRequested();

            // Get the Charger Info
            ChargerInfoEx chargerInfo = GetChargerInfo();
            // Null means GetChargerInfo already logged a failure.
            if (chargerInfo == null)
            {
                return new List<CommodityDataCommonFormat>();
            }

            // Create the Telemetry Data to return
            List<CommodityDataCommonFormat> telemetryDatas = new List<CommodityDataCommonFormat>();

            // Create a common format out of the charger info and save it
            CommodityDataCommonFormat telemetryData = CommodityDataCommonFormat.GetCommonType(new ChargerDiagnosticResult().Metadata, chargerInfo.Info, chargerInfo.InstanceId);
            telemetryDatas.Add(telemetryData);

            return telemetryDatas;
        }
        catch (Exception e)
        {
            _log.Error(ChargerDiagnostic.CollectErrorMessage).Debug(e, nameof(CollectData));
            return new List<CommodityDataCommonFormat>();
        }
    }

    public ChargerInfoEx GetChargerInfo()
    {
        try
        {
            // Create the ChargerInfo
            ChargerInfoEx chargerInfo = new ChargerInfoEx()
            {
                InstanceId = ChargerId,
                CollectionTime = DateTimeOffset.UtcNow,
            };

            chargerInfo.Info = new ChargerDeviceInfo()
            {
                Name = ChargerName,
                Description = ChargerName,
                DesignPowerStaticInWatts = _chargerData.GetDesignPowerStatic(),
                IsPsidValid = _chargerData.IsPsidValid(),
                IsAcPresent = _chargerData.IsAcPresent(),
                ChargerStatusAcPowerPresent = _chargerData.GetChargerStatus()?[15],
                DesignPowerDynamicInWatts = _chargerData.GetDesignPowerDynamic(),
            };
            chargerInfo.Info.Capability.Add(ChargerName);

            return chargerInfo;
        }
        catch (Exception e)
        {
            _log.Error(ChargerDiagnostic.ErrorMessage).Debug(e, nameof(GetChargerInfo) + ": An exception occurred while creating GetChargerInfo.");
            // Callers must handle null rather than a partially filled record.
            return null;
        }
    }

    public List<string> GetValidItemIds()
    {
        // Matches the InstanceId set in GetChargerInfo, so ids line up with collected records.
        return new List<string>() { ChargerId };
    }
    #endregion
}

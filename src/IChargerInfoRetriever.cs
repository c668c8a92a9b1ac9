/*
 * Contract for collecting charger telemetry as common-format records and listing reported item
 * ids.
 */
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Utilities;

namespace Torritix.TechHub.Plugins;

public interface IChargerInfoRetriever
{
    List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);
    List<string> GetValidItemIds();
}

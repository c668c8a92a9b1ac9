/*
 * Pairs a charger device record with its instance id and collection time.
 */
using Torritix.TechHub.TelemetryData;

namespace Torritix.TechHub.Plugins
{
    public class ChargerInfoEx
    {
        public string InstanceId { get; set; }

        public DateTimeOffset CollectionTime { get; set; }

        public ChargerDeviceInfo Info { get; set; }
    }
}

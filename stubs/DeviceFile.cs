// Stand-in for the charger device: the JSON file named by the CHARGER_DEVICE environment variable,
// read by the platform-services and diagnostic wrapper stand-ins at each call.
using System.Text.Json;

namespace ChargerDiagnosticWrapper
{
    /// <summary>
    /// The readings of the charger device file.
    /// </summary>
    internal class DeviceFile
    {
        public List<string> Configuration { get; set; } = new List<string>();

        public int? Status { get; set; }

        public int DesignPowerStatic { get; set; }

        public int DesignPowerDynamic { get; set; }

        public bool PsidValid { get; set; }

        public bool AcPresent { get; set; }

        public List<string> Results { get; set; } = new List<string>();

        /// <summary>
        /// Reads the device file, or returns null when there is none.
        /// </summary>
        public static DeviceFile Load()
        {
            var path = Environment.GetEnvironmentVariable("CHARGER_DEVICE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<DeviceFile>(File.ReadAllText(path));
        }
    }
}

// Stand-in for the native charger diagnostic wrapper: it reports the device file's configuration
// and result lines.
namespace ChargerDiagnosticWrapper
{
    /// <summary>
    /// Diagnostic wrapper of the charger device.
    /// </summary>
    public class DiagWrapper
    {
        /// <summary>
        /// The configuration entries, one a line; empty when there is no device.
        /// </summary>
        public string GetConfiguration()
        {
            return string.Join("\n", DeviceFile.Load()?.Configuration ?? new List<string>());
        }

        /// <summary>
        /// The result lines, one a line; empty when there is no device.
        /// </summary>
        public string GetResults()
        {
            return string.Join("\n", DeviceFile.Load()?.Results ?? new List<string>());
        }

        /// <summary>
        /// Each result line "itemId,test,result,code,description" split into its five fields.
        /// </summary>
        public List<(string, string, string, string, string)> GetResultList()
        {
            return (DeviceFile.Load()?.Results ?? new List<string>())
                .Select(line => line.Split(',', 5))
                .Select(fields => (fields[0], fields[1], fields[2], fields[3], fields[4]))
                .ToList();
        }
    }
}

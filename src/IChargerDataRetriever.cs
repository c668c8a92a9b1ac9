/*
 * Declares the charger readings that ChargerInfoRetriever copies into a ChargerDeviceInfo: a
 * status bit array, dynamic and static design power, PSID validity and AC presence.
 */
using System.Collections;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using DCFUtilities;
using ChargerDiagnosticWrapper;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Retrieves Charger Data
    /// </summary>
    public interface IChargerDataRetriever
    {
        /// <summary>
        /// A null result is tolerated by the caller.
        /// </summary>
        BitArray GetChargerStatus();
        int GetDesignPowerDynamic();
        int GetDesignPowerStatic();
        bool IsPsidValid();
        bool IsAcPresent();
    }
}

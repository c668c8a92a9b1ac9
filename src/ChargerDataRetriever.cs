using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using System.Collections;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Charger implementation of the IChargerDataRetriever interface
    /// </summary>
    public class ChargerDataRetriever : DebugExProperty, IChargerDataRetriever
    {
        // Common Platform Service instance.
        private readonly ICommonPlatformServices _cps;

        // Logger instance.
        private readonly IDtpLog _log;

        /// <summary>
        /// Charger Data Retriever constructor
        /// </summary>
        /// <param name="log">Logger for debug purpose, injected by the plugin</param>
        /// <param name="cps">Common Platform Service instance, injected by the plugin</param>
        public ChargerDataRetriever(IDtpLog log, ICommonPlatformServices cps) : base(log)
        {
            // The logger is stored before the service check so the error below can still be logged
            // when the service is missing.
            _log = log;

            // CPS is mandatory.
            if ((cps == null) || (cps.ChargerInstance == null))
            {
                // The constructor logs and returns instead of throwing, so the retriever is still
                // created when the charger service is absent.
                _log.Error(ChargerDiagnostic.CollectErrorMessage).Debug($"{nameof(ChargerDataRetriever)}: Can not reach CommonPlatformServices.");
                return;
            }

            // Every getter below reads ChargerInstance through this field on each call, so the
            // values reflect the charger at call time and are not cached.
            _cps = cps;
        }

        /// <summary>
        /// Gets the Charger status using the CPS instance.
        /// </summary>
        /// <returns>state of the Charger</returns>
        public BitArray GetChargerStatus() => _cps.ChargerInstance.GetStatus();

        /// <summary>
        /// Gets the Charger Design Power Dynamic.
        /// </summary>
        /// <returns>The dynamic design power of the charger</returns>
        public int GetDesignPowerDynamic() => _cps.ChargerInstance.GetDesignPowerDynamic();

        /// <summary>
        /// Gets the Charger Design Power Static.
        /// </summary>
        /// <returns>The static design power of the charger</returns>
        public int GetDesignPowerStatic() => _cps.ChargerInstance.GetDesignPowerStatic();

        /// <summary>
        /// Gets the PSID validity
        /// </summary>
        /// <returns>True if PSID is valid, False otherwise</returns>
        public bool IsPsidValid() => _cps.ChargerInstance.IsPsidValid();

        /// <summary>
        /// Gets the A/C Cable presence.
        /// </summary>
        /// <returns>True if the cable is plugged, False otherwise</returns>
        public bool IsAcPresent() => _cps.ChargerInstance.GetAcPresent();
    }
}

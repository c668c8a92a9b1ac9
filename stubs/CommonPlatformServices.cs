// Stand-in for the host's common platform services plug-in: its charger reads the device file.
using System.Collections;
using ChargerDiagnosticWrapper;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces
{
    /// <summary>
    /// Platform services shared by the diagnostic plug-ins.
    /// </summary>
    public interface ICommonPlatformServices
    {
        /// <summary>
        /// The charger, or null when the system has none.
        /// </summary>
        Charger ChargerInstance { get; }
    }

    /// <summary>
    /// Platform services reading the device file named by CHARGER_DEVICE.
    /// </summary>
    public class CommonPlatformServices : ICommonPlatformServices
    {
        /// <summary>
        /// Reads the device file at each call; null when there is no device file.
        /// </summary>
        public Charger ChargerInstance
        {
            get
            {
                var device = DeviceFile.Load();
                return device == null ? null : new Charger(device);
            }
        }
    }

    /// <summary>
    /// The readings of one charger.
    /// </summary>
    public class Charger
    {
        private readonly DeviceFile _device;

        internal Charger(DeviceFile device)
        {
            _device = device;
        }

        /// <summary>
        /// The charger status word as bits, bit 15 being AC power present; null when not reported.
        /// </summary>
        public BitArray GetStatus()
        {
            return _device.Status == null ? null : new BitArray(new[] { _device.Status.Value });
        }

        public int GetDesignPowerDynamic() => _device.DesignPowerDynamic;

        public int GetDesignPowerStatic() => _device.DesignPowerStatic;

        public bool IsPsidValid() => _device.PsidValid;

        public bool GetAcPresent() => _device.AcPresent;
    }
}

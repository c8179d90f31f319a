/*
 * Wraps the Win32 GetSystemPowerStatus call and queries it again on every property read, so each
 * value reflects the moment it is read. The struct mirrors the native SYSTEM_POWER_STATUS layout
 * field by field, so field order and sizes must not change for the marshalling to line up.
 * ACPowerPluggedIn is static, while the properties need an instance.
 */
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class SystemPower
    {
        public enum ACLineStatus : byte
        {
            Offline = 0,
            Online = 1,
            Unknown = 255
        }

        /// <summary>
        /// These are bit flags in the native structure, so a reading can combine them
        /// (High|Charging = 9) and match no single member.
        /// </summary>
        public enum BatteryChargeStatus : byte
        {
            High = 1,
            Low = 2,
            Critical = 4,
            Charging = 8,
            NoSystemBattery = 128,
            Unknown = 255
        }

        public struct SystemPowerStatus
        {
            public ACLineStatus ACLineStatus;
            public BatteryChargeStatus BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SystemPowerStatus sps);

        public static bool ACPowerPluggedIn()
        {
            GetSystemPowerStatus(out var sps);
            return sps.ACLineStatus == ACLineStatus.Online;
        }

        public ACLineStatus PowerLineStatus
        {
            get
            {
                GetSystemPowerStatus(out var sps);
                return sps.ACLineStatus;
            }
        }

        public BatteryChargeStatus BatteryStatus
        {
            get
            {
                GetSystemPowerStatus(out var sps);
                return sps.BatteryFlag;
            }
        }

        /// <summary>
        /// Reported in seconds by Windows; -1 means unknown.
        /// </summary>
        public int BatteryFullLifetime
        {
            get
            {
                GetSystemPowerStatus(out var sps);
                return sps.BatteryFullLifeTime;
            }
        }

        /// <summary>
        /// Windows reports 0 to 100, or 255 when unknown. 255 would give 2.55 and is clamped to 1,
        /// so an unknown level reads as full.
        /// </summary>
        public float BatteryLifePercent
        {
            get
            {
                GetSystemPowerStatus(out var sps);
                var value = sps.BatteryLifePercent / 100.0f;
                return value > 1 ? 1 : value;
            }
        }

        /// <summary>
        /// Seconds remaining; -1 when unknown or on AC power.
        /// </summary>
        public int BatteryLifeRemaining
        {
            get
            {
                GetSystemPowerStatus(out var sps);
                return sps.BatteryLifeTime;
            }
        }
    }
}

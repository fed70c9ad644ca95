// Stand-in for the Thorlabs TLPM driver (Thorlabs.TLPM_32.Interop), which cannot be had here.
// It stands for one power meter on USB, with only the members THORLABS_PM100D calls.
// A test sets Present and PowerWatts; a run sets them with the environment variable
// TLPM_POWER_W (the meter's reading in watts; unset means no meter is plugged in).
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.TLPM_32.Interop
{
    public class TLPM : IDisposable
    {
        public const string ResourceName = "USB0::0x1313::0x8078::P0000001::INSTR";

        public static bool Present = Environment.GetEnvironmentVariable("TLPM_POWER_W") != null;

        public static double PowerWatts = double.Parse(Environment.GetEnvironmentVariable("TLPM_POWER_W") ?? "0", CultureInfo.InvariantCulture);

        private bool opened;

        public TLPM(IntPtr instrumentHandle)
        {
        }

        public TLPM(string resourceName, bool idQuery, bool resetDevice)
        {
            if (!Present || resourceName != ResourceName)
            {
                throw new ExternalException("TLPM: resource not found: " + resourceName);
            }
            opened = true;
        }

        public int findRsrc(out uint resourceCount)
        {
            resourceCount = Present ? 1u : 0u;
            return 0;
        }

        public int getRsrcName(int index, StringBuilder resourceName)
        {
            CheckIndex(index);
            resourceName.Append(ResourceName);
            return 0;
        }

        public int getRsrcInfo(int index, StringBuilder modelName, StringBuilder serialNumber, StringBuilder manufacturer, out bool deviceAvailable)
        {
            CheckIndex(index);
            modelName.Append("PM100D");
            serialNumber.Append("P0000001");
            manufacturer.Append("Thorlabs");
            deviceAvailable = true;
            return 0;
        }

        public int measPower(out double power)
        {
            if (!opened || !Present)
            {
                throw new ExternalException("TLPM: meter not open");
            }
            power = PowerWatts;
            return 0;
        }

        public void Dispose()
        {
            opened = false;
        }

        private static void CheckIndex(int index)
        {
            if (!Present || index != 0)
            {
                throw new ExternalException("TLPM: no resource at index " + index);
            }
        }
    }
}

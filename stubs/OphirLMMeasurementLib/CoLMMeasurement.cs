// Stand-in for the Ophir LM Measurement COM library (OphirLMMeasurementLib), which cannot be had
// here. It stands for one meter on USB, with only the members OPHIR_NOVAII calls.
// A test sets Present, Reading (what the meter shows, in mW) and BeamSize; a run sets the
// reading with the environment variable OPHIR_POWER_MW (unset means no meter is plugged in).
using System;
using System.Runtime.InteropServices;

namespace OphirLMMeasurementLib
{
    public class CoLMMeasurement
    {
        public const string SerialNumber = "NOVA0001";

        public static bool Present = Environment.GetEnvironmentVariable("OPHIR_POWER_MW") != null;

        public static string Reading = Environment.GetEnvironmentVariable("OPHIR_POWER_MW") ?? "0";

        public static string BeamSize = "0";

        private int openHandle;

        private string lastCommand = string.Empty;

        public void ScanUSB(out object serialNumbers)
        {
            serialNumbers = Present ? new string[] { SerialNumber } : new string[0];
        }

        public void OpenUSBDevice(string serialNumber, out int handle)
        {
            if (!Present || serialNumber != SerialNumber)
            {
                throw new COMException("No meter with serial number " + serialNumber);
            }
            openHandle = 1;
            handle = openHandle;
        }

        public void GetDriverVersion(out string version)
        {
            // The version is fixed in this stub, whereas the Ophir library reports the version of
            // the driver that is installed.
            version = "Stand-in 1.0";
        }

        public void GetDeviceInfo(int handle, out string instName, out string prodName, out string sensorInfo)
        {
            CheckHandle(handle);
            instName = "NOVA II";
            prodName = "Stand-in";
            sensorInfo = "Thermal";
        }

        public void GetMeasurementMode(int handle, int channel, out int current, out object modes)
        {
            CheckHandle(handle);
            current = 0;
            modes = new string[] { "Power", "Energy" };
        }

        public void GetWavelengths(int handle, int channel, out int current, out object wavelengths)
        {
            CheckHandle(handle);
            current = 0;
            wavelengths = new string[] { "1064" };
        }

        public void GetRanges(int handle, int channel, out int current, out object ranges)
        {
            CheckHandle(handle);
            current = 1;
            ranges = new string[] { "AUTO", "30.0W", "3.00W" };
        }

        public void Write(int handle, string command)
        {
            CheckHandle(handle);
            lastCommand = command;
        }

        public void Read(int handle, out string reply)
        {
            CheckHandle(handle);
            switch (lastCommand)
            {
                case "SP":
                    reply = "*" + Reading + "\n";
                    break;
                case "BT":
                    reply = "*S" + BeamSize + "\n";
                    break;
                default:
                    reply = "?UNKNOWN COMMAND\n";
                    break;
            }
        }

        public void Close(int handle)
        {
            // This stub ignores the handle argument and always drops its one open handle, whereas
            // the Ophir library closes the device that the given handle names.
            openHandle = 0;
        }

        private void CheckHandle(int handle)
        {
            if (!Present || handle == 0 || handle != openHandle)
            {
                throw new COMException("Meter not open");
            }
        }
    }
}

// Starts the laser stand-in: LaserDevice.exe MODEL [--tcp PORT] [--rtu DEVICE] [--update-port PORT]
// MODEL is a name from LaserDevice.Models or a match code in hex (for example 0x1031).
using System;
using System.Globalization;
using System.Threading;

namespace LaserDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string model = args.Length > 0 ? args[0] : "TQ30W";
            ushort code;
            if (!LaserDevice.Models.TryGetValue(model, out code))
            {
                code = ushort.Parse(model.Replace("0x", ""), NumberStyles.HexNumber);
            }
            LaserDevice device = new LaserDevice(code);
            int tcpPort = 502;
            string rtu = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--tcp")
                {
                    tcpPort = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--rtu")
                {
                    rtu = args[i + 1];
                }
                else if (args[i] == "--update-port")
                {
                    device.UpdatePort = int.Parse(args[i + 1]);
                }
            }
            device.ServeTcp("127.0.0.1", tcpPort);
            Console.WriteLine("Laser {0} (match code 0x{1:X4}) on Modbus TCP 127.0.0.1:{2}", model, code, tcpPort);
            if (rtu != null)
            {
                device.ServeRtu(rtu);
                Console.WriteLine("Modbus RTU on {0}", rtu);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

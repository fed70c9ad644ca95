/*
 * Runs firmware updates end to end against the simulated laser. Files are written in the layout
 * the update screen reads, DeviceService sends them, and the laser's received and verified images
 * are compared with the data each file holds. Progress values come from the service's callback,
 * where 101 ends a successful run and 102 a failed one. Two smaller tests cover the update link
 * noticing a closed connection and the framing and checks of DeviceMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JalveMex.Helper;
using JalveMex.Modbus;
using JalveMex.Update;
using JalveMex.View;
using Xunit;
using Laser = LaserDevice.LaserDevice;

namespace DalriRex.Tests
{
    public class UpdateTests
    {
        private static byte[] Bytes(int count, int seed)
        {
            byte[] data = new byte[count];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Builds one Intel hex record: length, big-endian 16-bit address, type, data, then a
        /// checksum that makes all bytes sum to zero mod 256. For example, Record(0, 4, {08, 00})
        /// sums 02+00+00+04+08+00 = 0x0E, so the checksum is 0xF2 and the result is
        /// ":020000040800F2".
        /// </summary>
        private static string Record(int address, byte type, byte[] data)
        {
            List<byte> record = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, type };
            record.AddRange(data);
            record.Add((byte)(-record.Sum(b => b)));
            return ":" + BitConverter.ToString(record.ToArray()).Replace("-", "") + "\n";
        }

        /// <summary>
        /// An Intel hex file as the update screen takes it: 16-character checksum, a separator, then
        /// the records; returns the data the device must receive.
        /// </summary>
        private static byte[] WriteHexFile(string path)
        {
            // A type-4 record first sets the upper 16 bits of the address to 0x0800; 70 full data
            // records and a 4-byte tail follow, so 1124 bytes are expected.
            StringBuilder body = new StringBuilder(Record(0, 4, new byte[] { 0x08, 0x00 }));
            List<byte> expected = new List<byte>();
            for (int i = 0; i < 70; i++)
            {
                byte[] data = Bytes(16, i);
                body.Append(Record(i * 16, 0, data));
                expected.AddRange(data);
            }
            byte[] tail = Bytes(4, 99);
            body.Append(Record(70 * 16, 0, tail));
            expected.AddRange(tail);
            body.Append(":00000001FF\n");
            // This record comes after the end-of-file record and stays out of the expected bytes,
            // so the parse must stop at end of file.
            body.Append(Record(0x1000, 0, Bytes(16, 100)));
            File.WriteAllText(path, MD5Encrypt.Encrypt16(body.ToString()) + "\n" + body);
            return expected.ToArray();
        }

        private static List<double> RunUpdate(string path, UpdateFileType type)
        {
            List<double> progress = new List<double>();
            // Progress arrives through the second callback while the run continues after Do
            // returns, so each add takes the lock the polling loop also relies on.
            DeviceService service = new DeviceService(path, type);
            service.Init(msg => { }, p => { lock (progress) { progress.Add(p); } });
            service.Do();
            // Polls every 100 ms for up to 20 seconds until 101 or 102 shows up; Close runs either
            // way.
            for (int i = 0; i < 200 && !progress.Contains(101) && !progress.Contains(102); i++)
            {
                Thread.Sleep(100);
            }
            service.Close();
            return progress;
        }

        [Fact]
        public void TcpUpdateSendsHexAndBinImagesByteForByteAndVerifies()
        {
            Laser laser = new Laser(0x1031) { UpdatePort = 15001 };
            int port = ModbusTests.FreePort();
            laser.ServeTcp("127.0.0.1", port);
            ModbusFactory modbus = ModbusFactory.GetInstance();
            Assert.True(modbus.CreateModbus(eModbusType.TCP, null, "127.0.0.1", port));
            // The BootMode register is set to 1 over Modbus, and the Modbus link is closed again,
            // before any update runs.
            modbus.WriteSingleRegister(0x7F, (ushort)eRegisterAddress.BootMode, 1);
            modbus.CloseModbus();

            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string hex = Path.Combine(dir, "mcu.hex");
                byte[] hexData = WriteHexFile(hex);
                List<double> progress = RunUpdate(hex, UpdateFileType.MCU);
                Assert.Equal(101, progress.Last());
                Assert.Equal(hexData, laser.Image.ToArray());
                Assert.Equal(hexData, laser.VerifyImage.ToArray());

                string bin = Path.Combine(dir, "cpld.bin");
                byte[] binData = Bytes(2500, 7);
                // The bin layout is the GetMD5Hash text of the data, as bytes, followed directly
                // by the raw data with no separator.
                File.WriteAllBytes(bin, Encoding.Default.GetBytes(MD5Encrypt.GetMD5Hash(binData)).Concat(binData).ToArray());
                progress = RunUpdate(bin, UpdateFileType.CPLD);
                Assert.Equal(101, progress.Last());
                Assert.Equal(binData, laser.Image.ToArray());
                Assert.Equal(binData, laser.VerifyImage.ToArray());
                // 1 KB packets: 1024, 2048, then 2500 of 2500 in the data pass.
                Assert.Equal(new double[] { 1024 * 100.0 / 2500, 2048 * 100.0 / 2500, 100 }, progress.Take(3));

                // A blank line stops the parse: the update fails and the device gets nothing.
                string[] lines = File.ReadAllLines(hex);
                // Inserting after ten lines puts the blank line among the data records, since the
                // first line is the checksum text.
                File.WriteAllLines(hex, lines.Take(10).Concat(new[] { "" }).Concat(lines.Skip(10)));
                progress = RunUpdate(hex, UpdateFileType.MCU);
                Assert.Equal(102, progress.Last());
                // The image still holds the bin data from the previous run, which shows nothing
                // was sent.
                Assert.Equal(binData, laser.Image.ToArray());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UpdateLinkReportsTheDeviceClosingIt()
        {
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            // The client connects to a listener on a system-chosen port; DeviceConnected must
            // report connected as false once the device side closes.
            AsyncTcpClient client = new AsyncTcpClient("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port);
            ManualResetEvent down = new ManualResetEvent(false);
            client.DeviceConnected = (connected, hasError) => { if (!connected) down.Set(); };
            client.Connect();
            try
            {
                device.AcceptTcpClient().Close();
                // Waits at most five seconds for the disconnect report.
                Assert.True(down.WaitOne(5000));
                Assert.False(client.Connected);
            }
            finally
            {
                client.Close();
                device.Stop();
            }
        }

        [Fact]
        public void DeviceMessageRoundTripsAndRefusesBadFrames()
        {
            DeviceMessage sent = new DeviceMessage
            {
                StartFlag = DeviceMessage.START_FLAG,
                MainCommand = 0x01,
                SubCommand = 0x02,
                Message = new byte[] { 0x01, 0x02, 0xFF }
            };
            byte[] frame = sent.GetBytes();
            // The frame is start flag 5A A5, main 01, sub 02, length 00 03 high byte first, the
            // three message bytes, then a two-byte sum of the message: 01+02+FF = 0x0102.
            Assert.Equal(new byte[] { 0x5A, 0xA5, 0x01, 0x02, 0x00, 0x03, 0x01, 0x02, 0xFF, 0x01, 0x02 }, frame);
            DeviceMessage received = new DeviceMessage(frame);
            string error;
            Assert.True(received.MessageCheck(out error));
            Assert.Equal(sent.Message, received.Message);
            Assert.Equal(0x02, received.SubCommand);

            Func<int, byte, string> corrupt = (index, value) =>
            {
                // Each corruption works on a copy, so the good frame stays intact for the next
                // one.
                byte[] bad = (byte[])frame.Clone();
                bad[index] = value;
                new DeviceMessage(bad).MessageCheck(out error);
                return error;
            };
            Assert.Equal("StartFlag", corrupt(0, 0x5B));
            // Raising the length byte to 4 makes it disagree with the three message bytes actually
            // present.
            Assert.Equal("Length", corrupt(5, 0x04));
            // Changing the low sum byte to 03 breaks only the checksum.
            Assert.Equal("SumCode", corrupt(10, 0x03));
            // Three bytes are shorter than the fixed part of any frame.
            Assert.False(new DeviceMessage(new byte[] { 0x5A, 0xA5, 0x01 }).MessageCheck(out error));
            Assert.Equal("TooShort", error);
        }
    }
}

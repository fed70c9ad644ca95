/*
 * Checks the Modbus layer against a simulated laser reached over TCP or over a pty bridged by
 * socat. It also checks how the main view model picks a model window from the laser's match code,
 * and the conversion helpers behind the device screens. FreePort and ConnectTcp are shared with
 * the other test classes: ConnectTcp starts the laser on a fresh loopback port and connects the
 * factory from GetInstance to it. The connected tests close the factory again before they end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Common;
using JalveMex.Modbus;
using JalveMex.ViewModel;
using Xunit;
using Laser = LaserDevice.LaserDevice;

namespace DalriRex.Tests
{
    public class ModbusTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick an unused port; the listener is stopped at once so
        /// the caller can bind that number itself.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The laser's TCP server starts before connecting, since CreateModbus returns false when
        /// nothing listens on the port.
        /// </summary>
        public static ModbusFactory ConnectTcp(Laser laser)
        {
            int port = FreePort();
            laser.ServeTcp("127.0.0.1", port);
            ModbusFactory modbus = ModbusFactory.GetInstance();
            Assert.True(modbus.CreateModbus(eModbusType.TCP, null, "127.0.0.1", port));
            return modbus;
        }

        /// <summary>
        /// Writes one register and a block of three at unit 0x7F and reads them back; register 27
        /// holds the match code the laser was built with, 0x1031 for both callers.
        /// </summary>
        private static void WritesAndReadsBack(ModbusFactory modbus)
        {
            modbus.WriteSingleRegister(0x7F, 127, 0xBEEF);
            modbus.WriteMultipleRegisters(0x7F, 9, new ushort[] { 0x4241, 0x0043, 0xFFFF });
            Assert.Equal(new ushort[] { 0x4241, 0x0043, 0xFFFF }, modbus.ReadHoldingRegisters(0x7F, 9, 3));
            Assert.Equal(0xBEEF, modbus.ReadHoldingRegisters(0x7F, 127, 1)[0]);
            Assert.Equal(0x1031, modbus.ReadHoldingRegisters(0x7F, 27, 1)[0]);
        }

        [Fact]
        public void Tcp_WritesAndReadsBackAndThrowsOnExceptionOrSilence()
        {
            ModbusFactory modbus = ConnectTcp(new Laser(0x1031));
            WritesAndReadsBack(modbus);
            // Modbus allows at most 125 registers in one read, so asking for 200 must fail, and
            // the client raises IOException for it.
            Assert.Throws<IOException>(() => modbus.ReadHoldingRegisters(0x7F, 0, 200));
            // A read at unit 0x01 instead of 0x7F must fail too; any exception type is accepted
            // over TCP, whereas the RTU test expects IOException.
            Assert.ThrowsAny<Exception>(() => modbus.ReadHoldingRegisters(0x01, 0, 1));
            modbus.CloseModbus();
            Assert.Throws<InvalidOperationException>(() => modbus.ReadHoldingRegisters(0x7F, 27, 1));
        }

        [Fact]
        public void Tcp_NoLaserFailsToConnect()
        {
            Assert.False(ModbusFactory.GetInstance().CreateModbus(eModbusType.TCP, null, "127.0.0.1", FreePort()));
        }

        [Fact]
        public void Rtu_OverASocatPtyWritesAndReadsBackAndThrowsOnExceptionOrSilence()
        {
            // Mono cannot open a pty as a SerialPort (it always sets DTR), so socat joins the pty the
            // laser serves to a socket, and the factory's RTU framing runs over that socket's stream.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string pty = Path.Combine(dir, "laser");
            int port = FreePort();
            // socat creates the pty, links it at the given path and listens on the loopback port;
            // raw and echo=0 pass the binary frames through unchanged.
            Process socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} tcp-listen:{1},bind=127.0.0.1,reuseaddr", pty, port)) { UseShellExecute = false });
            try
            {
                // socat creates the link in its own time, so this waits up to 50 × 100 ms, five
                // seconds in all, for it to appear.
                for (int i = 0; i < 50 && !File.Exists(pty); i++)
                {
                    Thread.Sleep(100);
                }
                new Laser(0x1031).ServeRtu(pty);
                // Using the factory's timeout as the receive timeout makes a silent device end the
                // read with IOException instead of blocking forever.
                TcpClient bridge = new TcpClient("127.0.0.1", port) { ReceiveTimeout = ModbusFactory.Timeout };
                ModbusFactory modbus = ModbusFactory.GetInstance();
                modbus.CloseModbus();
                typeof(ModbusFactory).GetField("rtuStream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(modbus, bridge.GetStream());
                WritesAndReadsBack(modbus);
                Assert.Throws<IOException>(() => modbus.ReadHoldingRegisters(0x7F, 0, 200));
                Assert.Throws<IOException>(() => modbus.ReadHoldingRegisters(0x01, 0, 1));
                modbus.CloseModbus();
                bridge.Close();
            }
            finally
            {
                // Runs even when an assert fails, so socat does not keep holding the port and the
                // temporary folder is removed.
                socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Rtu_PortThatCannotOpenFailsToConnect()
        {
            Assert.False(ModbusFactory.GetInstance().CreateModbus(eModbusType.RTU, "/nonexistent/tty", null, 0));
        }

        [Theory]
        [InlineData(0x1031, "TQ30W", MessageToken.TalneRa)]
        [InlineData(0x1034, "TQ30X", MessageToken.TalneRa)]
        [InlineData(0x2141, "MOPA200M+", MessageToken.MopaLaser)]
        [InlineData(0x2327, "MOPA500M+", MessageToken.MopaLaser500M)]
        [InlineData(0x5191, "半导体250W", MessageToken.Semiconductor)]
        public void MatchCodeOpensTheWindowOfItsModel(int matchCode, string model, MessageToken window)
        {
            // Each case builds the laser with a different match code, and the window token sent by
            // the main view model must fit that model.
            ConnectTcp(new Laser((ushort)matchCode));
            MainViewModel main = new MainViewModel();
            MessageToken? sent = null;
            object recipient = new object();
            // The lambda records the last token sent through the default Messenger; the recipient
            // object lets the finally block remove it again.
            Messenger.Default.Register<MessageToken>(recipient, token => sent = token);
            try
            {
                // ReadMatchCode is private, so it is reached by reflection; it must return true,
                // set MatchCode to the model text and send the window token.
                MethodInfo readMatchCode = typeof(MainViewModel).GetMethod("ReadMatchCode", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True((bool)readMatchCode.Invoke(main, null));
                Assert.Equal(model, main.MatchCode);
                Assert.Equal(window, sent);
                Assert.True(ModbusFactory.GetInstance().isConnected);
            }
            finally
            {
                // Unregistering keeps this case's handler from catching tokens sent in later
                // cases, and closing frees the factory for the next connect.
                Messenger.Default.Unregister(recipient);
                ModbusFactory.GetInstance().CloseModbus();
            }
        }

        [Fact]
        public void ConversionsTheWindowsShow()
        {
            // SN: two characters a register, the first in the low byte, padded with '\0'.
            ushort[] sn = CommonFunction.StringToUshort("ABC");
            // 'A' (0x41) sits in the low byte and 'B' (0x42) in the high byte; the odd 'C' gets a
            // zero high byte.
            Assert.Equal(new ushort[] { 0x4241, 0x0043 }, sn);
            Assert.Equal("ABC", CommonFunction.UshortToString(sn).Replace("\0", ""));
            // IP: bytes high first.
            Assert.Equal(new ushort[] { 0xC0A8, 0x0A0A }, CommonFunction.BytesToUshort(new byte[] { 192, 168, 10, 10 }));
            // An odd byte count is padded with a zero low byte, so 0x56 becomes 0x5600.
            Assert.Equal(new ushort[] { 0x1234, 0x5600 }, CommonFunction.BytesToUshort(new byte[] { 0x12, 0x34, 0x56 }));
            Assert.Equal(new byte[] { 192, 168, 10, 10 }, CommonFunction.UshortToBytes(new ushort[] { 0xC0A8, 0x0A0A }));
            // Production date: year, then month in the high byte and day in the low byte.
            Assert.Equal(new ushort[] { 2024, 0x0C05 }, CommonFunction.DateToUshort("20241205"));
            // 0x0C05 is month 12 in the high byte and day 5 in the low byte.
            Assert.Equal("20241205", CommonFunction.UshortsToDate(new ushort[] { 2024, 0x0C05 }));
            // A date string of seven digits gives null.
            Assert.Null(CommonFunction.DateToUshort("2024125"));
            // Run time: days:hours:minutes:seconds.
            Assert.Equal("01:01:01:01", CommonFunction.GetDate(90061));
            // Power: percent to 0-255 and back, a value between two steps reads as the lower one.
            Assert.Equal(128, DataConverters.GetInstance().PowerInputToValue(50));
            Assert.Equal(50, DataConverters.GetInstance().PowerValueToInput(128));
            Assert.Equal(50, DataConverters.GetInstance().PowerValueToInput(129));
            Assert.Equal(0, CommonFunction.bytesToInt(new byte[] { 0, 0, 0, 0 }, 0));
            // UshortReverse swaps the two bytes of a register.
            Assert.Equal(0x0102, CommonFunction.UshortReverse(0x0201));
        }
    }
}

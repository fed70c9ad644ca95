using System.Reflection;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Modbus;
using JalveMex.ViewModel;
using Xunit;
using Laser = LaserDevice.LaserDevice;

namespace DalriRex.Tests
{
    public class LaserViewModelTests
    {
        /// <summary>
        /// A 32-hex-digit code passed to both encrypt writes; the test checks only the durations
        /// and start dates that are read back, not this code.
        /// </summary>
        private const string Code = "00112233445566778899AABBCCDDEEFF";

        [Fact]
        public void MopaLeasePeriodsReadBackAsWritten()
        {
            ModbusTests.ConnectTcp(new Laser(0x2327));
            try
            {
                MopaViewModel mopa = new MopaViewModel();
                // Not leased: the duration stays in the four fields the .key and .Skey imports parse.
                mopa.ReadLeaseFlage();
                mopa.ReadFirstEncrypt();
                Assert.Equal(4, mopa.FirstLeaseDuration.Split(':').Length);

                mopa.WriteLeaseFlage(true);
                // 30 * 24 * 3600 = 2,592,000 seconds, which reads back as 30 days, 0 hours, 0
                // minutes and 0 seconds, hence "30:00:00:00".
                mopa.WriteFirstEncrypt(30 * 24 * 3600, "20241205", Code);
                // 90061 = 86400 + 3600 + 60 + 1, which is one day, one hour, one minute and one
                // second, hence "01:01:01:01".
                mopa.WriteSecondEncrypt(90061, "20250101", Code);
                mopa.ReadLeaseFlage();
                mopa.ReadFirstEncrypt();
                mopa.ReadSecondEncrypt();
                Assert.Equal("试用", mopa.LeaseState);
                Assert.Equal("30:00:00:00", mopa.FirstLeaseDuration);
                Assert.Equal("20241205", mopa.FirstStartTime);
                Assert.Equal("01:01:01:01", mopa.SecondLeaseDuration);
                Assert.Equal("20250101", mopa.SecondStartTime);
            }
            finally
            {
                ModbusFactory.GetInstance().CloseModbus();
            }
        }

        [Fact]
        public void StartupReadsOnALostLinkEndTheirThreadAndAskForAReconnect()
        {
            // The link must be closed before the loop so that every ReadDataThread call below
            // meets a lost link.
            ModbusFactory.GetInstance().CloseModbus();
            int reconnects = 0;
            object recipient = new object();
            Messenger.Default.Register<MessageToken>(recipient, token => { if (token == MessageToken.Conneced) reconnects++; });
            try
            {
                // TQViewModel's constructor reads the main view model, a WPF resource that does not
                // run here; the startup reads do not use it.
                object tq = FormatterServices.GetUninitializedObject(typeof(TQViewModel));
                foreach (object laser in new object[] { tq, new MopaViewModel(), new SemiconductorViewModel() })
                {
                    // The flag is set by hand on each pass because the failed read of the previous
                    // view model cleared it, and the assertion below needs it to start true.
                    ModbusFactory.GetInstance().isConnected = true;
                    laser.GetType().GetMethod("ReadDataThread", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(laser, null);
                    Assert.False(ModbusFactory.GetInstance().isConnected);
                }
                // One Conneced message is expected per view model, so three view models give three
                // reconnect requests.
                Assert.Equal(3, reconnects);
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public void SemiconductorFrequencyReadsBackAsWritten()
        {
            ModbusTests.ConnectTcp(new Laser(0x5191));
            try
            {
                SemiconductorViewModel semiconductor = new SemiconductorViewModel();
                MethodInfo read = typeof(SemiconductorViewModel).GetMethod("ReadCurPowerFreyPlusewidth", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (ushort frequency in new ushort[] { 20, 30, 60, 70 })
                {
                    semiconductor.Frequency = frequency;
                    semiconductor.WriteFrequency();
                    // ReadCurPowerFreyPlusewidth is private, so it is called by reflection;
                    // CurFrequency is compared only after this read.
                    read.Invoke(semiconductor, null);
                    Assert.Equal(frequency, semiconductor.CurFrequency);
                }
            }
            finally
            {
                ModbusFactory.GetInstance().CloseModbus();
            }
        }
    }
}

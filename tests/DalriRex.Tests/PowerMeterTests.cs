/*
 * Checks the Thorlabs and Ophir power meter classes by setting presence and readings on TLPM and
 * CoLMMeasurement before each meter is created. Those settings are static, so each test sets
 * Present itself rather than relying on what an earlier test left.
 */
using DeviceManagerment;
using OphirLMMeasurementLib;
using Thorlabs.TLPM_32.Interop;
using Xunit;

namespace DalriRex.Tests
{
    public class PowerMeterTests
    {
        [Fact]
        public void Thorlabs_ScansOpensAndReadsPowerInMilliwatts()
        {
            TLPM.Present = true;
            // 0.0123 W must read back as 12.3, which is the power in milliwatts.
            TLPM.PowerWatts = 0.0123;
            THORLABS_PM100D meter = new THORLABS_PM100D();
            Assert.True(meter.ScanDevice());
            Assert.True(meter.OpenDevice());
            Assert.Equal(12.3, meter.ReadPower(), 6);
            meter.CloseDevice();
            // A closed meter, like an absent one, reads 0 instead of throwing.
            Assert.Equal(0, meter.ReadPower());
        }

        [Fact]
        public void Thorlabs_NoMeterFailsScanAndOpen()
        {
            TLPM.Present = false;
            THORLABS_PM100D meter = new THORLABS_PM100D();
            Assert.False(meter.ScanDevice());
            Assert.False(meter.OpenDevice());
            Assert.Equal(0, meter.ReadPower());
        }

        [Fact]
        public void Ophir_ScansOpensAndParsesPowerAndBeamSize()
        {
            CoLMMeasurement.Present = true;
            CoLMMeasurement.Reading = "265.76";
            CoLMMeasurement.BeamSize = "3.5";
            OPHIR_NOVAII meter = new OPHIR_NOVAII();
            Assert.True(meter.ScanDevice());
            meter.OpenDevice();
            Assert.True(meter.IsPowerConnected);
            // Opening a found Ophir meter leaves the sensor range at index 1.
            Assert.Equal(1, meter.SensorRangeSelectIndex);
            Assert.Equal(265.76, meter.ReadPower(), 6);
            Assert.Equal(3.5, meter.ReadBeamSize(), 6);
        }

        [Fact]
        public void Ophir_UnreadableReplyMarksMeterDisconnected()
        {
            CoLMMeasurement.Present = true;
            OPHIR_NOVAII meter = new OPHIR_NOVAII();
            meter.ScanDevice();
            meter.OpenDevice();
            // The reading is replaced after opening, so only the read sees the unparsable text; it
            // gives 0 and marks the power meter disconnected.
            CoLMMeasurement.Reading = "OVER";
            Assert.Equal(0, meter.ReadPower());
            Assert.False(meter.IsPowerConnected);
        }

        [Fact]
        public void Ophir_NoMeterLeavesItClosed()
        {
            CoLMMeasurement.Present = false;
            OPHIR_NOVAII meter = new OPHIR_NOVAII();
            Assert.False(meter.ScanDevice());
            meter.OpenDevice();
            Assert.False(meter.IsPowerConnected);
        }
    }
}

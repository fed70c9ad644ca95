/*
 * Lists the holding-register addresses used for the device, one name for each address; the
 * underlying type is ushort, so casting a member gives the value the register read and write calls
 * take as their start or address.
 */
namespace JalveMex.Modbus
{
    /// <summary>
    /// 调Q激光器寄存器地址，取自MopaViewModel与SemiconductorViewModel中同一数据的地址
    /// </summary>
    public enum eRegisterAddress : ushort
    {
        DeviceSN1 = 9,
        ProductionData_Y = 17,
        MCUVersion = 24,
        CPLDModuleState = 25,
        DeviceType = 27,
        CPLDVersion = 28,
        HWVersion = 29,
        LightHWVersion = 30,
        SetBaudRateFlag = 31,
        IP = 32,
        BootMode = 34,
        EmaxTemp = 35,
        /// <summary>
        /// CurWidth, CurPower and CurPeriod are consecutive, so one read of 3 registers from 100
        /// returns them in that order.
        /// </summary>
        CurWidth = 100,
        CurPower = 101,
        CurPeriod = 102,
        AnalogControl = 126,
        TargetPower = 127,
        ModulationPeriod = 128,
        ModulationWidth = 130,
        SWP18 = 131,
        SWP19 = 132,
        FPDen = 133,
        LightnessCtrl = 134,
        LinearTableEnable = 136,
        Alarm = 138,
        PdValidEnable = 144,
        MaxPeriod = 145,
        MinPeriod = 146,
        LD1LowPower = 147,
        LDSwitch = 159,
        MidPeriod = 160,
        LowPeriodLdCurrent = 161,
        HighPeriodLdCurrent = 162,
        /// <summary>
        /// No match in MopaViewModel or SemiconductorViewModel: placed after the frequency block.
        /// </summary>
        LD1OutDivFreqAddr = 164,
        /// <summary>
        /// No match in MopaViewModel or SemiconductorViewModel: placed after the frequency block.
        /// </summary>
        LD1HighFryCurrentOffset = 165,
        /// <summary>
        /// Current1 through CPLDErrCode all lie within 301 to 318, so one read of 18 registers from
        /// 301 covers all six.
        /// </summary>
        Current1 = 301,
        TraceTemp = 305,
        CurrntAdjust1 = 306,
        Emax_LD1_LowPower = 310,
        FlashBurn = 316,
        MCUErrCode = 317,
        CPLDErrCode = 318,
        /// <summary>
        /// These two sit far above the rest; one read of 3 registers from 30597 returns both, with
        /// 30598 between them.
        /// </summary>
        DefaultPeriodLow = 30597,
        DefaultPower = 30599
    }
}

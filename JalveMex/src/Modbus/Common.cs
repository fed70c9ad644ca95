using System.Windows;

namespace JalveMex.Modbus
{
    /// <summary>
    /// 消息令牌
    /// </summary>
    public enum MessageToken
    {
        Conneced,
        TalneRa,
        MopaLaser,
        MopaLaser500M,
        Semiconductor
    }
    /// <summary>
    /// 队列指令
    /// </summary>
   public enum eQueueCommond
    {
        /// <summary>
        /// The same positional numbering applies to these commands.
        /// </summary>
        ReadCurPowerFreyPlusewidth,//读取电流功率与频率脉宽
        ReadCPLDState,//读取cpld业务逻辑
        ReadWarnState,//读取警告状态
        ReadInOutCtrl,//读取IO控制方式
        ReadLdCurrentMCU,//读取MCU的电流值
        ReadTemperature,//读取激光器温度(A9激光器,QCW,紫外,功率为50，75瓦派生机型，D系列MOPA)
        ReadLDAlarmState,//读取激光器报警状态(A9激光器,QCW,紫外机型)
        WriteDataToMCU,//设置值到MCU
        WriteDataToFlash,//保存数据到内部flash
        CloseConneced,//关闭连接
        UpdateMode,
        CurRunTime//当前激光器累计时间
    }


    /// <summary>
    /// 数据类型
    /// </summary>
    public enum eValueType
    {
        /// <summary>
        /// Values come from member position, so inserting a member renumbers every member after it.
        /// </summary>
        Power,
        Frequency,
        PluseWidth,
        FirstPluseHeight,
        NoLinearfry,//非线性频率
        ProductionDate,
        SN,
        IP,
        DefaultFrequency,
        DefaultPluseWidth,
        DefaultPower
    }

    /// <summary>
    /// 连接方式
    /// </summary>
    public enum eModbusType
    {
        RTU,
        TCP
    }

    /// <summary>
    /// 设备类型
    /// </summary>
    public enum eDeviceType
    {
        /// <summary>
        /// These numbers match the mainType codes in CommonFunction.GetDeviceType (1 TQ through 5
        /// semiconductor), so keep the two in step.
        /// </summary>
        TQ = 1,
        MOPA = 2,
        QCW = 3,
        UV = 4,
        Semiconductor = 5
    }
}

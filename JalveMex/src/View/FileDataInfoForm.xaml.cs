namespace JalveMex.View
{
    /// <summary>
    /// 更新文件的类型
    /// </summary>
    public enum UpdateFileType
    {
        /// <summary>
        /// 更新文件类型为MCU
        /// </summary>
        MCU = 1,
        /// <summary>
        /// 更新文件类型为CPLD
        /// </summary>
        CPLD
    }
}

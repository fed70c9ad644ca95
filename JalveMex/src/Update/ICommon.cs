namespace JalveMex.Update
{
    /// <summary>
    /// 消息回调
    /// </summary>
    public delegate void ShowMessageCallback(string msg);

    /// <summary>
    /// 设置进度回调
    /// </summary>
    public delegate void SetProgressCallback(double progress);

    /// <summary>
    /// 开始连接回调
    /// </summary>
    /// <param name="result"></param>
    /// <param name="hasError"></param>
    public delegate void ConnectDeviceCallback(bool result,bool hasError=false);

    /// <summary>
    /// 收到消息结果回调
    /// </summary>
    /// <param name="result"></param>
    public delegate void ReceiveMessageCallback(ReceiveMessageResult result);
}

/*
 * Drives the same update protocol over TCP. Do starts a background thread that retries the
 * connection each second. When a link is up, deviceConnected loads the image and sends the start
 * frame. From then on, each socket read is split into frames, checked, and dispatched by
 * parseData, which sends packets or end frames, or reports results. packetIndex, packetCount and
 * sendLength hold the position these steps share, and a successful 0x07 reply closes the link.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight;
using log4net;
using log4net.Config;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Model;
using JalveMex.Modbus;
using JalveMex.View;
using JalveMex.Update;
using JalveMex.Helper;

namespace JalveMex.Update
{
    public class DeviceService
    {
        private BaseCommunicationClient client;
        /// <summary>
        /// Set by deviceConnected once a link is up and cleared by Close; TryConncet stops retrying
        /// once it is set.
        /// </summary>
        private bool IsConneced = false;
        private byte[] hexData;
        private int packetIndex = 0;
        private int packetCount = 0;
        private ShowMessageCallback showMsg;
        private SetProgressCallback setProgress;
        private int sendLength = 0;
        private string hexFilePath = string.Empty;

        private UpdateFileType fileType = UpdateFileType.MCU;
        public DeviceService(string path, UpdateFileType type)
        {
            hexFilePath = path;
            fileType = type;
        }

        /// <summary>
        /// Only stores the callbacks and resets the position. It must run before Do, since every
        /// later step reports through showMsg.
        /// </summary>
        public void Init(ShowMessageCallback showMsgCallback, SetProgressCallback setProgressCallback)
        {
            packetIndex = 0;
            packetCount = 0;
            sendLength = 0;
            showMsg = showMsgCallback;
            setProgress = setProgressCallback;

        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Do()
        {
            Thread thread = new Thread(() =>
                 {
                     TryConncet();
                 })
                 {
                     IsBackground = true,
                 };
            thread.Start();
        }


        /// <summary>
        /// 尝试连接
        /// </summary>
        private void TryConncet()
        {
            // Each pass builds a new client, so callbacks and the send-failure flag start fresh.
            // Exceptions are ignored, and the loop tries again after a one-second pause, with no
            // limit on attempts.
            var tryCount = 1;
            while (true)
            {
                if (!IsConneced)
                {
                    try
                    {
                        showMsg(string.Format("正在尝试连接...({0})\n", tryCount));
                        // The device address and port come from the program's config (UpdateDeviceIP, UpdateDevicePort).
                        client = new AsyncTcpClient(ConfigurationManager.AppSettings["UpdateDeviceIP"] ?? "192.168.10.199",
                            int.Parse(ConfigurationManager.AppSettings["UpdateDevicePort"] ?? "5001"));
                        // Caps each attempt at one second, so an unanswering device is tried about
                        // every two seconds once the pause is added.
                        client.ConnectTimeCout = 1000;
                        client.DeviceConnected = deviceConnected;
                        client.MessageReveived = messageReceived;
                        client.connectErrorSendData = false;
                        // Connect raises DeviceConnected on this same thread, so by the time it
                        // returns, deviceConnected has already loaded the image and sent the start
                        // frame.
                        client.Connect();
                        tryCount++;
                        // Once connected the loop ends here, so an update that is over within the
                        // next second is not started again after Close.
                        if (IsConneced) break;
                    }
                    catch (Exception)
                    {
                        
                    }
                }
                else
                {
                    break;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // parseData calls this on the read callback after a successful 0x07 reply. Close
            // errors, including a null client, are only logged, so that callback carries on.
            IsConneced = false;
            try
            {
                client.Close();
            }
            catch (Exception ex)
            {
                LogHelper.Warn(GetType(), "Connection close error: " + ex.Message);
            }
        }


        /// <summary>
        /// Only success reports act here; reports with result false are ignored.
        /// </summary>
        private void deviceConnected(bool result, bool hasError)
        {
            if (result)
            {
                IsConneced = true;
                showMsg("连接成功\n");
                if (fileType == UpdateFileType.MCU)
                {
                    hexData = ReadHexFile(hexFilePath);
                }
                else
                {
                    hexData = ReadBinFile(hexFilePath);
                }
                // If the image could not be read, no start frame is sent and the link stays open
                // with nothing to do.
                if (hexData == null) return;

                // Rounds up to whole packets: 3000 bytes give 3 packets of 1024, 1024 and 952
                // bytes.
                if (hexData.Length % 1024 > 0)
                {
                    packetCount = hexData.Length / 1024 + 1;
                }
                else
                {
                    packetCount = hexData.Length / 1024;
                }
                packetIndex = 1;
                showMsg(string.Format("文件数据解析完成,文件大小：{0}，共{1}包\n",
                hexData.Length, packetCount));
                SendStartUpdate();
            }
        }

        /// <summary>
        /// Returns null for a missing file; otherwise it drops the first 0x10 bytes, so a 4112-byte
        /// file yields 4096 bytes.
        /// </summary>
        private byte[] ReadBinFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                uint fileLength = (uint)fs.Length;
                BinaryReader br = new BinaryReader(fs);
                byte[] bytes = br.ReadBytes((int)fileLength);
                br.Close();


                byte[] sendBytes = new byte[bytes.Length - 0x10];
                Array.Copy(bytes, 0x10, sendBytes, 0, bytes.Length - 0x10);
                return sendBytes;
            }

            return null;
        }

        /// <summary>
        /// Concatenates the data fields of kept Intel HEX records in file order, without placing
        /// them by address or checking record checksums, then reads the text as hex pairs.
        /// </summary>
        private byte[] ReadHexFile(string filePath)
        {

            string hex = string.Empty;
            if (!string.IsNullOrEmpty(filePath))
            {
                StreamReader sr = new StreamReader(filePath);
                try
                {
                    while (true)
                    {
                        string line = sr.ReadLine();
                        if (line == null) break;
                        if (line.Substring(0, 1) == ":")
                        {
                            //02～03位为长度域
                            //04～07位是偏移地址域
                            //08～09位是记录类型域
                            //10至L域为数据域
                            //最后两位为校验    累加和的补码 
                            if (line.Substring(1, 8) == "00000001")
                            {//文件结束
                                break;
                            }
                            // Records whose byte count starts with 1 are kept whatever their
                            // address; others need a count starting with 0 and an address other
                            // than 0000.
                            if (line.Substring(1, 1) != "1")
                            {
                                if (line.Substring(3, 4) == "0000")
                                {
                                    continue;
                                }
                                if (line.Substring(1, 1) != "0")
                                {
                                    continue;
                                }
                            }

                            //取数据段
                            hex += line.Substring(9, line.Length - 11);
                        }
                    }
                }
                catch
                {
                    // A line that does not parse fails the update, so no partial image is sent.
                    sr.Close();
                    showMsg("文件数据解析错误,升级失败...............\n");
                    setProgress(102);
                    return null;
                }
                sr.Close();


                var hexLength = hex.Length;
                var len = 0;
                var bytes = new byte[hexLength / 2];
                for (var i = 0; i < hexLength; i += 2)
                {
                    bytes[len] = (byte)(short.Parse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
                    len++;
                }
                return bytes;
            }

            return null;
        }


        /// <summary>
        /// Splits one socket read into frames: a frame opens at a start-flag pair and closes at the
        /// last byte of the read or just before the next pair. Reads shorter than 8 bytes are
        /// dropped whole.
        /// </summary>
        private void messageReceived(ReceiveMessageResult result)
        {
            if (result.Data.Length < DeviceMessage.MinLength) {
                LogHelper.Warn(GetType(),"Message is too short");
                return; 
            }
            List<DeviceMessage> msgList = new List<DeviceMessage>();
            List<byte> recvData = null;
            // For a 16-byte read holding two 8-byte frames, the pair at indexes 8 and 9 closes the
            // first frame at i = 7; the second frame opens at i = 8 and closes at i = 15.
            for (int i = 0; i < result.Data.Length; i++)
            {
                // Bytes before the first flag pair are skipped. A frame cut off by the end of a
                // read is closed there and then fails the length check.
                if (recvData == null)
                {
                    if (i < result.Data.Length - 1 && result.Data[i] == DeviceMessage.START_FLAG[0] && result.Data[i + 1]== DeviceMessage.START_FLAG[1])
                    {
                        recvData = new List<byte>();
                    }
                }

                if (recvData != null)
                {
                    recvData.Add(result.Data[i]);
                }

                // i > 0 stops a frame from closing on its first byte, and the (Data.Length − i) >
                // 2 test keeps i + 2 inside the array.
                if (recvData != null && i > 0)
                {
                    if (i == result.Data.Length - 1 ||
                        (((result.Data.Length - i) > 2)
                        && result.Data[i + 1] == DeviceMessage.START_FLAG[0]
                        && result.Data[i + 2] == DeviceMessage.START_FLAG[1])
                        )
                    {
                        msgList.Add(new DeviceMessage(recvData.ToArray()));
                        recvData = null;
                    }
                }
            }

            // Only frames that pass MessageCheck reach parseData. A failure inside it is logged,
            // so later frames from the same read are still handled.
            foreach (DeviceMessage msg in msgList)
            {
                string error;
                if (msg.MessageCheck(out error)) {
                    try
                    {
                        parseData(msg);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(GetType(), "接收消息处理出错", ex);
                    }
                    continue;
                }
                LogHelper.Warn(GetType(),"Message validate failed, " + error);
            }
        }


        /// <summary>
        /// Runs on the socket's read-callback thread with the same dispatch as the serial service;
        /// unknown sub-commands are ignored.
        /// </summary>
        private void parseData(DeviceMessage msg)
        {
            switch (msg.SubCommand)
            {
                case 0x02:
                    SendHexData();
                    break;
                case 0x04:
                    if (msg.Message[0] == 0x00)
                    {
                        showMsg("数据发送完成...............\n");
                        // Resetting the position lets the 0x05 verification requests resend the
                        // image from packet 1.
                        sendLength = 0;
                        packetIndex = 1;
                        setProgress(0);
                        showMsg("正在校验数据，请稍等...............\n");
                    }
                    else if (msg.Message[0] == 0x01)
                    {
                        showMsg("数据发送失败...............\n");
                        sendLength = 0;
                        packetIndex = 1;
                        setProgress(102);
                    }
                    break;
               case 0x05:
                    SendHexData(0x05);
                    break;
                case 0x07:
                    if (msg.Message[0] == 0x00)
                    {
                        showMsg("升级成功...............\n");
                        setProgress(101);
                        // Ends the link from inside the read callback; deviceConnected ignores any
                        // loss report that follows.
                        Close();
                    }
                    else if (msg.Message[0] == 0x01)
                    {
                        showMsg("校验错误,升级失败...............\n");
                        sendLength = 0;
                        packetIndex = 1;
                        setProgress(102);
                    }
                    break;
            }
        }

        private void SendStartUpdate()
        {
            // Sends the length as four bytes, high byte first on a little-endian host: 3000
            // (0x00000BB8) goes out as 00 00 0B B8.
            byte[] intBytes = BitConverter.GetBytes(hexData.Length);
            DeviceMessage msg = new DeviceMessage();
            msg.StartFlag = DeviceMessage.START_FLAG;
            msg.MainCommand = (byte)fileType;
            msg.SubCommand = 0x01;
            msg.Message = new byte[]{
                             intBytes[3],intBytes[2],intBytes[1],intBytes[0]
               };
            byte[] bytes = msg.GetBytes();
            if (client != null)
            {
                client.SendMessage(bytes);
            }
        }

        /// <summary>
        /// Sends the packet at packetIndex, reports progress and advances. After the last packet it
        /// waits 200 ms, which holds the read-callback thread, then sends end frame 0x03 after data
        /// or 0x06 after verification.
        /// </summary>
        private void SendHexData(byte SubCommand = 0x02)
        {
            // A pass that has sent everything ignores further requests until parseData resets
            // sendLength.
            if (sendLength == hexData.Length)
            {
                return;
            }
            int len = 0;
            if (packetIndex < packetCount)
            {
                len = 1024;
            }
            else
            {
                // The last packet carries the remainder, for example 3000 − 2 × 1024 = 952 bytes.
                len = hexData.Length - (packetIndex - 1) * 1024;
            }
            sendLength += len;
            byte[] intBytes = BitConverter.GetBytes(len);

            DeviceMessage msg = new DeviceMessage();
            msg.StartFlag = DeviceMessage.START_FLAG;
            msg.MainCommand = (byte)fileType;
            msg.SubCommand = SubCommand;

            msg.Message = new byte[len];
            Array.Copy(hexData, (packetIndex - 1) * 1024, msg.Message, 0, len);
            // A full packet frame is 1024 + 8 = 1032 bytes, below the client's 8192-byte piece
            // size, so it goes out in one write.
            byte[] bytes = msg.GetBytes();
            if (client != null)
            {
                client.SendMessage(bytes);
            }
            if (SubCommand == 0x02)
            {
                showMsg(string.Format("发送第{0}包数据\n", packetIndex));
            }
            else
            {
                showMsg(string.Format("发送第{0}包校验数据\n", packetIndex));
            }
            // Percentage sent in this pass: after packet 2 of 3000 bytes, 2048 / 3000 × 100 ≈
            // 68.3.
            setProgress((double)sendLength / hexData.Length * 100);
            if (packetIndex < packetCount)
            {
                packetIndex++;
            }
            else if (packetIndex == packetCount)
            {
                showMsg(string.Format("数据发送完成\n"));
                Thread.Sleep(200);
                if (SubCommand == 0x05)
                {
                    SendDataEnd(0x06);
                }
                else
                {
                    SendDataEnd(0x03);
                }
            }
        }
        private void SendDataEnd(byte SubCommand = 0x03)
        {
            byte[] intBytes = BitConverter.GetBytes(hexData.Length);
            DeviceMessage msg = new DeviceMessage()
            {
                StartFlag = DeviceMessage.START_FLAG,
                MainCommand = (byte)fileType,
                SubCommand = SubCommand,
                Message = new byte[0]
            };
            byte[] bytes = msg.GetBytes();
            if (client != null)
            {
                client.SendMessage(bytes);
            }
        }
    }
}

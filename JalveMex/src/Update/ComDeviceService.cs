/*
 * Drives a firmware update over a serial port. Init opens the port, starts a thread that assembles
 * incoming frames, loads the image and sends a start frame; from then on the device's replies
 * steer each step through parseData. A 0x02 reply asks for the next 1024-byte data packet and a
 * 0x05 reply asks for the next verification packet, which carries the same bytes. After the last
 * packet of either pass an end frame follows, and 0x04 and 0x07 replies give each pass's result.
 * packetIndex, packetCount and sendLength hold the position that these steps share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Model;
using JalveMex.Modbus;
using JalveMex.View;
using GalaSoft.MvvmLight;
using JalveMex.Update;
using System.Diagnostics;
using PelviBex.Mes;
using System.Windows;

namespace JalveMex.Update
{
    public class ComDeviceService
    {
       
        private string hexFilePath = string.Empty;
        private UpdateFileType fileType = UpdateFileType.MCU;

        private SerialPort port;

        private byte[] hexData;
        /// <summary>
        /// 1-based number of the next packet to send. packetCount is the number of 1024-byte
        /// packets, and the last packet may be shorter.
        /// </summary>
        private int packetIndex = 0;
        private int packetCount = 0;
        private ShowMessageCallback showMsg;
        private SetProgressCallback setProgress;
        /// <summary>
        /// Bytes sent so far in the current pass. Once it equals hexData.Length, SendHexData
        /// ignores further requests.
        /// </summary>
        private int sendLength = 0;
        private Thread receivedThread;


        public ComDeviceService(string path, UpdateFileType type)
        {
            hexFilePath = path;
            fileType = type;
        }

        /// <summary>
        /// Must run first. The receive thread is already running before the start frame goes out,
        /// so the first reply is collected. If no image could be read, Init returns without sending
        /// the start frame.
        /// </summary>
        public void Init(ShowMessageCallback showMsgCallback, SetProgressCallback setProgressCallback)
        {
            packetIndex = 0;
            packetCount = 0;
            sendLength = 0;
            showMsg = showMsgCallback;
            setProgress = setProgressCallback;
            port = new SerialPort(CoolMainContent.ComName, 230400, Parity.None, 8, StopBits.One);
            port.Open();

            receivedThread = new Thread(DataReceived);
            receivedThread.IsBackground = true;
            receivedThread.Start();
            if (port.IsOpen)
            {
                showMsg("连接成功\n");
                if (fileType == UpdateFileType.MCU)
                {
                    hexData = ReadHexFile(hexFilePath);
                }
                else
                {
                    hexData = ReadBinFile(hexFilePath);
                }
                if (hexData == null) return;

                // Rounds up to whole packets: 2500 bytes give 3 packets of 1024, 1024 and 452
                // bytes, while 2048 bytes give exactly 2.
                if (hexData.Length % 1024 > 0)
                {
                    packetCount = hexData.Length / 1024 + 1;
                }
                else
                {
                    packetCount = hexData.Length / 1024;
                }
                packetIndex = 1;
                showMsg(string.Format("文件数据解析完成,文件大小:{0}KB\n",
                hexData.Length / 1024));
                if (fileType == UpdateFileType.MCU)
                {
                    showMsg(string.Format(
                        "开始升级MCU...\n"));
                }
                else
                {
                    showMsg(string.Format(
                        "开始升级CPLD...\n"));
                }
                SendStartUpdate();
            }



        }
        /// <summary>
        /// Closes the port, then aborts the receive thread. When parseData calls this, the abort
        /// hits the receive thread itself, and because port is already null the thread's catch
        /// reports nothing.
        /// </summary>
        public void Close()
        {
            port.Close();
            port = null;
            if(receivedThread!=null)
            {
                receivedThread.Abort();
                receivedThread = null;
            }
        }
        /// <summary>
        /// Runs until port becomes null or a read fails. It reads one byte at a time and pauses 5
        /// ms after each, so a 1032-byte frame takes over 5 seconds. Complete frames reach
        /// parseData without MessageCheck.
        /// </summary>
        private void DataReceived()
        {
            try
            {
                // Payload length of the current frame. It is set once six bytes are held, and
                // because 8 + messgeLength is at least 8, the completion test cannot match before
                // that.
                int messgeLength = 1;
                List<byte> listRec = new List<byte>();
                while (true)
                {
                    if (port == null) { return; }
                    byte b = (byte)port.ReadByte();

                    // A byte equal to the first flag byte starts a frame only when none has begun;
                    // inside a frame it is kept as data.
                    if (b == DeviceMessage.START_FLAG[0] && listRec.Count == 0)//未收到起始符第一个字节
                    {
                        listRec.Add(b);
                    }
                    else
                    {

                        if (listRec.Count > 0)
                        {
                            listRec.Add(b);//未判断第二个起始符
                            if (listRec.Count == 6)//长度判断
                            {
                                // The length field is read high byte first: bytes 00 01 give 1, so
                                // the frame is complete at 8 + 1 = 9 bytes.
                                messgeLength = listRec[4] * 256 + b;
                            }
                        }
                    }

                    // Eight of the bytes are header and checksum. Clearing the list lets the next
                    // START_FLAG[0] byte open a new frame.
                    if (listRec.Count == 8 + messgeLength)
                    {
                        Trace.WriteLine(BitConverter.ToString(listRec.ToArray(), 0).Replace("-", string.Empty).ToLower());
                        parseData(new DeviceMessage(listRec.ToArray()));
                        listRec.Clear();
                    }
                    Thread.Sleep(5);
                }
            }
            catch (Exception)
            {
                // A port that Close has shut is no error; any other failure ends the update.
                SerialPort current = port;
                if (current != null && current.IsOpen)
                {
                    showMsg("接收数据出错,升级失败...............\n");
                    setProgress(102);
                }
            }
        }


        /// <summary>
        /// Reads the whole file and drops its first 0x10 bytes, so a 100-byte file yields 84 bytes.
        /// A file shorter than 0x10 bytes gives a negative length, and the array allocation throws.
        /// </summary>
        private byte[] ReadBinFile(string filePath)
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

        /// <summary>
        /// Concatenates the data fields of selected Intel HEX records in file order, then turns the
        /// hex text into bytes. Addresses do not place the data, and record checksums are not
        /// checked.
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
                        // Only lines that begin with ':' are records. An empty line makes
                        // Substring throw, and the catch turns that into a failed update.
                        if (line.Substring(0, 1) == ":")
                        {
                            if (line.Substring(1, 8) == "00000001")
                            {//文件结束
                                break;
                            }
                            // Substring(1, 1) is the first hex digit of the byte count. Records
                            // whose count starts with 1 are always kept; others are kept only when
                            // the count starts with 0 and the address is not 0000. The kept part
                            // skips ':' and the 8 header characters and drops the 2 checksum
                            // characters, so a 43-character record with 16 data bytes yields 32
                            // hex digits.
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
        /// Dispatches each complete frame on the receive thread. In 0x04 and 0x07 replies, a first
        /// payload byte of 0x00 means success and 0x01 means failure; any other value, or any other
        /// sub-command, does nothing.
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
                        // Resetting the position lets the verification pass, driven by 0x05
                        // replies, resend the image from packet 1.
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
            // Sends the image length as four bytes, high byte first on a little-endian host: 2500
            // (0x000009C4) goes out as 00 00 09 C4.
            byte[] intBytes = BitConverter.GetBytes(hexData.Length);
            DeviceMessage msg = new DeviceMessage();
            msg.StartFlag = DeviceMessage.START_FLAG;
            msg.MainCommand = (byte)fileType;
            msg.SubCommand = 0x01;
            msg.Message = new byte[]{
                             intBytes[3],intBytes[2],intBytes[1],intBytes[0]
               };
            byte[] bytes = msg.GetBytes();
            port.Write(bytes, 0, bytes.Count());
        }

        /// <summary>
        /// Sends the packet at packetIndex, then advances. After the last packet it waits 200 ms
        /// and sends an end frame: 0x06 after a verification pass, 0x03 after a data pass.
        /// </summary>
        private void SendHexData(byte SubCommand = 0x02)
        {
            // After a pass has sent the whole image, further requests are ignored until parseData
            // resets sendLength.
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
                // The last packet carries the remainder, for example 2500 − 2 × 1024 = 452 bytes
                // for packet 3.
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
            byte[] bytes = msg.GetBytes();

            port.Write(bytes, 0, bytes.Count());
            if (SubCommand == 0x02)
            {
                showMsg(string.Format("发送第{0}包数据\n", packetIndex));
            }
            else
            {
                showMsg(string.Format("发送第{0}包校验数据\n", packetIndex));
            }
            // Percentage sent in this pass: after packet 1 of a 2500-byte image, 1024 / 2500 × 100
            // = 40.96.
            setProgress((double)sendLength / hexData.Length * 100);
           
            if (packetIndex < packetCount)
            {
                packetIndex++;
            }
            else if (packetIndex == packetCount)
            {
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
        /// <summary>
        /// The end frame has an empty payload, so it is 8 bytes with a zero length and a zero
        /// checksum.
        /// </summary>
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
            byte[] bytes =msg.GetBytes();
            port.Write(bytes, 0, bytes.Count());
        }
    }
}

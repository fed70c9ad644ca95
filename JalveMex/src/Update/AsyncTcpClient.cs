/*
 * Keeps one TCP link to a device. Connect opens it on a helper thread bounded by a timeout, then
 * starts a chain of asynchronous reads in which each non-empty read queues the next and passes a
 * copy of its bytes to MessageReveived. SendMessage writes in pieces no larger than BufferSize.
 * Link changes go out through DeviceConnected: connect and send failures pass true as the second
 * argument, and read-side losses pass false. IP and Port are set only by the two-argument
 * constructor.
 */
using System;
using System.Windows;
using System.Net.Sockets;
using System.Threading;
using JalveMex.Helper;

namespace JalveMex.Update
{
    public class AsyncTcpClient : BaseCommunicationClient
    {
        /// <summary>
        /// Assigned only when BeginConnect succeeds, so it stays null until then; it is also the
        /// async state of each read and the Handler of each result.
        /// </summary>
        public TcpClient client;


        /// <summary>
        /// Sizes each BeginRead and caps each stream write in SendMessage.
        /// </summary>
        private int _BufferSize = 1024 * 8;
        private int _ConnectTimeOut = 10000;

        private NetworkStream stream;
        private string IP { get; set; }
        private int Port { get; set; }

        /// <summary>
        /// Target of the pending read. waitingForMessage replaces it before every read, so
        /// ReceiveMessage must copy the received bytes out before it queues the next read.
        /// </summary>
        private byte[] buffer;
        public override bool Connected
        {
            get { return client != null && client.Connected; }
        }


        public int BufferSize
        {
            get { return _BufferSize; }
            set
            {
                _BufferSize = value;
                buffer = new byte[_BufferSize];
            }
        }

        public override int ConnectTimeCout
        {
            get { return _ConnectTimeOut; }
            set { _ConnectTimeOut = value; }
        }

        /// <summary>
        /// 默认构造函数.
        /// </summary>
        public AsyncTcpClient()
        {
            initialize();
        }

        /// <summary>
        /// 带用参数的构造函数
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口</param>
        public AsyncTcpClient(string ip, int port)
        {
            IP = ip;
            Port = port;
            initialize();
        }

        /// <summary>
        /// 初始化.
        /// </summary>
        private void initialize()
        {
            buffer = new byte[_BufferSize];
        }

        /// <summary>
        /// 关闭客户端连接
        /// </summary>
        public override void Close()
        {
            // The socket is released even after the link has dropped.
            if (client != null)
            {
                if (stream != null) stream.Close();
                client.Close();
                LogHelper.Info(GetType(), "Device connection has been closed.");
            }
        }


        /// <summary>
        /// Splits data into pieces of BufferSize and writes and flushes each one; with the default
        /// size, 20000 bytes go out as 8192, 8192 and 3616. Empty data sends nothing.
        /// </summary>
        public override void SendMessage(byte[] data)
        {
            var lastIndex = 0;
            while (lastIndex < data.Length)
            {
                var size = BufferSize;
                if (lastIndex + BufferSize > data.Length)
                {
                    size = data.Length - lastIndex;
                }
                var newData = new byte[size];
                Array.Copy(data, lastIndex, newData, 0, size);
                // Advances by the full BufferSize even after the last, shorter piece, which simply
                // ends the loop.
                lastIndex = lastIndex + BufferSize;

                // Pieces are dropped without any report while the client is missing or
                // disconnected; after a failed write the loop still goes on to the later pieces.
                if (client != null && client.Connected)
                {
                    try
                    {
                        stream.Write(newData, 0, newData.Length);
                        stream.Flush();
                        // Logs only data that starts with two 0x96 bytes, and not when byte 5 is
                        // 0x01. Frames from DeviceMessage begin with START_FLAG, so they are not
                        // logged here.
                        if (data[0] == 0x96 && data[1] == 0x96)
                        {
                            if (data.Length <= 5 || data[5] != 0x01)
                            {
                                LogHelper.Debug(GetType(), "Sended: " + ConvertBytesToString(newData));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        connectErrorSendData = true;
                        if (DeviceConnected != null) DeviceConnected(false, true);
                        LogHelper.Error(GetType(), "Connection Error: ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Queues one asynchronous read into a fresh buffer. Connect and each non-empty
        /// ReceiveMessage call this once, which keeps at most one read pending.
        /// </summary>
        private void waitingForMessage()
        {
            if (client.Connected)
            {
                try
                {
                    buffer = new byte[BufferSize];
                    stream.BeginRead(buffer, 0, BufferSize, ReceiveMessage, client);
                }
                catch (Exception ex)
                {
                    if (DeviceConnected != null) DeviceConnected(false, false);
                    LogHelper.Error(GetType(), "ReadMessage Error", ex);
                }
            }
        }

        private void ReceiveMessage(IAsyncResult iar)
        {
            var iRecv = 0;
            try
            {
                if (stream.CanRead)
                {
                    iRecv = stream.EndRead(iar);
                    // Zero bytes: the device closed its end.
                    if (iRecv == 0)
                    {
                        stream.Close();
                        if (DeviceConnected != null) DeviceConnected(false, false);
                    }
                }
                else
                {
                    if (DeviceConnected != null) DeviceConnected(false,false);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                if (DeviceConnected != null) DeviceConnected(false, false);
                LogHelper.Error(GetType(), "ReceiveMessage Error", ex);
            }

            // Zero bytes means the peer closed or the read failed; either was reported above, and
            // no further read is queued.
            if (iRecv > 0)
            {
                // Only the first iRecv bytes are valid; for example, a 12-byte reply in the
                // 8192-byte buffer yields a 12-byte array.
                var bytes = new byte[iRecv];
                Array.Copy(buffer, 0, bytes, 0, iRecv);

                //启动下一次接收
                waitingForMessage();
                // The handler runs on the read-callback thread while the next read is already
                // pending, so it may overlap with the next callback.
                if (MessageReveived != null)
                {
                    var result = new ReceiveMessageResult();
                    result.Data = bytes;
                    result.Handler = client;
                    MessageReveived(result);
                }
            }

        }


        private bool threadConnected;
        private Exception exception;
        public override void Connect()
        {
            threadConnected = false;
            exception = null;
            var thread = new Thread(BeginConnect);
            thread.IsBackground = true;
            thread.Start();
            // Join returns as soon as the helper ends or when the timeout expires, so a refused
            // connection returns early and an unanswered one waits the full time, such as the 1000
            // ms that DeviceService sets.
            thread.Join(_ConnectTimeOut);
            if (threadConnected)
            {
                // The helper is aborted on every path, whether it has already finished or is still
                // blocked in the TcpClient constructor.
                thread.Abort();
                // If the socket is not connected at this point, no callback is raised and no read
                // is started.
                if (client.Connected)
                {
                    stream = client.GetStream();
                    waitingForMessage();
                    if (DeviceConnected != null) DeviceConnected(client.Connected, false);
                    LogHelper.Info(GetType(), "Device connection has been created.");
                }
            }
            else
            {
                if (exception != null)
                {
                    thread.Abort();
                    LogHelper.Error(GetType(), "Connect fail ", exception);
                }
                else
                {
                    thread.Abort();
                    string message = string.Format("TcpClient connection to {0}:{1} timed out", IP, Port);
                    LogHelper.Error(GetType(), "Connect fail ", new TimeoutException(message));
                }
                if (DeviceConnected != null) DeviceConnected(false, true);

            }
        }

        protected void BeginConnect()
        {
            try
            {
                client = new TcpClient(IP, Port);
                threadConnected = true;
            }
            catch (ArgumentNullException e)
            {
                exception = e;
                LogHelper.Error(GetType(), "ArgumentNullException: ", e);
            }
            catch (ArgumentException e)
            {
                exception = e;
                LogHelper.Error(GetType(), "ArgumentException: ", e);
            }
            catch (SocketException e)
            {
                exception = e;
                LogHelper.Error(GetType(), "SocketException: ", e);
            }

        }

    }
}

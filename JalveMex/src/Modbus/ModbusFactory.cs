/*
 * Talks Modbus to one slave over a serial line (RTU) or TCP, usually through the instance
 * GetInstance hands out. CreateModbus opens the link chosen in CoolMainContent after closing any
 * earlier one, and CloseModbus tears it down. The three register calls turn their arguments into
 * 16-bit words for Transact, which builds the PDU, picks RTU or TCP framing by whichever
 * connection field is set and checks the reply's function code. Each request and its reply run
 * under busLock, so exchanges started from different threads never interleave on the link.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.Modbus
{
    /// <summary>
    /// Modbus主站：RTU（串口，230400 8N1）或TCP（端口502），连接方式由连接窗口选择。
    /// 超时、CRC错误或异常应答都抛出异常，调用方据此判断连接断开；轮询与队列线程的访问在总线锁内依次进行
    /// </summary>
    public class ModbusFactory
    {
        private static ModbusFactory _instance;

        public const int TcpPort = 502;

        /// <summary>
        /// In milliseconds: used for serial read and write timeouts, the wait on the TCP connect
        /// and the socket send and receive timeouts.
        /// </summary>
        public const int Timeout = 1000;

        public bool isConnected;

        /// <summary>
        /// Guards the connection fields and every exchange; C# locks are re-entrant, so
        /// CreateModbus can call CloseModbus while holding it.
        /// </summary>
        private readonly object busLock = new object();

        private SerialPort serialPort;

        /// <summary>
        /// Set only for RTU; Transact checks it before tcpClient, so a non-null value selects RTU
        /// framing.
        /// </summary>
        private Stream rtuStream;

        private TcpClient tcpClient;

        /// <summary>
        /// Incremented for each TCP request and expected back in the reply; in the default
        /// unchecked context it wraps from 65535 to 0.
        /// </summary>
        private ushort transactionId;

        public static ModbusFactory GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ModbusFactory();
            }
            return _instance;
        }

        public bool CreateModbus()
        {
            // Connection type, port name and IP come from CoolMainContent; TCP always uses port
            // 502.
            return CreateModbus(CoolMainContent.eModbusType, CoolMainContent.ComName, CoolMainContent.IP, TcpPort);
        }

        public bool CreateModbus(eModbusType type, string comName, string ip, int port)
        {
            lock (busLock)
            {
                // Dropping any earlier link first makes a second call a reconnect rather than a
                // second open port or socket.
                CloseModbus();
                try
                {
                    if (type == eModbusType.RTU)
                    {
                        serialPort = new SerialPort(comName, 230400, Parity.None, 8, StopBits.One);
                        serialPort.ReadTimeout = Timeout;
                        serialPort.WriteTimeout = Timeout;
                        serialPort.Open();
                        rtuStream = serialPort.BaseStream;
                    }
                    else
                    {
                        tcpClient = new TcpClient();
                        // Waits at most Timeout ms; a refused connection makes Wait throw an
                        // AggregateException, which the catch below turns into false like a
                        // timeout.
                        if (!tcpClient.ConnectAsync(ip, port).Wait(Timeout))
                        {
                            throw new TimeoutException("连接超时");
                        }
                        tcpClient.ReceiveTimeout = Timeout;
                        tcpClient.SendTimeout = Timeout;
                    }
                    return true;
                }
                catch (Exception)
                {
                    // Leaves both connection fields null after a failure, so Transact reports not
                    // connected instead of using a half-open link.
                    CloseModbus();
                    return false;
                }
            }
        }

        public void CloseModbus()
        {
            lock (busLock)
            {
                rtuStream = null;
                if (serialPort != null)
                {
                    serialPort.Close();
                    serialPort = null;
                }
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient = null;
                }
            }
        }

        public ushort[] ReadHoldingRegisters(byte slave, ushort start, ushort count)
        {
            byte[] reply = Transact(slave, FunctionCodeDefines.ReadHoldingRegisters, new ushort[] { start, count });
            // The reply PDU is function code, byte count, then the words; for example count 3
            // needs 8 bytes with reply[1] equal to 6.
            if (reply.Length != 2 + count * 2 || reply[1] != count * 2)
            {
                throw new IOException("读寄存器应答长度错误");
            }
            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                // Words are big-endian: bytes 0x01 then 0x2C give 300.
                values[i] = (ushort)((reply[2 + i * 2] << 8) | reply[3 + i * 2]);
            }
            return values;
        }

        public void WriteSingleRegister(byte slave, ushort address, ushort value)
        {
            Transact(slave, FunctionCodeDefines.WriteSingleRegister, new ushort[] { address, value });
        }

        public void WriteMultipleRegisters(byte slave, ushort start, ushort[] values)
        {
            // Words are start, quantity, then the values; Transact inserts the byte count after
            // the quantity.
            ushort[] words = new ushort[values.Length + 2];
            words[0] = start;
            words[1] = (ushort)values.Length;
            values.CopyTo(words, 2);
            Transact(slave, FunctionCodeDefines.WriteMultipleRegisters, words);
        }

        /// <summary>
        /// 发送一帧并返回应答的PDU（功能码开头）；写多个寄存器时在数量后插入字节数
        /// </summary>
        private byte[] Transact(byte slave, byte function, ushort[] words)
        {
            // Function 16 needs one more byte for the byte count. For example start 100 with two
            // values gives function, start, quantity 2, byte count 4, then both values: 10 bytes.
            int extra = function == FunctionCodeDefines.WriteMultipleRegisters ? 1 : 0;
            byte[] pdu = new byte[1 + words.Length * 2 + extra];
            pdu[0] = function;
            for (int i = 0, pos = 1; i < words.Length; i++, pos += 2)
            {
                if (extra == 1 && i == 2)
                {
                    // pos++ steps past the inserted count, and the loop's pos += 2 carries on from
                    // there.
                    pdu[pos++] = (byte)((words.Length - 2) * 2);
                }
                pdu[pos] = (byte)(words[i] >> 8);
                pdu[pos + 1] = (byte)words[i];
            }
            // The lock covers both send and receive, so another thread's request cannot take this
            // request's reply.
            lock (busLock)
            {
                byte[] reply;
                if (rtuStream != null)
                {
                    reply = TransactRtu(slave, pdu);
                }
                else if (tcpClient != null)
                {
                    reply = TransactTcp(slave, pdu);
                }
                else
                {
                    throw new InvalidOperationException("Modbus未连接");
                }
                // An exception reply carries the request's function code with bit 0x80 set,
                // followed by the exception code.
                if (reply[0] == (function | 0x80))
                {
                    throw new IOException(string.Format("Modbus异常应答，功能码{0:X2}，异常码{1:X2}", function, reply[1]));
                }
                if (reply[0] != function)
                {
                    throw new IOException("Modbus应答功能码错误");
                }
                return reply;
            }
        }

        private byte[] TransactRtu(byte slave, byte[] pdu)
        {
            // Slave address, PDU and a 2-byte CRC sent low byte first: three bytes longer than the
            // PDU.
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slave;
            pdu.CopyTo(frame, 1);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            if (serialPort != null)
            {
                // Leftover bytes, such as a late reply to a timed-out request, are thrown away so
                // they are not read as this reply's head.
                serialPort.DiscardInBuffer();
            }
            rtuStream.Write(frame, 0, frame.Length);

            // 地址、功能码与第三个字节决定应答的长度
            byte[] head = ReadExactly(rtuStream, 3);
            // rest counts what follows the 3-byte head, CRC included: an exception reply has only
            // the CRC left (2); a register read has the byte count in head[2] plus the CRC, so 2
            // registers give 4 + 2 = 6; a write echo has 3 more data bytes plus the CRC (5).
            int rest;
            if ((head[1] & 0x80) != 0)
            {
                rest = 2;
            }
            else if (head[1] == FunctionCodeDefines.ReadHoldingRegisters)
            {
                rest = head[2] + 2;
            }
            else
            {
                rest = 5;
            }
            byte[] reply = new byte[3 + rest];
            head.CopyTo(reply, 0);
            ReadExactly(rtuStream, rest).CopyTo(reply, 3);
            // The CRC covers every byte but the last two and must arrive low byte first.
            crc = Crc16(reply, reply.Length - 2);
            if (reply[reply.Length - 2] != (byte)crc || reply[reply.Length - 1] != (byte)(crc >> 8))
            {
                throw new IOException("Modbus RTU CRC错误");
            }
            if (reply[0] != slave)
            {
                throw new IOException("Modbus RTU从站地址错误");
            }
            // Drops the address and the CRC, leaving the PDU from the function code on, as
            // Transact expects.
            byte[] result = new byte[reply.Length - 3];
            Array.Copy(reply, 1, result, 0, result.Length);
            return result;
        }

        private byte[] TransactTcp(byte slave, byte[] pdu)
        {
            transactionId++;
            // The 7-byte MBAP header is transaction id, protocol id (bytes 2 and 3 stay 0), length
            // and unit id.
            byte[] frame = new byte[pdu.Length + 7];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            // Length counts the unit id and the PDU, hence the +1.
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = slave;
            pdu.CopyTo(frame, 7);
            NetworkStream stream = tcpClient.GetStream();
            stream.Write(frame, 0, frame.Length);

            byte[] head = ReadExactly(stream, 7);
            int length = (head[4] << 8) | head[5];
            // The reply must carry the same transaction id, protocol 0 and unit, and a length of
            // at least 2 for the unit id and a function code.
            if (head[0] != frame[0] || head[1] != frame[1] || head[2] != 0 || head[3] != 0 || length < 2 || head[6] != slave)
            {
                throw new IOException("Modbus TCP报文头错误");
            }
            // The unit id was already read as part of the head, so length - 1 bytes of PDU remain.
            return ReadExactly(stream, length - 1);
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until count bytes arrive; 0
        /// means the peer closed, and a timeout throws from Read itself.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("连接已断开");
                }
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Modbus CRC-16 over the first count bytes: starts at 0xFFFF and shifts right with the
        /// reflected polynomial 0xA001.
        /// </summary>
        private static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}

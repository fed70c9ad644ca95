// Stand-in for the fibre laser (a device), which cannot be had here.
// A Modbus slave 0x7F answering function codes 03, 06 and 16 over TCP (127.0.0.1) and over RTU on
// a serial device path (for example one end of a socat pty pair), with its registers in memory.
// It starts as a chosen model: register 27 holds the match code (main type in the top 4 bits,
// power in the middle 8, sub type in the low 4). Once register 34 (boot mode) is set to 1 it also
// acts as the boot loader: it listens on the update port and takes a firmware image in 5A A5
// frames, then its verify pass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LaserDevice
{
    public class LaserDevice
    {
        public const byte SlaveAddress = 0x7F;

        public const ushort MatchCodeRegister = 27;

        public const ushort BootModeRegister = 34;

        public static readonly Dictionary<string, ushort> Models = new Dictionary<string, ushort>
        {
            { "TQ30W", 0x1031 }, { "TQ30X", 0x1034 }, { "TQ50W", 0x1051 },
            { "MOPA200M+", 0x2141 }, { "MOPA500M+", 0x2327 }, { "SD250W", 0x5191 }
        };

        public readonly ushort[] Registers = new ushort[65536];

        public string UpdateAddress = "127.0.0.1";

        public int UpdatePort = 5001;

        /// <summary>
        /// The image taken in the data pass and the one taken in the verify pass of the last update.
        /// </summary>
        public List<byte> Image = new List<byte>();

        public List<byte> VerifyImage = new List<byte>();

        private TcpListener updateListener;

        public LaserDevice(ushort matchCode)
        {
            Registers[MatchCodeRegister] = matchCode;
            // Periods in 50 kHz ticks (current 30 kHz; max 80, min 20, mid 50 kHz; default 30 kHz),
            // so the windows' first reads divide by something.
            Registers[102] = 1666;
            Registers[145] = 625;
            Registers[146] = 2500;
            Registers[160] = 1000;
            Registers[30597] = 1666;
        }

        /// <summary>
        /// Answers one request PDU (function code first) with its reply PDU.
        /// </summary>
        public byte[] Handle(byte[] pdu)
        {
            byte function = pdu[0];
            if (pdu.Length < 5)
            {
                return new byte[] { (byte)(function | 0x80), 0x03 };
            }
            int address = (pdu[1] << 8) | pdu[2];
            int value = (pdu[3] << 8) | pdu[4];
            lock (Registers)
            {
                if (function == 0x03)
                {
                    if (value < 1 || value > 125)
                    {
                        return new byte[] { 0x83, 0x03 };
                    }
                    if (address + value > Registers.Length)
                    {
                        return new byte[] { 0x83, 0x02 };
                    }
                    byte[] reply = new byte[2 + value * 2];
                    reply[0] = 0x03;
                    reply[1] = (byte)(value * 2);
                    for (int i = 0; i < value; i++)
                    {
                        reply[2 + i * 2] = (byte)(Registers[address + i] >> 8);
                        reply[3 + i * 2] = (byte)Registers[address + i];
                    }
                    return reply;
                }
                if (function == 0x06)
                {
                    Write(address, (ushort)value);
                    return pdu;
                }
                if (function == 0x10)
                {
                    if (value < 1 || value > 123 || pdu.Length != 6 + value * 2 || pdu[5] != value * 2)
                    {
                        return new byte[] { 0x90, 0x03 };
                    }
                    if (address + value > Registers.Length)
                    {
                        return new byte[] { 0x90, 0x02 };
                    }
                    for (int i = 0; i < value; i++)
                    {
                        Write(address + i, (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]));
                    }
                    return new byte[] { 0x10, pdu[1], pdu[2], pdu[3], pdu[4] };
                }
                return new byte[] { (byte)(function | 0x80), 0x01 };
            }
        }

        private void Write(int address, ushort value)
        {
            Registers[address] = value;
            // The laser runs at what it is set to: target power, period and width (127, 128, 130)
            // become the current ones (101, 102, 100).
            int current = address == 127 ? 101 : address == 128 ? 102 : address == 130 ? 100 : -1;
            if (current > 0)
            {
                Registers[current] = value;
            }
            if (address == BootModeRegister && value == 1 && updateListener == null)
            {
                updateListener = new TcpListener(IPAddress.Parse(UpdateAddress), UpdatePort);
                updateListener.Start();
                StartThread(() =>
                {
                    while (true)
                    {
                        TcpClient client = updateListener.AcceptTcpClient();
                        StartThread(() => ServeUpdate(client));
                    }
                });
            }
        }

        /// <summary>
        /// Modbus TCP: MBAP header (transaction, protocol 0, length, unit) and the PDU. Requests for
        /// another unit get no answer.
        /// </summary>
        public TcpListener ServeTcp(string address, int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            StartThread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    StartThread(() =>
                    {
                        using (client)
                        {
                            NetworkStream stream = client.GetStream();
                            while (true)
                            {
                                byte[] head = ReadExactly(stream, 7);
                                byte[] pdu = ReadExactly(stream, ((head[4] << 8) | head[5]) - 1);
                                if (head[6] != SlaveAddress)
                                {
                                    continue;
                                }
                                byte[] reply = Handle(pdu);
                                byte[] frame = new byte[7 + reply.Length];
                                Array.Copy(head, frame, 4);
                                frame[4] = (byte)((reply.Length + 1) >> 8);
                                frame[5] = (byte)(reply.Length + 1);
                                frame[6] = SlaveAddress;
                                reply.CopyTo(frame, 7);
                                stream.Write(frame, 0, frame.Length);
                            }
                        }
                    });
                }
            });
            return listener;
        }

        /// <summary>
        /// Modbus RTU: address, PDU, CRC-16 (low byte first). A frame with a bad CRC or for another
        /// slave gets no answer. The device path is read and written as it is (a raw tty, such as
        /// one end of a socat pty pair made with raw,echo=0).
        /// </summary>
        public void ServeRtu(string devicePath)
        {
            FileStream stream = new FileStream(devicePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            FileStream output = new FileStream(devicePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            StartThread(() =>
            {
                while (true)
                {
                    byte[] head = ReadExactly(stream, 2);
                    int rest = head[1] == 0x10 ? 5 : 4;
                    byte[] body = ReadExactly(stream, rest);
                    if (head[1] == 0x10)
                    {
                        byte[] values = ReadExactly(stream, body[4]);
                        Array.Resize(ref body, rest + values.Length);
                        values.CopyTo(body, rest);
                    }
                    byte[] crc = ReadExactly(stream, 2);
                    byte[] frame = new byte[2 + body.Length];
                    head.CopyTo(frame, 0);
                    body.CopyTo(frame, 2);
                    ushort sum = Crc16(frame, frame.Length);
                    if (crc[0] != (byte)sum || crc[1] != (byte)(sum >> 8))
                    {
                        continue;
                    }
                    if (head[0] != SlaveAddress)
                    {
                        continue;
                    }
                    byte[] pdu = new byte[frame.Length - 1];
                    Array.Copy(frame, 1, pdu, 0, pdu.Length);
                    byte[] reply = Handle(pdu);
                    byte[] answer = new byte[reply.Length + 3];
                    answer[0] = SlaveAddress;
                    reply.CopyTo(answer, 1);
                    sum = Crc16(answer, answer.Length - 2);
                    answer[answer.Length - 2] = (byte)sum;
                    answer[answer.Length - 1] = (byte)(sum >> 8);
                    output.Write(answer, 0, answer.Length);
                    output.Flush();
                }
            });
        }

        /// <summary>
        /// Boot loader: 0x01 starts (4-byte length), 0x02 asks for and carries each packet, 0x03 ends
        /// the data and is answered with 0x04 and a result byte, 0x05 asks for and carries the verify
        /// pass, 0x06 ends it and is answered with 0x07 and 0x00 when both passes match, 0x01 when not.
        /// A frame whose start flag, length or checksum is wrong is dropped. Each frame takes 20 ms to
        /// handle, as programming flash does.
        /// </summary>
        private void ServeUpdate(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                int length = 0;
                while (true)
                {
                    byte[] head = ReadExactly(stream, 6);
                    byte[] payload = ReadExactly(stream, (head[4] << 8) | head[5]);
                    byte[] sum = ReadExactly(stream, 2);
                    byte[] check = SumCode(payload);
                    if (head[0] != 0x5A || head[1] != 0xA5 || sum[0] != check[0] || sum[1] != check[1])
                    {
                        continue;
                    }
                    byte main = head[2];
                    // Each packet takes a while to program before the next one is asked for.
                    Thread.Sleep(20);
                    switch (head[3])
                    {
                        case 0x01:
                            length = (payload[0] << 24) | (payload[1] << 16) | (payload[2] << 8) | payload[3];
                            Image.Clear();
                            VerifyImage.Clear();
                            SendFrame(stream, main, 0x02, new byte[0]);
                            break;
                        case 0x02:
                            Image.AddRange(payload);
                            if (Image.Count < length)
                            {
                                SendFrame(stream, main, 0x02, new byte[0]);
                            }
                            break;
                        case 0x03:
                            bool whole = Image.Count == length;
                            SendFrame(stream, main, 0x04, new byte[] { (byte)(whole ? 0x00 : 0x01) });
                            if (whole)
                            {
                                Thread.Sleep(100);
                                SendFrame(stream, main, 0x05, new byte[0]);
                            }
                            break;
                        case 0x05:
                            VerifyImage.AddRange(payload);
                            if (VerifyImage.Count < length)
                            {
                                SendFrame(stream, main, 0x05, new byte[0]);
                            }
                            break;
                        case 0x06:
                            bool same = VerifyImage.SequenceEqual(Image);
                            SendFrame(stream, main, 0x07, new byte[] { (byte)(same ? 0x00 : 0x01) });
                            break;
                    }
                }
            }
        }

        private static void SendFrame(Stream stream, byte main, byte sub, byte[] payload)
        {
            byte[] frame = new byte[8 + payload.Length];
            frame[0] = 0x5A;
            frame[1] = 0xA5;
            frame[2] = main;
            frame[3] = sub;
            frame[4] = (byte)(payload.Length >> 8);
            frame[5] = (byte)payload.Length;
            payload.CopyTo(frame, 6);
            SumCode(payload).CopyTo(frame, 6 + payload.Length);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// The sum of the payload bytes kept modulo 65535 in a signed 16-bit value, big-endian.
        /// </summary>
        private static byte[] SumCode(byte[] payload)
        {
            short sum = 0;
            foreach (byte b in payload)
            {
                sum = (short)((sum + b) % 65535);
            }
            return new byte[] { (byte)(sum >> 8), (byte)sum };
        }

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

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("closed");
                }
                read += n;
            }
            return buffer;
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(() =>
            {
                try
                {
                    start();
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }
    }
}

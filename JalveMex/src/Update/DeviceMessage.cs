/*
 * Builds and parses update frames. A frame holds two start-flag bytes, a main and a sub command, a
 * two-byte payload length with the high byte first, the payload, and a two-byte checksum over the
 * payload alone. GetBytes serializes the fields; the byte-array constructor splits received bytes
 * by position, and MessageCheck validates them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JalveMex.Update
{
    public class DeviceMessage
    {
        /// <summary>
        /// Frame size with an empty payload: 2 + 1 + 1 + 2 + 2 = 8 bytes.
        /// </summary>
        public const int MinLength = 8;
        public static readonly byte[] START_FLAG = new byte[] { 0x5A, 0xA5 };

        public byte[] StartFlag;//2字节
        public byte MainCommand;//1字节
        public byte SubCommand;//1字节
        public byte[] Length;//2字节
        public byte[] Message;//N字节
        public byte[] SumCode;//2字节

        protected byte[] Data;


        public DeviceMessage()
        {

        }

        /// <summary>
        /// The payload size comes from the array length, not from the length field. For fewer than
        /// 8 bytes, only Data is set.
        /// </summary>
        public DeviceMessage(byte[] data)
        {
            Data = data;
            if (data.Length < MinLength)
            {
                return;
            }

            StartFlag = new byte[2];
            Length = new byte[2];
            Message = new byte[data.Length - MinLength];
            SumCode = new byte[2];


            Array.Copy(data, 0, StartFlag, 0, 2);
            MainCommand = data[2];
            SubCommand = data[3];
            Array.Copy(data, 4, Length, 0, 2);
            Array.Copy(data, 6, Message, 0, Message.Length);
            Array.Copy(data, data.Length - 2, SumCode, 0, 2);
        }

        /// <summary>
        /// Sums the bytes into a short. The running total never reaches 65535, so the modulo leaves
        /// it unchanged and the cast wraps it, which gives the sum modulo 65536; a payload of 01 FF
        /// gives 01 00.
        /// </summary>
        public byte[] GetSumCode(byte[] data)
        {
            var tempData = new byte[data.Length];
            Array.Copy(data, 0, tempData, 0, tempData.Length);
            short result = 0;
            for (int i = 0; i < tempData.Length; i++)
            {
                result = (short)((result + tempData[i]) % 65535);
            }

            var bytes = BitConverter.GetBytes(result);
            return new byte[] { bytes[1], bytes[0] };
        }

        /// <summary>
        /// Only the byte-array constructor sets Data. The checks run in order (size, start flag,
        /// length field against the byte count, checksum), and the first failure names the error.
        /// </summary>
        public bool MessageCheck(out string error)
        {
            error = "";
            if (Data.Length < MinLength)
            {
                error = "TooShort";
                return false;
            }

            byte[] sumcode = GetSumCode(Message);

            if (StartFlag[0] != START_FLAG[0] || StartFlag[1] != START_FLAG[1])
            {
                error = "StartFlag";
                return false;
            }

            if (BitConverter.ToInt16(new byte[] { Length[1], Length[0] }, 0) != (Data.Length - 8))
            {
                error = "Length";
                return false;
            }
            if (SumCode[0] != sumcode[0] || SumCode[1] != sumcode[1])
            {
                error = "SumCode";
                return false;
            }
            return true;
        }

        public byte[] GetBytes()
        {
            byte[] lenBytes = BitConverter.GetBytes((short)Message.Length);
            var list = new List<byte>();
            list.AddRange(START_FLAG);
            list.AddRange(new byte[] { MainCommand, SubCommand });
            list.AddRange(new byte[] { lenBytes[1], lenBytes[0] });
            list.AddRange(Message);
            byte[] sumCode = GetSumCode(Message);
            list.AddRange(new byte[] { sumCode[0], sumCode[1] });
            return list.ToArray();
        }
    }
}

/*
 * Static helpers that convert between hex text, strings, bytes, 16-bit register words and ints,
 * format a device's running time and model name, and check or ping an IPv4 address. UshortToBytes
 * and BytesToUshort pack and unpack word arrays with the high byte first, and DateToUshort and
 * UshortsToDate do the same for a yyyyMMdd date. Several converters return null or an empty string
 * for null or empty input instead of throwing. No method keeps state, so they can be called in any
 * order.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using System.Text.RegularExpressions;
using System.Net.NetworkInformation;

namespace JalveMex.Common
{
   public class CommonFunction
    {
        #region 数据类型转换

        /// <summary>
        /// 16进制字符串转字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] StrToToHexBytes(string hexString)
        {
            // Spaces are removed first, then each pair of characters is read as one base-16 byte,
            // so "0A FF" gives {0x0A, 0xFF}; a pair that is not valid hex makes Convert.ToByte
            // throw FormatException.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
        /// <summary>
        /// string转ushort类型
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        public static ushort[] StringToUshort(string inString)
        {
            // An odd-length string gets a '\0' appended so the last character still fills a whole
            // word; an empty string gives an empty array.
            if (inString.Length % 2 == 1) inString += '\0';
            char[] Bytes = inString.ToCharArray();
            byte[] UpBytes = new byte[2];
            ushort[] Regs = new ushort[Bytes.Length / 2]; int Index = 0, RegsIndex = 0;
            while (Index < Bytes.Length)
            {
                // Each char is cast to byte, which keeps only its low 8 bits, and the first char
                // of the pair becomes the low byte on a little-endian machine, so "AB" (0x41,
                // 0x42) gives 0x4241.
                UpBytes[0] = (byte)Bytes[Index]; UpBytes[1] = (byte)Bytes[Index + 1];
                Regs[RegsIndex] = BitConverter.ToUInt16(UpBytes, 0);
                Index += 2; RegsIndex++;
            }
            return Regs;
        }

        /// <summary>
        /// ushort类型转string
        /// </summary>
        /// <param name="data">原数据</param>
        /// <param name="isReverse">是否字节反转</param>
        /// <returns></returns>
        public static string UshortToString(ushort[] data, bool isReverse=false)
        {
            // BitConverter.GetBytes returns the bytes in machine order, so on a little-endian
            // machine 0x4241 becomes "AB", which undoes StringToUshort for single-byte text; with
            // isReverse the pair is swapped and gives "BA".
            if (data == null || data.Length == 0)
                return string.Empty;
            string result=string.Empty;
            for (int i = 0; i < data.Length; i++)
            {
                byte[] tmpBytes = BitConverter.GetBytes(data[i]);
                if (isReverse)
                    Array.Reverse(tmpBytes);
                result += Encoding.Default.GetString(tmpBytes);
            }
            return result;
        }
        /// <summary>
        /// ushort转字节
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] UshortToBytes(ushort[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            // Each word is written as two bytes, high byte first on a little-endian machine, so
            // {0x1234} gives {0x12, 0x34}; null or empty input returns null rather than an empty
            // array.
            byte[] result = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                result[i * 2] = BitConverter.GetBytes(data[i])[1];
                result[i * 2 + 1] = BitConverter.GetBytes(data[i])[0];
            }
            return result;
        }
        /// <summary>
        /// 字节转换ushort
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ushort[] BytesToUshort(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            // The word count rounds up, so three bytes give two words.
            int count = 0;
            if (data.Length % 2 != 0)
                count = data.Length / 2 + 1;
            else
                count = data.Length / 2;
            ushort[] result = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                byte[] tmpBytes = new byte[2];
                // This is the inverse of UshortToBytes: the first byte of each pair is the high
                // byte, so 0x12, 0x34 gives 0x1234. An odd last byte gets a zero low byte.
                tmpBytes[1] = data[i * 2];
                tmpBytes[0] = i * 2 + 1 < data.Length ? data[i * 2 + 1] : (byte)0;
                result[i] = BitConverter.ToUInt16(tmpBytes, 0);
            }
            return result;
        }
        /// <summary>
        /// ushort转换为日期
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string UshortsToDate(ushort[] data)
        {
            // Only an array of exactly two words is accepted: word 0 is the year, and word 1 holds
            // the month in its high byte and the day in its low byte.
            if (data == null || data.Length != 2)
                return string.Empty;
            int year;
            int month;
            int day;
            year = data[0];
            month = BitConverter.GetBytes(data[1])[1];
            day = BitConverter.GetBytes(data[1])[0];
            // The year is printed without padding while month and day get two digits, so a second
            // word of 0x0C05 yields month 12 and day 05 after the year.
            return string.Format("{0}{1:D2}{2:D2}", year, month, day);
        }
        /// <summary>
        /// 时间转换ushort
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static ushort[] DateToUshort(string date)
        {
            // Expects exactly eight digits in yyyyMMdd order; any other length returns null, and
            // non-digit text makes the Parse calls throw FormatException.
            if (date.Length != 8)
                return null;
            ushort[] result = new ushort[2];
            result[0] = ushort.Parse(date.Substring(0, 4));
            byte[] tmpByte = new byte[2];
            // Month goes into the high byte and day into the low byte, the same layout
            // UshortsToDate reads back.
            tmpByte[1] = byte.Parse(date.Substring(4, 2));
            tmpByte[0] = byte.Parse(date.Substring(6, 2));
            result[1] = BitConverter.ToUInt16(tmpByte, 0);
            return result;
        }

        /// <summary>
        /// Bool类型转换ushort
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ushort[] BoolToUshort(bool b)
        {
            // true gives {1} and false gives {0}, a single-word array ready to write as one
            // register.
            return new ushort[] { Convert.ToUInt16(b) };
        }

        /// <summary>
        /// 值反转
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort UshortReverse(ushort value)
        {
            // Swaps the two bytes of the word, so 0x1234 becomes 0x3412.
            return (ushort)(((value & 0x00ff) * 256) + (value >> 8));
        }
        /// <summary>
        /// int转换为bytes
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] intToBytes(int value)
        {
            // Produces big-endian order, most significant byte first: 0x01020304 gives {1, 2, 3,
            // 4}.
            return  new Byte[] { (byte)(value >> 24 & 0xff), (byte)(value >> 16 & 0xff), (byte)(value >> 8 & 0xff), (byte)(value & 0xff) };
        }
        /// <summary>
        /// bytes转换为int
        /// </summary>
        /// <param name="src"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int bytesToInt(byte[] src, int offset)
        {
            // Reads four bytes starting at offset with the lowest byte first, so {1, 2, 3, 4}
            // gives 0x04030201, the opposite byte order from intToBytes; offset + 3 must be inside
            // the array or the indexing throws.
            return src[offset] & 0xff | (src[offset + 1] & 0xff) << 8 | (src[offset + 2] & 0xff) << 16 | (src[offset + 3] & 0xff) << 24;
        }
        #endregion

        /// <summary>
        /// 获取设备累计时间
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string GetDate(int seconds)
        {
            // Splits a total number of seconds into days, hours, minutes and seconds by
            // subtracting each larger unit in turn; 90061 gives 1 day, 1 hour, 1 minute and 1
            // second, formatted as "01:01:01:01", and days above 99 simply print with more digits.
            int day = seconds / 3600 / 24;
            int hour = (seconds - day * 24 * 3600) / 3600;
            int minute = (seconds - day * 24 * 3600 - hour * 3600) / 60;
            int second = (seconds - day * 24 * 3600 - hour * 3600 - minute * 60);
            return string.Format("{0}:{1}:{2}:{3}", day.ToString("D2"), hour.ToString("D2"), minute.ToString("D2"), second.ToString("D2"));
        }
        /// <summary>
        /// 根据设备主类别、瓦数、子类别获取具体设备型号
        /// </summary>
        /// <param name="mainType">机型</param>
        /// <param name="power">瓦数</param>
        /// <param name="subType">子类别</param>
        /// <returns></returns>
        public static string GetDeviceType(byte mainType, ushort power, byte subType)
        {
            // The name is built as a family prefix chosen by mainType, then power times ten, then
            // a suffix picked from power and subType; mainType 1, power 2, subType 1 gives
            // "TQ20W", and mainType 2, power 10, subType 8 gives "MOPA100MINI".
            string type = string.Empty;
            string subName = string.Empty;
            if (mainType == 1)
            {
                type = "TQ";
                if (power == 2)
                {
                    if (subType == 1)
                        subName = "W";
                    else if (subType == 2)
                        subName = "L";
                    else if (subType == 3)
                        subName = "H";
                    else if (subType == 4)
                        subName = "X";
                    else if (subType == 5)
                        subName = "F";
                    else if (subType == 6)
                        subName = "FS";
                }
                else if (power == 3)
                {
                    if (subType == 1)
                        subName = "W";
                    else if (subType == 2)
                        subName = "L";
                    else if (subType == 3)
                        subName = "H";
                    else if (subType == 4)
                        subName = "X";
                }
                else if (power == 5)
                {
                    if (subType == 1)
                        subName = "W";
                    else if (subType == 2)
                        subName = "L";
                    else if (subType == 3)
                        subName = "H";
                    else if (subType == 4)
                        subName = "X";
                }
            }
            else if (mainType == 2)
            {
                type = "MOPA";
                if (power == 20)
                {
                    if (subType == 1)
                        subName = "M+";
                }
                else if (power == 25)
                {
                    if (subType == 1)
                        subName = "M+";
                }
                else if (power == 50)
                {
                    if (subType == 7)
                        subName = "M+";
                }
                else if (power == 2 || power == 3)
                {
                    if (subType == 7)
                        subName = "M+";
                }
                else if (power == 5 || power == 7)
                {
                    if (subType == 7)
                        subName = "M+";
                }
                else if (power == 10 && subType == 8)
                {
                    subName = "MINI";
                }
            }

            else if (mainType == 3)
            {
                type = "QCW";
            }
            else if (mainType == 4)
            {
                type = "紫外";
            }
            else if (mainType == 5)
            {
                type = "半导体";

                // For mainType 5 the suffix depends only on subType and not on power.
                if (subType == 1)
                    subName = "W";
                else if (subType == 2)
                    subName = "L";
                else if (subType == 3)
                    subName = "H";
                else if (subType == 4)
                    subName = "X";
                else if (subType == 5)
                    subName = "F";
            }
            // An unmatched subType leaves the suffix empty, and an unmatched mainType leaves the
            // prefix empty, so only the power digits remain, for example "20".
            type += (power * 10).ToString() + subName;
            return type;
        }

        #region tcp数据处理

        /// <summary>
        /// 检查IP地址格式
        /// </summary>
        /// <param name="strLocalIP"></param>
        /// <returns></returns>
        public static bool IsRightIP(string strLocalIP)
        {
            // Returns true only when the text matches the four-group digit pattern, splits on '.'
            // into exactly four parts, and every part is at most 254; a part of 255 therefore
            // makes the result false.
            bool ret = true;
            //检查IP地址格式
            Regex rx = new Regex("^[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}$");
            if (rx.IsMatch(strLocalIP))
            {
                string[] sArray = strLocalIP.Split('.');
                int iIPA = sArray.Length - 1;
                if (iIPA == 3)
                {
                    for (int i = 0; i < sArray.Length; i++)
                    {
                        if (Convert.ToInt32(sArray[i]) > 254)
                            ret = false;
                    }
                }
                else
                    ret = false;
            }
            else
                ret = false;
            return ret;
        }
        public static bool Ping(string ip)
        {
            try
            {
                Ping ping = new Ping();
                // Sends one echo request with a 1000 ms timeout; only an IPStatus.Success reply
                // gives true, while a timeout, any other status or an exception, such as a host
                // name that cannot be resolved, gives false.
                var result = ping.Send(ip, 1000);
                ping.Dispose();

                if (result.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}

/*
 * Talks over a serial port with SCPI text commands to an instrument queried for its center
 * wavelength, through one lazily created shared instance. Open uses the same port settings and
 * "*idn?" check as the oscilloscope class, with m_bConnect as the connected flag that Write checks
 * before sending. GetCenterWavelength returns the raw reply text, and SetThresholdLevel sends one
 * fixed setting. Write holds the shared timing: it sends, waits 200 ms, then collects whatever
 * reply bytes arrive.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;

namespace DeviceManagerment
{
    public class YOKOGAWA_AQ6370D
    {
        /// <summary>
        /// Set true just before the identity query so Write will send it. Cleared on a failed open,
        /// on Close, or when a reply cannot be read.
        /// </summary>
        public bool m_bConnect;
        private SerialPort serialPort;

        private static YOKOGAWA_AQ6370D _instance;

        public YOKOGAWA_AQ6370D()
        {
            serialPort = new SerialPort();
        }

        public static YOKOGAWA_AQ6370D getInstance()
        {
            if (_instance == null)
            {
                _instance = new YOKOGAWA_AQ6370D();
            }
            return _instance;
        }

        /// <summary>
        /// Returns false unchanged when the port is already open; otherwise true only after a
        /// non-empty identification reply.
        /// </summary>
        public bool Open(string portName, int channel)
        {
            if (serialPort == null)
            {
                serialPort = new SerialPort();
            }
            if (serialPort.IsOpen)
            {
                return false;
            }

            try
            {
                m_bConnect = false;
                serialPort.PortName = portName;
                serialPort.BaudRate = 115200;
                serialPort.Parity = Parity.None;
                serialPort.DataBits = 8;
                serialPort.StopBits = StopBits.One;
                serialPort.Open();
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                m_bConnect = true;

                // A null reply makes ToArray throw here. The catch block then closes the port and
                // returns false.
                string strDevice = Encoding.Default.GetString(Write("*idn?").ToArray());
                // An empty reply means nothing arrived within Write's wait. The port is closed, a
                // modal box reports the failure, and Open returns false.
                if (string.IsNullOrEmpty(strDevice))
                {
                    serialPort.Close();
                    MessageBox.Show("光谱仪打开失败");
                    m_bConnect = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null reply from Write, closes the port and returns
                // false without a message.
                serialPort.Close();
                m_bConnect = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nulls serialPort only when it was open; the next Open creates a new port object.
        /// </summary>
        public void Close()
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    serialPort = null;
                    m_bConnect = false;
                }
            }
        }
        /// <summary>
        ///center wavelength
        /// </summary>
        /// <returns></returns>
        public string GetCenterWavelength()
        {
            // Returns "" when Write gives null, because ToArray throws and the catch clears
            // m_bConnect. Otherwise it returns the raw reply text, terminator included.
            string result = string.Empty;
            {   
                try
                {
                    List<byte> ls = Write(":SENSe:WAVelength:CENTer?");
                    result = Encoding.Default.GetString(ls.ToArray());
                }
                catch (Exception ex)
                {
                    m_bConnect = false;
                }
                return result;
            }
        }

        public void SetThresholdLevel()
        {
            // Always sends the same 3.00 value; there is no parameter to change it.
            string str = ":CALCULATE:PARAMETER:SWPKRMS:TH 3.00";
            try
            {
                Write(str);
            }
            catch (Exception ex)
            {
                m_bConnect = false;
            }
        }
        #region  底层读写

        /// <summary>
        /// Returns null when disconnected or on a port error, and an empty list when nothing
        /// arrived within 200 ms. Replies that start later are missed and then dropped by the next
        /// call's DiscardInBuffer.
        /// </summary>
        private List<byte> Write(string textData)
        {
            if (!m_bConnect)
            {
                return null;
            }

            try
            {
                // Leftover bytes from an earlier exchange are cleared so they are not read as this
                // reply.
                serialPort.DiscardOutBuffer();
                serialPort.DiscardInBuffer();
                serialPort.Write(textData + "\n");//SCPI规范命令最后必须加\n
            }
            catch (Exception ex)
            {
                return null;
            }

            System.Threading.Thread.Sleep(200);
            List<byte> buf = new List<byte>();
            try
            {
                // Keeps reading while bytes remain after each 20 ms pause, so a reply sent in
                // several chunks is joined in order.
                while (serialPort.BytesToRead > 0)
                {
                    byte[] r = new byte[serialPort.BytesToRead];
                    serialPort.Read(r, 0, r.Length);
                    for (int cn = 0; cn < r.Length; cn++)
                    {
                        buf.Add(r[cn]);
                    }
                    System.Threading.Thread.Sleep(20);
                }
                return buf;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion
    }
}

/*
 * Drives an oscilloscope over a serial port with SCPI text commands, through one lazily created
 * shared instance. Open sets the port to 115200 baud, 8 data bits, no parity and one stop bit,
 * then sends "*idn?". It keeps the link only when the identification reply is not empty, and then
 * selects the measurement source channel. Every command passes through the private Write, which
 * returns the raw reply bytes or null. The getters decode those bytes with the system default
 * encoding. m_bOscilloscope is the shared connected flag: Write sends nothing while it is false,
 * and the getters clear it when a reply cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;

namespace DeviceManagerment
{
    public class Oscilloscope_Gwinstek
    {
        /// <summary>
        /// Connected flag checked by Write and by GetPulseWidth. Open sets it true just before the
        /// identity query so that Write will send it.
        /// </summary>
        public bool m_bOscilloscope;
        private SerialPort serialPort;

        private static Oscilloscope_Gwinstek _instance;

        public Oscilloscope_Gwinstek()
        {
            serialPort = new SerialPort();
        }

        public static Oscilloscope_Gwinstek getInstance()
        {
            if (_instance == null)
            {
                _instance = new Oscilloscope_Gwinstek();
            }
            return _instance;
        }

        /// <summary>
        /// Returns false without touching anything when the port is already open. Otherwise it
        /// returns true only after a non-empty identification reply.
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
                m_bOscilloscope = false;
                serialPort.PortName = portName;
                serialPort.BaudRate = 115200;
                serialPort.Parity = Parity.None;
                serialPort.DataBits = 8;
                serialPort.StopBits = StopBits.One;
                serialPort.Open();
                // Both buffers are emptied so that bytes left from before the port opened are not
                // taken as the identity reply.
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                m_bOscilloscope = true;

                // If Write returns null, ToArray throws here and the catch block closes the port
                // and reports the open as failed.
                string strDevice = Encoding.Default.GetString(Write("*idn?").ToArray());
                // An empty string means nothing arrived during Write's wait. The port is closed, a
                // modal message box reports the failure, and Open returns false.
                if (string.IsNullOrEmpty(strDevice))
                {
                    serialPort.Close();
                    MessageBox.Show("示波器打开失败");
                    m_bOscilloscope = false;
                    return false;
                }
                else
                {
                    // The channel is selected before the modal success box, so the instrument is
                    // already set up while the user reads it.
                    SetChannel(channel);
                    MessageBox.Show(strDevice + "连接成功");
                }              
            }
            catch (Exception ex)
            {
                // Any exception, including a null reply, closes the port and returns false without
                // showing a message.
                serialPort.Close();
                m_bOscilloscope = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nulls serialPort only when it was open; the next Open creates a new SerialPort.
        /// </summary>
        public void Close()
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    serialPort = null;
                    m_bOscilloscope = false;
                }
            }
        }

        /// <summary>
        /// Example: ch 2 sends ":MEASure:SOURce1 CH2".
        /// </summary>
        public void SetChannel(int ch = 1)
        {
            string str = string.Format(":MEASure:SOURce1 CH{0}", ch);
            try
            {
                Write(str);
            }
            catch (Exception ex)
            {
                m_bOscilloscope = false;
            }
        }

        /// <summary>
        /// Returns the raw reply text, terminator included, and returns "" when disconnected. A
        /// null reply throws in ToArray, which clears the flag and also returns "".
        /// </summary>
        public string GetPulseWidth()
        {
            string result = string.Empty;
            if (!m_bOscilloscope)
            {
                return "";
            }

            try
            {
                List<byte> ls = Write(":MEASure:PWIDth?");
                result = Encoding.Default.GetString(ls.ToArray());
            }
            catch (Exception ex)
            {
                m_bOscilloscope = false;
            }
            return result;

        }
        /// <summary>
        /// Does not check the flag first, but Write returns null when disconnected, so the catch
        /// path still returns "". The extra braces do not change behavior.
        /// </summary>
        public string GetFrequency()
        {
            string result = string.Empty;
            {
                try
                {
                    List<byte> ls = Write(":MEASure:FREQuency?");
                    result = Encoding.Default.GetString(ls.ToArray());
                }
                catch (Exception ex)
                {
                    m_bOscilloscope = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Uses the same pattern as GetFrequency: raw reply text, or "" with the flag cleared when
        /// Write returns null.
        /// </summary>
        public string GetPluseRiseTime()
        {
            string result = string.Empty;
            try
            {
                List<byte> ls = Write(":MEASure:RISe?");
                result = Encoding.Default.GetString(ls.ToArray());
            }
            catch (Exception ex)
            {
                m_bOscilloscope = false;
            }
            return result;
        }

        /// <summary>
        /// The setters below ignore Write's reply; while disconnected, Write returns null and
        /// nothing is sent.
        /// </summary>
        public void SetAuto()
        {
            Write(":AUTOSet");
        }

        public void SaveImage()
        {
            // The reply is read by Write and then thrown away.
            Write(":DISP:OUTP?");
        }

        public void SetHorizontalScale(int time)
        {
            // Divides the argument by 1e9 before sending. Example: 500 becomes 5E-07, giving
            // ":TIMebase:SCALe 5E-07". ToString follows the current culture.
            Write(":TIMebase:SCALe " + ((double)time / 1000000000).ToString());
        }

        public void SetVerticalScale(int channel, double volt)
        {
            // Example: channel 1 and volt 0.5 send ":CHANnel1:SCAle 0.5".
            Write(string.Format(":CHANnel{0}:SCAle {1}", channel, volt));
        }

        public void SetTriggerLevel(double value)
        {
            Write(string.Format(":TRIGger:LEVel {0}", value));
        }

        public void SetTriggerLevel_50()
        {
            // Sends the fixed SETTO50 argument instead of a numeric level.
            Write(":TRIGger:LEVel SETTO50");
        }

        #region  底层读写

        /// <summary>
        /// Sends the text with a trailing "\n", waits 200 ms, then drains the input buffer. Returns
        /// null when disconnected or on a port error, and an empty list when nothing arrived. A
        /// reply that starts after the wait is missed and then discarded by the next call.
        /// </summary>
        private List<byte> Write(string textData)
        {
            if (!m_bOscilloscope)
            {
                return null;
            }

            try
            {
                // Stale bytes from an earlier command are dropped so they cannot be read as this
                // command's reply.
                serialPort.DiscardOutBuffer();
                serialPort.DiscardInBuffer();
                serialPort.Write(textData + "\n");
            }
            catch (Exception ex)
            {
                return null;
            }

            System.Threading.Thread.Sleep(200);
            List<byte> buf = new List<byte>();
            try
            {
                // The 20 ms pause after each chunk lets the rest of the reply arrive; the loop
                // ends at the first check that finds the buffer empty.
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

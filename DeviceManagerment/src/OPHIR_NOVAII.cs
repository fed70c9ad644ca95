/*
 * Keeps one shared connection to a USB power meter through the OphirLMMeasurementLib COM object.
 * ScanDevice creates that object if needed and fills SerialNumberList from a USB scan. OpenDevice
 * then opens the entry at SerialNumberSelectIndex, stores the returned handle, and loads the mode,
 * wavelength and range lists for binding. ReadPower and ReadBeamSize send text commands on that
 * handle, parse the reply, and clear IsPowerConnected on any failure. CloseDevice closes the
 * handle and drops the COM object, so ScanDevice must run again before the next OpenDevice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DeviceManagerment
{
    public class OPHIR_NOVAII
    {
        /// <summary>
        /// Created on the first getInstance call. The constructor is public, so separate instances
        /// can still be made that do not share this state.
        /// </summary>
        private static OPHIR_NOVAII _instance;

        /// <summary>
        /// Null until the first ScanDevice, and set back to null by CloseDevice; OpenDevice and the
        /// read methods dereference it without creating it.
        /// </summary>
        private OphirLMMeasurementLib.CoLMMeasurement lm_Co1;

        private List<String> serialNumberList = new List<String>();

        private bool _isPowerConnected;

        /// <summary>
        /// Handle returned by OpenUSBDevice and passed to every later device call; 0 while no
        /// device is open.
        /// </summary>
        private int powerMeter_Handel = 0;

        /// <summary>
        /// Used directly as the SerialNumberList index in OpenDevice, so it must lie between 0 and
        /// Count-1 there or the indexer throws.
        /// </summary>
        private int serialNumberSelectIndex;

        private String powerMeter_DriverVersion = "";

        private String powerMeter_DeviceInfo = "";

        private String _powerMsg = string.Empty;

        public OPHIR_NOVAII()
        {
        }

        /// <summary>
        /// Lazy singleton accessor: the first call creates the instance and later calls return the
        /// same object.
        /// </summary>
        public static OPHIR_NOVAII getInstance()
        {
            if (_instance == null)
            {
                _instance = new OPHIR_NOVAII();
            }
            return _instance;
        }

        /// <summary>
        /// 被测试中功率计的状态
        /// </summary>
        public bool IsPowerConnected
        {
            get { return _isPowerConnected; }
            set { _isPowerConnected = value; }
        }

        //扫描到的功率计ID号，一般只有1个
        public List<String> SerialNumberList
        {
            get { return serialNumberList; }
            set { serialNumberList = value; }
        }

        public int PowerMeter_Handel
        {
            get { return powerMeter_Handel; }
            set { powerMeter_Handel = value; }
        }

        public int SerialNumberSelectIndex
        {
            get { return serialNumberSelectIndex; }
            set { serialNumberSelectIndex = value; }
        }

        public String PowerMeter_DriverVersion
        {
            get { return powerMeter_DriverVersion; }
            set { powerMeter_DriverVersion = value; }
        }

        public String PowerMeter_DeviceInfo
        {
            get { return powerMeter_DeviceInfo; }
            set { powerMeter_DeviceInfo = value; }
        }

        public string PowerMessage
        {
            get { return _powerMsg; }
            set { _powerMsg = value; }
        }
        /// <summary>
        /// 扫描功率计
        /// </summary>
        /// <returns></returns>
        public bool ScanDevice()
        {
            try
            {
                if (lm_Co1 == null)
                {
                    lm_Co1 = new OphirLMMeasurementLib.CoLMMeasurement();
                }
                // Cleared before scanning, so a scan that finds nothing or throws after this point
                // leaves the list empty and OpenDevice returns early.
                SerialNumberList.Clear();
                Object serialNumbers;
                lm_Co1.ScanUSB(out serialNumbers);
                // ScanUSB hands back an untyped object; a null result casts to null and is handled
                // below, while any other type throws InvalidCastException and the catch reports
                // false.
                String[] serialNumberArray = (String[])serialNumbers;
                if (serialNumberArray != null && serialNumberArray.Length != 0)
                {
                    for (int i = 0; i < serialNumberArray.Length; i++)
                    {
                        SerialNumberList.Add(serialNumberArray[i]);
                    }
                }
                // True only when at least one serial number was collected.
                if (SerialNumberList.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any failure, whether creating the COM object, scanning or casting, is reported
                // the same way as finding no device.
                return false;
            }
        }

        /// <summary>
        /// Clears the connected flag first, even when no COM object exists. SerialNumberList and
        /// the selection indices are kept.
        /// </summary>
        public void CloseDevice()
        {
            IsPowerConnected = false;
            if (lm_Co1 != null)
            {
                lm_Co1.Close(PowerMeter_Handel);
                PowerMeter_Handel = 0;
                lm_Co1 = null;
            }
        }

        /// <summary>
        /// Has no try/catch, so exceptions from the COM calls reach the caller. It returns silently
        /// when there is nothing to open.
        /// </summary>
        public void OpenDevice()
        {
            if (SerialNumberList.Count == 0)
            {
                return;
            }
            // Example: with serials ["A", "B"] and SerialNumberSelectIndex 1, device "B" is
            // opened.
            String serialNumber = SerialNumberList[SerialNumberSelectIndex];  //获取选择的ID
            if (serialNumber == "")
            {
                return;
            }
            int handel;
            lm_Co1.OpenUSBDevice(serialNumber, out handel);    //根据ID打开
            PowerMeter_Handel = handel;    //设备号赋值
            string driverVersion;
            lm_Co1.GetDriverVersion(out driverVersion);
            PowerMeter_DriverVersion = driverVersion;
            // Set as soon as the device is open and the driver version is read, before the info
            // and list queries, so a throw in those queries still leaves the flag true.
            IsPowerConnected = true;

            string instName, prodName, sensorInfo;
            lm_Co1.GetDeviceInfo(PowerMeter_Handel, out instName, out prodName, out sensorInfo);
            // Example: instName "N", serial "123", prodName "P" give "N (123) P".
            PowerMeter_DeviceInfo = instName + " (" + serialNumber + ") " + prodName;

            int modeType;
            Object pArray;
            lm_Co1.GetMeasurementMode(PowerMeter_Handel, 0, out modeType, out pArray);
            // Each collection is cleared and refilled in the order the device returned, so views
            // bound to the ObservableCollection see the new entries.
            SensorMode.Clear();
            String[] modeArray = (String[])pArray;
            for (int i = 0; i < modeArray.Length; i++)
            {
                SensorMode.Add(modeArray[i]);
            }
            SensorModeSelectIndex = 0;

            Object pWave;
            lm_Co1.GetWavelengths(PowerMeter_Handel, 0, out modeType, out pWave);
            SensorWavelength.Clear();
            String[] waveArray = (String[])pWave;
            for (int i = 0; i < waveArray.Length; i++)
            {
                SensorWavelength.Add(waveArray[i]);
            }
            SensorWavelengthSelectIndex = 0;

            Object pRange;
            lm_Co1.GetRanges(PowerMeter_Handel, 0, out modeType, out pRange);
            SensorRange.Clear();
            String[] rangeArray = (String[])pRange;
            for (int i = 0; i < rangeArray.Length; i++)
            {
                SensorRange.Add(rangeArray[i]);
            }
            // Range selection starts at the second entry (index 1), while mode and wavelength
            // start at index 0.
            SensorRangeSelectIndex = 1;
        }
        /// <summary>
        /// ObservableCollection raises change events on Clear and Add, which bound lists rely on;
        /// assigning a new collection through the setter raises none.
        /// </summary>
        private ObservableCollection<string> sensorMode = new ObservableCollection<string>();

        public ObservableCollection<string> SensorMode
        {
            get { return sensorMode; }
            set { sensorMode = value; }
        }
        private int sensorModeSelectIndex;

        public int SensorModeSelectIndex
        {
            get { return sensorModeSelectIndex; }
            set { sensorModeSelectIndex = value; }
        }

        private ObservableCollection<string> sensorWavelength = new ObservableCollection<string>();

        public ObservableCollection<string> SensorWavelength
        {
            get { return sensorWavelength; }
            set { sensorWavelength = value; }
        }
        private int sensorWavelengthSelectIndex;

        public int SensorWavelengthSelectIndex
        {
            get { return sensorWavelengthSelectIndex; }
            set { sensorWavelengthSelectIndex = value; }
        }

        private ObservableCollection<string> sensorRange = new ObservableCollection<string>();

        public ObservableCollection<string> SensorRange
        {
            get { return sensorRange; }
            set { sensorRange = value; }
        }

        private int sensorRangeSelectIndex;

        public int SensorRangeSelectIndex
        {
            get { return sensorRangeSelectIndex; }
            set { sensorRangeSelectIndex = value; }
        }

        /// <summary>
        /// Holds the last value ReadPower parsed successfully; a failed read leaves it unchanged.
        /// </summary>
        private double curPower;

        public double CurPower
        {
            get { return curPower; }
            set { curPower = value; }
        }

        /// <summary>
        /// Sends "SP", reads the reply, removes every '*' and newline, and parses the rest with
        /// current-culture Double.Parse. Example: "*2.5\n" becomes "2.5" and then 2.5.
        /// </summary>
        public double ReadPower()
        {
            try
            {
                lm_Co1.Write(PowerMeter_Handel, "SP"); //SP返回mw,SW返回瓦， * 029089110703 000265.7600 1

                string str = string.Empty;
                lm_Co1.Read(PowerMeter_Handel, out str);
                string strPower = str.Replace("*", "").Replace("\n", "");
                CurPower = Double.Parse(strPower);
                return CurPower;
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, marks the meter disconnected and returns
                // 0, so callers cannot tell 0 apart from a failed read.
                IsPowerConnected = false;
                return 0;
            }
        }

        /// <summary>
        /// Sends "BT", removes '*' and newlines, and parses the text between the first and second
        /// 'S'. Example: "xS1.5\n" gives 1.5.
        /// </summary>
        public double ReadBeamSize()
        {
            try
            {
                lm_Co1.Write(PowerMeter_Handel, "BT");
                string str = string.Empty;
                lm_Co1.Read(PowerMeter_Handel, out str);
                String strValue = str.Replace("*", "").Replace("\n", "").Split('S')[1];
                return Double.Parse(strValue);
            }
            catch (Exception ex)
            {
                // A reply without any 'S' makes index 1 throw and ends here, returning 0 with the
                // meter marked disconnected.
                IsPowerConnected = false;
                return 0;
            }
        }
    }
}

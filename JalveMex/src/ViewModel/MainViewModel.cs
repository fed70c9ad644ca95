/*
 * Holds the connection settings for the laser controller and opens the Modbus link. The
 * constructor picks the UI language from the current culture and publishes it through
 * CommonViewModel. It then loads the serial port names, the last used IP from ip.ini and the
 * access mode from Licence.key. ConnectCmd sets the port or IP according to ModbusType, asks
 * ModbusFactory to create the connection, then reads a match-code register to learn the device
 * family. It sends a Messenger token naming that family, and a successful TCP connection stores
 * its IP for the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Xml;

using JalveMex.Langs.Localization;
using GalaSoft.MvvmLight.Command;
using System.IO.Ports;
using JalveMex.Modbus;
using System.IO;
using System.Net.NetworkInformation;
using JalveMex.Common;
using System.Windows;
using JalveMex.Helper;
using JalveMex.View;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Model;

namespace JalveMex.ViewModel
{
    public class MainViewModel : ViewModelBase
	{
        public bool isUpdateMode;
        public string Version = "1.1.19";
        /// <summary>
        /// Slave address used for the match-code read in ReadMatchCode.
        /// </summary>
        public byte SlaveAddress = 0x7f;
        UILanguageDefn _languageMapping;
        #region 连接参数设置

        /// <summary>
        /// Default used until Init finds ip.ini or the user enters another address.
        /// </summary>
        private string _ip = "192.168.10.10";
        List<string> serialPortNameList = new List<string>();
        /// <summary>
        /// 0 means RTU over a serial port and any other value means TCP; see the ModbusType setter.
        /// </summary>
        int modbusType = 0;
        int serialPortSelectIndex = 0;

        public byte DeviceType
        {
            get;
            set;
        }

        public string ComName
        {
            get;
            set;
        }

        public UILanguageDefn CurrentLanguage
        {
            get { return _languageMapping; }
        }

        /// <summary>
        /// Returns silently on an empty name or a missing file, leaving the current mapping as it
        /// was, which is null until one load succeeds.
        /// </summary>
        public void UpdateLanguageData(string langName)
        {
            string name = langName;
            if (string.IsNullOrEmpty(name))
                return;
            
            // Example: "EN_US" resolves to Langs\Xml\Langen_us.xml under the application base
            // directory.
            string filePath = string.Format(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Langs\Xml") + @"\Lang{0}.xml", name.ToLower());
            if (!File.Exists(filePath))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            _languageMapping = new UILanguageDefn();
            _languageMapping.LoadLanguageData(doc.DocumentElement);
        }

        public string IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                this.RaisePropertyChanged("IP");
            }
        }

        public eModbusType eModbusType
        {
            get;
            set;
        }

        public int ModbusType
        {
            get
            {
                return modbusType;
            }
            set
            {
                // Setting this also derives eModbusType so the two stay in step: 0 gives RTU and
                // every other value gives TCP.
                modbusType = value;
                if (modbusType == 0)
                {
                    eModbusType = eModbusType.RTU;
                }
                else
                {
                    eModbusType = eModbusType.TCP;
                }
                RaisePropertyChanged("ModbusType");
            }
        }

        public int SerialPortSelectIndex
        {
            get { return serialPortSelectIndex; }
            set
            {
                serialPortSelectIndex = value;
                RaisePropertyChanged("SerialPortSelectIndex");
            }
        }

        public List<string> SerialPortNameList
        {
            get { return serialPortNameList; }
            set
            {
                serialPortNameList = value;
                RaisePropertyChanged("SerialPortNameList");
            }
        }

        public bool bFactoryMode
        {
            get;
            set;
        }

        public bool bDebugMode
        {
            get;
            set;
        }

        public bool bLightDebugMode
        {
            get;
            set;
        }

        //是否是管理员模式
        public bool bAdministratorMode
        {
            get;
            set;
        }

        public string UserMode = "普通模式";
        public MainViewModel()
        {
            //初始化可用的语言
            string name = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower();
            // Only Chinese (China) and US English are offered; every other culture falls back to
            // en-us.
            if (name != "zh-cn" && name != "en-us")
            {
                name = "en-us";
            }
            // Turns "zh-cn" into "zh_cn" to match the language file naming used by
            // UpdateLanguageData.
            name = name.Replace('-', '_');
            UpdateLanguageData(name);
            // Published before Init because ReadAuthorizeFile reads its mode labels through
            // CommonViewModel.Current.LanguageDefn.
            CommonViewModel.Current.LanguageDefn = CurrentLanguage;
            Init();
        }

        /// <summary>
        /// The port list is assigned to the field directly, so no change notification is raised for
        /// it, while the IP goes through its setter.
        /// </summary>
        private void Init()
        {
            //初始化串口号
            serialPortNameList = SerialPort.GetPortNames().ToList();
            // The IP saved by the last successful TCP connect, if any, replaces the default; the
            // file holds only the address text.
            string path = Environment.CurrentDirectory + "\\ip.ini";
            //加载IP地址
            if (File.Exists(path))
            {
                IP = File.ReadAllText(path);
            }

            ReadAuthorizeFile();
        }

        public string MatchCode
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves all mode flags false and UserMode at its default unless the file exists, its Code
        /// equals the MD5 of its Mac, and that Mac belongs to one of this machine's adapters. Any
        /// exception, for instance from decrypting or parsing the file, is caught and ends the
        /// check quietly.
        /// </summary>
        public void ReadAuthorizeFile()
        {
            try
            {
                string path = Environment.CurrentDirectory + "\\Licence.key";
                if (File.Exists(path))
                {
                    string fileText = FileEncrypt.Decrypt(path, 0);
                    // The decrypted text is XML deserialized into AuthorizeInfo, whose Mac, Code
                    // and Mode fields drive the checks below.
                    AuthorizeInfo authorInfo = XMLHelper.DecodeXML<AuthorizeInfo>(fileText);

                    //校验
                    if (authorInfo.Code == MD5Encrypt.GenerateMD5(authorInfo.Mac))
                    {
                        // The check compares against the list from
                        // GetMacAddressByNetworkInformation, so Mac must be in the same form as
                        // PhysicalAddress.ToString(): hex digits with no separators.
                        if (GetMacAddressByNetworkInformation().Exists(res => { return res == authorInfo.Mac; }))
                        {
                            //校验成功
                            int mode = authorInfo.Mode;
                            if (mode > 2)
                            {
                                LogHelper.Info(this.GetType(), "授权模式错误");
                            }
                            // Mode table: 0 factory, 1 debug, 2 all four flags (administrator), 3
                            // debug plus light debug; other values take the normal-mode label.
                            switch (mode)
                            {
                                case 0:
                                    bFactoryMode = true;
                                    bDebugMode = false;
                                    bLightDebugMode = false;
                                    bAdministratorMode = false;
                                    UserMode = CommonViewModel.Current.LanguageDefn.GetTextValue("Text_FactoryMode");
                                    break;
                                case 1:
                                    bFactoryMode = false;
                                    bDebugMode = true;
                                    bLightDebugMode = false;
                                    bAdministratorMode = false;
                                    UserMode = CommonViewModel.Current.LanguageDefn.GetTextValue("Text_DebugMode");
                                    break;
                                case 2:
                                    bFactoryMode = true;
                                    bDebugMode = true;
                                    bLightDebugMode = true;
                                    bAdministratorMode = true;
                                    UserMode = CommonViewModel.Current.LanguageDefn.GetTextValue("Text_AdminMode");
                                    break;
                                case 3:
                                    bFactoryMode = false;
                                    bDebugMode = true;
                                    bLightDebugMode = true;
                                    bAdministratorMode = false;
                                    UserMode = CommonViewModel.Current.LanguageDefn.GetTextValue("Text_LightDebugMode");
                                    break;
                                default:
                                    bFactoryMode = false;
                                    bDebugMode = false;
                                    bLightDebugMode = false;
                                    UserMode = CommonViewModel.Current.LanguageDefn.GetTextValue("Text_NormalMode");
                                    break;
                            }
                        }
                        else
                        {
                            LogHelper.Info(this.GetType(), "mac地址不匹配");
                        }
                    }
                    else
                    {
                        LogHelper.Info(this.GetType(), "mac地址校验失败");
                    }
                }
                else
                {
                    LogHelper.Info(this.GetType(), "licence文件不存在");
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adapters whose physical address is empty are skipped; if enumeration throws, the
        /// addresses gathered so far are returned, possibly none.
        /// </summary>
        public List<string> GetMacAddressByNetworkInformation()
        {
            List<string> macAddress = new List<string>();

            try
            {
                NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in nis)
                {
                    if (!ni.GetPhysicalAddress().ToString().Equals(""))
                    {
                        macAddress.Add(ni.GetPhysicalAddress().ToString());
                    }
                }
            }
            catch
            {
            }

            return macAddress;
        }

        /// <summary>
        /// Returns true only when a link is created and ReadMatchCode recognises the device; on
        /// either failure it shows the connect error and clears isConnected.
        /// </summary>
        public bool ConnectCmd()
        {
            if (ModbusType == 0)
            {
                // Reassigning runs the setter again so eModbusType matches the chosen mode before
                // CreateModbus is called.
                ModbusType = 0;
                // With no port chosen the name stays empty and the connect fails with its message.
                ComName = serialPortSelectIndex >= 0 && serialPortSelectIndex < serialPortNameList.Count ? serialPortNameList[serialPortSelectIndex] : null;
            }
            else
            {
                ModbusType = 1;
                // Self-assignment raises the IP change notification for the current address.
                IP = _ip;
            }
            if (!ModbusFactory.GetInstance().CreateModbus())
            {
                MessageBox.Show(CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt_ConnectError"), CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"), MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                ModbusFactory.GetInstance().isConnected = false;
                return false;
            }
            // The match-code read doubles as the check that a supported device answers, so a link
            // that opens but reports an unknown type still fails.
            if (!ReadMatchCode())
            {
                MessageBox.Show(CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt_ConnectError"), CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"), MessageBoxButton.OK,
MessageBoxImage.Asterisk);
                ModbusFactory.GetInstance().isConnected = false;
                return false;
            }
            
            // Only TCP addresses are saved, for Init to reload at the next start.
            if (this.eModbusType == eModbusType.TCP)
            {
                SaveIPToFile();
            }
            return true;
        }

        private void SaveIPToFile()
        {
            string path = Environment.CurrentDirectory + "\\ip.ini";
            File.WriteAllText(path, IP);
        }

        /// <summary>
        /// Sets isConnected and sends the family's Messenger token only for device types 1, 2 and
        /// 5. Any other type, or any exception such as a failed register read, returns false
        /// without sending.
        /// </summary>
        private bool ReadMatchCode()
        {
            // Register 27 packs three fields: bits 12-15 the major type, bits 4-11 the minor type
            // and bits 0-3 the voltage type. Example: 0x2325 gives DeviceType 2, smallType 0x32 =
            // 50 and voltage type 5, which takes the MOPA 500M branch.
            try
            {
                //读匹配码信息
                ushort value = ModbusFactory.GetInstance().ReadHoldingRegisters(this.SlaveAddress, 27, 1)[0];
                //设备大类
                DeviceType = (byte)((value & ~0x0FFF) >> 12);
                //设备小类
                ushort smallType = (ushort)((value & ~0xF00F) >> 4);
                //设备电压类型
                byte DeviceVoltageType = (byte)(value & ~0xFFF0);
                // MatchCode is stored for every readable value, even when the type below is not
                // accepted.
                MatchCode = CommonFunction.GetDeviceType(DeviceType, smallType, DeviceVoltageType);
                if (DeviceType == 1)
                {
                    //调Q
                    ModbusFactory.GetInstance().isConnected = true;
                    Messenger.Default.Send(MessageToken.TalneRa);
                    return true;
                }
                else if (DeviceType == 2)
                {
                    //MOPA
                    ModbusFactory.GetInstance().isConnected = true;
                    // Minor type 50 gets its own token, separate from the other MOPA minor types.
                    if (smallType == 50)
                    //500M需要特殊处理
                    {
                        Messenger.Default.Send(MessageToken.MopaLaser500M);
                    }
                    else
                    {
                        Messenger.Default.Send(MessageToken.MopaLaser);
                    }
                    return true;
                }
                else if (DeviceType == 5)
                {
                    //半导体
                    ModbusFactory.GetInstance().isConnected = true;
                    Messenger.Default.Send(MessageToken.Semiconductor);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }
        #endregion

	}
}

/*
 * Drives a laser controller over Modbus from a WPF view model. It reads device identity,
 * configuration and live status registers into bindable properties, and it writes user edits back.
 * InitValue starts two background threads that share the queueCommand queue. One thread reads the
 * static data once and then enqueues status reads every 500 ms while connected. The other dequeues
 * and runs one command at a time, and batched writes, the closing write and the boot-mode write
 * also go through it, while FunctionCommand, ClearWarning and the public Write methods talk to the
 * device directly on the calling thread.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using JalveMex.Common;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Modbus;

namespace JalveMex.ViewModel
{
    /// <summary>
    /// Frequencies are stored on the device as periods: register = 50000 / frequency, so 20 becomes
    /// 2500 and 2500 reads back as 20. Currents are scaled by 100, and ADC coefficients and warning
    /// currents by 1000, before being written as 16-bit registers; reads divide them back.
    /// Convert.ToUInt16 throws OverflowException for any scaled value below 0 or above 65535.
    /// </summary>
    public class TQViewModel : ViewModelBase
    {
        #region private constant

        /// <summary>
        /// Starting value only; the constructor replaces it with CoolMainContent.SlaveAddress, and
        /// every Modbus call in the class addresses this unit.
        /// </summary>
        private byte SlaveAddress = 0x7f;
        private double resistanceCoefficient = 0.1;

        #endregion

        #region private field
        /// <summary>
        /// Runs ReadDataThread; InitValue aborts and replaces it, and CloseThread (also used by
        /// UpdateMode) aborts it.
        /// </summary>
        private Thread readStatusThread;
        /// <summary>
        /// Runs ExecuteQueueThread. Apart from InitValue, nothing here aborts it; it ends itself
        /// after a CloseConneced command or the first command that throws.
        /// </summary>
        private Thread queueThread;
        /// <summary>
        /// Pending commands shared by the polling thread, the queue thread and the UI commands; the
        /// queue is also the lock object, and every Enqueue, Dequeue and Clear happens while
        /// holding it.
        /// </summary>
        Queue<eQueueCommond> queueCommand = new Queue<eQueueCommond>();
        private int _selectedIndex = 0;
        private bool _bFactoryMode = false;
        private bool _bDebugMode = false;
        private string _userMode = string.Empty;
        private string _connectType = string.Empty;
        private ushort _curPower = 0;
        private ushort _curFrequency = 0;
        private ushort _curPulseWidth = 0;
        private bool _bCPLDConfigOk = false;
        private bool _bPU1EnableState = false;
        private bool _bPU2EnableState = false;
        private bool _bPDEnableState = false;
        private bool _bLaserEnableState = false;
        private bool _bStopFastState = false;
        private bool _bP18State = false;
        private bool _bP19State = false;
        private bool _bOpenLaserState = false;
        private bool _bRedLightState = false;
        private bool _b24VOverState = false;
        private bool _b24VDownState = false;
        private bool _bTempWarnState = false;
        private bool _bLaserLeakState = false;
        private bool _bPD1State = false;
        private bool _bPD2State = false;
        private bool _bPD3State = false;
        private bool _bPD4State = false;
        private bool _bLD1OverState = false;
        private bool _bLD2OverState = false;
        private bool _bLD3OverState = false;
        private bool _bLD4OverState = false;
        private bool _bFirstBengCurrentError = false;
        private ushort _ld1Current = 0;
        private ushort _ld2Current = 0;
        private ushort _ld3Current = 0;
        private ushort _ld4Current = 0;
        private ushort _temperatureValue = 0;
        private bool _bOtherError = false;
        private string _errorCode = string.Empty;
        private ushort _power = 0;
        /// <summary>
        /// Placeholder until ReadDataThread copies CurFrequency into Frequency after the startup
        /// reads.
        /// </summary>
        private ushort _frequency = 20;
        private ushort _pulseWidth = 0;
        private bool _bGUICtrlAll = false;
        private bool _bGUICtrlPower = false;
        private bool _bGUICtrlFrequency = false;
        private bool _bGUICtrlOpenLaser = false;
        private bool _bP18Enable = false;
        private bool _bP19Enable = false;
        private bool _bPdEnable = false;
        private bool _bRedLightEnable = false;
        private bool _bStopFast = false;
        private bool _noLinearEnable = false;
        private string _matchCode = string.Empty;
        private byte _deviceType = 0;
        private byte _deviceSubType = 0;
        private ushort _devicePower = 0;
        private string _sn = string.Empty;
        private string _productionDate = string.Empty;
        private string _cpldVer = string.Empty;
        private string _mcuVer = string.Empty;
        private string _hwVersion = string.Empty;
        private string _lightHWVersion = string.Empty;
        private string _IPAdrress = string.Empty;
        /// <summary>
        /// If WriteDefaultFrequency runs with this default unchanged, it writes a period of 50000 /
        /// 20 = 2500.
        /// </summary>
        private ushort _dfrequency = 20;
        private ushort _dPower = 0;
        private uint _defaultFrequency = 0;
        private ushort _defaultPower = 0;
        /// <summary>
        /// Clamp bounds applied by ReadMaxMinFrequency to the frequencies read back from the
        /// device; writes of MinFrequency and MaxFrequency are not clamped.
        /// </summary>
        private ushort _defultMinFrequency = 10;
        private ushort _defultMaxFrequency = 230;
        /// <summary>
        /// Placeholders until ReadMaxMinFrequency runs; each keeps its value when its period
        /// register reads 0.
        /// </summary>
        private ushort _minFrequency = 20;
        private ushort _maxFrequency = 60;
        private ushort _midFrequency = 60;
        private double _lowFryCurrent = 0;
        private double _highFryCurrent = 0;
        /// <summary>
        /// Replaced by ReadLD1DivFreq when the register is nonzero; with this default,
        /// WriteLD1DivFreq writes 50000 / 35 = 1428.
        /// </summary>
        private ushort _ld1_div_freq = 35;
        private double _ld1HighFryCurrentOffset = 0;
        private ushort _warnTemperature = 55;
        private bool _pd1Valid = false;
        private bool _pd2Valid = false;
        private bool _pd3Valid = false;
        private bool _pd4Valid = false;
        private bool _ld1Valid = false;
        private bool _ld2Valid = false;
        private bool _ld3Valid = false;
        private bool _ld4Valid = false;
        private double _ADCcoefficient1 = 1.0D;
        private double _ADCcoefficient2 = 1.0D;
        private double _warnCurrent1 = 20d;
        private double _warnCurrent2 = 1d;
        /// <summary>
        /// The LD1 and LD2 power and current limits below are defaults until
        /// ReadLdCurrentParameters overwrites all twelve values in its first successful read.
        /// </summary>
        private double _ld1_PowerOnCurrent = 0;
        private double _ld1_PerCurrent = 0;
        private ushort _ld1_MinPower = 5;
        private double _ld1_MinCurrent = 4.0;
        private ushort _ld1_MaxPower = 20;
        private double _ld1_MaxCurrent = 16.0;
        private double _ld2_PowerOnCurrent = 0;
        private double _ld2_PerCurrent = 0;
        private ushort _ld2_MinPower = 25;
        private double _ld2_MinCurrent = 1.0;
        private ushort _ld2_MaxPower = 100;
        private double _ld2_MaxCurrent = 16.0;
        private RelayCommand _clearWarningCmd;
        private RelayCommand _writeDataToMCUCmd;
        private RelayCommand _writeDataToFlashCmd;
        private bool _pluseWidthVisibility = false;
        private bool _headPluseHeightVisibility = false;
        private bool _bUpdatePageVisibility = false;

        #endregion

        /// <summary>
        /// The worker threads are not started here; InitValue must be called before any status or
        /// queued command is processed.
        /// </summary>
        public TQViewModel()
        {
            SlaveAddress = CoolMainContent.SlaveAddress;        //每次初始化时，都转为配置中的默认值
        }

        /// <summary>
        /// Resets the modes from CoolMainContent, empties the queue and (re)starts both worker
        /// threads. Existing threads are aborted first, so it can be called again when
        /// reconnecting. It clears isUpdateMode, which SetUpdateMode sets, and it always returns
        /// true.
        /// </summary>
        public bool InitValue()
        {
            bFactoryMode = CoolMainContent.bFactoryMode;
            bDebugMode = CoolMainContent.bDebugMode;
            UserMode = CoolMainContent.UserMode;
            // The queue is emptied before the new threads start, so a CloseConneced or UpdateMode
            // command left from an earlier session cannot run against the new connection.
            lock (queueCommand)
            {
                queueCommand.Clear();
            }
            CoolMainContent.isUpdateMode = false;

            if (readStatusThread != null)
            {
                readStatusThread.Abort();
                readStatusThread = null;
            }
            // The startup reads inside ReadDataThread go straight to the device rather than
            // through the queue, so they can run at the same time as commands the queue thread
            // executes.
            readStatusThread = new Thread(ReadDataThread); 
            readStatusThread.IsBackground = true;    //设置为后台线程
            readStatusThread.Start();               //启动线程

            if (queueThread != null)
            {
                queueThread.Abort();
                queueThread = null;
            }
            queueThread = new Thread(ExecuteQueueThread);
            queueThread.IsBackground = true;    //设置为后台线程
            queueThread.Start();

            // Both branches make the update page visible; only the label differs: the serial port
            // name for RTU, otherwise the fixed text for a network port.
            if(CoolMainContent.eModbusType == eModbusType.RTU)
            {
                ConnectType = CoolMainContent.ComName;
                bUpdatePageVisibility = true;
            }
            else
            {
                ConnectType = "网口";
                bUpdatePageVisibility = true;
            }
            return true;
        }

        /// <summary>
        /// Single consumer of queueCommand. Every 20 ms it checks whether anything is queued; if
        /// so, it dequeues one command and runs it while still holding the lock, so any producer
        /// trying to enqueue waits until that Modbus exchange ends. A command value that matches no
        /// branch is dequeued and dropped.
        /// </summary>
        private void ExecuteQueueThread()
        {
            while (true)
            {
                if(queueCommand.Count > 0) 
                {
                    lock (queueCommand)
                    {
                        // One command per pass: with the 20 ms sleep, the five polling reads take
                        // at least five passes, about 100 ms plus the Modbus time.
                        eQueueCommond cmd = queueCommand.Dequeue();                        
                        System.Diagnostics.Trace.WriteLine(string.Format("cmd = {0}", cmd));
                        try
                        {
                            if (cmd == eQueueCommond.ReadCurPowerFreyPlusewidth)
                            {
                                ReadCurPowerFreyPlusewidth();
                            }
                            else if (cmd == eQueueCommond.ReadCPLDState)
                            {
                                ReadCPLDState();
                            }
                            else if (cmd == eQueueCommond.ReadInOutCtrl)
                            {
                                ReadInOutCtrlState();
                            }
                            else if (cmd == eQueueCommond.ReadLdCurrentMCU)
                            {
                                ReadLdCurrentMCU();
                            }
                            else if (cmd == eQueueCommond.ReadTemperature)
                            {
                                ReadTemperature();
                            }
                            else if (cmd == eQueueCommond.ReadLDAlarmState)
                            {
                                ReadLDAlarmState();
                            }
                            else if (cmd == eQueueCommond.WriteDataToMCU)
                            {
                                WriteDataToMCU();
                            }
                            else if (cmd == eQueueCommond.WriteDataToFlash)
                            {
                                WriteDataToFlash();
                            }
                            else if (cmd == eQueueCommond.CloseConneced)
                            {
                                // Commands still queued behind CloseConneced never run; InitValue
                                // clears them on the next start.
                                CloseConnected();
                                ModbusFactory.GetInstance().isConnected = false;
                                break;
                            }
                            else if (cmd == eQueueCommond.UpdateMode)
                            {
                                SetUpdateMode();
                            }
                        }
                        catch (Exception)
                        {
                            ModbusFactory.GetInstance().isConnected = false;
                            queueCommand.Clear();
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<MessageToken>(MessageToken.Conneced);
                            break;
                        }
                    }
                }
                // The sleep also follows each executed command, so consecutive queued Modbus
                // requests are spaced at least 20 ms apart.
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Handles startup and polling for the status side. It clears the four enable toggles,
        /// reads identity and configuration in a fixed sequence directly on this thread, and copies
        /// the live readings into the editable setpoints. It then loops every 500 ms, enqueuing the
        /// five periodic reads.
        /// </summary>
        private void ReadDataThread()
        {
            // The toggles show off until the device state is known; they are set from the State
            // flags after ReadCPLDState has run in the sequence below.
            bP18Enable = false;
            bP19Enable = false;
            bRedLightEnable = false;
            bPdEnable = false;
            try
            {
                // Every read here must succeed for the polling loop to start; the first exception
                // skips the remaining reads and takes the catch path. The setpoint copies after
                // the try use the results of ReadCurPowerFreyPlusewidth and ReadCPLDState.
                ReadDeviceBaseInfo();
                ReadCPLDState();
                ReadInOutCtrlState();
                ReadMatchCode();
                ReadCurPowerFreyPlusewidth();
                ReadDefaultFrequencyAndPulseWidthAndPower();
                ReadMaxMinFrequency();
                ReadPdValid();
                ReadWarnCurrent();
                ReadLdCurrentParameters();
                ReadLDCurrentAdcCeeficient();
                ReadLdSwitch();
                ReadWarnTemperature();
                ReadLD1DivFreq();
                ReadHighFreqCurrentOffset();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failed read ends this thread as a failed command ends the queue thread: the link
                // is marked down and the UI is asked to reconnect. An abort from InitValue or
                // CloseThread is no failure.
                ModbusFactory.GetInstance().isConnected = false;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<MessageToken>(MessageToken.Conneced);
                return;
            }
            // Seeds the setpoints from what the device is currently running, so a WritePower or
            // WriteFrequency issued before any edit sends back the current values rather than the
            // field defaults.
            Power = CurPower;
            Frequency = CurFrequency;
            PulseWidth = CurPulseWidth;
            bP18Enable = bP18State;
            bP19Enable = bP19State;
            bRedLightEnable = bRedLightState;
            bPdEnable = bPDEnableState;
            // The loop runs until the thread is aborted. While isConnected is false it only
            // sleeps, so UpdateMode or a failed queued command stops new polling without ending
            // this thread.
            while (true)
            {
                if (ModbusFactory.GetInstance().isConnected)
                {
                    lock (queueCommand)
                    {
                        // The Contains checks keep at most one copy of each polling read in the
                        // queue, so a slow queue thread does not see the queue grow every 500 ms.
                        if (!queueCommand.Contains(eQueueCommond.ReadCurPowerFreyPlusewidth))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadCurPowerFreyPlusewidth);
                        }

                        if (!queueCommand.Contains(eQueueCommond.ReadCPLDState))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadCPLDState);
                        }

                        if (!queueCommand.Contains(eQueueCommond.ReadLdCurrentMCU))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadLdCurrentMCU);
                        }

                        if (!queueCommand.Contains(eQueueCommond.ReadTemperature))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadTemperature);
                        }

                        if (!queueCommand.Contains(eQueueCommond.ReadLDAlarmState))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadLDAlarmState);
                        }
                    }
                }
                // Polling interval; enqueuing returns quickly because the reads themselves run on
                // the queue thread.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Stops only the polling thread. The queue thread keeps running, so commands queued
        /// afterwards, such as the UpdateMode command that UpdateMode enqueues right after this
        /// call, still execute.
        /// </summary>
        public void CloseThread()
        {
            if (readStatusThread != null)
            {
                readStatusThread.Abort();
                readStatusThread = null;
            }
        }

        #region public property

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public string UserMode
        {
            get { return _userMode; }
            set
            {
                _userMode = value;
                RaisePropertyChanged("UserMode");
            }
        }

        public bool bFactoryMode
        {
            get { return _bFactoryMode; }
            set
            {
                _bFactoryMode = value;
                RaisePropertyChanged("bFactoryMode");
            }
        }

        public bool bDebugMode
        {
            get { return _bDebugMode; }
            set
            {
                _bDebugMode = value;
                RaisePropertyChanged("bDebugMode");
            }
        }

        public string ConnectType
        {
            get { return _connectType; }
            set 
            {
                _connectType = value;
                RaisePropertyChanged("ConnectType");
            }
        }
        /// <summary>
        /// Live reading refreshed by each polling cycle; the raw register goes through
        /// PowerValueToInput first.
        /// </summary>
        public ushort CurPower
        {
            get { return _curPower; }
            set 
            {
                _curPower = value;
                RaisePropertyChanged("CurPower");
            }
        }
        public ushort CurFrequency
        {
            get { return _curFrequency; }
            set 
            { 
                _curFrequency = value;
                RaisePropertyChanged("CurFrequency");
            }
        }
        public ushort CurPulseWidth
        {
            get { return _curPulseWidth; }
            set 
            {
                _curPulseWidth = value;
                RaisePropertyChanged("CurPulseWidth");
            }
        }
        /// <summary>
        /// This flag and the State flags after it are overwritten on every ReadCPLDState poll; the
        /// UI toggles are the separate Enable properties.
        /// </summary>
        public bool bCPLDConfigOk
        {
            get { return _bCPLDConfigOk; }
            set
            {
                _bCPLDConfigOk = value;
                RaisePropertyChanged("bCPLDConfigOk");
            }
        }
        public bool bPU1EnableState
        {
            get { return _bPU1EnableState; }
            set
            {
                _bPU1EnableState = value;
                RaisePropertyChanged("bPU1EnableState");
            }
        }
        public bool bPU2EnableState
        {
            get { return _bPU2EnableState; }
            set
            {
                _bPU2EnableState = value;
                RaisePropertyChanged("bPU2EnableState");
            }
        }
        public bool bPDEnableState
        {
            get { return _bPDEnableState; }
            set
            {
                _bPDEnableState = value;
                RaisePropertyChanged("bPDEnableState");
            }
        }
        public bool bLaserEnableState
        {
            get { return _bLaserEnableState; }
            set
            {
                _bLaserEnableState = value;
                RaisePropertyChanged("bLaserEnableState");
            }
        }
        public bool bStopFastState
        {
            get { return _bStopFastState; }
            set
            {
                _bStopFastState = value;
                RaisePropertyChanged("bStopFastState");
            }
        }
        public bool bP18State
        {
            get { return _bP18State; }
            set
            {
                _bP18State = value;
                RaisePropertyChanged("bP18State");
            }
        }
        public bool bP19State
        {
            get { return _bP19State; }
            set
            {
                _bP19State = value;
                RaisePropertyChanged("bP19State");
            }
        }
        public bool bOpenLaserState
        {
            get { return _bOpenLaserState; }
            set
            {
                _bOpenLaserState = value;
                RaisePropertyChanged("bOpenLaserState");
            }
        }
        public bool bRedLightState
        {
            get { return _bRedLightState; }
            set
            {
                _bRedLightState = value;
                RaisePropertyChanged("bRedLightState");
            }
        }
        public bool b24VOverState
        {
            get { return _b24VOverState; }
            set
            {
                _b24VOverState = value;
                RaisePropertyChanged("b24VOverState");
            }
        }
        public bool b24VDownState
        {
            get { return _b24VDownState; }
            set
            {
                _b24VDownState = value;
                RaisePropertyChanged("b24VDownState");
            }
        }
        public bool bTempWarnState
        {
            get { return _bTempWarnState; }
            set
            {
                _bTempWarnState = value;
                RaisePropertyChanged("bTempWarnState");
            }
        }
        public bool bLaserLeakState
        {
            get { return _bLaserLeakState; }
            set
            {
                _bLaserLeakState = value;
                RaisePropertyChanged("bLaserLeakState");
            }
        }
        public bool bPD1State
        {
            get { return _bPD1State; }
            set
            {
                _bPD1State = value;
                RaisePropertyChanged("bPD1State");
            }
        }
        public bool bPD2State
        {
            get { return _bPD2State; }
            set
            {
                _bPD2State = value;
                RaisePropertyChanged("bPD2State");
            }
        }
        public bool bPD3State
        {
            get { return _bPD3State; }
            set
            {
                _bPD3State = value;
                RaisePropertyChanged("bPD3State");
            }
        }
        public bool bPD4State
        {
            get { return _bPD4State; }
            set
            {
                _bPD4State = value;
                RaisePropertyChanged("bPD4State");
            }
        }
        /// <summary>
        /// The LD over flags and bFirstBengCurrentError are refreshed by ReadLDAlarmState on every
        /// poll.
        /// </summary>
        public bool bLD1OverState
        {
            get { return _bLD1OverState; }
            set
            {
                _bLD1OverState = value;
                RaisePropertyChanged("bLD1OverState");
            }
        }
        public bool bLD2OverState
        {
            get { return _bLD2OverState; }
            set
            {
                _bLD2OverState = value;
                RaisePropertyChanged("bLD2OverState");
            }
        }
        public bool bLD3OverState
        {
            get { return _bLD3OverState; }
            set
            {
                _bLD3OverState = value;
                RaisePropertyChanged("bLD3OverState");
            }
        }
        public bool bLD4OverState
        {
            get { return _bLD4OverState; }
            set
            {
                _bLD4OverState = value;
                RaisePropertyChanged("bLD4OverState");
            }
        }
        public bool bFirstBengCurrentError
        {
            get { return _bFirstBengCurrentError; }
            set
            {
                _bFirstBengCurrentError = value;
                RaisePropertyChanged("bFirstBengCurrentError");
            }
        }
        public ushort Ld1Current 
        {
            get { return _ld1Current; }
            set 
            {
                _ld1Current = value;
                RaisePropertyChanged("Ld1Current");
            }
        }
        public ushort Ld2Current 
        {
            get { return _ld2Current; }
            set 
            { 
                _ld2Current = value;
                RaisePropertyChanged("Ld2Current");
            }
        }
        public ushort Ld3Current 
        {
            get { return _ld3Current; }
            set 
            {
                _ld3Current = value;
                RaisePropertyChanged("Ld3Current");
            }
        }
        public ushort Ld4Current
        {
            get { return _ld4Current; }
            set 
            {
                _ld4Current = value;
                RaisePropertyChanged("Ld4Current");
            }
        }
        public ushort TemperatureValue
        {
            get { return _temperatureValue; }
            set 
            {
                _temperatureValue = value;
                RaisePropertyChanged("TemperatureValue");
            }
        }
        public bool bOtherError
        {
            get { return _bOtherError; }
            set 
            {
                _bOtherError = value;
                RaisePropertyChanged("bOtherError");
            }
        }
        public string ErrorCode
        {
            get { return _errorCode; }
            set 
            {
                _errorCode = value;
                RaisePropertyChanged("ErrorCode");
            }
        }
        /// <summary>
        /// Setpoint sent by WritePower; it is seeded from CurPower once the startup reads succeed.
        /// </summary>
        public ushort Power
        {
            get { return _power; }
            set 
            {
                _power = value;
                RaisePropertyChanged("Power");
            }
        }
        /// <summary>
        /// Setpoint sent by WriteFrequency; it is seeded from CurFrequency and must be nonzero when
        /// written.
        /// </summary>
        public ushort Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                RaisePropertyChanged("Frequency");
            }
        }
        public ushort PulseWidth
        {
            get { return _pulseWidth; }
            set
            {
                _pulseWidth = value;
                RaisePropertyChanged("PulseWidth");
            }
        }
        public bool bGUICtrlAll
        {
            get { return _bGUICtrlAll; }
            set
            {
                _bGUICtrlAll = value;
                // Setting the master switch overwrites the three individual switches with the same
                // value and raises their change events before its own. No register is written
                // here; FunctionCommand does that.
                bGUICtrlPower = _bGUICtrlAll;
                bGUICtrlFrequency = _bGUICtrlAll;
                bGUICtrlOpenLaser = _bGUICtrlAll;
                RaisePropertyChanged("bGUICtrlAll");
            }
        }
        public bool bGUICtrlPower
        {
            get { return _bGUICtrlPower; }
            set
            {
                _bGUICtrlPower = value;
                RaisePropertyChanged("bGUICtrlPower");
            }
        }
        public bool bGUICtrlFrequency
        {
            get { return _bGUICtrlFrequency; }
            set
            {
                _bGUICtrlFrequency = value;
                RaisePropertyChanged("bGUICtrlFrequency");
            }
        }
        public bool bGUICtrlOpenLaser
        {
            get { return _bGUICtrlOpenLaser; }
            set
            {
                _bGUICtrlOpenLaser = value;
                RaisePropertyChanged("bGUICtrlOpenLaser");
            }
        }
        /// <summary>
        /// Toggle that FunctionCommand writes to SWP18, while bP18State is the value the device
        /// reports; UpdateStateWithError copies the State back into this toggle.
        /// </summary>
        public bool bP18Enable
        {
            get { return _bP18Enable; }
            set
            {
                _bP18Enable = value;
                RaisePropertyChanged("bP18Enable");
            }
        }
        public bool bP19Enable
        {
            get { return _bP19Enable; }
            set
            {
                _bP19Enable = value;
                RaisePropertyChanged("bP19Enable");
            }
        }
        public bool bPdEnable
        {
            get { return _bPdEnable; }
            set
            {
                _bPdEnable = value;
                RaisePropertyChanged("bPdEnable");
            }
        }
        public bool bRedLightEnable
        {
            get { return _bRedLightEnable; }
            set
            {
                _bRedLightEnable = value;
                RaisePropertyChanged("bRedLightEnable");
            }
        }
        public bool bStopFast
        {
            get { return _bStopFast; }
            set
            {
                _bStopFast = value;
                RaisePropertyChanged("bStopFast");
            }
        }
        public bool NoLinearEnable
        {
            get { return _noLinearEnable; }
            set
            {
                _noLinearEnable = value;
                RaisePropertyChanged("NoLinearEnable");
            }
        }
        public string MatchCode
        {
            get 
            {
                // The getter recomputes the code from DeviceType, DevicePower and DeviceSubType on
                // every read, so a value stored through the setter is replaced the next time it is
                // read.
                _matchCode = CommonFunction.GetDeviceType(DeviceType, DevicePower, DeviceSubType);
                return _matchCode;
            }
            set 
            {       
                _matchCode = value;
                RaisePropertyChanged("MatchCode");
            }
        }
        public byte DeviceType
        {
            get { return _deviceType; }
            // Raises MatchCode rather than DeviceType, so bindings to the derived code refresh
            // when any of its three parts changes; DeviceSubType and DevicePower do the same.
            set { _deviceType = value; RaisePropertyChanged("MatchCode"); }
        }
        public byte DeviceSubType
        {
            get { return _deviceSubType; }
            set { _deviceSubType = value; RaisePropertyChanged("MatchCode"); }
        }
        public ushort DevicePower
        {
            get { return _devicePower;  }
            set { _devicePower = value; RaisePropertyChanged("MatchCode"); }
        }
        public string SN
        {
            get { return _sn; }
            set 
            {
                _sn = value;
                RaisePropertyChanged("SN");
            }
        }
        public string ProductionDate
        {
            get { return _productionDate; }
            set 
            {
                _productionDate = value;
                RaisePropertyChanged("ProductionDate");
            }
        }
        public string CPLDVersion
        {
            get { return _cpldVer; }
            set
            {
                _cpldVer = value;
                RaisePropertyChanged("CPLDVersion");
            }
        }
        public string MCUVersion
        {
            get { return _mcuVer; }
            set
            {
                _mcuVer = value;
                RaisePropertyChanged("MCUVersion");
            }
        }
        public string HWVersion
        {
            get { return _hwVersion; }
            set
            {
                _hwVersion = value;
                RaisePropertyChanged("HWVersion");
            }
        }
        public string LightHWVersion
        {
            get { return _lightHWVersion; }
            set
            {
                _lightHWVersion = value;
                RaisePropertyChanged("LightHWVersion");
            }
        }
        public string IPAdrress
        {
            get { return _IPAdrress; }
            set
            {
                _IPAdrress = value;
                RaisePropertyChanged("IPAdrress");
            }
        }
        /// <summary>
        /// Input for WriteDefaultFrequency. It is separate from DefaultFrequency, which shows the
        /// value read from the device or last written.
        /// </summary>
        public ushort Dfrequency
        {
            get { return _dfrequency; }
            set 
            {
                _dfrequency = value;
                RaisePropertyChanged("Dfrequency");
            }
        }
        /// <summary>
        /// Input for WriteDefaultPower, which copies it into DefaultPower before converting and
        /// writing it.
        /// </summary>
        public ushort DPower
        {
            get { return _dPower; }
            set 
            {
                _dPower = value;
                RaisePropertyChanged("DPower");
            }
        }
        public uint DefaultFrequency
        {
            get { return _defaultFrequency; }
            set 
            { 
                _defaultFrequency = value;
                RaisePropertyChanged("DefaultFrequency");
            }
        }
        public ushort DefaultPower
        {
            get { return _defaultPower; }
            set
            {
                _defaultPower = value;
                RaisePropertyChanged("DefaultPower");
            }
        }
        public ushort DefultMinFrequency
        {
            get { return _defultMinFrequency; }
            set { _defultMinFrequency = value; RaisePropertyChanged("DefultMinFrequency"); }
        }
        public ushort DefultMaxFrequency
        {
            get { return _defultMaxFrequency; }
            set { _defultMaxFrequency = value; RaisePropertyChanged("DefultMaxFrequency"); }
        }
        public ushort MinFrequency
        {
            get { return _minFrequency; }
            set { _minFrequency = value; RaisePropertyChanged("MinFrequency"); }
        }
        public ushort MaxFrequency
        {
            get { return _maxFrequency; }
            set { _maxFrequency = value; RaisePropertyChanged("MaxFrequency"); }
        }
        public ushort MidFrequency
        {
            get { return _midFrequency; }
            set { _midFrequency = value; RaisePropertyChanged("MidFrequency"); }
        }
        public double LowFryCurrent
        {
            get { return _lowFryCurrent; }
            set { _lowFryCurrent = value; RaisePropertyChanged("LowFryCurrent"); }
        }
        public double HighFryCurrent
        {
            get { return _highFryCurrent; }
            set { _highFryCurrent = value; RaisePropertyChanged("HighFryCurrent"); }
        }
        public ushort Ld1DivFreq
        {
            get { return _ld1_div_freq; }
            set { _ld1_div_freq = value; RaisePropertyChanged("Ld1DivFreq"); }
        }

        public double LD1HighFryCurrentOffset 
        {
            get { return _ld1HighFryCurrentOffset; }
            set { _ld1HighFryCurrentOffset = value; RaisePropertyChanged("LD1HighFryCurrentOffset"); }
        }

        public ushort WarnTemperature
        {
            get { return _warnTemperature; }
            set { _warnTemperature = value; RaisePropertyChanged("WarnTemperature"); }
        }
        public bool Pd1Valid
        {
            get { return _pd1Valid; }
            set { _pd1Valid = value; RaisePropertyChanged("Pd1Valid"); }
        }
        public bool Pd2Valid
        {
            get { return _pd2Valid; }
            set { _pd2Valid = value; RaisePropertyChanged("Pd2Valid"); }
        }
        public bool Pd3Valid
        {
            get { return _pd3Valid; }
            set { _pd3Valid = value; RaisePropertyChanged("Pd3Valid"); }
        }
        public bool Pd4Valid
        {
            get { return _pd4Valid; }
            set { _pd4Valid = value; RaisePropertyChanged("Pd4Valid"); }
        }
        /// <summary>
        /// FunctionCommand cascades Ld1Valid to Ld3Valid downward; WriteLdSwitch packs all four
        /// into one register.
        /// </summary>
        public bool Ld1Valid
        {
            get { return _ld1Valid; }
            set { _ld1Valid = value; RaisePropertyChanged("Ld1Valid"); }
        }
        public bool Ld2Valid
        {
            get { return _ld2Valid; }
            set { _ld2Valid = value; RaisePropertyChanged("Ld2Valid"); }
        }
        public bool Ld3Valid
        {
            get { return _ld3Valid; }
            set { _ld3Valid = value; RaisePropertyChanged("Ld3Valid"); }
        }
        public bool Ld4Valid
        {
            get { return _ld4Valid; }
            set { _ld4Valid = value; RaisePropertyChanged("Ld4Valid"); }
        }
        public double ADCcoefficient1
        {
            get { return _ADCcoefficient1; }
            set { _ADCcoefficient1 = value; RaisePropertyChanged("ADCcoefficient1"); }
        }
        public double ADCcoefficient2
        {
            get { return _ADCcoefficient2; }
            set { _ADCcoefficient2 = value; RaisePropertyChanged("ADCcoefficient2"); }
        }
        public double WarnCurrent1
        {
            get { return _warnCurrent1; }
            set { _warnCurrent1 = value; RaisePropertyChanged("WarnCurrent1"); }
        }
        public double WarnCurrent2
        {
            get { return _warnCurrent2; }
            set { _warnCurrent2 = value; RaisePropertyChanged("WarnCurrent2"); }
        }

        public double Ld1_PowerOnCurrent
        {
            get { return _ld1_PowerOnCurrent; }
            set { _ld1_PowerOnCurrent = value; RaisePropertyChanged("Ld1_PowerOnCurrent"); }
        }
        public double Ld1_PerCurrent
        {
            get { return _ld1_PerCurrent; }
            set { _ld1_PerCurrent = value; RaisePropertyChanged("Ld1_PerCurrent"); }
        }
        public ushort Ld1_MinPower
        {
            get { return _ld1_MinPower; }
            set { _ld1_MinPower = value; RaisePropertyChanged("Ld1_MinPower"); }
        }
        public double Ld1_MinCurrent
        {
            get { return _ld1_MinCurrent; }
            set { _ld1_MinCurrent = value; RaisePropertyChanged("Ld1_MinCurrent"); }
        }
        public ushort Ld1_MaxPower
        {
            get { return _ld1_MaxPower; }
            set { _ld1_MaxPower = value; RaisePropertyChanged("Ld1_MaxPower"); }
        }
        public double Ld1_MaxCurrent
        {
            get { return _ld1_MaxCurrent; }
            set { _ld1_MaxCurrent = value; RaisePropertyChanged("Ld1_MaxCurrent"); }
        }

        public double Ld2_PowerOnCurrent
        {
            get { return _ld2_PowerOnCurrent; }
            set { _ld2_PowerOnCurrent = value; RaisePropertyChanged("Ld2_PowerOnCurrent"); }
        }
        public double Ld2_PerCurrent
        {
            get { return _ld2_PerCurrent; }
            set { _ld2_PerCurrent = value; RaisePropertyChanged("Ld2_PerCurrent"); }
        }
        public ushort Ld2_MinPower
        {
            get { return _ld2_MinPower; }
            set { _ld2_MinPower = value; RaisePropertyChanged("Ld2_MinPower"); }
        }
        public double Ld2_MinCurrent
        {
            get { return _ld2_MinCurrent; }
            set { _ld2_MinCurrent = value; RaisePropertyChanged("Ld2_MinCurrent"); }
        }
        public ushort Ld2_MaxPower
        {
            get { return _ld2_MaxPower; }
            set { _ld2_MaxPower = value; RaisePropertyChanged("Ld2_MaxPower"); }
        }
        public double Ld2_MaxCurrent
        {
            get { return _ld2_MaxCurrent; }
            set { _ld2_MaxCurrent = value; RaisePropertyChanged("Ld2_MaxCurrent"); }
        }

        /// <summary>
        /// Returns a new RelayCommand on each get. The string parameter names the property whose
        /// change is applied, and the handler reads that property's current value. It then writes
        /// the matching register straight away on the calling thread, bypassing the queue. Nothing
        /// happens while isConnected is false, and CanExecute is always true.
        /// </summary>
        public ICommand FunctionCommand
        {
            get
            {
                return new RelayCommand<string>((parameter) =>
                    {
                            if (!ModbusFactory.GetInstance().isConnected)
                            {
                                return;
                            }
                            switch (parameter)
                            {
                                case "bGUICtrlAll":
                                    {
                                        // Turning the master control off first forces red light,
                                        // P19 and P18 off, both on the device and in the toggles,
                                        // and then writes the control register. Turning it on only
                                        // writes the register. The pulse-width bit is always
                                        // written as 0.
                                        if (!bGUICtrlAll)
                                        {
                                            if (bRedLightState)
                                            {
                                                bRedLightEnable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LightnessCtrl, Convert.ToUInt16(bRedLightEnable));
                                            }

                                            // P19 and P18 are written off if either the toggle or
                                            // the device state shows them on, so a toggle that
                                            // lags behind the device still gets cleared on the
                                            // device.
                                            if (bP19Enable || bP19State)
                                            {
                                                bP19Enable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP19, Convert.ToUInt16(bP19Enable));
                                            }

                                            if (bP18Enable || bP18State)
                                            {
                                                bP18Enable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP18, Convert.ToUInt16(bP18Enable));
                                            }
                                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                        }
                                        else //主动关激光器后在开，能力继续生效，无需软关激光               
                                        {
                                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                        }
                                        // Runs on both branches: 600 ms later it copies the device
                                        // State flags back into the toggles, so the toggles match
                                        // what the next status reads report.
                                        UpdateStateWithError();//modbus读取的时许变更为前面的延时读取--如果存在软关激光在重新开启，则开启发生异常时刷新状态
                                        break;
                                    }
                                case "bGUICtrlPower":
                                    {
                                        WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                        break;
                                    }
                                case "bGUICtrlFrequency":
                                    {
                                        WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                        break;
                                    }
                                // Follows the master-switch pattern, and PD enable is also forced
                                // off when laser control goes off. When laser control goes on, the
                                // register write is followed by the delayed toggle refresh.
                                case "bGUICtrlOpenLaser":
                                    {
                                        if (!bGUICtrlOpenLaser)         //软关激光，标准控制无法软关736
                                        {
                                            if (bRedLightState)         //先软关红光
                                            {
                                                bRedLightEnable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LightnessCtrl, Convert.ToUInt16(bRedLightEnable));
                                            }

                                            if (bP19Enable || bP19State)
                                            {
                                                bP19Enable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP19, Convert.ToUInt16(bP19Enable));
                                            }

                                            if (bP18Enable || bP18State)
                                            {
                                                bP18Enable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP18, Convert.ToUInt16(bP18Enable));
                                            }

                                            if (bPdEnable || bPDEnableState)
                                            {
                                                bPdEnable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.FPDen, Convert.ToUInt16(bPdEnable));
                                            }
                                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                        }
                                        else
                                        {
                                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                            UpdateStateWithError();
                                        }
                                        break;
                                    }
                                // P18 and red light are kept apart: red light is written off
                                // before SWP18 whenever red light is on in either the state or the
                                // toggle, whatever value P18 is being set to.
                                case "bP18Enable":
                                    {
                                        if (bRedLightState || bRedLightEnable)  //防呆
                                        {
                                            bRedLightEnable = false;
                                            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LightnessCtrl, Convert.ToUInt16(bRedLightEnable));
                                        }
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP18, Convert.ToUInt16(bP18Enable));
                                        break;
                                    }
                                // P19 and PD have no interlock; the toggle value is written as 1
                                // or 0 through Convert.ToUInt16.
                                case "bP19Enable":
                                    {
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP19, Convert.ToUInt16(bP19Enable));
                                        break;
                                    }
                                case "bPdEnable":
                                    {
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.FPDen, Convert.ToUInt16(bPdEnable));
                                        break;
                                    }
                                // Turning red light on first clears P19 and P18 in the same way.
                                // The 50 ms pause before the red-light write happens whether it is
                                // being turned on or off.
                                case "bRedLightEnable":
                                    {
                                        if (bRedLightEnable)
                                        {
                                            if (bP19Enable || bP19State)
                                            {
                                                bP19Enable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP19, Convert.ToUInt16(bP19Enable));
                                            }

                                            if (bP18Enable || bP18State)
                                            {
                                                bP18Enable = false;
                                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP18, Convert.ToUInt16(bP18Enable));
                                            }
                                        }
                                        Thread.Sleep(50);
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LightnessCtrl, Convert.ToUInt16(bRedLightEnable));
                                        break;
                                    }
                                case "NoLinearEnable":
                                    {
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LinearTableEnable, Convert.ToUInt16(NoLinearEnable));
                                        break;
                                    }
                                // The Ld cases only cascade local flags: switching off LD n also
                                // switches off every higher-numbered LD, so clearing Ld2Valid
                                // clears Ld3Valid and Ld4Valid but leaves Ld1Valid. Nothing
                                // reaches the device until WriteDataToMCU runs WriteLdSwitch.
                                case "Ld1Valid":
                                    {
                                        if (!Ld1Valid)  //如果ld1关闭，其他激光二极管强制关闭&失效
                                        {
                                            Ld2Valid = false;
                                            Ld3Valid = false;
                                            Ld4Valid = false;
                                        }
                                        break;
                                    }
                                case "Ld2Valid":
                                    {
                                        if (!Ld2Valid)  //如果ld2关闭，其他激光二极管强制关闭&失效
                                        {
                                            Ld3Valid = false;
                                            Ld4Valid = false;
                                        }
                                        break;
                                    }
                                case "Ld3Valid":
                                    {
                                        if (!Ld3Valid)
                                        {
                                            Ld4Valid = false;
                                        }
                                        break;
                                    }
                                default:
                                    break;
                            }
                    },
                    (parameter) => { return true; });
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every get and kept in the field; ClearWarning runs on the
        /// calling thread, outside the queue.
        /// </summary>
        public ICommand ClearWarningCmd
        {
           get 
           {
               return _clearWarningCmd = new RelayCommand(ClearWarning);
           }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Cancel in the confirmation dialog does nothing. OK writes P19 and then P18 off, then
        /// writes 1 to the Alarm register and 0 after a 10 ms pause, so the register ends at 0.
        /// Both prompt texts come from the language table.
        /// </summary>
        public void ClearWarning()
        {
            if (System.Windows.MessageBox.Show(CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt_ClearAlarm"),
                                                CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"),
                                                MessageBoxButton.OKCancel,
                                                MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                bP18Enable = false;
                bP19Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP19, Convert.ToUInt16(bP19Enable));
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP18, Convert.ToUInt16(bP18Enable));
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.Alarm, 1);
                System.Threading.Thread.Sleep(10);
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.Alarm, 0);
            }
        }

        /// <summary>
        /// Converts SN with CommonFunction.StringToUshort and copies the result into a fixed
        /// 8-register block whose unused entries stay 0. ReadDeviceBaseInfo reads the same 8
        /// registers and strips \0 characters from the text. The converted SN must fit in 8
        /// registers, or the copy throws IndexOutOfRangeException. An empty SN writes nothing.
        /// </summary>
        public void WriteSN()
        {
            if (string.IsNullOrEmpty(SN)) { return; }
            ushort[] snUShortArray = CommonFunction.StringToUshort(SN);
            ushort[] snUShortArray2 = new ushort[8];
            for (int i = 0; i < snUShortArray.Length; i++)
            {
                snUShortArray2[i] = snUShortArray[i];
            }
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.DeviceSN1, snUShortArray2);
        }

        /// <summary>
        /// Needs exactly four dot-separated parts and otherwise returns without writing. Each part
        /// goes through Convert.ToByte, so a part above 255 throws OverflowException and a
        /// non-number throws FormatException. The four bytes become two registers at IP through
        /// CommonFunction.BytesToUshort.
        /// </summary>
        public void WriteIP()
        {
            if (string.IsNullOrEmpty(IPAdrress)) { return; }
            string[] ip = IPAdrress.Split('.');
            if (ip.Length != 4) { return; }
            ushort[] ipUShortArray = new ushort[2];

            byte ip1 = Convert.ToByte(ip[0]);
            byte ip2 = Convert.ToByte(ip[1]);
            byte ip3 = Convert.ToByte(ip[2]);
            byte ip4 = Convert.ToByte(ip[3]);

            ipUShortArray = CommonFunction.BytesToUshort(new byte[] { ip1, ip2, ip3, ip4 });
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.IP, ipUShortArray);
        }

        /// <summary>
        /// Parses ProductionDate with DateTime.Parse, which uses the current culture and throws
        /// FormatException on text it cannot read. It writes two registers: the year, then the
        /// month in the high byte and the day in the low byte, so month m and day d become m × 256
        /// + d. ReadDeviceBaseInfo turns these back into year/month/day text.
        /// </summary>
        public void WriteProductionDate()
        {
            if (string.IsNullOrEmpty(ProductionDate)) { return; }
            ushort[] ymd = new ushort[2];
            DateTime dt = DateTime.Parse(ProductionDate);
            ymd[0] = Convert.ToUInt16(dt.Year);
            var h = (byte)(dt.Month & 0xFF);
            var l = (byte)(dt.Day & 0xFF);
            ymd[1] = Convert.ToUInt16((h << 8) + l);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.ProductionData_Y, ymd);
        }

        /// <summary>
        /// The user power goes through DataConverters.PowerInputToValue before TargetPower is
        /// written; reads of CurPower and DefaultPower go the other way with PowerValueToInput.
        /// </summary>
        public void WritePower()
        {
            var pow = DataConverters.GetInstance().PowerInputToValue(Power);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.TargetPower, pow);
        }

        /// <summary>
        /// The default period spans two registers, low word first: period = high × 65536 + low, and
        /// the frequency is 50000 / period rounded by Convert.ToUInt32. For low 1667 and high 0
        /// that is 29.99, stored as 30. Only the low word is tested, and 0 is stored when it is
        /// zero. No pulse width is read here.
        /// </summary>
        private void ReadDefaultFrequencyAndPulseWidthAndPower()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.DefaultPeriodLow, 2);
            if (buffer[0] > 0)
            {
                DefaultFrequency = Convert.ToUInt32(50000d / (buffer[1] * 65536 + buffer[0]));  //set为50kHz单位
            }
            else
            {
                DefaultFrequency = 0;
            }
            
            ushort pow =  ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.DefaultPower, 1)[0];
            DefaultPower = DataConverters.GetInstance().PowerValueToInput(pow);
        }

        /// <summary>
        /// DefaultPower changes before the write, so the displayed default is updated even if the
        /// Modbus write then throws.
        /// </summary>
        public void WriteDefaultPower()
        {
            DefaultPower = DPower;
            ushort value = DataConverters.GetInstance().PowerInputToValue(DPower);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.DefaultPower, value);
        }

        /// <summary>
        /// Integer division: Frequency 30 gives 1666 (1666.67 truncated), which
        /// ReadCurPowerFreyPlusewidth turns back into round(30.01) = 30. Frequency must be nonzero;
        /// any value of 1 or more gives a period of at most 50000, which fits a register.
        /// </summary>
        public void WriteFrequency()
        {
            ushort value = Convert.ToUInt16(50000 / Frequency);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.ModulationPeriod, value);
        }

        /// <summary>
        /// This divides in double and rounds, unlike WriteFrequency: Dfrequency 30 gives 1667,
        /// written as low word 1667 and then high word 0. A Dfrequency of 0 gives infinity, and
        /// Convert.ToUInt32 rejects that with OverflowException after DefaultFrequency has already
        /// been set to 0.
        /// </summary>
        public void WriteDefaultFrequency()
        {
            DefaultFrequency = Dfrequency;
            uint value = Convert.ToUInt32(50000d / Dfrequency);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.DefaultPeriodLow,
                                                                new ushort[] { (ushort)(value & 0xffff), (ushort)(value >> 16)});
        }

        /// <summary>
        /// PulseWidth is written raw with no scaling, matching how CurPulseWidth is read.
        /// </summary>
        public void WritePluseWidth()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.ModulationWidth, PulseWidth);
        }

        /// <summary>
        /// Only enqueues. The writes run later on the queue thread, one command at a time with the
        /// polling reads queued there.
        /// </summary>
        public ICommand WriteDataToMCUCmd
        {
            get
            {
                return _writeDataToMCUCmd = new RelayCommand(EnqueueWriteDataToMCU);
            }
        }

        /// <summary>
        /// Duplicates are not filtered: each invocation adds another WriteDataToMCU, and each one
        /// runs the full write sequence.
        /// </summary>
        private void EnqueueWriteDataToMCU()
        {
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.WriteDataToMCU);
            }
        }

        /// <summary>
        /// Writes all editable configuration in this order. Each step is a separate Modbus write,
        /// so if one throws, the earlier steps are already on the device and the later ones are
        /// skipped; the queue thread then treats the link as lost. Writing the FlashBurn register
        /// is a separate queued command.
        /// </summary>
        private void WriteDataToMCU()
        {
            WriteLDCurrentAdcCeeficient();
            WriteMaxMinFrequency();
            WritePdValid();
            WriteLdCurrentParameters();
            WriteLdSwitch();
            WriteWarnCurrent();
            WriteWarnTemperature();
            WriteLD1DivFreq();
            WriteHighFreqCurrentOffset();
        }

        public ICommand WriteDataToFlashCmd
        {
            get
            {
                return _writeDataToFlashCmd = new RelayCommand(EnqueueWriteDataToFlash);
            }
        }

        public void EnqueueWriteDataToFlash()
        {
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.WriteDataToFlash);
            }
        }
        /// <summary>
        /// Single write of 1 to FlashBurn; it runs on the queue thread after any commands queued
        /// before it, including a pending WriteDataToMCU.
        /// </summary>
        private void WriteDataToFlash()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.FlashBurn, 1);
        }

        /// <summary>
        /// Reads SN, production date, four version registers and the IP, each group in its own
        /// request. Only the production-date read has its own catch, so if it fails ProductionDate
        /// keeps its previous value and the later reads continue. Any other failure propagates to
        /// ReadDataThread.
        /// </summary>
        private void ReadDeviceBaseInfo()
        {
            ushort[] snUshortArray = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.DeviceSN1, 0x08); //读取SN
            SN = CommonFunction.UshortToString(snUshortArray, false).Replace("\0", "");  //将字符串\0去掉

            try
            {
                ushort[] productData = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.ProductionData_Y, 0x02);
                // Year from the first register, month from the high byte and day from the low byte
                // of the second; there is no zero padding, so month 3 shows as 3.
                ProductionDate = string.Format("{0}/{1}/{2}", productData[0], productData[1] >> 8, productData[1] & 0xff);
            }
            catch (Exception)
            {
            }

            ushort cpldVer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CPLDVersion, 0x01)[0];
            // Shown as V plus four uppercase hex digits, so 0x012A gives V012A. Only the MCU
            // version goes through CommonFunction.UshortReverse before formatting.
            CPLDVersion = string.Format("V{0:X4}", cpldVer);

            ushort mcuVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.MCUVersion, 0x01)[0];
            MCUVersion = string.Format("V{0:X4}", CommonFunction.UshortReverse(mcuVersion));

            ushort hwVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.HWVersion, 0x01)[0];
            HWVersion = string.Format("V{0:X4}", hwVersion);

            ushort lightHwVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.LightHWVersion, 0x01)[0];
            LightHWVersion = string.Format("V{0:X4}", lightHwVersion);

            ushort[] iPUshortArray = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.IP, 0x02);
            // The four dotted parts are, in order, the high byte and low byte of the first
            // register, then the high byte and low byte of the second.
            IPAdrress = string.Format("{0}.{1}.{2}.{3}", iPUshortArray[0] >> 8, iPUshortArray[0] & 0xff,iPUshortArray[1] >> 8, iPUshortArray[1] & 0xff);
        }

        /// <summary>
        /// Splits one register into three fields: bits 12–15 for DeviceType, bits 4–11 for
        /// DevicePower and bits 0–3 for DeviceSubType. For 0x1234 that gives type 1, power 0x23 =
        /// 35 and subtype 4. Each setter raises MatchCode, so the derived code is recomputed once
        /// per field.
        /// </summary>
        private void ReadMatchCode()
        {
            ushort status = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.DeviceType, 0x01)[0];
            DeviceType = (byte)((status & 0xF000) >> 12);
            DevicePower = (ushort)((status & 0x0FF0) >> 4);
            DeviceSubType = (byte)((status & 0x000F));
        }
        
        /// <summary>
        /// Power goes through PowerValueToInput. Two period registers are read but only the first
        /// is used: 0 maps to frequency 0, otherwise the frequency is round(50000 / period), so
        /// 2500 gives 20. Pulse width is taken raw from CurWidth.
        /// </summary>
        private void ReadCurPowerFreyPlusewidth()
        {
            ushort status = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CurPower, 0x01)[0];
            CurPower = DataConverters.GetInstance().PowerValueToInput(status);

            ushort status1 = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CurPeriod, 0x02)[0];  //frequency
            if (status1 > 0)
            {
                CurFrequency = Convert.ToUInt16(Math.Round(50000d / status1));
            }
            else
            {
                CurFrequency = 0;
            }
            CurPulseWidth = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CurWidth, 0x01)[0];
        }

        /// <summary>
        /// Unpacks 16 status flags from one register, most significant bit first, from 0x8000 (CPLD
        /// config ok) down to 0x0001 (PD1). bOpenLaserState is derived and is true only when both
        /// P18 (0x0200) and P19 (0x0100) are set: 0x0300 gives true, 0x0200 alone gives false.
        /// </summary>
        private void ReadCPLDState()
        {
            ushort status = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CPLDModuleState, 0x01)[0];
            bCPLDConfigOk = ((status & 0x8000) == 0x8000);
            bPU1EnableState = ((status & 0x4000) == 0x4000);
            bPU2EnableState = ((status & 0x2000) == 0x2000);
            bPDEnableState = ((status & 0x1000) == 0x1000);
            bLaserEnableState = ((status & 0x0800) == 0x0800);
            bStopFastState = ((status & 0x0400) == 0x0400);
            bP18State = ((status & 0x0200) == 0x0200);
            bP19State = ((status & 0x0100) == 0x0100);
            bRedLightState = ((status & 0x0080) == 0x0080);
            b24VDownState = ((status & 0x0040) == 0x0040);
            b24VOverState = ((status & 0x0020) == 0x0020);
            bTempWarnState = ((status & 0x0010) == 0x0010);
            bPD4State = ((status & 0x0008) == 0x0008);
            bPD3State = ((status & 0x0004) == 0x0004);
            bPD2State = ((status & 0x0002) == 0x0002);
            bPD1State = ((status & 0x0001) == 0x0001);
            if (bP18State && bP19State)//光纤激光器，P18 P19 EMON_ST
            {
                bOpenLaserState = true;
            }
            else
            {
                bOpenLaserState = false;
            }
        }

        /// <summary>
        /// Reads only bit 0x08 (power), 0x02 (frequency) and 0x01 (open laser); bit 0x04, which
        /// WriteInOutCtrlState uses for pulse width, is not mapped to any property.
        /// </summary>
        private void ReadInOutCtrlState()
        {
            ushort status = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.AnalogControl, 0x01)[0];
            bGUICtrlPower = ((status & 0x08) == 0x08);
            bGUICtrlFrequency = ((status & 0x02) == 0x02);
            bGUICtrlOpenLaser = ((status & 0x01) == 0x01);
        }

        /// <summary>
        /// Builds the AnalogControl value from four flags: open laser 0x01, frequency 0x02, pulse
        /// width 0x04 and power 0x08; power plus open laser gives 0x09. The whole register is
        /// written at once, so every call must pass all four flags, not only the one that changed.
        /// </summary>
        private void WriteInOutCtrlState(bool bPower, bool bfry, bool pluseWidth,bool bOpenLaser)
        {
            ushort status = 0;
            if (bOpenLaser)
            {
                status += 0x0001;
            }
            if (bfry)
            {
                status += 0x0002;
            }
            if (pluseWidth)
            {
                status += 0x0004;
            }
            if (bPower)
            {
                status += 0x0008;
            }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.AnalogControl, status);
        }

        /// <summary>
        /// Writes the three frequencies as periods using integer division (Min 20 → 2500, Max 60 →
        /// 833, Mid 60 → 833) and the two currents × 100 (1.25 → 125). All three frequencies must
        /// be nonzero, and a current above 655.35 makes Convert.ToUInt16 throw OverflowException.
        /// </summary>
        private void WriteMaxMinFrequency()
        {
            ushort setMinFrequency = Convert.ToUInt16(50000 / MinFrequency);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.MinPeriod, setMinFrequency);

            ushort setMaxFrequency = Convert.ToUInt16(50000 / MaxFrequency);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.MaxPeriod, setMaxFrequency);

            ushort setMidFrequency = Convert.ToUInt16(50000 / MidFrequency);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.MidPeriod, setMidFrequency);

            ushort setLowFryCurrent = Convert.ToUInt16(LowFryCurrent * 100);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LowPeriodLdCurrent, setLowFryCurrent);

            ushort setHighFryCurrent = Convert.ToUInt16(HighFryCurrent * 100);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.HighPeriodLdCurrent, setHighFryCurrent);
        }

        /// <summary>
        /// Converts each period back with 50000 / period and then clamps it. Min is raised to
        /// DefultMinFrequency when it comes out at or below that bound, Max is lowered to
        /// DefultMaxFrequency when it comes out at or above its bound, and Mid is not clamped.
        /// Period 5000 gives Min 10; period 100 gives 500, clamped to Max 230. A zero period leaves
        /// that property unchanged.
        /// </summary>
        private void ReadMaxMinFrequency()
        {
            ushort readMinFrequency = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.MinPeriod, 0x01)[0];
            if (readMinFrequency > 0)
            {
                MinFrequency = Convert.ToUInt16(50000 / readMinFrequency) <= DefultMinFrequency ? DefultMinFrequency : Convert.ToUInt16(50000 / readMinFrequency);
            }

            ushort readMaxFrequency = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.MaxPeriod, 0x01)[0];
            if (readMaxFrequency > 0)
            {
                MaxFrequency = Convert.ToUInt16(50000 / readMaxFrequency) >= DefultMaxFrequency ? DefultMaxFrequency : Convert.ToUInt16(50000 / readMaxFrequency);
            }

            ushort readMidFrequency = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.MidPeriod, 0x01)[0];
            if (readMidFrequency > 0)
            {
                MidFrequency = Convert.ToUInt16(50000 / readMidFrequency);
            }

            // Currents are stored × 100, so 125 reads back as 1.25.
            ushort readLowFreyCurrent = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.LowPeriodLdCurrent, 0x01)[0];
            LowFryCurrent = readLowFreyCurrent / 100.0D;

            ushort readHighFreyCurrent = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.HighPeriodLdCurrent, 0x01)[0];
            HighFryCurrent = readHighFreyCurrent / 100.0D;
        }

        /// <summary>
        /// The four PD valid flags sit in bits 0–3; WritePdValid packs them back the same way.
        /// </summary>
        private void ReadPdValid()
        {
            ushort status = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.PdValidEnable, 0x01)[0];
            Pd1Valid = ((status & 0x0001) == 0x0001);
            Pd2Valid = ((status & 0x0002) == 0x0002);
            Pd3Valid = ((status & 0x0004) == 0x0004);
            Pd4Valid = ((status & 0x0008) == 0x0008);
        }

        /// <summary>
        /// Rebuilds the whole register from the four flags, so PD1 and PD3 valid writes 0x05.
        /// </summary>
        private void WritePdValid()
        {
            ushort status = 0x00;
            if (Pd1Valid)
            {
                status += 0x0001;
            }
            if (Pd2Valid)
            {
                status += 0x0002;
            }
            if (Pd3Valid)
            {
                status += 0x0004;
            }
            if (Pd4Valid)
            {
                status += 0x0008;
            }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.PdValidEnable, status);
        }

        /// <summary>
        /// One 12-register block starting at LD1LowPower. By index: 0–1 are the LD1 power-on and
        /// per current, 2–3 the same for LD2, 4–7 the LD1 min power, min current, max power and max
        /// current, and 8–11 the same for LD2. Currents are ÷ 100 and rounded to two decimals;
        /// powers go through PowerValueToInput.
        /// </summary>
        private void ReadLdCurrentParameters()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.LD1LowPower, 12);

            Ld1_PowerOnCurrent = Math.Round(buffer[0] / 100.0, 2);
            Ld1_PerCurrent = Math.Round(buffer[1] / 100.0, 2);
            Ld1_MinPower = DataConverters.GetInstance().PowerValueToInput(buffer[4]);
            Ld1_MinCurrent = Math.Round(buffer[5] / 100.0, 2);
            Ld1_MaxPower = DataConverters.GetInstance().PowerValueToInput(buffer[6]);
            Ld1_MaxCurrent = Math.Round(buffer[7] / 100.0, 2);

            Ld2_PowerOnCurrent = Math.Round(buffer[2] / 100.0, 2);
            Ld2_PerCurrent = Math.Round(buffer[3] / 100.0, 2);
            Ld2_MinPower = DataConverters.GetInstance().PowerValueToInput(buffer[8]);
            Ld2_MinCurrent = Math.Round(buffer[9] / 100.0, 2);
            Ld2_MaxPower = DataConverters.GetInstance().PowerValueToInput(buffer[10]);
            Ld2_MaxCurrent = Math.Round(buffer[11] / 100.0, 2);
        }

        /// <summary>
        /// Writes the same 12-register layout back in one request, so every field is sent even if
        /// only one changed. Currents are multiplied by 100 (16.0 → 1600), and a current above
        /// 655.35 makes Convert.ToUInt16 throw OverflowException.
        /// </summary>
        private void WriteLdCurrentParameters()
        {
            ushort[] buffer = new ushort[12];

            buffer[0] = Convert.ToUInt16(Ld1_PowerOnCurrent * 100);
            buffer[1] = Convert.ToUInt16(Ld1_PerCurrent * 100);
            buffer[2] = Convert.ToUInt16(Ld2_PowerOnCurrent * 100);
            buffer[3] = Convert.ToUInt16(Ld2_PerCurrent * 100);
            buffer[4] = DataConverters.GetInstance().PowerInputToValue(Ld1_MinPower);
            buffer[5] = Convert.ToUInt16(Ld1_MinCurrent * 100);
            buffer[6] = DataConverters.GetInstance().PowerInputToValue(Ld1_MaxPower);
            buffer[7] = Convert.ToUInt16(Ld1_MaxCurrent * 100);
            buffer[8] = DataConverters.GetInstance().PowerInputToValue(Ld2_MinPower);
            buffer[9] = Convert.ToUInt16(Ld2_MinCurrent * 100);
            buffer[10] = DataConverters.GetInstance().PowerInputToValue(Ld2_MaxPower);
            buffer[11] = Convert.ToUInt16(Ld2_MaxCurrent * 100);

            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.LD1LowPower, buffer);
        }

        /// <summary>
        /// Four consecutive registers give the LD1–LD4 current readings, shown raw with no scaling.
        /// </summary>
        private void ReadLdCurrentMCU()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.Current1, 0x04);

            Ld1Current = buffer[0];
            Ld2Current = buffer[1];
            Ld3Current = buffer[2];
            Ld4Current = buffer[3];
        }

        /// <summary>
        /// TemperatureValue is the raw register value with no scaling applied.
        /// </summary>
        private void ReadTemperature()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.TraceTemp, 0x01);

            TemperatureValue = buffer[0];
        }

        /// <summary>
        /// Four registers × 1000: coefficient 1 goes to the first and coefficient 2 to the other
        /// three, so 1.0 and 0.95 write 1000, 950, 950, 950. A coefficient above 65.535 overflows
        /// Convert.ToUInt16.
        /// </summary>
        private void WriteLDCurrentAdcCeeficient()
        {
            ushort[] buffer = new ushort[4];
            buffer[0] = Convert.ToUInt16(ADCcoefficient1 * 1000);
            buffer[1] = Convert.ToUInt16(ADCcoefficient2 * 1000);
            buffer[2] = Convert.ToUInt16(ADCcoefficient2 * 1000);
            buffer[3] = Convert.ToUInt16(ADCcoefficient2 * 1000);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.CurrntAdjust1, buffer);
        }

        /// <summary>
        /// Reads all four registers but keeps only the first two, each ÷ 1000, so 950 becomes 0.95.
        /// </summary>
        private void ReadLDCurrentAdcCeeficient()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CurrntAdjust1, 0x04);
            ADCcoefficient1 = buffer[0] / 1000.0;
            ADCcoefficient2 = buffer[1] / 1000.0;
        }

        /// <summary>
        /// Written raw; the field default of 55 applies until ReadWarnTemperature replaces it.
        /// </summary>
        private void WriteWarnTemperature()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.EmaxTemp, WarnTemperature);
        }

        private void ReadWarnTemperature()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.EmaxTemp, 0x01);

            WarnTemperature = buffer[0];
        }

        /// <summary>
        /// Uses the same layout as the ADC coefficients, at Emax_LD1_LowPower: WarnCurrent1 × 1000
        /// goes to the first register and WarnCurrent2 × 1000 to the other three. The default 20
        /// becomes 20000; anything above 65.535 overflows.
        /// </summary>
        private void WriteWarnCurrent()
        {
            ushort[] buffer = new ushort[4];
            buffer[0] = Convert.ToUInt16(WarnCurrent1 * 1000);
            buffer[1] = Convert.ToUInt16(WarnCurrent2 * 1000);
            buffer[2] = Convert.ToUInt16(WarnCurrent2 * 1000);
            buffer[3] = Convert.ToUInt16(WarnCurrent2 * 1000);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, (ushort)eRegisterAddress.Emax_LD1_LowPower, buffer);
        }

        /// <summary>
        /// As with the ADC coefficients, only the first two of the four registers are used.
        /// </summary>
        private void ReadWarnCurrent()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.Emax_LD1_LowPower, 0x04);
            WarnCurrent1 = buffer[0] / 1000.0;
            WarnCurrent2 = buffer[1] / 1000.0;
        }

        /// <summary>
        /// Polled through the queue on every cycle. MCUErrCode bits 0–3 are the LD1–LD4 over flags,
        /// 0x10 is the leak flag and 0x40 the first-beng current flag; bit 0x20 is not mapped. The
        /// CPLD error register is shown as four hex digits and sets bOtherError when it is nonzero.
        /// </summary>
        private void ReadLDAlarmState()
        {
            ushort status = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.MCUErrCode, 0x01)[0];
            bLD1OverState = ((status & 0x0001) == 0x0001);
            bLD2OverState = ((status & 0x0002) == 0x0002);
            bLD3OverState = ((status & 0x0004) == 0x0004);
            bLD4OverState = ((status & 0x0008) == 0x0008);
            bLaserLeakState = ((status & 0x0010) == 0x0010);
            bFirstBengCurrentError = ((status & 0x0040) == 0x0040);
            // While any of these flags stays set, each poll (about every 500 ms) starts another
            // UpdateStateWithError thread.
            if (bLD1OverState || bLD2OverState || bLD3OverState || bLD4OverState || bFirstBengCurrentError)
            {
                UpdateStateWithError();
            }

            ushort status2 = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.CPLDErrCode, 0x01)[0];
            ErrorCode = string.Format("{0:X4}",status2);
            if (status2 > 0)
            {
                bOtherError = true;
            }
            else
            {
                bOtherError = false;
            }
        }

        /// <summary>
        /// 异常发生时刷新当前状态
        /// </summary>
        private void UpdateStateWithError()
        {
            // Starts a short-lived thread that waits 600 ms and then copies the device State flags
            // into the four Enable toggles. It takes no lock; it uses whatever values the last
            // ReadCPLDState left, and the wait is longer than the 500 ms polling interval so that
            // a newer read can land first.
            new System.Threading.Thread(() =>   //采用异常读取机制
            {
                System.Threading.Thread.Sleep(600);
                bP18Enable = bP18State;
                bP19Enable = bP19State;
                bRedLightEnable = bRedLightState;
                bPdEnable = bPDEnableState;
            }).Start();
        }

        /// <summary>
        /// Packs Ld1Valid–Ld4Valid into bits 0–3, so LD1 and LD2 valid give 0x03.
        /// </summary>
        private void WriteLdSwitch()
        {
            ushort buffer = 0;
            if (Ld1Valid)
            {
                buffer += 0x0001;
            }
            if (Ld2Valid)
            {
                buffer += 0x0002;
            }
            if (Ld3Valid)
            {
                buffer += 0x0004;
            }
            if (Ld4Valid)
            {
                buffer += 0x0008;
            }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LDSwitch, buffer);
        }

        /// <summary>
        /// Bits 0–3 map to Ld1Valid–Ld4Valid as read; the FunctionCommand cascade is not applied
        /// here.
        /// </summary>
        private void ReadLdSwitch()
        {
            ushort buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.LDSwitch, 0x01)[0];
            Ld1Valid = ((buffer & 0x0001) == 0x0001);
            Ld2Valid = ((buffer & 0x0002) == 0x0002);
            Ld3Valid = ((buffer & 0x0004) == 0x0004);
            Ld4Valid = ((buffer & 0x0008) == 0x0008);
        }

        /// <summary>
        /// A zero value is skipped rather than divided; 35 writes 50000 / 35 = 1428.
        /// </summary>
        private void WriteLD1DivFreq()
        {
            if (Ld1DivFreq > 0)
            {
                ushort add = Convert.ToUInt16(50000 / Ld1DivFreq);  //设置为50kHz单位
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LD1OutDivFreqAddr, add);
            }
        }

        /// <summary>
        /// Reverses WriteLD1DivFreq with integer division, so 1428 reads back as 35; a zero
        /// register leaves Ld1DivFreq unchanged.
        /// </summary>
        private void ReadLD1DivFreq()
        {
            ushort buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.LD1OutDivFreqAddr, 0x01)[0];
            if (buffer > 0)
            {
                Ld1DivFreq = Convert.ToUInt16(50000 / buffer);  //设置为50kHz单位
            }
        }

        /// <summary>
        /// The offset is × 100, so 0.5 → 50; ReadHighFreqCurrentOffset divides by 100 and rounds to
        /// two decimals. A negative value or one above 655.35 makes Convert.ToUInt16 throw.
        /// </summary>
        private void WriteHighFreqCurrentOffset()
        {
            ushort buffer = Convert.ToUInt16(LD1HighFryCurrentOffset * 100);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LD1HighFryCurrentOffset, buffer);
        }

        private void ReadHighFreqCurrentOffset()
        {
            ushort[] buffer = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, (ushort)eRegisterAddress.LD1HighFryCurrentOffset, 0x01);
            LD1HighFryCurrentOffset = Math.Round(buffer[0] / 100.0, 2);
        }

        /// <summary>
        /// Queues the close behind whatever is already pending, so writes queued earlier still run
        /// before SetBaudRateFlag is written and the queue thread exits.
        /// </summary>
        public void AddCloseConnectedToQueue()
        {
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.CloseConneced);
            }
        }
        /// <summary>
        /// Runs on the queue thread just before it marks the link down and leaves its loop.
        /// </summary>
        private void CloseConnected()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SetBaudRateFlag, 0);
        }

        /// <summary>
        /// Runs on the queue thread. It writes 1 to BootMode and sets CoolMainContent.isUpdateMode.
        /// A failure is shown in a message box and handled here, so unlike other commands it
        /// neither clears the queue nor sends MessageToken.Conneced.
        /// </summary>
        private void SetUpdateMode()
        {
            try
            {
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.BootMode, 1);
                CoolMainContent.isUpdateMode = true;
                System.Diagnostics.Trace.WriteLine("更新模式scucess");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"));
            }
        }

        /// <summary>
        /// Prepares the device and this view model for the boot-mode write. P19 and then P18 are
        /// written off if the device reports them on, and red light is written off. isConnected is
        /// then set false, so FunctionCommand ignores input and polling stops enqueuing, and the
        /// polling thread is aborted. The UpdateMode command is queued last, so commands already
        /// pending run first.
        /// </summary>
        public void UpdateMode()
        {
            if (bP19State)
            {
                bP19Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP19, Convert.ToUInt16(bP19Enable));
            }
            if (bP18State)
            {
                bP18Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.SWP18, Convert.ToUInt16(bP18Enable));
            }
            Thread.Sleep(50);
            bRedLightEnable = false;
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, (ushort)eRegisterAddress.LightnessCtrl, Convert.ToUInt16(bRedLightEnable));           
            ModbusFactory.GetInstance().isConnected = false;
            CloseThread();
            Thread.Sleep(50);
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.UpdateMode);
            }
        }

        public bool PluseWidthVisibility
        {
            get { return _pluseWidthVisibility; }
            set { _pluseWidthVisibility = value; RaisePropertyChanged("PluseWidthVisibility"); }
        }

        public bool HeadPluseHeightVisibility
        {
            get { return _headPluseHeightVisibility; }
            set { _headPluseHeightVisibility = value; RaisePropertyChanged("HeadPluseHeightVisibility"); }
        }

        /// <summary>
        /// InitValue sets this true for both connection types.
        /// </summary>
        public bool bUpdatePageVisibility
        {
            get { return _bUpdatePageVisibility; }
            set { _bUpdatePageVisibility = value; RaisePropertyChanged("bUpdatePageVisibility"); }
        }

        #endregion
    }
}

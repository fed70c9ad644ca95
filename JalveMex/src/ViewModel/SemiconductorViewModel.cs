/*
 * Binds a WPF view to a device reached over Modbus at unit address 0x7F. It shows the device's
 * status bits, currents, temperature and board info, and writes its settings back to holding
 * registers. InitValue starts two background threads that share queueCommand under a lock on the
 * queue itself. ReadDataThread does a one-off startup read and then, every 500 ms while connected,
 * enqueues any poll commands not already waiting; ExecuteQueueThread wakes every 20 ms, dequeues
 * one command and runs the matching read or write while still holding the lock. A command that
 * throws on the queue thread marks the link down, empties the queue, sends MessageToken.Conneced
 * and ends that thread. UI actions such as FunctionCommand, ClearWarning and the public Write
 * methods write registers directly on the calling thread, while the bulk parameter write, the
 * flash write, closing and update mode go through the queue.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Input;
using JalveMex.Common;
using System.Threading;
using JalveMex.Modbus;
using System.Diagnostics;
using System.Collections.Generic;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.ViewModel
{
    public class SemiconductorViewModel : ViewModelBase
    {
        /// <summary>
        /// Modbus unit id passed to every read and write in this class.
        /// </summary>
        byte SlaveAddress = 0x7F;

        double resistanceCoefficient = 0.1;

        /// <summary>
        /// Runs ReadDataThread; InitValue replaces it and CloseThread aborts it.
        /// </summary>
        Thread readStatusThread;

        /// <summary>
        /// Runs ExecuteQueueThread, the only place commands are dequeued; it ends by itself after a
        /// CloseConneced command or after any command throws.
        /// </summary>
        Thread queueThread;

        /// <summary>
        /// Pending device operations shared by the UI, the polling thread and the queue thread.
        /// Every Enqueue, Dequeue and Clear in this class happens inside lock(queueCommand), and
        /// the polling thread checks Contains before adding, so each poll command waits in the
        /// queue at most once.
        /// </summary>
        Queue<eQueueCommond> queueCommand = new Queue<eQueueCommond>();

        int _selectedIndex;

        string _userMode = string.Empty;

        bool _bFactoryMode;

        bool _bDebugMode;

        /// <summary>
        /// 连接方式，网口or串口
        /// </summary>
        string _connectType = string.Empty;

        ushort _curPower;

        ushort _curFrequency;

        ushort _curPulseWidth;

        bool _bCPLDConfigOk;

        bool _bPU1EnableState;

        bool _bPU2EnableState;

        bool _bPDEnableState;

        bool _bLaserEnableState;

        bool _bStopFastState;

        bool _bP18State;

        bool _bP19State;

        bool _bOpenLaserState;

        bool _bRedLightState;

        bool _b24VOverState;

        bool _b24VDownState;

        bool _bTempWarnState;

        bool _bLaserLeakState;

        bool _bPD1State;

        bool _bPD2State;

        bool _bPD3State;

        bool _bPD4State;

        bool _bLD1OverState;

        bool _bLD2OverState;

        bool _bLD3OverState;

        bool _bLD4OverState;

        bool _bFirstBengCurrentError;

        ushort _ld1Current;

        ushort _ld2Current;

        ushort _ld3Current;

        ushort _ld4Current;

        ushort _temperatureValue;

        bool _bOtherError;

        string _errorCode = string.Empty;

        ushort _power;

        /// <summary>
        /// Editable target frequency, shown until ReadDataThread overwrites it with the value read
        /// from the device; a value of 0 makes WriteFrequency throw DivideByZeroException.
        /// </summary>
        ushort _frequency = 20;

        ushort _pulseWidth;

        #region 界面控制

        bool _bGUICtrlAll;

        bool _bGUICtrlPower;

        bool _bGUICtrlFrequency;

        bool _bGUICtrlOpenLaser;

        bool _bP18Enable;

        bool _bP19Enable;

        bool _bPdEnable;

        bool _bRedLightEnable;

        bool _bStopFast;

        bool _noLinearEnable;

        #endregion

        #region 板卡信息

        /// <summary>
        /// These three fields are unpacked from register 27 by ReadMatchCode; their setters notify
        /// MatchCode, whose getter recomputes the code from all three.
        /// </summary>
        byte _deviceType;

        byte _deviceSubType;

        ushort _devicePower;

        string _matchCode = string.Empty;

        string _sn = string.Empty;

        string _productionDate = string.Empty;

        string _cpldVer = string.Empty;

        string _mcuVer = string.Empty;

        string _hwVersion = string.Empty;

        string _lightHWVersion = string.Empty;

        string _IPAdrress = string.Empty;


        #endregion

        #region 频率

        ushort _defultMinFrequency = 10;

        ushort _defultMaxFrequency = 230;

        /// <summary>
        /// Starting limits until ReadMaxMinFrequency replaces each one whose divider register is
        /// non-zero; WriteMaxMinFrequency turns each into a divider, so none of them may be 0.
        /// </summary>
        ushort _minFrequency = 20;

        ushort _maxFrequency = 60;

        ushort _midFrequency = 60;

        /// <summary>
        /// Written to register 161 in hundredths, so the default 13 goes out as 1300;
        /// HighFryCurrent goes to register 162 the same way, 16 as 1600.
        /// </summary>
        double _lowFryCurrent = 13;

        double _highFryCurrent = 16;

        #endregion

        #region 温度报警和PD检测控制
        /// <summary>
        /// Sent unscaled to register 35 by WriteWarnTemperature and read back from the same
        /// register.
        /// </summary>
        ushort _warnTemperature = 55;

        /// <summary>
        /// Stored on the device in tenths. WriteMaxMinFrequency sends Ld12Delay * 10 to register
        /// 163, and ReadMaxMinFrequency divides by 10 with integer division, so a register value of
        /// 57 reads back as 5.
        /// </summary>
        ushort _ld12Delay;

        /// <summary>
        /// Bits 0-3 of register 144, one per PD input, packed by WritePdValid and unpacked by
        /// ReadPdValid.
        /// </summary>
        bool _pd1Valid = false;

        bool _pd2Valid = false;

        bool _pd3Valid = false;

        bool _pd4Valid = false;

        /// <summary>
        /// Bits 0-3 of register 159, packed by WriteLdSwitch and unpacked by ReadLdSwitch.
        /// </summary>
        bool _ld1Valid = false;

        bool _ld2Valid = false;

        bool _ld3Valid = false;

        bool _ld4Valid = false;

        #endregion

        #region 电流检测校验
        /// <summary>
        /// Written in thousandths to register 306, with coefficient 2 going to registers 307-309,
        /// so the default 1 goes out as 1000.
        /// </summary>
        double _ADCcoefficient1 = 1;

        double _ADCcoefficient2 = 1;

        /// <summary>
        /// Written to registers 310-313 in thousandths: the default 20 goes out as 20000 to
        /// register 310, and WarnCurrent2's 1 as 1000 to each of 311-313. A value above 65.535
        /// makes Convert.ToUInt16 throw OverflowException.
        /// </summary>
        double _warnCurrent1 = 20;

        double _warnCurrent2 = 1;
        #endregion

        #region 光纤1和光纤2电流分段
        /// <summary>
        /// Two sets of six values held in registers 147-158; ReadLdCurrentParameters shows the slot
        /// of each. Currents are stored in hundredths on the device, and powers pass through
        /// DataConverters.
        /// </summary>
        double _ld1_PowerOnCurrent;

        double _ld1_PerCurrent;

        ushort _ld1_MinPower = 5;

        double _ld1_MinCurrent = 4;

        ushort _ld1_MaxPower = 20;

        double _ld1_MaxCurrent = 16;

        double _ld2_PowerOnCurrent;

        double _ld2_PerCurrent;

        ushort _ld2_MinPower = 25;

        double _ld2_MinCurrent = 1;

        ushort _ld2_MaxPower = 100;

        double _ld2_MaxCurrent = 16;
        #endregion

        #region 命令声明
        /// <summary>
        /// Each access of the getter builds a new RelayCommand and stores it in this field, so the
        /// field holds the last instance handed out.
        /// </summary>
        RelayCommand _clearWarningCmd;
        public ICommand ClearWarningCmd
        {
            get
            {
                return _clearWarningCmd = new RelayCommand(ClearWarning);
            }
        }

        /// <summary>
        /// Only enqueues the bulk write. The registers are written later by the queue thread, so a
        /// Modbus failure there takes the disconnect path of ExecuteQueueThread.
        /// </summary>
        RelayCommand _writeDataToMCUCmd;
        public ICommand WriteDataToMCUCmd
        {
            get
            {
                return _writeDataToMCUCmd = new RelayCommand(EnqueueWriteDataToMCU);
            }
        }

        /// <summary>
        /// Enqueues WriteDataToFlash, which sets register 316 to 1 once it reaches the front of the
        /// queue.
        /// </summary>
        RelayCommand _writeDataToFlashCmd;
        public ICommand WriteDataToFlashCmd
        {
            get
            {
                return _writeDataToFlashCmd = new RelayCommand(EnqueueWriteDataToFlash);
            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// Resets the view model for a fresh connection. It takes the user and mode flags from
        /// CoolMainContent, drops pending commands, clears isUpdateMode, restarts both worker
        /// threads and sets the connection label. It returns true on every path.
        /// </summary>
        public bool InitValue()
        {
            bFactoryMode = CoolMainContent.bFactoryMode;
            bDebugMode = CoolMainContent.bDebugMode;
            UserMode = CoolMainContent.UserMode;
            // Cleared before the threads restart so that nothing left from an earlier session runs
            // against the new connection.
            lock (queueCommand)
            {
                queueCommand.Clear();
            }
            CoolMainContent.isUpdateMode = false;
            // An earlier polling thread is aborted before a new one is made, so two polling loops
            // do not keep running side by side.
            if (readStatusThread != null)
            {
                readStatusThread.Abort();
                readStatusThread = null;
            }
            readStatusThread = new Thread(ReadDataThread);
            // IsBackground lets the process exit without waiting for these endless loops.
            readStatusThread.IsBackground = true;
            readStatusThread.Start();

            // Any old queue thread, whether still running or already ended, is dropped before a
            // new one starts consuming queueCommand.
            if (queueThread != null)
            {
                queueThread.Abort();
                queueThread = null;
            }
            queueThread = new Thread(ExecuteQueueThread);
            queueThread.IsBackground = true;
            queueThread.Start();

            // RTU connections show the serial port name; any other Modbus type shows the fixed
            // network label.
            if (CoolMainContent.eModbusType == eModbusType.RTU)
            {
                ConnectType = CoolMainContent.ComName;
            }
            else
            {
                ConnectType = "网口";
            }

            return true;
        }

        /// <summary>
        /// Each pass checks the count, then dequeues and runs one command with the lock held, so
        /// producers block until the current Modbus transaction finishes; it then sleeps 20 ms. It
        /// leaves the loop, ending the thread, after a CloseConneced command or when any command
        /// throws.
        /// </summary>
        void ExecuteQueueThread()
        {
            while (true)
            {
                if (queueCommand.Count > 0)
                {
                    lock (queueCommand)
                    {
                        eQueueCommond cmd = queueCommand.Dequeue();
                        Trace.WriteLine(string.Format("cmd = {0}",cmd));
                        try
                        {
                            // A command that matches none of these branches is dequeued, traced
                            // and dropped.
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
                                // The close writes register 31 = 0 first. The loop then exits with
                                // no further sleep, and commands still queued stay there until
                                // InitValue clears them.
                                CloseConnected();
                                ModbusFactory.GetInstance().isConnected = false;
                                break;
                            }
                            else if(cmd == eQueueCommond.UpdateMode)
                            {
                                // SetUpdateMode catches its own exceptions, so a failed
                                // update-mode write shows a message box instead of taking the
                                // disconnect path below, and the loop keeps running.
                                SetUpdateMode();
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception thrown by a command ends this thread. The link is
                            // flagged down so the polling loop stops enqueuing, pending commands
                            // are discarded, and MessageToken.Conneced goes to the messenger's
                            // listeners.
                            ModbusFactory.GetInstance().isConnected = false;
                            queueCommand.Clear();
                            Messenger.Default.Send<MessageToken>(MessageToken.Conneced);
                            break;
                        }
                    }
                }

                // Sleeps 20 ms between passes, whether or not a command ran.
                Thread.Sleep(20);
            }
        }
        /// <summary>
        /// Runs once per InitValue. It clears the four output toggles, reads the device's info,
        /// states and stored parameters directly, and seeds the editable Power, Frequency and
        /// PulseWidth from the values just read. It then polls forever by enqueuing read commands
        /// every 500 ms.
        /// </summary>
        void ReadDataThread()
        {
            // The four output toggles start off; UpdateStateWithError is what later copies the
            // hardware states into them.
            bP18Enable = false;
            bP19Enable = false;
            bRedLightEnable = false;
            bPdEnable = false;
            
            // These startup reads run on this thread without the queue lock, while the queue
            // thread is already running.
            try
            {
                // The first read that throws skips every read after it in this block, so those
                // properties keep their defaults or earlier values.
                ReadDeviceBaseInfo();
                ReadCPLDState();

                ReadInOutCtrlState();
                ReadMatchCode();
                ReadCurPowerFreyPlusewidth();
                ReadMaxMinFrequency();
                ReadPdValid();
                ReadWarnCurrent();

                ReadLdCurrentParameters();
                ReadLDCurrentAdcCeeficient();
                ReadLdSwitch();
                ReadWarnTemperature();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failed read marks the link down and asks the UI to reconnect, as the queue thread
                // does. An abort from InitValue or CloseThread is no failure.
                ModbusFactory.GetInstance().isConnected = false;
                Messenger.Default.Send<MessageToken>(MessageToken.Conneced);
                return;
            }

            // Seeds the editable fields with the device's current power, frequency and pulse
            // width, so the edit controls open on read values rather than on defaults such as
            // Frequency = 20.
            Power = CurPower;
            Frequency = CurFrequency;
            PulseWidth = CurPulseWidth;
            while (true)
            {
                // Polling pauses while the link is flagged down. The loop itself keeps running and
                // resumes enqueuing once isConnected is true again.
                if (ModbusFactory.GetInstance().isConnected)
                {
                    lock (queueCommand)
                    {
                        // Contains keeps each poll command in the queue at most once, so a slow
                        // queue thread does not build a backlog of repeated reads.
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
                Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Stops only the polling thread. The queue thread keeps running, which UpdateMode relies
        /// on to execute the UpdateMode command it enqueues right after calling this.
        /// </summary>
        public void CloseThread()
        {
            if (readStatusThread != null)
            {
                readStatusThread.Abort();
                readStatusThread = null;
            }
        }

        #endregion

        #region 属性
        public int SelectedIndex
        {
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
            get
            {
                return _selectedIndex;
            }
        }

        public string UserMode
        {
            get
            {
                return _userMode;
            }
            set
            {
                _userMode = value;
                RaisePropertyChanged("UserMode");
            }
        }

        public bool bFactoryMode
        {
            get
            {
                return _bFactoryMode;
            }
            set
            {
                _bFactoryMode = value;
                RaisePropertyChanged("bFactoryMode");
            }
        }

        public bool bDebugMode
        {
            get
            {
                return _bDebugMode;
            }
            set
            {
                _bDebugMode = value;
                RaisePropertyChanged("bDebugMode");
            }
        }

        public string ConnectType
        {
            set
            {
                _connectType = value;
                RaisePropertyChanged("ConnectType");
            }
            get
            {
                return _connectType;
            }
        }

        /// <summary>
        /// CurPower, CurFrequency and CurPulseWidth hold the last values read from registers 101,
        /// 102 and 100 by ReadCurPowerFreyPlusewidth. Power, Frequency and PulseWidth further down
        /// are the values the user edits and the Write methods send.
        /// </summary>
        public ushort CurPower
        {
            set
            {
                _curPower = value;
                RaisePropertyChanged("CurPower");
            }
            get
            {
                return _curPower;
            }
        }

        public ushort CurFrequency
        {
            set
            {
                _curFrequency = value;
                RaisePropertyChanged("CurFrequency");
            }
            get
            {
                return _curFrequency;
            }
        }

        public ushort CurPulseWidth
        {
            set
            {
                _curPulseWidth = value;
                RaisePropertyChanged("CurPulseWidth");
            }
            get
            {
                return _curPulseWidth;
            }
        }

        /// <summary>
        /// bCPLDConfigOk through bPD1State are decoded from register 25 by ReadCPLDState on every
        /// poll. They show what the hardware reports, unlike the bP18Enable-style toggles that hold
        /// what the user asked for.
        /// </summary>
        public bool bCPLDConfigOk
        {
            get
            {
                return _bCPLDConfigOk;
            }
            set
            {
                _bCPLDConfigOk = value;
                RaisePropertyChanged("bCPLDConfigOk");
            }
        }

        public bool bPU1EnableState
        {
            get
            {
                return _bPU1EnableState;
            }
            set
            {
                _bPU1EnableState = value;
                RaisePropertyChanged("bPU1EnableState");
            }
        }

        public bool bPU2EnableState
        {
            get
            {
                return _bPU2EnableState;
            }
            set
            {
                _bPU2EnableState = value;
                RaisePropertyChanged("bPU2EnableState");
            }
        }

        public bool bPDEnableState
        {
            get
            {
                return _bPDEnableState;
            }
            set
            {
                _bPDEnableState = value;
                RaisePropertyChanged("bPDEnableState");
            }
        }

        public bool bLaserEnableState
        {
            get
            {
                return _bLaserEnableState;
            }
            set
            {
                _bLaserEnableState = value;
                RaisePropertyChanged("bLaserEnableState");
            }
        }

        public bool bStopFastState
        {
            get
            {
                return _bStopFastState;
            }
            set
            {
                _bStopFastState = value;
                RaisePropertyChanged("bStopFastState");
            }
        }

        public bool bP18State
        {
            get
            {
                return _bP18State;
            }
            set
            {
                _bP18State = value;
                RaisePropertyChanged("bP18State");
            }
        }

        public bool bP19State
        {
            get
            {
                return _bP19State;
            }
            set
            {
                _bP19State = value;
                RaisePropertyChanged("bP19State");
            }
        }

        public bool bOpenLaserState
        {
            get
            {
                return _bOpenLaserState;
            }
            set
            {
                _bOpenLaserState = value;
                RaisePropertyChanged("bOpenLaserState");
            }
        }

        public bool bRedLightState
        {
            get
            {
                return _bRedLightState;
            }
            set
            {
                _bRedLightState = value;
                RaisePropertyChanged("bRedLightState");
            }
        }

        public bool b24VOverState
        {
            get
            {
                return _b24VOverState;
            }
            set
            {
                _b24VOverState = value;
                RaisePropertyChanged("b24VOverState");
            }
        }

        public bool b24VDownState
        {
            get
            {
                return _b24VDownState;
            }
            set
            {
                _b24VDownState = value;
                RaisePropertyChanged("b24VDownState");
            }
        }

        public bool bTempWarnState
        {
            get
            {
                return _bTempWarnState;
            }
            set
            {
                _bTempWarnState = value;
                RaisePropertyChanged("bTempWarnState");
            }
        }

        public bool bLaserLeakState
        {
            get
            {
                return _bLaserLeakState;
            }
            set
            {
                _bLaserLeakState = value;
                RaisePropertyChanged("bLaserLeakState");
            }
        }

        public bool bPD1State
        {
            get
            {
                return _bPD1State;
            }
            set
            {
                _bPD1State = value;
                RaisePropertyChanged("bPD1State");
            }
        }

        public bool bPD2State
        {
            get
            {
                return _bPD2State;
            }
            set
            {
                _bPD2State = value;
                RaisePropertyChanged("bPD2State");
            }
        }

        public bool bPD3State
        {
            get
            {
                return _bPD3State;
            }
            set
            {
                _bPD3State = value;
                RaisePropertyChanged("bPD3State");
            }
        }

        public bool bPD4State
        {
            get
            {
                return _bPD4State;
            }
            set
            {
                _bPD4State = value;
                RaisePropertyChanged("bPD4State");
            }
        }

        /// <summary>
        /// The four LD over-states are set from register 317 by ReadLDAlarmState on each poll.
        /// </summary>
        public bool bLD1OverState
        {
            get
            {
                return _bLD1OverState;
            }
            set
            {
                _bLD1OverState = value;
                RaisePropertyChanged("bLD1OverState");
            }
        }

        public bool bLD2OverState
        {
            get
            {
                return _bLD2OverState;
            }
            set
            {
                _bLD2OverState = value;
                RaisePropertyChanged("bLD2OverState");
            }
        }

        public bool bLD3OverState
        {
            get
            {
                return _bLD3OverState;
            }
            set
            {
                _bLD3OverState = value;
                RaisePropertyChanged("bLD3OverState");
            }
        }

        public bool bLD4OverState
        {
            get
            {
                return _bLD4OverState;
            }
            set
            {
                _bLD4OverState = value;
                RaisePropertyChanged("bLD4OverState");
            }
        }

        public bool bFirstBengCurrentError
        {
            get
            {
                return _bFirstBengCurrentError;
            }
            set
            {
                _bFirstBengCurrentError = value;
                RaisePropertyChanged("bFirstBengCurrentError");
            }
        }

        /// <summary>
        /// Raw values of registers 301-304, one per LD, shown without scaling.
        /// </summary>
        public ushort Ld1Current
        {
            get
            {
                return _ld1Current;
            }
            set
            {
                _ld1Current = value;
                RaisePropertyChanged("Ld1Current");
            }
        }

        public ushort Ld2Current
        {
            get
            {
                return _ld2Current;
            }
            set
            {
                _ld2Current = value;
                RaisePropertyChanged("Ld2Current");
            }
        }

        public ushort Ld3Current
        {
            get
            {
                return _ld3Current;
            }
            set
            {
                _ld3Current = value;
                RaisePropertyChanged("Ld3Current");
            }
        }

        public ushort Ld4Current
        {
            get
            {
                return _ld4Current;
            }
            set
            {
                _ld4Current = value;
                RaisePropertyChanged("Ld4Current");
            }
        }

        /// <summary>
        /// Raw value of register 305, shown without scaling.
        /// </summary>
        public ushort TemperatureValue
        {
            get
            {
                return _temperatureValue;
            }
            set
            {
                _temperatureValue = value;
                RaisePropertyChanged("TemperatureValue");
            }
        }

        public bool bOtherError
        {
            get
            {
                return _bOtherError;
            }
            set
            {
                _bOtherError = value;
                RaisePropertyChanged("bOtherError");
            }
        }

        /// <summary>
        /// Register 318 as four hex digits; ReadLDAlarmState sets bOtherError to true whenever that
        /// register is non-zero.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
                RaisePropertyChanged("ErrorCode");
            }
        }

        /// <summary>
        /// Sent to register 127 by WritePower after conversion through DataConverters.
        /// </summary>
        public ushort Power
        {
            get
            {
                return _power;
            }
            set
            {
                _power = value;
                RaisePropertyChanged("Power");
            }
        }

        /// <summary>
        /// WriteFrequency turns this value into a clock divider before writing it.
        /// </summary>
        public ushort Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                _frequency = value;
                RaisePropertyChanged("Frequency");
            }
        }

        public ushort PulseWidth
        {
            get
            {
                return _pulseWidth;
            }
            set
            {
                _pulseWidth = value;
                RaisePropertyChanged("PulseWidth");
            }
        }

        #region 界面控制

        public bool bGUICtrlAll
        {
            get
            {
                return _bGUICtrlAll;
            }
            set
            {
                _bGUICtrlAll = value;
                // Setting the master switch overwrites the three individual switches, each of
                // which raises its own change notification before bGUICtrlAll's.
                bGUICtrlPower = _bGUICtrlAll;
                bGUICtrlFrequency = _bGUICtrlAll;
                bGUICtrlOpenLaser = _bGUICtrlAll;
                RaisePropertyChanged("bGUICtrlAll");
            }
        }

        public bool bGUICtrlPower
        {
            get
            {
                return _bGUICtrlPower;
            }
            set
            {
                _bGUICtrlPower = value;
                RaisePropertyChanged("bGUICtrlPower");
            }
        }

        public bool bGUICtrlFrequency
        {
            get
            {
                return _bGUICtrlFrequency;
            }
            set
            {
                _bGUICtrlFrequency = value;
                RaisePropertyChanged("bGUICtrlFrequency");
            }
        }


        public bool bGUICtrlOpenLaser
        {
            get
            {
                return _bGUICtrlOpenLaser;
            }
            set
            {
                _bGUICtrlOpenLaser = value;
                RaisePropertyChanged("bGUICtrlOpenLaser");
            }
        }

        /// <summary>
        /// Requested output states bound to the toggles. FunctionCommand writes them to registers
        /// 131 (P18), 132 (P19), 133 (PD) and 134 (red light), and UpdateStateWithError later
        /// copies the read-back states over them.
        /// </summary>
        public bool bP18Enable
        {
            get
            {
                return _bP18Enable;
            }
            set
            {
                _bP18Enable = value;
                RaisePropertyChanged("bP18Enable");
            }
        }

        public bool bP19Enable
        {
            get
            {
                return _bP19Enable;
            }
            set
            {
                _bP19Enable = value;
                RaisePropertyChanged("bP19Enable");
            }
        }

        public bool bPdEnable
        {
            get
            {
                return _bPdEnable;
            }
            set
            {
                _bPdEnable = value;
                RaisePropertyChanged("bPdEnable");
            }
        }

        public bool bRedLightEnable
        {
            get
            {
                return _bRedLightEnable;
            }
            set
            {
                _bRedLightEnable = value;
                RaisePropertyChanged("bRedLightEnable");
            }
        }

        public bool bStopFast
        {
            get
            {
                return _bStopFast;
            }
            set
            {
                _bStopFast = value;
                RaisePropertyChanged("bStopFast");
            }
        }

        /// <summary>
        /// FunctionCommand writes this value to register 136 as 0 or 1.
        /// </summary>
        public bool NoLinearEnable
        {
            get
            {
                return _noLinearEnable;
            }
            set
            {
                _noLinearEnable = value;
                RaisePropertyChanged("NoLinearEnable");
            }
        }
        #endregion

        /// <summary>
        /// Handles every toggle in the view through one command whose parameter names the property
        /// just changed. The handler reads that property's current value, so the binding must
        /// already have stored the new state. While the link is down it does nothing, leaving the
        /// property changed locally but unwritten; otherwise it writes directly on the calling
        /// thread, outside the queue.
        /// </summary>
        public ICommand FunctionCommand
        {
            get
            {
                // The getter returns a new RelayCommand on each access, and its CanExecute returns
                // true for any parameter.
                return new RelayCommand<string>((parameter) =>
                {
                    if (!ModbusFactory.GetInstance().isConnected)
                    {
                        return;
                    }
                    switch (parameter)
                    {
                        #region 界面切换
                        case "bGUICtrlAll":
                            {
                                // Turning the master switch off first drops any active red light,
                                // P19 and P18 outputs (registers 134, 132, 131) before the control
                                // register is rewritten. PD is left as it is here, unlike in the
                                // bGUICtrlOpenLaser case.
                                if (!bGUICtrlAll)
                                {
                                    if (bRedLightState)
                                    {
                                        bRedLightEnable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 134, Convert.ToUInt16(bRedLightEnable));
                                    }
                                    if (bP19Enable || bP19State)
                                    {
                                        bP19Enable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 132, Convert.ToUInt16(bP19Enable));
                                    }

                                    if (bP18Enable || bP18State)
                                    {
                                        bP18Enable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 131, Convert.ToUInt16(bP18Enable));
                                    }

                                    // The pulse-width flag is passed as false in every call from
                                    // this command, so bit 2 of register 126 is cleared on each
                                    // write made here.
                                    WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false,bGUICtrlOpenLaser);
                                }
                                else
                                {
                                    WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                }
                                // Re-syncs the toggles with the hardware states about 600 ms
                                // later, whichever branch ran.
                                UpdateStateWithError();
                            }
                            break;
                        case "bGUICtrlPower":
                            {
                                WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                            }
                            break;
                        case "bGUICtrlFrequency":
                            {
                                WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                            }
                            break;
                        case "bGUICtrlOpenLaser":
                            {
                                // Turning open-laser control off also shuts the red light, P19,
                                // P18 and PD before the control register is written. Turning it on
                                // only writes the register and re-syncs the toggles.
                                if (!bGUICtrlOpenLaser)
                                {
                                    if (bRedLightState)
                                    {
                                        bRedLightEnable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 134, Convert.ToUInt16(bRedLightEnable));
                                    }
                                    if (bP19Enable || bP19State)
                                    {
                                        bP19Enable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 132, Convert.ToUInt16(bP19Enable));
                                    }

                                    if (bP18Enable || bP18State)
                                    {
                                        bP18Enable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 131, Convert.ToUInt16(bP18Enable));
                                    }
                                    if (bPdEnable || bPDEnableState)
                                    {
                                        bPdEnable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 133, Convert.ToUInt16(bPdEnable));
                                    }
                                    // Unlike the master-switch case, no re-sync is scheduled after
                                    // switching off here.
                                    WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                }
                                else
                                {

                                    WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, false, bGUICtrlOpenLaser);
                                    UpdateStateWithError();
                                }
                            }
                            break;
                        #endregion

                        #region 出光控制
                        case "bP18Enable":
                            {
                                // Any change to P18 first switches the red light off if the light
                                // is reported on or requested, so P18 is never written while the
                                // red light stays enabled.
                                if (bRedLightState || bRedLightEnable)
                                {
                                    bRedLightEnable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 134, Convert.ToUInt16(bRedLightEnable));
                                }
                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 131, Convert.ToUInt16(bP18Enable));
                            }
                            break;
                        // P19 and PD write their own register directly without touching any other
                        // output.
                        case "bP19Enable":
                            {
                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 132, Convert.ToUInt16(bP19Enable));
                            }
                            break;
                        case "bPdEnable":
                            {
                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 133, Convert.ToUInt16(bPdEnable));
                            }
                            break;
                        case "bRedLightEnable":
                            {
                                // Enabling the red light first turns P19 and P18 off. The 50 ms
                                // pause is taken in both directions, between those writes and the
                                // red-light write.
                                if (bRedLightEnable)
                                {
                                    if (bP19Enable || bP19State)
                                    {
                                        bP19Enable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 132, Convert.ToUInt16(bP19Enable));
                                    }
                                    if (bP18Enable || bP18State)
                                    {
                                        bP18Enable = false;
                                        ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 131, Convert.ToUInt16(bP18Enable));
                                    }
                                }
                                Thread.Sleep(50);
                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 134, Convert.ToUInt16(bRedLightEnable));
                            }
                            break;
                        case "NoLinearEnable":
                            {
                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 136, Convert.ToUInt16(NoLinearEnable));
                            }
                            break;
                        #endregion
                        default: break;
                    }
                }, (parameter) => { return true; });
            }
        }

        /// <summary>
        /// Asks for confirmation in a localized message box. On OK it turns P19 and then P18 off
        /// and pulses register 138 from 1 back to 0, all on the calling thread and outside the
        /// queue; Cancel writes nothing.
        /// </summary>
        public void ClearWarning()
        {
            if (MessageBox.Show(CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt_ClearAlarm"), CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                bP18Enable = false;
                bP19Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 132, Convert.ToUInt16(bP19Enable));                
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 131, Convert.ToUInt16(bP18Enable));
                // The 1 is held only for the 10 ms pause, and register 138 is left at 0
                // afterwards.
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 138, 1);
                Thread.Sleep(10);
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 138, 0);
            }
        }


        /// <summary>
        /// The getter recomputes the code from DeviceType, DevicePower and DeviceSubType on every
        /// read, so a value set through the setter lasts only until the next get.
        /// </summary>
        public string MatchCode
        {
            get
            {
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
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
                RaisePropertyChanged("MatchCode");
            }
        }

        public byte DeviceSubType
        {
            get
            {
                return _deviceSubType;
            }
            set
            {
                _deviceSubType = value;
                RaisePropertyChanged("MatchCode"); 
            }
        }

        public ushort DevicePower
        {
            get
            {
                return _devicePower;
            }
            set
            {
                _devicePower = value;
                RaisePropertyChanged("MatchCode");
            }
        }


        public string SN
        {
            get
            {
                return _sn;
            }
            set
            {
                _sn = value;
                RaisePropertyChanged("SN");
            }
        }

        /// <summary>
        /// Converts SN with CommonFunction.StringToUshort and copies the words into an
        /// eight-register buffer written from register 9, with unused slots left at 0. An empty or
        /// null SN writes nothing, and a result longer than eight words throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void WriteSN()
        {
            if (string.IsNullOrEmpty(SN))
            {
                return;
            }
            ushort[] snShort = CommonFunction.StringToUshort(SN);
            ushort[] write = new ushort[8];
            for (int i = 0; i < snShort.Length; i++)
            {
                write[i] = snShort[i];
            }
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 9, write);
        }
        public string ProductionDate
        {
            get
            {
                return _productionDate;
            }
            set
            {
                _productionDate = value;
                RaisePropertyChanged("ProductionDate"); 
            }
        }

        public string CPLDVersion
        {
            get
            {
                return _cpldVer;
            }
            set
            {
                _cpldVer = value;
                RaisePropertyChanged("CPLDVersion");
            }
        }

        public string MCUVersion
        {
            get
            {
                return _mcuVer;
            }
            set
            {
                _mcuVer = value;
                RaisePropertyChanged("MCUVersion"); 
            }
        }

        public string HWVersion
        {
            get
            {
                return _hwVersion;
            }
            set
            {
                _hwVersion = value;
                RaisePropertyChanged("HWVersion");
            }
        }

        public string LightHWVersion
        {
            get
            {
                return _lightHWVersion;
            }
            set
            {
                _lightHWVersion = value;
                RaisePropertyChanged("LightHWVersion");
            }
        }

        public string IPAdrress
        {
            get
            {
                return _IPAdrress;
            }
            set
            {
                _IPAdrress = value;
                RaisePropertyChanged("IPAdrress");
            }
        }

        /// <summary>
        /// Needs exactly four dot-separated parts, each parsed by Convert.ToByte, which throws for
        /// non-numbers or values above 255. The four bytes are packed by
        /// CommonFunction.BytesToUshort and written to registers 32-33; an empty string or a wrong
        /// number of parts writes nothing.
        /// </summary>
        public void WriteIP()
        {
            if (string.IsNullOrEmpty(IPAdrress))
            {
                return;
            }
            string[] substr = IPAdrress.Split('.');
            if (substr.Length != 4)
            {
                return;
            }
            ushort[] writeData = new ushort[2];
            byte ip1 = Convert.ToByte(substr[0]);
            byte ip2 = Convert.ToByte(substr[1]);
            byte ip3 = Convert.ToByte(substr[2]);
            byte ip4 = Convert.ToByte(substr[3]);
            writeData = CommonFunction.BytesToUshort(new byte[] { ip1, ip2, ip3, ip4 });
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 32, writeData);
        }
        /// <summary>
        /// Parses ProductionDate with DateTime.Parse, which uses the current culture and throws
        /// FormatException on unparsable text. It then writes two registers from 17: the year, then
        /// the month and day packed together.
        /// </summary>
        public void WriteProductionDate()
        {
            if (string.IsNullOrEmpty(ProductionDate))
            {
                return;
            }
            ushort[] writeData = new ushort[2];
            DateTime dt= DateTime.Parse(ProductionDate);
            writeData[0] = Convert.ToUInt16(dt.Year);
            byte mon = (byte)(dt.Month & 0xFF);
            byte day = (byte)(dt.Day & 0xff);
            // The shift puts the month in bits 8-15 and the day in bits 0-7, the same layout
            // ReadDeviceBaseInfo splits back apart.
            writeData[1] = Convert.ToUInt16((mon << 8) + day);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 17, writeData);
        }
        public ushort DefultMinFrequency
        {
            get
            {
                return _defultMinFrequency;
            }
            set
            {
                _defultMinFrequency = value;
                RaisePropertyChanged("DefultMinFrequency");
            }
        }

        public ushort DefultMaxFrequency
        {
            get
            {
                return _defultMaxFrequency;
            }
            set
            {
                _defultMaxFrequency = value;
                RaisePropertyChanged("DefultMaxFrequency");
            }
        }

        public ushort MinFrequency
        {
            get
            {
                return _minFrequency;
            }
            set
            {
                _minFrequency = value;
                RaisePropertyChanged("MinFrequency");
            }
        }

        public ushort MaxFrequency
        {
            get
            {
                return _maxFrequency;
            }
            set
            {
                _maxFrequency = value;
                RaisePropertyChanged("MaxFrequency");
            }
        }

        public ushort MidFrequency
        {
            get
            {
                return _midFrequency;
            }
            set
            {
                _midFrequency = value;
                RaisePropertyChanged("MidFrequency");
            }
        }

        public double LowFryCurrent
        {
            get
            {
                return _lowFryCurrent;
            }
            set
            {
                _lowFryCurrent = value;
                RaisePropertyChanged("LowFryCurrent");
            }
        }

        public double HighFryCurrent
        {
            get
            {
                return _highFryCurrent;
            }
            set
            {
                _highFryCurrent = value;
                RaisePropertyChanged("HighFryCurrent");
            }
        }

        public ushort Ld12Delay
        {
            get
            {
                return _ld12Delay;
            }
            set
            {
                _ld12Delay = value;
                RaisePropertyChanged("Ld12Delay");
            }
        }

        public ushort WarnTemperature
        {
            get
            {
                return _warnTemperature;
            }
            set
            {
                _warnTemperature = value;
                RaisePropertyChanged("WarnTemperature");
            }
        }

        public bool Pd1Valid
        {
            get
            {
                return _pd1Valid;
            }
            set
            {
                _pd1Valid = value;
                RaisePropertyChanged("Pd1Valid");
            }
        }

        public bool Pd2Valid
        {
            get
            {
                return _pd2Valid;
            }
            set
            {
                _pd2Valid = value;
                RaisePropertyChanged("Pd2Valid");
            }
        }

        public bool Pd3Valid
        {
            get
            {
                return _pd3Valid;
            }
            set
            {
                _pd3Valid = value;
                RaisePropertyChanged("Pd3Valid");
            }
        }

        public bool Pd4Valid
        {
            get
            {
                return _pd4Valid;
            }
            set
            {
                _pd4Valid = value;
                RaisePropertyChanged("Pd4Valid");
            }
        }

        public bool Ld1Valid
        {
            get
            {
                return _ld1Valid;
            }
            set
            {
                _ld1Valid = value;
                RaisePropertyChanged("Ld1Valid");
            }
        }

        public bool Ld2Valid
        {
            get
            {
                return _ld2Valid;
            }
            set
            {
                _ld2Valid = value;
                RaisePropertyChanged("Ld2Valid");
            }
        }

        public bool Ld3Valid
        {
            get
            {
                return _ld3Valid;
            }
            set
            {
                _ld3Valid = value;
                RaisePropertyChanged("Ld3Valid");
            }
        }
        public bool Ld4Valid
        {
            get
            {
                return _ld4Valid;
            }
            set
            {
                _ld4Valid = value;
                RaisePropertyChanged("Ld4Valid");
            }
        }

        public double ADCcoefficient1
        {
            get
            {
                return _ADCcoefficient1;
            }
            set
            {
                _ADCcoefficient1 = value;
                RaisePropertyChanged("ADCcoefficient1");
            }
        }

        public double ADCcoefficient2
        {
            get
            {
                return _ADCcoefficient2;
            }
            set
            {
                _ADCcoefficient2 = value;
                RaisePropertyChanged("ADCcoefficient2");
            }
        }

        public double WarnCurrent1
        {
            get
            {
                return _warnCurrent1;
            }
            set
            {
                _warnCurrent1 = value;
                RaisePropertyChanged("WarnCurrent1");
            }
        }
        public double WarnCurrent2
        {
            get
            {
                return _warnCurrent2;
            }
            set
            {
                _warnCurrent2 = value;
                RaisePropertyChanged("WarnCurrent2");
            }
        }

        public double Ld1_PowerOnCurrent
        {
            get
            {
                return _ld1_PowerOnCurrent;
            }
            set
            {
                _ld1_PowerOnCurrent = value;
                RaisePropertyChanged("Ld1_PowerOnCurrent");
            }
        }

        public double Ld1_PerCurrent
        {
            get
            {
                return _ld1_PerCurrent;
            }
            set
            {
                _ld1_PerCurrent = value;
                RaisePropertyChanged("Ld1_PerCurrent");
            }
        }

        public ushort Ld1_MinPower
        {
            get
            {
                return _ld1_MinPower;
            }
            set
            {
                _ld1_MinPower = value;
                RaisePropertyChanged("Ld1_MinPower");
            }
        }

        public double Ld1_MinCurrent
        {
            get
            {
                return _ld1_MinCurrent;
            }
            set
            {
                _ld1_MinCurrent = value;
                RaisePropertyChanged("Ld1_MinCurrent");
            }
        }
        public ushort Ld1_MaxPower
        {
            get
            {
                return _ld1_MaxPower;
            }
            set
            {
                _ld1_MaxPower = value;
                RaisePropertyChanged("Ld1_MaxPower");
            }
        }

        public double Ld1_MaxCurrent
        {
            get
            {
                return _ld1_MaxCurrent;
            }
            set
            {
                _ld1_MaxCurrent = value;
                RaisePropertyChanged("Ld1_MaxCurrent");
            }
        }
        public double Ld2_PowerOnCurrent
        {
            get
            {
                return _ld2_PowerOnCurrent;
            }
            set
            {
                _ld2_PowerOnCurrent = value;
                RaisePropertyChanged("Ld2_PowerOnCurrent");
            }
        }

        public double Ld2_PerCurrent
        {
            get
            {
                return _ld2_PerCurrent;
            }
            set
            {
                _ld2_PerCurrent = value;
                RaisePropertyChanged("Ld2_PerCurrent");
            }
        }

        public ushort Ld2_MinPower
        {
            get
            {
                return _ld2_MinPower;
            }
            set
            {
                _ld2_MinPower = value;
                RaisePropertyChanged("Ld2_MinPower");
            }
        }

        public double Ld2_MinCurrent
        {
            get
            {
                return _ld2_MinCurrent;
            }
            set
            {
                _ld2_MinCurrent = value;
                RaisePropertyChanged("Ld2_MinCurrent");
            }
        }
        public ushort Ld2_MaxPower
        {
            get
            {
                return _ld2_MaxPower;
            }
            set
            {
                _ld2_MaxPower = value;
                RaisePropertyChanged("Ld2_MaxPower");
            }
        }

        public double Ld2_MaxCurrent
        {
            get
            {
                return _ld2_MaxCurrent;
            }
            set
            {
                _ld2_MaxCurrent = value;
                RaisePropertyChanged("Ld2_MaxCurrent");
            }
        }
        #endregion


        /// <summary>
        /// Converts Power through DataConverters.PowerInputToValue and writes register 127 directly
        /// on the calling thread.
        /// </summary>
        public void WritePower()
        {
            ushort val = DataConverters.GetInstance().PowerInputToValue(Power);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 127, val);
        }
        public void WriteFrequency()
        {
            // The divider is 80000000 / (Frequency * 1600) with integer division: 20 gives 2500
            // and 30 gives 1666. ReadCurPowerFreyPlusewidth reads back 50000 / divider rounded,
            // giving 20 and 30 again. A Frequency of 0 throws DivideByZeroException.
            ushort val = Convert.ToUInt16(80000000 / (Frequency * 1600));
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 128, val);
        }

        public void WritePluseWidth()
        {
            // Writes the raw value to register 130, while the current pulse width shown comes from
            // register 100.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 130, PulseWidth);
        }

        /// <summary>
        /// There is no duplicate check, so each click queues another full parameter write.
        /// </summary>
        void EnqueueWriteDataToMCU()
        {
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.WriteDataToMCU);
            }
        }

        /// <summary>
        /// Writes every stored parameter group in this order. The first group that throws stops the
        /// rest, and the queue thread then treats the link as lost.
        /// </summary>
        void WriteDataToMCU()
        {
            WriteLDCurrentAdcCeeficient();
            WriteMaxMinFrequency();
            WritePdValid();
            WriteLdCurrentParameters();
            WriteLdSwitch();
            WriteWarnCurrent();

            WriteWarnTemperature();
        }

        public void EnqueueWriteDataToFlash()
        {
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.WriteDataToFlash);
            }
        }

        /// <summary>
        /// Only triggers the device by setting register 316 to 1; no parameter values are sent by
        /// this command.
        /// </summary>
        void WriteDataToFlash()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 316, 1);
        }

        #region 读取设备信息

        /// <summary>
        /// Reads the identity block at startup: the serial number (8 registers from 9), the
        /// production date (17-18), version registers 28, 24, 29 and 30, and the IP address
        /// (32-33). Only the date read is guarded, so any other failure propagates to
        /// ReadDataThread.
        /// </summary>
        void ReadDeviceBaseInfo()
        {
            ushort[] snShort = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 9, 8);
            // NUL characters in the converted text are removed so that zero-filled registers add
            // nothing visible.
            SN = CommonFunction.UshortToString(snShort, false).Replace("\0", "");
            try
            {
                ushort[] timeReg = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 17, 2);
                // Register 17 is the year, and register 18 holds the month in its high byte and
                // the day in its low byte, shown as year/month/day. A failed read leaves
                // ProductionDate unchanged without stopping the rest of this method.
                ProductionDate = string.Format("{0}/{1}/{2}", timeReg[0], timeReg[1] >> 8, timeReg[1] & 0xff);
            }
            catch (Exception)
            {
                
            }

            ushort cpldVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 28, 1)[0];
            // Versions are shown as V plus four upper-case hex digits, for example 0x0102 as
            // V0102.
            CPLDVersion = string.Format("V{0:X4}", cpldVersion);
            ushort mcu = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 24,  1)[0];
            // Only the MCU version passes through CommonFunction.UshortReverse before formatting.
            MCUVersion = string.Format("V{0:X4}", CommonFunction.UshortReverse(mcu));
            ushort hw = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 29,  1)[0];
            HWVersion = string.Format("V{0:X4}", hw);
            ushort lhw = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30,  1)[0];
            LightHWVersion = string.Format("V{0:X4}", lhw);
            ushort[] ip = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 32,  2);
            // Register 32 gives the first two octets, high byte first, and register 33 gives the
            // last two.
            IPAdrress = string.Format("{0}.{1}.{2}.{3}", ip[0] >> 8, ip[0] & 0xFF, ip[1] >> 8, ip[1] & 0xFF);
        }

        /// <summary>
        /// Register 27 packs three fields: bits 12-15 are the type, bits 4-11 the power and bits
        /// 0-3 the subtype. For example, 0x1234 gives type 1, power 0x23 = 35 and subtype 4.
        /// </summary>
        void ReadMatchCode()
        {
            ushort val = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 27,  1)[0];
            DeviceType = (byte)((val & 0xf000) >> 12);
            DevicePower = (ushort)((val & 0xff0) >> 4);
            DeviceSubType = (byte)(val & 0x0f);
        }

        void ReadCurPowerFreyPlusewidth()
        {
            ushort power = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 101,  1)[0];
            CurPower = DataConverters.GetInstance().PowerValueToInput(power);
            // The frequency register is read back as 50000 / divider, rounded to the nearest, so a
            // written 2500 reads as 20. Two registers are requested but only the first is used.
            ushort fry = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 102,  2)[0];
            // A zero divider shows 0 instead of dividing by zero.
            if (fry > 0)
            {
                CurFrequency = Convert.ToUInt16(Math.Round(50000d / fry));
            }
            else
            {
                CurFrequency = 0;
            }
            CurPulseWidth = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 100,  1)[0];
        }
        #endregion

        #region CPLD控制
        /// <summary>
        /// bit0:PD1     0-Default 1-PD1错误
        /// bit1:PD2     0-Default 1-PD2错误
        /// bit2:PD3     0-Default 1-PD3错误
        /// bit3:PD4     0-Default 1-PD4错误
        /// bit4:温度    0-Default 1-温度报警
        /// bit5:24VOV   0-Default 1-Over 24v
        /// bit6:24VLow  0-Default 1-Low 24v
        /// bit7:RedLight 0-Default 1-RedLight全保护
        /// bit8:P19     0-Default 1-P19全保护
        /// bit9:P18     0-Default 1-P18全保护
        /// bit10:StopF  0-Default 1-在丢失VS信号时突然关断枪脉冲电流
        /// bit11:LDOut  0-Default 1-使能ld工作电流
        /// bit12:PDOut  0-Default 1-使能Pd
        /// bit13:Pump2Out 0-Default 1-Pump2Out
        /// bit14:Pump1Out 0-Default 1-Pump1Out
        /// bit15:Init   0-Default 1-CPLD Init ok
        /// </summary>
        private void ReadCPLDState()
        {
            ushort cpldState = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 25,  1)[0];
            bCPLDConfigOk = ((cpldState & 0x8000) == 0x8000);
            bPU1EnableState = ((cpldState & 0x4000) == 0x4000);
            bPU2EnableState = ((cpldState & 0x2000) == 0x2000);
            bPDEnableState = ((cpldState & 0x1000) == 0x1000);
            bLaserEnableState = ((cpldState & 0x800) == 0x800);
            bStopFastState = ((cpldState & 0x400) == 0x400);
            bP18State = ((cpldState & 0x200) == 0x200);
            bP19State = ((cpldState & 0x100) == 0x100);
            bRedLightState = ((cpldState & 0x80) == 0x80);
            b24VDownState = ((cpldState & 0x40) == 0x40);
            b24VOverState = ((cpldState & 0x20) == 0x20);
            bTempWarnState = ((cpldState & 0x10) == 0x10);
            bPD4State = ((cpldState & 0x8) == 0x8);
            bPD3State = ((cpldState & 0x4) == 0x4);
            bPD2State = ((cpldState & 0x2) == 0x2);
            bPD1State = ((cpldState & 0x1) == 0x1);
            // True only when both the P18 bit (0x200) and the P19 bit (0x100) are set, so 0x0300
            // gives true and 0x0200 gives false.
            bOpenLaserState = bP18State && bP19State;
        }

        /// <summary>
        /// FLASH中存储的各种CPLD状态信息
        /// bit0:OpenLaser控制使能    1-ON 0-OFF
        /// bit1:Fry控制使能          1-ON 0-OFF
        /// bit2:PW控制使能           1-ON 0-OFF
        /// bit3:脉冲能量控制使能      1-ON 0-OFF
        /// </summary>
        void ReadInOutCtrlState()
        {
            // Only bits 0, 1 and 3 are read back; bit 2, the pulse-width enable, has no property
            // here.
            ushort cpldState = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 126,  1)[0];
            bGUICtrlPower = ((cpldState & 0x8) == 0x8);
            bGUICtrlFrequency = ((cpldState & 0x2) == 0x2);
            bGUICtrlOpenLaser = ((cpldState & 0x1) == 0x1);
        }

        /// <summary>
        /// Builds register 126 from the four flags: open laser 0x1, frequency 0x2, pulse width 0x4
        /// and power 0x8, so power plus open laser gives 0x9. The whole register is overwritten
        /// each time.
        /// </summary>
        void WriteInOutCtrlState(bool bPower,bool bfry,bool pluseWidth,bool bOpenLaser)
        {
            ushort val = 0;
            if (bOpenLaser)
            {
                val += 0x1;
            }
            if (bfry)
            {
                val += 0x2;
            }
            if (pluseWidth)
            {
                val += 0x4;
            }
            if (bPower)
            {
                val += 0x8;
            }
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 126, val);
        }

        /// <summary>
        /// Writes the frequency limits as dividers with the same formula as WriteFrequency: min to
        /// 146, max to 145, mid to 160, so 60 becomes 833. Currents go as hundredths and Ld12Delay
        /// as tenths. A zero frequency throws DivideByZeroException, which ends the whole
        /// WriteDataToMCU command.
        /// </summary>
        void WriteMaxMinFrequency()
        {
            ushort min = Convert.ToUInt16(80000000 / (MinFrequency * 1600));
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 146, min);
            ushort max = Convert.ToUInt16(80000000 / (MaxFrequency * 1600));
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 145, max);
            ushort mid = Convert.ToUInt16(80000000 / (MidFrequency * 1600));
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 160, mid);
            ushort fry1 = Convert.ToUInt16(LowFryCurrent * 100);
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 161, fry1);
            ushort fry2 = Convert.ToUInt16(HighFryCurrent * 100);
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 162, fry2);
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 163, Convert.ToUInt16(Ld12Delay * 10));
        }

        /// <summary>
        /// Inverse of WriteMaxMinFrequency: a divider of 833 gives 80000000 / 1332800 = 60 by
        /// integer division. A zero divider leaves the property at its current value. Currents are
        /// divided by 100 and the delay by 10.
        /// </summary>
        void ReadMaxMinFrequency()
        {
            ushort min = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 146, 1)[0];
            if (min > 0)
            {
                MinFrequency = Convert.ToUInt16(80000000 / (min * 1600));
            }
            ushort max = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 145, 1)[0];
            if (max > 0)
            {
                MaxFrequency = Convert.ToUInt16(80000000 / (max * 1600));
            }
            ushort mid = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 160, 1)[0];
            if (mid > 0)
            {
                MidFrequency = Convert.ToUInt16(80000000 / (mid * 1600));
            }
            ushort fry1 = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 161, 1)[0];
            LowFryCurrent = fry1 / 100d;
            ushort fry2 = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 162, 1)[0];
            HighFryCurrent = fry2 / 100d;
            ushort delay = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 163, 1)[0];
            Ld12Delay = Convert.ToUInt16(delay / 10);
        }

        void ReadPdValid()
        {
            // Bits 0-3 map to PD1-PD4, and higher bits are ignored.
            ushort pdvalid = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 144, 1)[0];
            Pd1Valid = ((pdvalid & 0x1) == 0x1);
            Pd2Valid = ((pdvalid & 0x2) == 0x2);
            Pd3Valid = ((pdvalid & 0x4) == 0x4);
            Pd4Valid = ((pdvalid & 0x8) == 0x8);
        }

        /// <summary>
        /// Rebuilds register 144 from scratch, so any bit above 0x8 is written as 0.
        /// </summary>
        void WritePdValid()
        {
            ushort val = 0;
            if (Pd1Valid)
            {
                val += 0x1;
            }
            if (Pd2Valid)
            {
                val += 0x2;
            }
            if (Pd3Valid)
            {
                val += 0x4;
            }
            if (Pd4Valid)
            {
                val += 0x8;
            }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 144, val);
        }

        void ReadLdCurrentParameters()
        {
            // Reads registers 147-158 in one request. Slots 0-1 hold the LD1 power-on and per
            // current, and slots 2-3 the same for LD2. Slots 4-7 hold LD1 min power, min current,
            // max power and max current, and slots 8-11 the same for LD2. Currents are in
            // hundredths, so 1600 becomes 16.00.
            ushort[] current = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 147, 12);
            Ld1_PowerOnCurrent = Math.Round(current[0] / 100d, 2);
            Ld1_PerCurrent = Math.Round(current[1] / 100d, 2);
            Ld1_MinPower = DataConverters.GetInstance().PowerValueToInput(current[4]);
            Ld1_MinCurrent = Math.Round(current[5] / 100d, 2);
            Ld1_MaxPower = DataConverters.GetInstance().PowerValueToInput(current[6]);
            Ld1_MaxCurrent = Math.Round(current[7] / 100d, 2);

            Ld2_PowerOnCurrent = Math.Round(current[2] / 100d, 2);
            Ld2_PerCurrent = Math.Round(current[3] / 100d, 2);
            Ld2_MinPower = DataConverters.GetInstance().PowerValueToInput(current[8]);
            Ld2_MinCurrent = Math.Round(current[9] / 100d, 2);
            Ld2_MaxPower = DataConverters.GetInstance().PowerValueToInput(current[10]);
            Ld2_MaxCurrent = Math.Round(current[11] / 100d, 2);


        }

        /// <summary>
        /// Writes the twelve values back in the slot order of ReadLdCurrentParameters in one
        /// multi-register write. A current above 655.35 makes Convert.ToUInt16 throw
        /// OverflowException while the array is built, before anything is sent.
        /// </summary>
        void WriteLdCurrentParameters()
        {
            ushort[] val = new ushort[12];
            val[0] = Convert.ToUInt16(Ld1_PowerOnCurrent * 100);
            val[1] = Convert.ToUInt16(Ld1_PerCurrent * 100);
            val[2] = Convert.ToUInt16(Ld2_PowerOnCurrent * 100);
            val[3] = Convert.ToUInt16(Ld2_PerCurrent * 100);
            val[4] = DataConverters.GetInstance().PowerInputToValue(Ld1_MinPower);
            val[5] = Convert.ToUInt16(Ld1_MinCurrent * 100);
            val[6] = DataConverters.GetInstance().PowerInputToValue(Ld1_MaxPower);
            val[7] = Convert.ToUInt16(Ld1_MaxCurrent * 100);
            val[8] = DataConverters.GetInstance().PowerInputToValue(Ld2_MinPower);
            val[9] = Convert.ToUInt16(Ld2_MinCurrent * 100);
            val[10] = DataConverters.GetInstance().PowerInputToValue(Ld2_MaxPower);
            val[11] = Convert.ToUInt16(Ld2_MaxCurrent * 100);
            ModbusFactory.GetInstance().WriteMultipleRegisters(this.SlaveAddress, 147, val);
        }

        void ReadLdCurrentMCU()
        {
            // One request fetches all four LD currents, so they are sampled together.
            ushort[] current = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 301,  4);
            Ld1Current = current[0];
            Ld2Current = current[1];
            Ld3Current = current[2];
            Ld4Current = current[3];
        }

        void ReadTemperature()
        {
            TemperatureValue = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 305,  1)[0];
        }

        /// <summary>
        /// Writes registers 306-309 as thousandths: slot 0 from ADCcoefficient1 and slots 1-3 all
        /// from ADCcoefficient2, so 1.25 becomes 1250.
        /// </summary>
        void WriteLDCurrentAdcCeeficient()
        {
            ushort[] val = new ushort[4];
            val[0] = Convert.ToUInt16(ADCcoefficient1 * 1000);
            val[1] = Convert.ToUInt16(ADCcoefficient2 * 1000);
            val[2] = Convert.ToUInt16(ADCcoefficient2 * 1000);
            val[3] = Convert.ToUInt16(ADCcoefficient2 * 1000);
            ModbusFactory.GetInstance().WriteMultipleRegisters(this.SlaveAddress, 306, val);
        }

        /// <summary>
        /// Reads all four registers but keeps only slots 0 and 1; slots 2 and 3 are rewritten from
        /// ADCcoefficient2 on the next write.
        /// </summary>
        void ReadLDCurrentAdcCeeficient()
        {
            ushort[] val = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 306, 4);
            ADCcoefficient1 = val[0] / 1000d;
            ADCcoefficient2 = val[1] / 1000d;
        }

        void WriteWarnTemperature()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 35, WarnTemperature);
        }

        void ReadWarnTemperature()
        {
            WarnTemperature = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 35,  1)[0];
        }
        void WriteWarnCurrent()
        {
            // Uses the same layout as the ADC coefficients: slot 0 from WarnCurrent1 and slots 1-3
            // from WarnCurrent2, in registers 310-313.
            ushort[] current = new ushort[4];
            current[0] = Convert.ToUInt16(WarnCurrent1 * 1000);
            current[1] = Convert.ToUInt16(WarnCurrent2 * 1000);
            current[2] = Convert.ToUInt16(WarnCurrent2 * 1000);
            current[3] = Convert.ToUInt16(WarnCurrent2 * 1000);
            ModbusFactory.GetInstance().WriteMultipleRegisters(this.SlaveAddress, 310, current);
        }

        void ReadWarnCurrent()
        {
            // Only slots 0 and 1 are read back into properties.
            ushort[] current = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 310, 4);
            WarnCurrent1 = current[0] / 1000d;
            WarnCurrent2 = current[1] / 1000d;
        }

        /// <summary>
        /// Decodes register 317 on each poll: bits 0-3 are LD1-LD4 over, bit 4 is the leak flag and
        /// bit 6 is bFirstBengCurrentError; bit 5 is not read. It then reads register 318 as an
        /// error code.
        /// </summary>
        void ReadLDAlarmState()
        {
            ushort alarmState = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 317,1)[0];
            bLD1OverState = ((alarmState & 0x1) == 0x1);
            bLD2OverState = (alarmState & 0x2) == 0x2;
            bLD3OverState = (alarmState & 0x4) == 0x4;
            bLD4OverState = (alarmState & 0x8) == 0x8;
            bLaserLeakState = ((alarmState & 0x10) == 0x10);
            bFirstBengCurrentError = ((alarmState & 0x40) == 0x40);
            // An LD over-state or the bit-6 error schedules a re-sync of the toggles with the
            // hardware, but the leak bit alone does not. Because this runs on every poll, an alarm
            // that persists starts a new re-sync thread each cycle.
            if (bLD1OverState || bLD2OverState || bLD3OverState || bLD4OverState || bFirstBengCurrentError)
            {
                UpdateStateWithError();
            }

            ushort codeState = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 318,1)[0];
            // Formatted as four upper-case hex digits, so 26 becomes 001A.
            ErrorCode = string.Format("{0:X4}", codeState);

            if (codeState > 0)
            {
                bOtherError = true;
            }
            else
            {
                bOtherError = false;
            }
        }

        /// <summary>
        /// Starts a separate thread that waits 600 ms, longer than ReadDataThread's 500 ms enqueue
        /// period. It then copies the hardware states read from register 25 into the four toggles,
        /// so they show what the device actually did. Only view-model properties change, no
        /// register is written, and the caller does not wait.
        /// </summary>
        void UpdateStateWithError()
        {
            new Thread(() =>
                {
                    Thread.Sleep(600);
                    bP18Enable = bP18State;
                    bP19Enable = bP19State;
                    bRedLightEnable = bRedLightState;
                    bPdEnable = bPDEnableState;
                }).Start();
        }
        /// <summary>
        /// Rebuilds register 159 with Ld1Valid-Ld4Valid as bits 0-3, so LD1 and LD3 together give
        /// 0x5.
        /// </summary>
        void WriteLdSwitch()
        {
            ushort val = 0;
            if (Ld1Valid)
            {
                val += 0x1;
            }
            if (Ld2Valid)
            {
                val += 0x2;
            }
            if (Ld3Valid)
            {
                val += 0x4;
            }
            if (Ld4Valid)
            {
                val += 0x8;
            }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 159, val);
        }

        void ReadLdSwitch()
        {
            ushort val = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 159,  1)[0];
            Ld1Valid = ((val & 0x1) == 0x1);
            Ld2Valid = ((val & 0x2) == 0x2);
            Ld3Valid = ((val & 0x4) == 0x4);
            Ld4Valid = ((val & 0x8) == 0x8);
        }

        #endregion

        /// <summary>
        /// GUI发送关闭Modbus连接命令到队列
        /// </summary>
        public void AddCloseConnectedToQueue()
        {
            // Going through the queue means commands already waiting run before the close write.
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.CloseConneced);
            }
        }

        /// <summary>
        /// 队列线程执行关闭连接命令，写寄存器31=0，关闭连接
        /// 
        /// 防止GUI线程关闭Modbus连接失败，无法连接
        /// </summary>
        void CloseConnected()
        {
            // After this write returns, ExecuteQueueThread flags the link down and leaves its
            // loop.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 31, 0);
        }

        /// <summary>
        /// Queue-thread half of UpdateMode: it writes register 34 = 1 and sets
        /// CoolMainContent.isUpdateMode only if that write succeeds. Errors are caught here and
        /// shown in a localized message box.
        /// </summary>
        void SetUpdateMode()
        {
            try
            {
                ModbusFactory.GetInstance().WriteSingleRegister(this.SlaveAddress, 34, 1);
                CoolMainContent.isUpdateMode = true;
                Trace.WriteLine( "更新模式scucess");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"));
            }
        }
        /// <summary>
        /// UI-thread half of the switch. It turns off P19 and P18 if the hardware reports them on,
        /// waits 50 ms, and turns the red light off in every case. It then flags the link down so
        /// polling stops, aborts the polling thread and queues the UpdateMode command. The three
        /// output writes go directly, while the mode write waits its turn in the queue.
        /// </summary>
        public void UpdateMode()
        {
            //允许切换模式，满足Laser下面的关闭能量控制，关闭bp18 bp19
            if (bP19State)
            {
                bP19Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 132, Convert.ToUInt16(bP19Enable));
            }
            if (bP18State)
            {
                bP18Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 131, Convert.ToUInt16(bP18Enable));
            }
            Thread.Sleep(50);
            bRedLightEnable = false;
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 134, Convert.ToUInt16(bRedLightEnable));
            ModbusFactory.GetInstance().isConnected = false;
            // Only the polling thread is aborted, because the queue thread must stay alive to run
            // the UpdateMode command queued below.
            CloseThread();
            Thread.Sleep(50);
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.UpdateMode);
            }
        }
    }
}

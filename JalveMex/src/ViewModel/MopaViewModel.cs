/*
 * Reads a Modbus device's registers into bindable properties, writes edited values back, and draws
 * a LiveCharts line chart of the 50 correction points for the selected pulse-width row. InitValue
 * starts two background threads. ReadDataThread does one full startup read and then, every 500 ms,
 * queues seven polling commands. ExecuteQueueThread takes one command from queueCommand every 20
 * ms and runs the matching Read or Write method while holding the queue's lock. queueCommand is
 * shared by both threads and the WPF commands, and it is also the lock object. FunctionCommand and
 * the public Write methods call ModbusFactory directly rather than through the queue. A failure on
 * either thread clears the connection flag and sends MessageToken.Conneced through the MvvmLight
 * Messenger.
 */
using JalveMex.Common;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Modbus;
using JalveMex.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace JalveMex.ViewModel
{
    public class MopaViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Modbus unit address passed as the first argument of every ModbusFactory read and write
        /// in this class.
        /// </summary>
        byte SlaveAddress = 0x7F;
        /// <summary>
        /// Pending work for ExecuteQueueThread. The same object is the lock taken around enqueue,
        /// clear and dequeue. The executor keeps it locked while a command runs, so any enqueue
        /// waits until the current Modbus exchange is finished.
        /// </summary>
        public Queue<eQueueCommond> queueCommand = new Queue<eQueueCommond>();
        const double resistanceCoefficient = 0.1;   //电阻系数
        /// <summary>
        /// Scale between the displayed frequency and the 32-bit period count stored on the device.
        /// A Frequency of 20 is written as 100000 / 20 = 5000, and a stored count of 5000 reads
        /// back as 100000 / 5000 = 20.
        /// </summary>
        const double FreqCoefficient = 100000;      //频率系数
        /// <summary>
        /// Started by InitValue and stopped with Thread.Abort by InitValue and CloseThread.
        /// ReadDataThread's catch filter lets that ThreadAbortException pass, so an abort is not
        /// reported as a lost connection.
        /// </summary>
        private Thread readStatusThread;
        /// <summary>
        /// Runs ExecuteQueueThread. The thread ends by itself after a CloseConneced command or
        /// after the first failing command, and InitValue aborts and replaces it.
        /// </summary>
        private Thread queueThread;
        /// <summary>
        /// Subtracted from every LD current after reading and added back before writing. A value
        /// shown as 12.34 with an offset of 0.5 is sent as (12.34 + 0.5) * 100 = 1284.
        /// </summary>
        public double currentOffset=0;
        /// <summary>
        /// Backing field for DataGridSelectIndex, the row shown in the chart; -1 means no row.
        /// ReCalcAllWaveShape reads this field directly instead of the property.
        /// </summary>
        private int dataGridSelectIndex = 0;

        /// <summary>
        /// One row per pulse width, 25 rows in all, built by initWaveShapeData. Rows 0 to 4 carry
        /// only a frequency; rows 5 to 24 also carry 50 correction points that are read from and
        /// written to the device.
        /// </summary>
        private ObservableCollection<WaveShapePointInfo> waveShapePointInfoList = new ObservableCollection<WaveShapePointInfo>();//波域修正

        /// <summary>
        /// Label under the chart. SetChartData sets it to the selected row's pulse width followed
        /// by ns, for example 50ns.
        /// </summary>
        private string showPulseWidth = string.Empty;//显示波域
        /// <summary>
        /// The selected row's own list, not a copy, because the setter takes the row's reference.
        /// Clamping in SetChartData therefore changes the stored row data that
        /// WriteFreqLowPowerStartEnd later sends.
        /// </summary>
        private List<WaveShapePoint> selectWaveShapePoints = new List<WaveShapePoint>();
        /// <summary>
        /// When true, ReCalcAllWaveShape recomputes rows 5 to 24 instead of only the selected row.
        /// </summary>
        bool _bAllSelect = false;
        /// <summary>
        /// Only builds an initial four-point series so the chart has something to draw. Device data
        /// arrives later through InitValue, ReadFreqLowPowerStartEnd and SetChartData, which
        /// replaces SeriesCollection as a whole.
        /// </summary>
        public MopaViewModel()
        {
            seriesCollection = new SeriesCollection
            {
                new LiveCharts.Wpf.LineSeries
                {
                    Values = new ChartValues<double> { 3, 5, 7, 4 },
                    LineSmoothness=0
                }
            };
        }
        /// <summary>
        /// Rebuilds the 25 rows from scratch with fixed pulse widths from 2 to 500 ns. The order
        /// matters because ReadFreqLowPower, WriteFreqLowPower and the start/end methods address
        /// rows by index. Rows 0 to 4 (2 to 15 ns) get bEdit false, and rows 5 to 24 (20 to 500 ns)
        /// get bEdit true, which is the index range the start/end methods loop over. InitValue
        /// calls this before starting ReadDataThread, whose reads need the rows to exist.
        /// </summary>
        public void initWaveShapeData()
        {
            WaveShapePointInfoList.Clear();
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 2, bEdit = false });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 5, bEdit = false });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 8, bEdit = false });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 10, bEdit = false });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 15, bEdit = false });
            // From this row on, PulseWidth / 10 - 1 gives the index of the maximum point in
            // ReadFreqLowPowerStartEnd. 20 gives index 1 and 500 gives index 49, the last of the
            // 50 points.
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 20, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 30, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 40, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 50, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 60, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 80, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 100, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 120, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 135, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 150, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 160, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 180, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 200, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 220, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 250, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 300, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 350, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 400, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 450, bEdit = true });
            WaveShapePointInfoList.Add(new WaveShapePointInfo() { PulseWidth = 500, bEdit = true });
        }

        public ObservableCollection<WaveShapePointInfo> WaveShapePointInfoList
        {
            get { return waveShapePointInfoList; }
            set { waveShapePointInfoList = value; RaisePropertyChanged("WaveShapePointInfoList"); }
        }

        public string ShowPulseWidth
        {
            get { return showPulseWidth; }
            set { showPulseWidth = value; RaisePropertyChanged("ShowPulseWidth"); }
        }
        /// <summary>
        /// Selecting a row points SelectWaveShapePoints at that row's list and redraws the chart;
        /// -1, which a WPF DataGrid reports with no selection, skips both. ReadFreqLowPowerStartEnd
        /// sets this to 5 from the reading thread, which is why SetChartData has to go through the
        /// UI dispatcher.
        /// </summary>
        public int DataGridSelectIndex
        {
            get { return dataGridSelectIndex; }
            set
            {
                dataGridSelectIndex = value;
                if (dataGridSelectIndex > -1)
                {
                    // Rows 0 to 4 get no points from ReadFreqLowPowerStartEnd. If a row's list is
                    // null, SetChartData returns early and the chart keeps its previous series.
                    SelectWaveShapePoints = WaveShapePointInfoList[value].points;
                    SetChartData();
                }
                RaisePropertyChanged("DataGridSelectIndex");
            }
        }
        public bool bAllSelect
        {
            get { return _bAllSelect; }
            set { _bAllSelect = value; RaisePropertyChanged("bAllSelect"); }
        }
        /// <summary>
        /// Copies the first 50 Y values of the selected points into a new LineSeries and replaces
        /// the whole SeriesCollection, so the bound chart redraws. The list must hold at least 50
        /// points; ReadFreqLowPowerStartEnd and CalcWavePoints both produce exactly 50. Values are
        /// clamped to 0..255 in place, so the row's stored points change as well.
        /// </summary>
        private void SetChartData()
        {
            if (SelectWaveShapePoints == null)
            {
                return;
            }
            // Invoke runs the block synchronously on the UI thread and the caller waits for it to
            // finish. It is needed because the callers include ReadDataThread, and the new
            // LineSeries is a WPF object that the bound chart uses on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                double[] dat = new double[50];
                for (int i = 0; i < 50; i++)
                {
                    //波域修正边界值
                    if (SelectWaveShapePoints[i].Y > 255)
                    {
                        // Example: a point with Y 300 is stored back as 255 before it is charted,
                        // and that clamped value is also what a later write sends.
                        SelectWaveShapePoints[i].Y = 255;
                    }
                    if(SelectWaveShapePoints[i].Y < 0)
                    {
                        SelectWaveShapePoints[i].Y = 0;
                    }
                    dat[i] = SelectWaveShapePoints[i].Y;
                }
                SeriesCollection = new SeriesCollection
                {
                new LiveCharts.Wpf.LineSeries
                {
                    Values = new ChartValues<double>(dat),
                    LineSmoothness=0
                }
                };
                // Uses DataGridSelectIndex rather than the list the points came from. The callers
                // pass the points of that same index, so the label and the chart agree.
                ShowPulseWidth = (WaveShapePointInfoList[DataGridSelectIndex].PulseWidth) + "ns";
            }));
        }
        public List<WaveShapePoint> SelectWaveShapePoints
        {
            get { return selectWaveShapePoints; }
            set
            {
                selectWaveShapePoints = value;
                RaisePropertyChanged("SelectWaveShapePoints");
            }
        }

        private SeriesCollection seriesCollection;

        /// <summary>
        /// SetChartData replaces this as a whole instead of editing its values, so the chart
        /// binding sees one change notification per redraw.
        /// </summary>
        public SeriesCollection SeriesCollection
        {
            get { return seriesCollection; }
            set
            {
                seriesCollection = value;
                RaisePropertyChanged("SeriesCollection");
            }
        }
        /// <summary>
        /// 初始化各模式
        /// </summary>
        /// <returns></returns>
        public bool InitValue()
        {
            //初始化波域修正字段
            initWaveShapeData();
            // The mode flags are copied once from CoolMainContent here. Later changes there are
            // not seen until InitValue runs again.
            this.bFactoryMode = CoolMainContent.bFactoryMode;
            this.bDebugMode = CoolMainContent.bDebugMode;
            this.bLightDebugMode = CoolMainContent.bLightDebugMode;
            this.UserMode = CoolMainContent.UserMode;
            this.bAdministratorMode = CoolMainContent.bAdministratorMode;
            // Clearing under the lock drops commands left over from a previous session before the
            // new threads start, so the new executor does not replay them.
            lock (queueCommand)
            {
                queueCommand.Clear();
            }
            // Clears the flag that SetUpdateMode sets, because a fresh start returns to normal
            // operation.
            CoolMainContent.isUpdateMode = false;
            if (readStatusThread != null)
            {
                // Thread.Abort stops a previous reader wherever it is, including inside a Modbus
                // call. ReadDataThread's catch filter ignores the resulting ThreadAbortException,
                // so the abort is not reported as a disconnect.
                readStatusThread.Abort();
                readStatusThread = null;
            }
            // The reader is started after initWaveShapeData and after the queue is cleared,
            // because its first reads fill WaveShapePointInfoList rows and its polling loop
            // enqueues into queueCommand.
            readStatusThread = new Thread(ReadDataThread);
            readStatusThread.IsBackground = true;
            readStatusThread.Start();

            //开启队列命令线程
            if (queueThread != null)
            {
                // A running executor may hold the queue lock when it is aborted. The lock
                // statement releases the monitor in its finally block as the abort unwinds, so the
                // next enqueue does not block forever.
                queueThread.Abort();
                queueThread = null;
            }
            queueThread = new Thread(ExecuteQueueThread);
            queueThread.IsBackground = true;
            queueThread.Start();

            // Both branches make the update page visible; only the connection label differs. It is
            // the serial port name for RTU and a fixed network-port label otherwise.
            if (CoolMainContent.eModbusType == eModbusType.RTU)
            {
                this.ConnectType = CoolMainContent.ComName;
                this.bUpdatePageVisibility = true;
            }
            else
            {
                this.ConnectType = "网口";
                this.bUpdatePageVisibility = true;
            }

            // Returns true in every case. Failures of the startup read appear later through the
            // connection flag and the Messenger token, not through this return value.
            return true;
        }

        /// <summary>
        /// Runs once per InitValue. It first performs a fixed sequence of reads that fills the
        /// bindable groups, then loops forever, every 500 ms queueing polling commands and leaving
        /// the polling traffic to ExecuteQueueThread. The startup reads run on this thread without
        /// taking queueCommand's lock.
        /// </summary>
        private void ReadDataThread()
        {
            // The four requested-state flags start false, so the UI shows nothing requested until
            // a user action. The device-reported flags come separately from ReadCPLDState.
            bP18Enable = false;
            bP19Enable = false;
            bRedLightEnable = false;
            bPdEnable = false;
            try
            {
                //发送读取匹配码方法
                ReadMatchCode();
                //发送读取基本信息方法
                ReadDeviceBaseInfo();
                // ReadMatchCode and ReadDeviceBaseInfo run before the state reads. Any exception
                // from one of these calls skips the remaining reads and the polling loop and goes
                // to the catch below.
                ReadCPLDState();
                ReadWarnState();
                ReadInOutCtrlState();
                // Fills CurPower, CurFrequency and CurPulseWidth. These are copied into the
                // editable setpoints only after the whole sequence has succeeded.
                ReadCurPowerFreyPlusewidth();
                ReadPdValid();
                ReadWarnCurrent();
                ReadLDCurrentAdcCeeficient();
                ReadLdSwitch();
                ReadWarnEnableState();
                ReadQDelay();
                ReadWarnTemperature();
                // ReadFreqLowPower and ReadFreqLowPowerStartEnd index rows 0 to 24 directly, so
                // initWaveShapeData must have built the rows before this thread starts.
                ReadFreqLowPower();
                // Ends by setting DataGridSelectIndex to 5, which blocks this thread on the UI
                // dispatcher while the chart is rebuilt.
                ReadFreqLowPowerStartEnd();
                ReadFan();
                // Reads all 67 current registers in one request and converts them with
                // currentOffset. The offset in force at this moment is the one applied to the
                // displayed values.
                ReadLdCurrentParameters();
                ReadDefaultFrequencyAndPulseWidthAndPower();
                ReadNoLinearEnable();
                ReadNoLinearFry();
                ReadFirstPulseHeight();
                // Must run before ReadFirstEncrypt and ReadSecondEncrypt, because both decode
                // their registers only when bLease is already true.
                ReadLeaseFlage();
                ReadFirstEncrypt();
                ReadSecondEncrypt();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                //读取失败：与队列线程相同，标记断开并通知重新连接；InitValue、CloseThread的中止不算失败
                ModbusFactory.GetInstance().isConnected = false;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(MessageToken.Conneced);
                // Returning here leaves the polling loop unstarted, so no status commands are
                // queued until InitValue runs again.
                return;
            }
            // The setpoints start equal to the device's current values. A write right after
            // connecting therefore resends what the device already has, instead of the field
            // defaults 100, 20 and 100.
            this.Power = this.CurPower;
            this.Frequency = this.CurFrequency;
            this.PulseWidth = this.CurPulseWidth;
            while (true)
            {
                // While the connection flag is false, the loop keeps sleeping without queueing. It
                // starts queueing again by itself once the flag is true. UpdateMode clears this
                // flag before it aborts this thread.
                if (ModbusFactory.GetInstance().isConnected)
                {
                    lock (queueCommand)
                    {
                        // Each command is queued only if it is not already waiting. This keeps a
                        // slow executor from letting the queue grow by seven entries every half
                        // second.
                        if (!queueCommand.Contains(eQueueCommond.ReadCurPowerFreyPlusewidth))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadCurPowerFreyPlusewidth);
                        }
                        if (!queueCommand.Contains(eQueueCommond.ReadCPLDState))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadCPLDState);
                        }
                        if (!queueCommand.Contains(eQueueCommond.ReadWarnState))
                        {
                            queueCommand.Enqueue(eQueueCommond.ReadWarnState);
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
                        if (!queueCommand.Contains(eQueueCommond.CurRunTime))
                        {
                            queueCommand.Enqueue(eQueueCommond.CurRunTime);
                        }
                    }
                }
                // 500 ms between polling rounds. The executor runs one command per 20 ms pass, so
                // a full round of seven commands needs at least 140 ms plus Modbus time.
                Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Stops only the reader. The executor keeps running and can still drain queued commands,
        /// such as the one UpdateMode enqueues right after calling this.
        /// </summary>
        public void CloseThread()
        {
            if (readStatusThread != null)
            {
                readStatusThread.Abort();
                readStatusThread = null;
            }
        }
        /// <summary>
        /// Runs one command per pass until a CloseConneced command or a failure ends the loop.
        /// Count is tested outside the lock, while the dequeue and the command itself run inside
        /// it.
        /// </summary>
        private void ExecuteQueueThread()
        {
            while (true)
            {
                if (queueCommand.Count > 0)
                {
                    lock (queueCommand)
                    {
                        // The lock stays held while the command runs. Enqueuers on the UI thread
                        // and on ReadDataThread therefore wait until the Modbus exchange finishes.
                        eQueueCommond cmd = queueCommand.Dequeue();
                        // Writes each dequeued command name to the System.Diagnostics trace
                        // listeners.
                        System.Diagnostics.Trace.WriteLine($"cmd = {cmd}");
                        try
                        {
                            switch (cmd)
                            {
                                case eQueueCommond.ReadCurPowerFreyPlusewidth:
                                    ReadCurPowerFreyPlusewidth();
                                    break;
                                case eQueueCommond.ReadCPLDState:
                                    ReadCPLDState();
                                    break;
                                case eQueueCommond.ReadWarnState:
                                    ReadWarnState();
                                    break;
                                case eQueueCommond.ReadInOutCtrl:
                                    ReadInOutCtrlState();
                                    break;
                                case eQueueCommond.ReadLdCurrentMCU:
                                    ReadLdCurrentMCU();
                                    break;
                                case eQueueCommond.ReadTemperature:
                                    ReadTemperature();
                                    break;
                                case eQueueCommond.ReadLDAlarmState:
                                    ReadLDAlarmState();
                                    break;
                                // WriteDataToMCU is a long chain of writes, including 20 block
                                // writes of 50 registers. The queue stays locked for the whole
                                // chain.
                                case eQueueCommond.WriteDataToMCU:
                                    WriteDataToMCU();
                                    break;
                                case eQueueCommond.WriteDataToFlash:
                                    WriteDataToFlash();
                                    break;
                                // Ends the executor. After writing 0 to register 31 it clears the
                                // connection flag and returns, so anything still queued runs only
                                // after InitValue starts a new executor. If the write throws, the
                                // catch below handles it instead.
                                case eQueueCommond.CloseConneced:
                                    CloseConnected();
                                    ModbusFactory.GetInstance().isConnected = false;
                                    return;
                                // SetUpdateMode catches its own exceptions and shows them in a
                                // MessageBox, so a failure there does not reach the catch below.
                                case eQueueCommond.UpdateMode:
                                    SetUpdateMode();
                                    break;
                                case eQueueCommond.CurRunTime:
                                    ReadDeviceRunTime();
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // Any command failure is treated as a lost connection: the flag is
                            // cleared, pending commands are dropped, and Messenger listeners
                            // receive MessageToken.Conneced.
                            ModbusFactory.GetInstance().isConnected = false;
                            queueCommand.Clear();
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(MessageToken.Conneced);
                            // This break leaves the while loop, not the switch, so the executor
                            // thread ends. InitValue has to run again to start a new one.
                            break;
                        }
                    }
                }
                // 20 ms pause between passes, even when a command has just run.
                Thread.Sleep(20);
            }
        }
        private int _selectedIndex;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }

        //工厂模式权限
        private bool _bFactoryMode = false;
        private string _userMode = string.Empty;
        public string UserMode
        {
            get { return _userMode; }
            set { _userMode = value; RaisePropertyChanged("UserMode"); }
        }
        /// <summary>
        /// bFactoryMode, bDebugMode, bAdministratorMode, bLightDebugMode and UserMode are copies
        /// taken in InitValue. Setting them here writes nothing back to CoolMainContent or to the
        /// device.
        /// </summary>
        public bool bFactoryMode
        {
            get { return _bFactoryMode; }
            set
            {
                _bFactoryMode = value;
                RaisePropertyChanged("bFactoryMode");
            }
        }
        //Debug模式
        private bool _bDebugMode = false;
        public bool bDebugMode
        {
            get { return _bDebugMode; }
            set
            {
                _bDebugMode = value;
                RaisePropertyChanged("bDebugMode");
            }
        }
        //管理员模式
        private bool _bAdministratorMode = false;
        public bool bAdministratorMode
        {
            get { return _bAdministratorMode; }
            set
            {
                _bAdministratorMode = value;
                RaisePropertyChanged("bAdministratorMode");
            }
        }
        //光模式
        private bool _bLightDebugMode = false;
        public bool bLightDebugMode
        {
            get { return _bLightDebugMode; }
            set
            {
                _bLightDebugMode = value;
                RaisePropertyChanged("bLightDebugMode");
            }
        }
        #region 读写CPLD模块
        //界面控件使能
        private bool _bGUICtrlAll = false;
        /// <summary>
        /// Master switch. ReadInOutCtrlState sets it true only when all four individual bits are
        /// set, and FunctionCommand copies it into the four individual switches when the user
        /// toggles it. It has no bit of its own in the device register.
        /// </summary>
        public bool bGUICtrlAll
        {
            get
            {
                return _bGUICtrlAll;
            }
            set
            {
                _bGUICtrlAll = value;
                RaisePropertyChanged("bGUICtrlAll");
            }
        }
        //界面功率使能
        private bool _bGUICtrlPower = false;
        /// <summary>
        /// bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith and bGUICtrlOpenLaser map to bits
        /// 0x08, 0x02, 0x04 and 0x01 of register 30025. WriteInOutCtrlState and ReadInOutCtrlState
        /// do the packing.
        /// </summary>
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
        //界面频率使能
        private bool _bGUICtrlFrequency = false;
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
        //界面脉宽使能
        private bool _bGUICtrlPulseWith = false;
        public bool bGUICtrlPulseWith
        {
            get
            {
                return _bGUICtrlPulseWith;
            }
            set
            {
                _bGUICtrlPulseWith = value;
                RaisePropertyChanged("bGUICtrlPulseWith");
            }
        }
        //界面使能开光
        private bool _bGUICtrlOpenLaser = false;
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
        //实际功率
        private UInt16 _curPower = 0;
        /// <summary>
        /// CurPower, CurFrequency and CurPulseWidth hold what the device reports and are refreshed
        /// by every ReadCurPowerFreyPlusewidth poll. They are separate from the Power, Frequency
        /// and PulseWidth setpoints the user edits.
        /// </summary>
        public UInt16 CurPower
        {
            get { return _curPower; }
            set { _curPower = value; RaisePropertyChanged("CurPower"); }
        }
        //实际频率
        private UInt16 _curFrequency = 0;
        public UInt16 CurFrequency
        {
            get { return _curFrequency; }
            set { _curFrequency = value; RaisePropertyChanged("CurFrequency"); }
        }
        //实际脉宽
        private UInt16 _curPulseWidth = 0;
        public UInt16 CurPulseWidth
        {
            get { return _curPulseWidth; }
            set { _curPulseWidth = value; RaisePropertyChanged("CurPulseWidth"); }
        }
        //实际第一脉冲占空比
        private UInt16 _curFirstPulseHeight = 0;
        /// <summary>
        /// Set by ReadFirstPulseHeight and by WriteFirstPulseHeight. WriteDataToMCU writes this
        /// value, not FirstPulseHeight, to register 30039.
        /// </summary>
        public UInt16 CurFirstPulseHeight
        {
            get { return _curFirstPulseHeight; }
            set { _curFirstPulseHeight = value; RaisePropertyChanged("CurFirstPulseHeight"); }
        }

        //界面绿光
        private bool _bP18Enable = false;
        /// <summary>
        /// bP18Enable, bP19Enable, bRedLightEnable and bPdEnable are the requested states that
        /// FunctionCommand writes. Their device-reported counterparts are bP18State, bP19State,
        /// bRedLightState and bPDEnableState from ReadCPLDState, and UpdateStateWithError copies
        /// the reported states back into these.
        /// </summary>
        public bool bP18Enable
        {
            get { return _bP18Enable; }
            set { _bP18Enable = value; RaisePropertyChanged("bP18Enable"); }
        }
        //界面红光
        private bool _bP19Enable = false;
        public bool bP19Enable
        {
            get { return _bP19Enable; }
            set { _bP19Enable = value; RaisePropertyChanged("bP19Enable"); }
        }
        //界面PD
        private bool _bPdEnable = false;
        public bool bPdEnable
        {
            get { return _bPdEnable; }
            set { _bPdEnable = value; RaisePropertyChanged("bPdEnable"); }
        }
        //界面红光指示
        private bool _bRedLightEnable = false;
        public bool bRedLightEnable
        {
            get { return _bRedLightEnable; }
            set { _bRedLightEnable = value; RaisePropertyChanged("bRedLightEnable"); }
        }
        //设备连接类型显示
        private String _connectType = String.Empty;
        /// <summary>
        /// Set by InitValue to the serial port name for RTU, or a fixed network label otherwise.
        /// </summary>
        public String ConnectType
        {
            get { return _connectType; }
            set { _connectType = value; RaisePropertyChanged("ConnectType"); }
        }

        #endregion
        #region CPLD状态
        //CPLD配置完成标志
        private bool _bCPLDConfigOk = false;
        /// <summary>
        /// The flags in this region are decoded from register 25 by ReadCPLDState, one bit each
        /// from 0x8000 down to 0x0001. They are overwritten on each ReadCPLDState poll, so setting
        /// them from the UI has no lasting effect.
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
        //主电源1通
        private bool _bPU1EnableState = false;
        public bool bPU1EnableState
        {
            get { return _bPU1EnableState; }
            set
            {
                _bPU1EnableState = value;
                RaisePropertyChanged("bPU1EnableState");
            }
        }
        //主电源2通
        private bool _bPU2EnableState = false;
        public bool bPU2EnableState
        {
            get { return _bPU2EnableState; }
            set
            {
                _bPU2EnableState = value;
                RaisePropertyChanged("bPU2EnableState");
            }
        }
        //泵浦源1通
        private bool _bPDEnableState = false;
        public bool bPDEnableState
        {
            get { return _bPDEnableState; }
            set
            {
                _bPDEnableState = value;
                RaisePropertyChanged("bPDEnableState");
            }
        }
        //激光使能
        private bool _bLaserEnableState = false;
        public bool bLaserEnableState
        {
            get { return _bLaserEnableState; }
            set
            {
                _bLaserEnableState = value;
                RaisePropertyChanged("bLaserEnableState");
            }
        }
        //快关使能
        private bool _bStopFastState = false;
        public bool bStopFastState
        {
            get { return _bStopFastState; }
            set
            {
                _bStopFastState = value;
                RaisePropertyChanged("bStopFastState");
            }
        }
        //绿光状态
        private bool _bP18State = false;
        public bool bP18State
        {
            get { return _bP18State; }
            set
            {
                _bP18State = value;
                RaisePropertyChanged("bP18State");
            }
        }
        //红光状态
        private bool _bP19State = false;
        public bool bP19State
        {
            get { return _bP19State; }
            set
            {
                _bP19State = value;
                RaisePropertyChanged("bP19State");
            }
        }
        //红光指示开光
        private bool _bRedLightState = false;
        public bool bRedLightState
        {
            get { return _bRedLightState; }
            set { _bRedLightState = value; RaisePropertyChanged("bRedLightState"); }
        }
        //24V过压
        private bool _b24VOverState = false;
        public bool b24VOverState
        {
            get { return _b24VOverState; }
            set
            {
                _b24VOverState = value;
                RaisePropertyChanged("b24VOverState");
            }
        }
        //24V欠压
        private bool _b24VDownState = false;
        public bool b24VDownState
        {
            get { return _b24VDownState; }
            set
            {
                _b24VDownState = value;
                RaisePropertyChanged("b24VDownState");
            }
        }
        //腔体温度报警 
        private bool _bTempWarnState = false;
        public bool bTempWarnState
        {
            get { return _bTempWarnState; }
            set
            {
                _bTempWarnState = value;
                RaisePropertyChanged("bTempWarnState");
            }
        }
        //PD4
        private bool _bPD4State = false;
        public bool bPD4State
        {
            get { return _bPD4State; }
            set
            {
                _bPD4State = value;
                RaisePropertyChanged("bPD4State");
            }
        }
        //PD3
        private bool _bPD3State = false;
        public bool bPD3State
        {
            get { return _bPD3State; }
            set
            {
                _bPD3State = value;
                RaisePropertyChanged("bPD3State");
            }
        }
        //PD2
        private bool _bPD2State = false;
        public bool bPD2State
        {
            get { return _bPD2State; }
            set
            {
                _bPD2State = value;
                RaisePropertyChanged("bPD2State");
            }
        }
        //PD1
        private bool _bPD1State = false;
        public bool bPD1State
        {
            get { return _bPD1State; }
            set
            {
                _bPD1State = value;
                RaisePropertyChanged("bPD1State");
            }
        }

        #endregion
        #region 报警状态
        //腔体过温报警
        private bool _bTempWarnState2 = false;
        /// <summary>
        /// Decoded from the low four bits of register 26 by ReadWarnState and refreshed on each
        /// ReadWarnState poll.
        /// </summary>
        public bool bTempWarnState2
        {
            get { return _bTempWarnState2; }
            set
            {
                _bTempWarnState2 = value;
                RaisePropertyChanged("bTempWarnState2");
            }
        }
        //QBH报警
        private bool _bQBHWarnState = false;
        public bool bQBHWarnState
        {
            get { return _bQBHWarnState; }
            set
            {
                _bQBHWarnState = value;
                RaisePropertyChanged("bQBHWarnState");
            }
        }
        //冷水报警
        private bool _bWaterWarnState = false;
        public bool bWaterWarnState
        {
            get { return _bWaterWarnState; }
            set
            {
                _bWaterWarnState = value;
                RaisePropertyChanged("bWaterWarnState");
            }
        }
        //快关
        private bool _bFastStopWarnState = false;
        public bool bFastStopWarnState
        {
            get { return _bFastStopWarnState; }
            set
            {
                _bFastStopWarnState = value;
                RaisePropertyChanged("bFastStopWarnState");
            }
        }

        #endregion
        #region 激光器报警状态
        //激光泄漏
        private bool _bLaserLeakState = false;
        /// <summary>
        /// The flags in this region come from register 40015 through ReadLDAlarmState. Bit 0x20 of
        /// that register is not decoded into any property.
        /// </summary>
        public bool bLaserLeakState
        {
            get { return _bLaserLeakState; }
            set
            {
                _bLaserLeakState = value;
                RaisePropertyChanged("bLaserLeakState");
            }
        }
        //激光器1过温报警
        private bool _bLD1OverState = false;
        public bool bLD1OverState
        {
            get { return _bLD1OverState; }
            set
            {
                _bLD1OverState = value;
                RaisePropertyChanged("bLD1OverState");
            }
        }
        //激光器2过温报警
        private bool _bLD2OverState = false;
        public bool bLD2OverState
        {
            get { return _bLD2OverState; }
            set
            {
                _bLD2OverState = value;
                RaisePropertyChanged("bLD2OverState");
            }
        }
        //激光器3过温报警
        private bool _bLD3OverState = false;
        public bool bLD3OverState
        {
            get { return _bLD3OverState; }
            set
            {
                _bLD3OverState = value;
                RaisePropertyChanged("bLD3OverState");
            }
        }
        //激光器4过温报警
        private bool _bLD4OverState = false;
        public bool bLD4OverState
        {
            get { return _bLD4OverState; }
            set
            {
                _bLD4OverState = value;
                RaisePropertyChanged("bLD4OverState");
            }
        }
        //第一路电流过小故障
        private bool _bFirstBengCurrentError = false;
        public bool bFirstBengCurrentError
        {
            get { return _bFirstBengCurrentError; }
            set
            {
                _bFirstBengCurrentError = value;
                RaisePropertyChanged("bFirstBengCurrentError");
            }
        }
        #endregion
        #region 读写十六进制功率、频率、脉宽
        //功率
        private UInt16 _power = 100;
        /// <summary>
        /// Power, Frequency and PulseWidth are the editable setpoints. Their defaults 100, 20 and
        /// 100 are replaced by the device's current values after a successful startup read, and
        /// WritePower, WriteFrequency and WritePluseWidth send them.
        /// </summary>
        public UInt16 Power
        {
            get { return _power; }
            set { _power = value; RaisePropertyChanged("Power"); }
        }
        //频率
        private UInt16 _frequency = 20;
        public UInt16 Frequency
        {
            get { return _frequency; }
            set { _frequency = value; RaisePropertyChanged("Frequency"); }
        }
        //脉宽
        private UInt16 _pulseWidth = 100;
        public UInt16 PulseWidth
        {
            get { return _pulseWidth; }
            set { _pulseWidth = value; RaisePropertyChanged("PulseWidth"); }
        }
        //第一脉冲占空比
        private UInt16 _firstPulseHeight = 100;
        /// <summary>
        /// Edited value. WriteFirstPulseHeight copies it into CurFirstPulseHeight before writing.
        /// </summary>
        public UInt16 FirstPulseHeight
        {
            get { return _firstPulseHeight; }
            set
            {
                _firstPulseHeight = value;
                RaisePropertyChanged("FirstPulseHeight");
            }
        }

        #endregion
        #region 读写默认的十六进制功率、频率、脉宽
        //默认频率
        private UInt16 _dfrequency = 20;
        /// <summary>
        /// Dfrequency, DPulseWidth and DPower are the user's edits for the defaults. The
        /// WriteDefault methods copy them into DefaultFrequency, DefaultPulseWidth and
        /// DefaultPower, which otherwise hold what ReadDefaultFrequencyAndPulseWidthAndPower read.
        /// </summary>
        public UInt16 Dfrequency
        {
            get { return _dfrequency; }
            set { _dfrequency = value; RaisePropertyChanged("Dfrequency"); }
        }
        //默认脉宽
        private UInt16 _dPulseWidth = 100;
        public UInt16 DPulseWidth
        {
            get { return _dPulseWidth; }
            set { _dPulseWidth = value; RaisePropertyChanged("DPulseWidth"); }
        }
        //默认功率
        private UInt16 _dPower = 100;
        public UInt16 DPower
        {
            get { return _dPower; }
            set { _dPower = value; RaisePropertyChanged("DPower"); }
        }

        #endregion
        #region 基本信息读写
        //型号
        private String _matchCode = String.Empty;
        /// <summary>
        /// The getter recomputes the model text from DeviceType, DevicePower and DeviceSubType
        /// through CommonFunction.GetDeviceType on every read, so a value given to the setter is
        /// replaced at the next get. The three source setters raise MatchCode so the view reads it
        /// again.
        /// </summary>
        public String MatchCode
        {
            get
            {
                _matchCode = CommonFunction.GetDeviceType(this.DeviceType, this.DevicePower, this.DeviceSubType);
                return _matchCode;
            }
            set { _matchCode = value; RaisePropertyChanged("MatchCode"); }
        }
        private byte _deviceType = 0;
        public byte DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; RaisePropertyChanged("MatchCode"); }
        }
        private byte _deviceSubType = 0;
        public byte DeviceSubType
        {
            get { return _deviceSubType; }
            set { _deviceSubType = value; RaisePropertyChanged("MatchCode"); }
        }
        private UInt16 _devicePower = 0;
        public UInt16 DevicePower
        {
            get { return _devicePower; }
            set { _devicePower = value; RaisePropertyChanged("MatchCode"); }
        }
        //SN码
        private String _sn = String.Empty;
        /// <summary>
        /// Read from the eight registers starting at 9 by ReadDeviceBaseInfo and written back by
        /// WriteSN.
        /// </summary>
        public String SN
        {
            get { return _sn; }
            set { _sn = value; RaisePropertyChanged("SN"); }
        }
        //生产日期
        private String _productionDate = String.Empty;
        /// <summary>
        /// Text in year/month/day form built by ReadDeviceBaseInfo. WriteProductionDate parses it
        /// back with DateTime.Parse.
        /// </summary>
        public String ProductionDate
        {
            get { return _productionDate; }
            set { _productionDate = value; RaisePropertyChanged("ProductionDate"); }
        }
        //CPLD版本号
        private String _cpldVer = String.Empty;
        public String CPLDVersion
        {
            get { return _cpldVer; }
            set { _cpldVer = value; RaisePropertyChanged("CPLDVersion"); }
        }
        //mcu版本号
        private String _mcuVer = String.Empty;
        public String MCUVersion
        {
            get { return _mcuVer; }
            set { _mcuVer = value; RaisePropertyChanged("MCUVersion"); }
        }
        //硬件版本号
        private String _hwVersion = String.Empty;
        public String HWVersion
        {
            get { return _hwVersion; }
            set { _hwVersion = value; RaisePropertyChanged("HWVersion"); }
        }
        //光路板硬件版本号
        private String _lightHWVersion = String.Empty;
        public String LightHWVersion
        {
            get { return _lightHWVersion; }
            set { _lightHWVersion = value; RaisePropertyChanged("LightHWVersion"); }
        }
        //IP地址
        private String _IPAdrress = String.Empty;
        /// <summary>
        /// Dotted text built from registers 32 and 33, two octets per register with the high byte
        /// first. WriteIP parses it back into the same two registers.
        /// </summary>
        public String IPAdrress
        {
            get { return _IPAdrress; }
            set { _IPAdrress = value; RaisePropertyChanged("IPAdrress"); }
        }
        //默认频率
        private UInt32 _defaultFrequency = 20;
        /// <summary>
        /// Filled by ReadDefaultFrequencyAndPulseWidthAndPower as 100000 divided by a 32-bit period
        /// count, and by WriteDefaultFrequency from Dfrequency.
        /// </summary>
        public UInt32 DefaultFrequency
        {
            get { return _defaultFrequency; }
            set { _defaultFrequency = value; RaisePropertyChanged("DefaultFrequency"); }
        }
        //默认脉宽
        private UInt16 _defaultPulseWidth = 100;
        public UInt16 DefaultPulseWidth
        {
            get { return _defaultPulseWidth; }
            set { _defaultPulseWidth = value; RaisePropertyChanged("DefaultPulseWidth"); }
        }
        //默认功率
        private UInt16 _defaultPower = 100;
        public UInt16 DefaultPower
        {
            get { return _defaultPower; }
            set { _defaultPower = value; RaisePropertyChanged("DefaultPower"); }
        }
        //激光器1有效
        private bool _ld1Valid = true;
        /// <summary>
        /// Ld1Valid to Ld4Valid map to bits 0x01 to 0x08 of register 30058. FunctionCommand chains
        /// them, so clearing one clears the higher-numbered ones.
        /// </summary>
        public bool Ld1Valid
        {
            get { return _ld1Valid; }
            set { _ld1Valid = value; RaisePropertyChanged("Ld1Valid"); }
        }
        //激光器2有效
        private bool _ld2Valid = false;
        public bool Ld2Valid
        {
            get { return _ld2Valid; }
            set { _ld2Valid = value; RaisePropertyChanged("Ld2Valid"); }
        }
        //激光器3有效
        private bool _ld3Valid = false;
        public bool Ld3Valid
        {
            get { return _ld3Valid; }
            set { _ld3Valid = value; RaisePropertyChanged("Ld3Valid"); }
        }
        //激光器4有效
        private bool _ld4Valid = false;
        public bool Ld4Valid
        {
            get { return _ld4Valid; }
            set { _ld4Valid = value; RaisePropertyChanged("Ld4Valid"); }
        }
        //PD1有效
        private bool _pd1Valid = false;
        /// <summary>
        /// Pd1Valid to Pd4Valid map to bits 0x01 to 0x08 of register 30043. ReadPdValid reads them
        /// and WritePdValid writes them.
        /// </summary>
        public bool Pd1Valid
        {
            get { return _pd1Valid; }
            set { _pd1Valid = value; RaisePropertyChanged("Pd1Valid"); }
        }
        //PD2有效
        private bool _pd2Valid = false;
        public bool Pd2Valid
        {
            get { return _pd2Valid; }
            set { _pd2Valid = value; RaisePropertyChanged("Pd2Valid"); }
        }
        //PD3有效
        private bool _pd3Valid = false;
        public bool Pd3Valid
        {
            get { return _pd3Valid; }
            set { _pd3Valid = value; RaisePropertyChanged("Pd3Valid"); }
        }
        //PD4有效
        private bool _pd4Valid = false;
        public bool Pd4Valid
        {
            get { return _pd4Valid; }
            set { _pd4Valid = value; RaisePropertyChanged("Pd4Valid"); }
        }

        #region 激光器1参数设置
        //激光器1开机电流
        private double _ld1_PowerOnCurrent = 0;
        /// <summary>
        /// Each current in these regions is stored on the device in hundredths after currentOffset
        /// is added. ReadLdCurrentParameters and WriteLdCurrentParameters hold the register slot of
        /// each property in the 30500 block.
        /// </summary>
        public double Ld1_PowerOnCurrent
        {
            get { return _ld1_PowerOnCurrent; }
            set { _ld1_PowerOnCurrent = value; RaisePropertyChanged("Ld1_PowerOnCurrent"); }
        }
        //激光器1预开电流
        private double _ld1_PreCurrent = 0;
        public double Ld1_PreCurrent
        {
            get { return _ld1_PreCurrent; }
            set { _ld1_PreCurrent = value; RaisePropertyChanged("Ld1_PreCurrent"); }
        }
        //激光器1工作1ns电流
        private double _ld1_WorkCurent_1NS = 0;
        /// <summary>
        /// The LD1 work currents per pulse width use slots 6 to 34 of the 30500 block, skipping
        /// slots 8, 10 and 13.
        /// </summary>
        public double Ld1_WorkCurent_1NS
        {
            get { return _ld1_WorkCurent_1NS; }
            set { _ld1_WorkCurent_1NS = value; RaisePropertyChanged("Ld1_WorkCurent_1NS"); }
        }
        //激光器1工作2ns电流
        private double _ld1_WorkCurent_2NS = 0;
        public double Ld1_WorkCurent_2NS
        {
            get { return _ld1_WorkCurent_2NS; }
            set { _ld1_WorkCurent_2NS = value; RaisePropertyChanged("Ld1_WorkCurent_2NS"); }
        }
        //激光器1工作5ns电流
        private double _ld1_WorkCurent_5NS = 0;
        public double Ld1_WorkCurent_5NS
        {
            get { return _ld1_WorkCurent_5NS; }
            set { _ld1_WorkCurent_5NS = value; RaisePropertyChanged("Ld1_WorkCurent_5NS"); }
        }
        //激光器1工作8ns电流
        private double _ld1_WorkCurent_8NS = 0;
        public double Ld1_WorkCurent_8NS
        {
            get { return _ld1_WorkCurent_8NS; }
            set { _ld1_WorkCurent_8NS = value; RaisePropertyChanged("Ld1_WorkCurent_8NS"); }
        }
        //激光器1工作10ns电流
        private double _ld1_WorkCurent_10NS = 0;
        public double Ld1_WorkCurent_10NS
        {
            get { return _ld1_WorkCurent_10NS; }
            set { _ld1_WorkCurent_10NS = value; RaisePropertyChanged("Ld1_WorkCurent_10NS"); }
        }
        //激光器1工作15ns电流
        private double _ld1_WorkCurent_15NS = 0;
        public double Ld1_WorkCurent_15NS
        {
            get { return _ld1_WorkCurent_15NS; }
            set { _ld1_WorkCurent_15NS = value; RaisePropertyChanged("Ld1_WorkCurent_15NS"); }
        }
        //激光器1工作20ns电流
        private double _ld1_WorkCurent_20NS = 0;
        public double Ld1_WorkCurent_20NS
        {
            get { return _ld1_WorkCurent_20NS; }
            set { _ld1_WorkCurent_20NS = value; RaisePropertyChanged("Ld1_WorkCurent_20NS"); }
        }
        //激光器1工作30ns电流
        private double _ld1_WorkCurent_30NS = 0;
        public double Ld1_WorkCurent_30NS
        {
            get { return _ld1_WorkCurent_30NS; }
            set { _ld1_WorkCurent_30NS = value; RaisePropertyChanged("Ld1_WorkCurent_30NS"); }
        }
        //激光器1工作40ns电流
        private double _ld1_WorkCurent_40NS = 0;
        public double Ld1_WorkCurent_40NS
        {
            get { return _ld1_WorkCurent_40NS; }
            set { _ld1_WorkCurent_40NS = value; RaisePropertyChanged("Ld1_WorkCurent_40NS"); }
        }
        //激光器1工作50ns电流
        private double _ld1_WorkCurent_50NS = 0;
        public double Ld1_WorkCurent_50NS
        {
            get { return _ld1_WorkCurent_50NS; }
            set { _ld1_WorkCurent_50NS = value; RaisePropertyChanged("Ld1_WorkCurent_50NS"); }
        }
        //激光器1工作60ns电流
        private double _ld1_WorkCurent_60NS = 0;
        public double Ld1_WorkCurent_60NS
        {
            get { return _ld1_WorkCurent_60NS; }
            set { _ld1_WorkCurent_60NS = value; RaisePropertyChanged("Ld1_WorkCurent_60NS"); }
        }
        //激光器1工作80ns电流
        private double _ld1_WorkCurent_80NS = 0;
        public double Ld1_WorkCurent_80NS
        {
            get { return _ld1_WorkCurent_80NS; }
            set { _ld1_WorkCurent_80NS = value; RaisePropertyChanged("Ld1_WorkCurent_80NS"); }
        }
        //激光器1工作100ns电流
        private double _ld1_WorkCurent_100NS = 0;
        public double Ld1_WorkCurent_100NS
        {
            get { return _ld1_WorkCurent_100NS; }
            set { _ld1_WorkCurent_100NS = value; RaisePropertyChanged("Ld1_WorkCurent_100NS"); }
        }
        //激光器1工作125ns电流
        private double _ld1_WorkCurent_125NS = 0;
        public double Ld1_WorkCurent_125NS
        {
            get { return _ld1_WorkCurent_125NS; }
            set { _ld1_WorkCurent_125NS = value; RaisePropertyChanged("Ld1_WorkCurent_125NS"); }
        }
        //激光器1工作135ns电流
        private double _ld1_WorkCurent_135NS = 0;
        public double Ld1_WorkCurent_135NS
        {
            get { return _ld1_WorkCurent_135NS; }
            set { _ld1_WorkCurent_135NS = value; RaisePropertyChanged("Ld1_WorkCurent_135NS"); }
        }
        //激光器1工作150ns电流
        private double _ld1_WorkCurent_150NS = 0;
        public double Ld1_WorkCurent_150NS
        {
            get { return _ld1_WorkCurent_150NS; }
            set { _ld1_WorkCurent_150NS = value; RaisePropertyChanged("Ld1_WorkCurent_150NS"); }
        }
        //激光器1工作160ns电流
        private double _ld1_WorkCurent_160NS = 0;
        public double Ld1_WorkCurent_160NS
        {
            get { return _ld1_WorkCurent_160NS; }
            set { _ld1_WorkCurent_160NS = value; RaisePropertyChanged("Ld1_WorkCurent_160NS"); }
        }
        //激光器1工作180ns电流
        private double _ld1_WorkCurent_180NS = 0;
        public double Ld1_WorkCurent_180NS
        {
            get { return _ld1_WorkCurent_180NS; }
            set { _ld1_WorkCurent_180NS = value; RaisePropertyChanged("Ld1_WorkCurent_180NS"); }
        }
        //激光器1工作200ns电流
        private double _ld1_WorkCurent_200NS = 0;
        public double Ld1_WorkCurent_200NS
        {
            get { return _ld1_WorkCurent_200NS; }
            set { _ld1_WorkCurent_200NS = value; RaisePropertyChanged("Ld1_WorkCurent_200NS"); }
        }
        //激光器1工作220ns电流
        private double _ld1_WorkCurent_220NS = 0;
        public double Ld1_WorkCurent_220NS
        {
            get { return _ld1_WorkCurent_220NS; }
            set { _ld1_WorkCurent_220NS = value; RaisePropertyChanged("Ld1_WorkCurent_220NS"); }
        }
        //激光器1工作250ns电流
        private double _ld1_WorkCurent_250NS = 0;
        public double Ld1_WorkCurent_250NS
        {
            get { return _ld1_WorkCurent_250NS; }
            set { _ld1_WorkCurent_250NS = value; RaisePropertyChanged("Ld1_WorkCurent_250NS"); }
        }
        //激光器1工作300ns电流
        private double _ld1_WorkCurent_300NS = 0;
        public double Ld1_WorkCurent_300NS
        {
            get { return _ld1_WorkCurent_300NS; }
            set { _ld1_WorkCurent_300NS = value; RaisePropertyChanged("Ld1_WorkCurent_300NS"); }
        }
        //激光器1工作350ns电流
        private double _ld1_WorkCurent_350NS = 0;
        public double Ld1_WorkCurent_350NS
        {
            get { return _ld1_WorkCurent_350NS; }
            set { _ld1_WorkCurent_350NS = value; RaisePropertyChanged("Ld1_WorkCurent_350NS"); }
        }
        //激光器1工作400ns电流
        private double _ld1_WorkCurent_400NS = 0;
        public double Ld1_WorkCurent_400NS
        {
            get { return _ld1_WorkCurent_400NS; }
            set { _ld1_WorkCurent_400NS = value; RaisePropertyChanged("Ld1_WorkCurent_400NS"); }
        }
        //激光器1工作450ns电流
        private double _ld1_WorkCurent_450NS = 0;
        public double Ld1_WorkCurent_450NS
        {
            get { return _ld1_WorkCurent_450NS; }
            set { _ld1_WorkCurent_450NS = value; RaisePropertyChanged("Ld1_WorkCurent_450NS"); }
        }
        //激光器1工作500ns电流
        private double _ld1_WorkCurent_500NS = 0;
        public double Ld1_WorkCurent_500NS
        {
            get { return _ld1_WorkCurent_500NS; }
            set { _ld1_WorkCurent_500NS = value; RaisePropertyChanged("Ld1_WorkCurent_500NS"); }
        }

        #endregion

        #region 激光器2参数设置
        //激光器2开机电流
        private double _ld2_PowerOnCurrent = 0;
        public double Ld2_PowerOnCurrent
        {
            get { return _ld2_PowerOnCurrent; }
            set { _ld2_PowerOnCurrent = value; RaisePropertyChanged("Ld2_PowerOnCurrent"); }
        }
        //激光器2预开电流
        private double _ld2_PreCurrent = 0;
        public double Ld2_PreCurrent
        {
            get { return _ld2_PreCurrent; }
            set { _ld2_PreCurrent = value; RaisePropertyChanged("Ld2_PreCurrent"); }
        }
        //激光器2工作1ns电流
        private double _ld2_WorkCurent_1NS = 0;
        /// <summary>
        /// The LD2 work currents use slots 36 to 64, with the same gaps shifted by 30: slots 38, 40
        /// and 43 are skipped.
        /// </summary>
        public double Ld2_WorkCurent_1NS
        {
            get { return _ld2_WorkCurent_1NS; }
            set { _ld2_WorkCurent_1NS = value; RaisePropertyChanged("Ld2_WorkCurent_1NS"); }
        }
        //激光器2工作2ns电流
        private double _ld2_WorkCurent_2NS = 0;
        public double Ld2_WorkCurent_2NS
        {
            get { return _ld2_WorkCurent_2NS; }
            set { _ld2_WorkCurent_2NS = value; RaisePropertyChanged("Ld2_WorkCurent_2NS"); }
        }
        //激光器2工作5ns电流
        private double _ld2_WorkCurent_5NS = 0;
        public double Ld2_WorkCurent_5NS
        {
            get { return _ld2_WorkCurent_5NS; }
            set { _ld2_WorkCurent_5NS = value; RaisePropertyChanged("Ld2_WorkCurent_5NS"); }
        }
        //激光器2工作8ns电流
        private double _ld2_WorkCurent_8NS = 0;
        public double Ld2_WorkCurent_8NS
        {
            get { return _ld2_WorkCurent_8NS; }
            set { _ld2_WorkCurent_8NS = value; RaisePropertyChanged("Ld2_WorkCurent_8NS"); }
        }
        //激光器2工作10ns电流
        private double _ld2_WorkCurent_10NS = 0;
        public double Ld2_WorkCurent_10NS
        {
            get { return _ld2_WorkCurent_10NS; }
            set { _ld2_WorkCurent_10NS = value; RaisePropertyChanged("Ld2_WorkCurent_10NS"); }
        }
        //激光器2工作15ns电流
        private double _ld2_WorkCurent_15NS = 0;
        public double Ld2_WorkCurent_15NS
        {
            get { return _ld2_WorkCurent_15NS; }
            set { _ld2_WorkCurent_15NS = value; RaisePropertyChanged("Ld2_WorkCurent_15NS"); }
        }
        //激光器2工作20ns电流
        private double _ld2_WorkCurent_20NS = 0;
        public double Ld2_WorkCurent_20NS
        {
            get { return _ld2_WorkCurent_20NS; }
            set { _ld2_WorkCurent_20NS = value; RaisePropertyChanged("Ld2_WorkCurent_20NS"); }
        }
        //激光器2工作30ns电流
        private double _ld2_WorkCurent_30NS = 0;
        public double Ld2_WorkCurent_30NS
        {
            get { return _ld2_WorkCurent_30NS; }
            set { _ld2_WorkCurent_30NS = value; RaisePropertyChanged("Ld2_WorkCurent_30NS"); }
        }
        //激光器2工作40ns电流
        private double _ld2_WorkCurent_40NS = 0;
        public double Ld2_WorkCurent_40NS
        {
            get { return _ld2_WorkCurent_40NS; }
            set { _ld2_WorkCurent_40NS = value; RaisePropertyChanged("Ld2_WorkCurent_40NS"); }
        }
        //激光器2工作50ns电流
        private double _ld2_WorkCurent_50NS = 0;
        public double Ld2_WorkCurent_50NS
        {
            get { return _ld2_WorkCurent_50NS; }
            set { _ld2_WorkCurent_50NS = value; RaisePropertyChanged("Ld2_WorkCurent_50NS"); }
        }
        //激光器2工作60ns电流
        private double _ld2_WorkCurent_60NS = 0;
        public double Ld2_WorkCurent_60NS
        {
            get { return _ld2_WorkCurent_60NS; }
            set { _ld2_WorkCurent_60NS = value; RaisePropertyChanged("Ld2_WorkCurent_60NS"); }
        }
        //激光器2工作80ns电流
        private double _ld2_WorkCurent_80NS = 0;
        public double Ld2_WorkCurent_80NS
        {
            get { return _ld2_WorkCurent_80NS; }
            set { _ld2_WorkCurent_80NS = value; RaisePropertyChanged("Ld2_WorkCurent_80NS"); }
        }
        //激光器2工作100ns电流
        private double _ld2_WorkCurent_100NS = 0;
        public double Ld2_WorkCurent_100NS
        {
            get { return _ld2_WorkCurent_100NS; }
            set { _ld2_WorkCurent_100NS = value; RaisePropertyChanged("Ld2_WorkCurent_100NS"); }
        }
        //激光器2工作125ns电流
        private double _ld2_WorkCurent_125NS = 0;
        public double Ld2_WorkCurent_125NS
        {
            get { return _ld2_WorkCurent_125NS; }
            set { _ld2_WorkCurent_125NS = value; RaisePropertyChanged("Ld2_WorkCurent_125NS"); }
        }
        //激光器2工作135ns电流
        private double _ld2_WorkCurent_135NS = 0;
        public double Ld2_WorkCurent_135NS
        {
            get { return _ld2_WorkCurent_135NS; }
            set { _ld2_WorkCurent_135NS = value; RaisePropertyChanged("Ld2_WorkCurent_135NS"); }
        }
        //激光器2工作150ns电流
        private double _ld2_WorkCurent_150NS = 0;
        public double Ld2_WorkCurent_150NS
        {
            get { return _ld2_WorkCurent_150NS; }
            set { _ld2_WorkCurent_150NS = value; RaisePropertyChanged("Ld2_WorkCurent_150NS"); }
        }
        //激光器2工作160ns电流
        private double _ld2_WorkCurent_160NS = 0;
        public double Ld2_WorkCurent_160NS
        {
            get { return _ld2_WorkCurent_160NS; }
            set { _ld2_WorkCurent_160NS = value; RaisePropertyChanged("Ld2_WorkCurent_160NS"); }
        }
        //激光器2工作180ns电流
        private double _ld2_WorkCurent_180NS = 0;
        public double Ld2_WorkCurent_180NS
        {
            get { return _ld2_WorkCurent_180NS; }
            set { _ld2_WorkCurent_180NS = value; RaisePropertyChanged("Ld2_WorkCurent_180NS"); }
        }
        //激光器2工作200ns电流
        private double _ld2_WorkCurent_200NS = 0;
        public double Ld2_WorkCurent_200NS
        {
            get { return _ld2_WorkCurent_200NS; }
            set { _ld2_WorkCurent_200NS = value; RaisePropertyChanged("Ld2_WorkCurent_200NS"); }
        }
        //激光器2工作220ns电流
        private double _ld2_WorkCurent_220NS = 0;
        public double Ld2_WorkCurent_220NS
        {
            get { return _ld2_WorkCurent_220NS; }
            set { _ld2_WorkCurent_220NS = value; RaisePropertyChanged("Ld2_WorkCurent_220NS"); }
        }
        //激光器2工作250ns电流
        private double _ld2_WorkCurent_250NS = 0;
        public double Ld2_WorkCurent_250NS
        {
            get { return _ld2_WorkCurent_250NS; }
            set { _ld2_WorkCurent_250NS = value; RaisePropertyChanged("Ld2_WorkCurent_250NS"); }
        }
        //激光器2工作300ns电流
        private double _ld2_WorkCurent_300NS = 0;
        public double Ld2_WorkCurent_300NS
        {
            get { return _ld2_WorkCurent_300NS; }
            set { _ld2_WorkCurent_300NS = value; RaisePropertyChanged("Ld2_WorkCurent_300NS"); }
        }
        //激光器2工作350ns电流
        private double _ld2_WorkCurent_350NS = 0;
        public double Ld2_WorkCurent_350NS
        {
            get { return _ld2_WorkCurent_350NS; }
            set { _ld2_WorkCurent_350NS = value; RaisePropertyChanged("Ld2_WorkCurent_350NS"); }
        }
        //激光器2工作400ns电流
        private double _ld2_WorkCurent_400NS = 0;
        public double Ld2_WorkCurent_400NS
        {
            get { return _ld2_WorkCurent_400NS; }
            set { _ld2_WorkCurent_400NS = value; RaisePropertyChanged("Ld2_WorkCurent_400NS"); }
        }
        //激光器2工作450ns电流
        private double _ld2_WorkCurent_450NS = 0;
        public double Ld2_WorkCurent_450NS
        {
            get { return _ld2_WorkCurent_450NS; }
            set { _ld2_WorkCurent_450NS = value; RaisePropertyChanged("Ld2_WorkCurent_450NS"); }
        }
        //激光器2工作500ns电流
        private double _ld2_WorkCurent_500NS = 0;
        public double Ld2_WorkCurent_500NS
        {
            get { return _ld2_WorkCurent_500NS; }
            set { _ld2_WorkCurent_500NS = value; RaisePropertyChanged("Ld2_WorkCurent_500NS"); }
        }
        #endregion
        #region 激光器3参数设置
        //激光器3开机电流
        private double _ld3_PowerOnCurrent = 0;
        public double Ld3_PowerOnCurrent
        {
            get { return _ld3_PowerOnCurrent; }
            set { _ld3_PowerOnCurrent = value; RaisePropertyChanged("Ld3_PowerOnCurrent"); }
        }
        //激光器3预开电流
        private double _ld3_PreCurrent = 0;
        public double Ld3_PreCurrent
        {
            get { return _ld3_PreCurrent; }
            set { _ld3_PreCurrent = value; RaisePropertyChanged("Ld3_PreCurrent"); }
        }
        //激光器3工作电流
        private double _ld3_WorkCurrent = 0;
        /// <summary>
        /// A single work current for LD3, held in slot 66 of the 30500 block.
        /// </summary>
        public double Ld3_WorkCurrent
        {
            get { return _ld3_WorkCurrent; }
            set { _ld3_WorkCurrent = value; RaisePropertyChanged("Ld3_WorkCurrent"); }
        }
        #endregion

        #region 低功率内频率调整
        //频率20ns
        private UInt16 _freqLowPower_Start_20ns = 0;
        public UInt16 FreqLowPower_Start_20ns
        {
            get { return _freqLowPower_Start_20ns; }
            set { _freqLowPower_Start_20ns = value; RaisePropertyChanged("FreqLowPower_Start_20ns"); }
        }
        //频率30ns
        private UInt16 _freqLowPower_Start_30ns = 0;
        public UInt16 FreqLowPower_Start_30ns
        {
            get { return _freqLowPower_Start_30ns; }
            set { _freqLowPower_Start_30ns = value; RaisePropertyChanged("FreqLowPower_Start_30ns"); }
        }
        //频率40ns
        private UInt16 _freqLowPower_Start_40ns = 0;
        public UInt16 FreqLowPower_Start_40ns
        {
            get { return _freqLowPower_Start_40ns; }
            set { _freqLowPower_Start_40ns = value; RaisePropertyChanged("FreqLowPower_Start_40ns"); }
        }
        //频率50ns
        private UInt16 _freqLowPower_Start_50ns = 0;
        public UInt16 FreqLowPower_Start_50ns
        {
            get { return _freqLowPower_Start_50ns; }
            set { _freqLowPower_Start_50ns = value; RaisePropertyChanged("FreqLowPower_Start_50ns"); }
        }
        //频率60ns
        private UInt16 _freqLowPower_Start_60ns = 0;
        public UInt16 FreqLowPower_Start_60ns
        {
            get { return _freqLowPower_Start_60ns; }
            set { _freqLowPower_Start_60ns = value; RaisePropertyChanged("FreqLowPower_Start_60ns"); }
        }
        //频率80ns
        private UInt16 _freqLowPower_Start_80ns = 0;
        public UInt16 FreqLowPower_Start_80ns
        {
            get { return _freqLowPower_Start_80ns; }
            set { _freqLowPower_Start_80ns = value; RaisePropertyChanged("FreqLowPower_Start_80ns"); }
        }
        //频率100ns
        private UInt16 _freqLowPower_Start_100ns = 0;
        public UInt16 FreqLowPower_Start_100ns
        {
            get { return _freqLowPower_Start_100ns; }
            set { _freqLowPower_Start_100ns = value; RaisePropertyChanged("FreqLowPower_Start_100ns"); }
        }
        //频率125ns
        private UInt16 _freqLowPower_Start_125ns = 0;
        public UInt16 FreqLowPower_Start_125ns
        {
            get { return _freqLowPower_Start_125ns; }
            set { _freqLowPower_Start_125ns = value; RaisePropertyChanged("FreqLowPower_Start_125ns"); }
        }
        //频率135ns
        private UInt16 _freqLowPower_Start_135ns = 0;
        public UInt16 FreqLowPower_Start_135ns
        {
            get { return _freqLowPower_Start_135ns; }
            set { _freqLowPower_Start_135ns = value; RaisePropertyChanged("FreqLowPower_Start_135ns"); }
        }
        //频率150ns
        private UInt16 _freqLowPower_Start_150ns = 0;
        public UInt16 FreqLowPower_Start_150ns
        {
            get { return _freqLowPower_Start_150ns; }
            set { _freqLowPower_Start_150ns = value; RaisePropertyChanged("FreqLowPower_Start_150ns"); }
        }
        //频率160ns
        private UInt16 _freqLowPower_Start_160ns = 0;
        public UInt16 FreqLowPower_Start_160ns
        {
            get { return _freqLowPower_Start_160ns; }
            set { _freqLowPower_Start_160ns = value; RaisePropertyChanged("FreqLowPower_Start_160ns"); }
        }
        //频率180ns
        private UInt16 _freqLowPower_Start_180ns = 0;
        public UInt16 FreqLowPower_Start_180ns
        {
            get { return _freqLowPower_Start_180ns; }
            set { _freqLowPower_Start_180ns = value; RaisePropertyChanged("FreqLowPower_Start_180ns"); }
        }
        //频率200ns
        private UInt16 _freqLowPower_Start_200ns = 0;
        public UInt16 FreqLowPower_Start_200ns
        {
            get { return _freqLowPower_Start_200ns; }
            set { _freqLowPower_Start_200ns = value; RaisePropertyChanged("FreqLowPower_Start_200ns"); }
        }
        //频率220ns
        private UInt16 _freqLowPower_Start_220ns = 0;
        public UInt16 FreqLowPower_Start_220ns
        {
            get { return _freqLowPower_Start_220ns; }
            set { _freqLowPower_Start_220ns = value; RaisePropertyChanged("FreqLowPower_Start_220ns"); }
        }
        //频率250ns
        private UInt16 _freqLowPower_Start_250ns = 0;
        public UInt16 FreqLowPower_Start_250ns
        {
            get { return _freqLowPower_Start_250ns; }
            set { _freqLowPower_Start_250ns = value; RaisePropertyChanged("FreqLowPower_Start_250ns"); }
        }
        //频率300ns
        private UInt16 _freqLowPower_Start_300ns = 0;
        public UInt16 FreqLowPower_Start_300ns
        {
            get { return _freqLowPower_Start_300ns; }
            set { _freqLowPower_Start_300ns = value; RaisePropertyChanged("FreqLowPower_Start_300ns"); }
        }
        //频率350ns
        private UInt16 _freqLowPower_Start_350ns = 0;
        public UInt16 FreqLowPower_Start_350ns
        {
            get { return _freqLowPower_Start_350ns; }
            set { _freqLowPower_Start_350ns = value; RaisePropertyChanged("FreqLowPower_Start_350ns"); }
        }
        //频率400ns
        private UInt16 _freqLowPower_Start_400ns = 0;
        public UInt16 FreqLowPower_Start_400ns
        {
            get { return _freqLowPower_Start_400ns; }
            set { _freqLowPower_Start_400ns = value; RaisePropertyChanged("FreqLowPower_Start_400ns"); }
        }
        //频率450ns
        private UInt16 _freqLowPower_Start_450ns = 0;
        public UInt16 FreqLowPower_Start_450ns
        {
            get { return _freqLowPower_Start_450ns; }
            set { _freqLowPower_Start_450ns = value; RaisePropertyChanged("FreqLowPower_Start_450ns"); }
        }
        //频率500ns
        private UInt16 _freqLowPower_Start_500ns = 0;
        public UInt16 FreqLowPower_Start_500ns
        {
            get { return _freqLowPower_Start_500ns; }
            set { _freqLowPower_Start_500ns = value; RaisePropertyChanged("FreqLowPower_Start_500ns"); }
        }

        //频率20ns
        private UInt16 _freqLowPower_End_20ns = 0;
        public UInt16 FreqLowPower_End_20ns
        {
            get { return _freqLowPower_End_20ns; }
            set { _freqLowPower_End_20ns = value; RaisePropertyChanged("FreqLowPower_End_20ns"); }
        }
        //频率30ns
        private UInt16 _freqLowPower_End_30ns = 0;
        public UInt16 FreqLowPower_End_30ns
        {
            get { return _freqLowPower_End_30ns; }
            set { _freqLowPower_End_30ns = value; RaisePropertyChanged("FreqLowPower_End_30ns"); }
        }
        //频率40ns
        private UInt16 _freqLowPower_End_40ns = 0;
        public UInt16 FreqLowPower_End_40ns
        {
            get { return _freqLowPower_End_40ns; }
            set { _freqLowPower_End_40ns = value; RaisePropertyChanged("FreqLowPower_End_40ns"); }
        }
        //频率50ns
        private UInt16 _freqLowPower_End_50ns = 0;
        public UInt16 FreqLowPower_End_50ns
        {
            get { return _freqLowPower_End_50ns; }
            set { _freqLowPower_End_50ns = value; RaisePropertyChanged("FreqLowPower_End_50ns"); }
        }
        //频率60ns
        private UInt16 _freqLowPower_End_60ns = 0;
        public UInt16 FreqLowPower_End_60ns
        {
            get { return _freqLowPower_End_60ns; }
            set { _freqLowPower_End_60ns = value; RaisePropertyChanged("FreqLowPower_End_60ns"); }
        }
        //频率80ns
        private UInt16 _freqLowPower_End_80ns = 0;
        public UInt16 FreqLowPower_End_80ns
        {
            get { return _freqLowPower_End_80ns; }
            set { _freqLowPower_End_80ns = value; RaisePropertyChanged("FreqLowPower_End_80ns"); }
        }
        //频率100ns
        private UInt16 _freqLowPower_End_100ns = 0;
        public UInt16 FreqLowPower_End_100ns
        {
            get { return _freqLowPower_End_100ns; }
            set { _freqLowPower_End_100ns = value; RaisePropertyChanged("FreqLowPower_End_100ns"); }
        }
        //频率125ns
        private UInt16 _freqLowPower_End_125ns = 0;
        public UInt16 FreqLowPower_End_125ns
        {
            get { return _freqLowPower_End_125ns; }
            set { _freqLowPower_End_125ns = value; RaisePropertyChanged("FreqLowPower_End_125ns"); }
        }
        //频率135ns
        private UInt16 _freqLowPower_End_135ns = 0;
        public UInt16 FreqLowPower_End_135ns
        {
            get { return _freqLowPower_End_135ns; }
            set { _freqLowPower_End_135ns = value; RaisePropertyChanged("FreqLowPower_End_135ns"); }
        }
        //频率150ns
        private UInt16 _freqLowPower_End_150ns = 0;
        public UInt16 FreqLowPower_End_150ns
        {
            get { return _freqLowPower_End_150ns; }
            set { _freqLowPower_End_150ns = value; RaisePropertyChanged("FreqLowPower_End_150ns"); }
        }
        //频率160ns
        private UInt16 _freqLowPower_End_160ns = 0;
        public UInt16 FreqLowPower_End_160ns
        {
            get { return _freqLowPower_End_160ns; }
            set { _freqLowPower_End_160ns = value; RaisePropertyChanged("FreqLowPower_End_160ns"); }
        }
        //频率180ns
        private UInt16 _freqLowPower_End_180ns = 0;
        public UInt16 FreqLowPower_End_180ns
        {
            get { return _freqLowPower_End_180ns; }
            set { _freqLowPower_End_180ns = value; RaisePropertyChanged("FreqLowPower_End_180ns"); }
        }
        //频率200ns
        private UInt16 _freqLowPower_End_200ns = 0;
        public UInt16 FreqLowPower_End_200ns
        {
            get { return _freqLowPower_End_200ns; }
            set { _freqLowPower_End_200ns = value; RaisePropertyChanged("FreqLowPower_End_200ns"); }
        }
        //频率220ns
        private UInt16 _freqLowPower_End_220ns = 0;
        public UInt16 FreqLowPower_End_220ns
        {
            get { return _freqLowPower_End_220ns; }
            set { _freqLowPower_End_220ns = value; RaisePropertyChanged("FreqLowPower_End_220ns"); }
        }
        //频率250ns
        private UInt16 _freqLowPower_End_250ns = 0;
        public UInt16 FreqLowPower_End_250ns
        {
            get { return _freqLowPower_End_250ns; }
            set { _freqLowPower_End_250ns = value; RaisePropertyChanged("FreqLowPower_End_250ns"); }
        }
        //频率300ns
        private UInt16 _freqLowPower_End_300ns = 0;
        public UInt16 FreqLowPower_End_300ns
        {
            get { return _freqLowPower_End_300ns; }
            set { _freqLowPower_End_300ns = value; RaisePropertyChanged("FreqLowPower_End_300ns"); }
        }
        //频率350ns
        private UInt16 _freqLowPower_End_350ns = 0;
        public UInt16 FreqLowPower_End_350ns
        {
            get { return _freqLowPower_End_350ns; }
            set { _freqLowPower_End_350ns = value; RaisePropertyChanged("FreqLowPower_End_350ns"); }
        }
        //频率400ns
        private UInt16 _freqLowPower_End_400ns = 0;
        public UInt16 FreqLowPower_End_400ns
        {
            get { return _freqLowPower_End_400ns; }
            set { _freqLowPower_End_400ns = value; RaisePropertyChanged("FreqLowPower_End_400ns"); }
        }
        //频率450ns
        private UInt16 _freqLowPower_End_450ns = 0;
        public UInt16 FreqLowPower_End_450ns
        {
            get { return _freqLowPower_End_450ns; }
            set { _freqLowPower_End_450ns = value; RaisePropertyChanged("FreqLowPower_End_450ns"); }
        }
        //频率500ns
        private UInt16 _freqLowPower_End_500ns = 0;
        public UInt16 FreqLowPower_End_500ns
        {
            get { return _freqLowPower_End_500ns; }
            set { _freqLowPower_End_500ns = value; RaisePropertyChanged("FreqLowPower_End_500ns"); }
        }

        #endregion
        //频率1ns
        private UInt16 _freqLowPower_1NS = 0;
        /// <summary>
        /// Filled by ReadFreqLowPower from the same registers as the row frequencies.
        /// WriteFreqLowPower takes its values from WaveShapePointInfoList, not from these
        /// properties. FreqLowPower_1NS has no register slot and is set to 0 on read.
        /// </summary>
        public UInt16 FreqLowPower_1NS
        {
            get { return _freqLowPower_1NS; }
            set { _freqLowPower_1NS = value; RaisePropertyChanged("FreqLowPower_1NS"); }
        }
        //频率2ns
        private UInt16 _freqLowPower_2NS = 0;
        public UInt16 FreqLowPower_2NS
        {
            get { return _freqLowPower_2NS; }
            set { _freqLowPower_2NS = value; RaisePropertyChanged("FreqLowPower_2NS"); }
        }
        //频率5ns
        private UInt16 _freqLowPower_5NS = 0;
        public UInt16 FreqLowPower_5NS
        {
            get { return _freqLowPower_5NS; }
            set { _freqLowPower_5NS = value; RaisePropertyChanged("FreqLowPower_5NS"); }
        }
        //频率8ns
        private UInt16 _freqLowPower_8NS = 0;
        public UInt16 FreqLowPower_8NS
        {
            get { return _freqLowPower_8NS; }
            set { _freqLowPower_8NS = value; RaisePropertyChanged("FreqLowPower_8NS"); }
        }
        //频率10ns
        private UInt16 _freqLowPower_10NS = 0;
        public UInt16 FreqLowPower_10NS
        {
            get { return _freqLowPower_10NS; }
            set { _freqLowPower_10NS = value; RaisePropertyChanged("FreqLowPower_10NS"); }
        }
        //频率15ns
        private UInt16 _freqLowPower_15NS = 0;
        public UInt16 FreqLowPower_15NS
        {
            get { return _freqLowPower_15NS; }
            set { _freqLowPower_15NS = value; RaisePropertyChanged("FreqLowPower_15NS"); }
        }
        //频率20ns
        private UInt16 _freqLowPower_20NS = 0;
        public UInt16 FreqLowPower_20NS
        {
            get { return _freqLowPower_20NS; }
            set { _freqLowPower_20NS = value; RaisePropertyChanged("FreqLowPower_20NS"); }
        }
        //频率30ns
        private UInt16 _freqLowPower_30NS = 0;
        public UInt16 FreqLowPower_30NS
        {
            get { return _freqLowPower_30NS; }
            set { _freqLowPower_30NS = value; RaisePropertyChanged("FreqLowPower_30NS"); }
        }
        //频率40ns
        private UInt16 _freqLowPower_40NS = 0;
        public UInt16 FreqLowPower_40NS
        {
            get { return _freqLowPower_40NS; }
            set { _freqLowPower_40NS = value; RaisePropertyChanged("FreqLowPower_40NS"); }
        }
        //频率50ns
        private UInt16 _freqLowPower_50NS = 0;
        public UInt16 FreqLowPower_50NS
        {
            get { return _freqLowPower_50NS; }
            set { _freqLowPower_50NS = value; RaisePropertyChanged("FreqLowPower_50NS"); }
        }
        //频率60ns
        private UInt16 _freqLowPower_60NS = 0;
        public UInt16 FreqLowPower_60NS
        {
            get { return _freqLowPower_60NS; }
            set { _freqLowPower_60NS = value; RaisePropertyChanged("FreqLowPower_60NS"); }
        }
        //频率80ns
        private UInt16 _freqLowPower_80NS = 0;
        public UInt16 FreqLowPower_80NS
        {
            get { return _freqLowPower_80NS; }
            set { _freqLowPower_80NS = value; RaisePropertyChanged("FreqLowPower_80NS"); }
        }
        //频率100ns
        private UInt16 _freqLowPower_100NS = 0;
        public UInt16 FreqLowPower_100NS
        {
            get { return _freqLowPower_100NS; }
            set { _freqLowPower_100NS = value; RaisePropertyChanged("FreqLowPower_100NS"); }
        }
        //频率125ns
        private UInt16 _freqLowPower_125NS = 0;
        public UInt16 FreqLowPower_125NS
        {
            get { return _freqLowPower_125NS; }
            set { _freqLowPower_125NS = value; RaisePropertyChanged("FreqLowPower_125NS"); }
        }
        //频率135ns
        private UInt16 _freqLowPower_135NS = 0;
        public UInt16 FreqLowPower_135NS
        {
            get { return _freqLowPower_135NS; }
            set { _freqLowPower_135NS = value; RaisePropertyChanged("FreqLowPower_135NS"); }
        }
        //频率150ns
        private UInt16 _freqLowPower_150NS = 0;
        public UInt16 FreqLowPower_150NS
        {
            get { return _freqLowPower_150NS; }
            set { _freqLowPower_150NS = value; RaisePropertyChanged("FreqLowPower_150NS"); }
        }
        //频率160ns
        private UInt16 _freqLowPower_160NS = 0;
        public UInt16 FreqLowPower_160NS
        {
            get { return _freqLowPower_160NS; }
            set { _freqLowPower_160NS = value; RaisePropertyChanged("FreqLowPower_160NS"); }
        }
        //频率180ns
        private UInt16 _freqLowPower_180NS = 0;
        public UInt16 FreqLowPower_180NS
        {
            get { return _freqLowPower_180NS; }
            set { _freqLowPower_180NS = value; RaisePropertyChanged("FreqLowPower_180NS"); }
        }
        //频率200ns
        private UInt16 _freqLowPower_200NS = 0;
        public UInt16 FreqLowPower_200NS
        {
            get { return _freqLowPower_200NS; }
            set { _freqLowPower_200NS = value; RaisePropertyChanged("FreqLowPower_200NS"); }
        }
        //频率220ns
        private UInt16 _freqLowPower_220NS = 0;
        public UInt16 FreqLowPower_220NS
        {
            get { return _freqLowPower_220NS; }
            set { _freqLowPower_220NS = value; RaisePropertyChanged("FreqLowPower_220NS"); }
        }
        //频率250ns
        private UInt16 _freqLowPower_250NS = 0;
        public UInt16 FreqLowPower_250NS
        {
            get { return _freqLowPower_250NS; }
            set { _freqLowPower_250NS = value; RaisePropertyChanged("FreqLowPower_250NS"); }
        }
        //频率300ns
        private UInt16 _freqLowPower_300NS = 0;
        public UInt16 FreqLowPower_300NS
        {
            get { return _freqLowPower_300NS; }
            set { _freqLowPower_300NS = value; RaisePropertyChanged("FreqLowPower_300NS"); }
        }
        //频率350ns
        private UInt16 _freqLowPower_350NS = 0;
        public UInt16 FreqLowPower_350NS
        {
            get { return _freqLowPower_350NS; }
            set { _freqLowPower_350NS = value; RaisePropertyChanged("FreqLowPower_350NS"); }
        }
        //频率400ns
        private UInt16 _freqLowPower_400NS = 0;
        public UInt16 FreqLowPower_400NS
        {
            get { return _freqLowPower_400NS; }
            set { _freqLowPower_400NS = value; RaisePropertyChanged("FreqLowPower_400NS"); }
        }
        //频率450ns
        private UInt16 _freqLowPower_450NS = 0;
        public UInt16 FreqLowPower_450NS
        {
            get { return _freqLowPower_450NS; }
            set { _freqLowPower_450NS = value; RaisePropertyChanged("FreqLowPower_450NS"); }
        }
        //频率500ns
        private UInt16 _freqLowPower_500NS = 0;
        public UInt16 FreqLowPower_500NS
        {
            get { return _freqLowPower_500NS; }
            set { _freqLowPower_500NS = value; RaisePropertyChanged("FreqLowPower_500NS"); }
        }

        //风扇电流占空比低
        private UInt16 _fanLow = 0;
        /// <summary>
        /// FanLow and FanHeight are registers 30602 and 30603, read and written without scaling.
        /// </summary>
        public UInt16 FanLow
        {
            get { return _fanLow; }
            set { _fanLow = value; RaisePropertyChanged("FanLow"); }
        }
        //风扇电流占空比高
        private UInt16 _fanHeight = 0;
        public UInt16 FanHeight
        {
            get { return _fanHeight; }
            set { _fanHeight = value; RaisePropertyChanged("FanHeight"); }
        }
        #region 电流监控、采样系数
        //激光器1电流采样系数
        private double _ADCcoefficient1 = 1;
        /// <summary>
        /// Stored on the device in thousandths: 1.25 is written as 1250 into the block at 40005.
        /// </summary>
        public double ADCcoefficient1
        {
            get { return _ADCcoefficient1; }
            set { _ADCcoefficient1 = value; RaisePropertyChanged("ADCcoefficient1"); }
        }
        //激光器2电流采样系数
        private double _ADCcoefficient2 = 1;
        public double ADCcoefficient2
        {
            get { return _ADCcoefficient2; }
            set { _ADCcoefficient2 = value; RaisePropertyChanged("ADCcoefficient2"); }
        }
        //激光器3电流采样系数
        private double _ADCcoefficient3 = 1;
        public double ADCcoefficient3
        {
            get { return _ADCcoefficient3; }
            set { _ADCcoefficient3 = value; RaisePropertyChanged("ADCcoefficient3"); }
        }
        //激光器1电流报警阈值
        private double _warnCurrent1 = 20;
        /// <summary>
        /// Current alarm thresholds, stored in thousandths in the block at 40009.
        /// </summary>
        public double WarnCurrent1
        {
            get { return _warnCurrent1; }
            set { _warnCurrent1 = value; RaisePropertyChanged("WarnCurrent1"); }
        }
        //激光器2电流报警阈值
        private double _warnCurrent2 = 1;
        public double WarnCurrent2
        {
            get { return _warnCurrent2; }
            set { _warnCurrent2 = value; RaisePropertyChanged("WarnCurrent2"); }
        }
        //激光器3电流报警阈值
        private double _warnCurrent3 = 1;
        public double WarnCurrent3
        {
            get { return _warnCurrent3; }
            set { _warnCurrent3 = value; RaisePropertyChanged("WarnCurrent3"); }
        }
        //激光器1电流
        private double _ld1Current = 0;
        /// <summary>
        /// Live readings from registers 40000 to 40003, refreshed by the ReadLdCurrentMCU poll.
        /// </summary>
        public double Ld1Current
        {
            get { return _ld1Current; }
            set { _ld1Current = value; RaisePropertyChanged("Ld1Current"); }
        }
        //激光器2电流
        private double _ld2Current = 0;
        public double Ld2Current
        {
            get { return _ld2Current; }
            set { _ld2Current = value; RaisePropertyChanged("Ld2Current"); }
        }
        //激光器3电流
        private double _ld3Current = 0;
        public double Ld3Current
        {
            get { return _ld3Current; }
            set { _ld3Current = value; RaisePropertyChanged("Ld3Current"); }
        }
        //激光器4电流
        private double _ld4Current = 0;
        public double Ld4Current
        {
            get { return _ld4Current; }
            set { _ld4Current = value; RaisePropertyChanged("Ld4Current"); }
        }
        #endregion
        //温度
        private UInt16 _temperatureValue = 0;
        /// <summary>
        /// Low byte of register 40004; TemperatureValue2 is the high byte. Both are refreshed by
        /// the ReadTemperature poll.
        /// </summary>
        public UInt16 TemperatureValue
        {
            get { return _temperatureValue; }
            set { _temperatureValue = value; RaisePropertyChanged("TemperatureValue"); }
        }
        //温度2
        private UInt16 _temperatureValue2 = 0;
        public UInt16 TemperatureValue2
        {
            get { return _temperatureValue2; }
            set { _temperatureValue2 = value; RaisePropertyChanged("TemperatureValue2"); }
        }
        //芯片pin9状态
        private bool _pin9Valid = false;
        /// <summary>
        /// Bit 0 of register 30604. FunctionCommand writes it to the device as soon as it changes.
        /// </summary>
        public bool bPin9Valid
        {
            get { return _pin9Valid; }
            set { _pin9Valid = value; RaisePropertyChanged("bPin9Valid"); }
        }
        //腔体报警
        private bool _tempWarnEnable = true;
        /// <summary>
        /// TempWarnEnable, Temp2WarnEnable, WaterWarnEnable, FastStopWarnEnable and QBHWarnEnable
        /// are bits 0x10, 0x08, 0x04, 0x02 and 0x01 of register 30606.
        /// </summary>
        public bool TempWarnEnable
        {
            get { return _tempWarnEnable; }
            set { _tempWarnEnable = value; RaisePropertyChanged("TempWarnEnable"); }
        }
        //过温报警
        private bool _temp2WarnEnable = true;
        public bool Temp2WarnEnable
        {
            get { return _temp2WarnEnable; }
            set { _temp2WarnEnable = value; RaisePropertyChanged("Temp2WarnEnable"); }
        }
        //冷水报警
        private bool _waterWarnEnable = true;
        public bool WaterWarnEnable
        {
            get { return _waterWarnEnable; }
            set { _waterWarnEnable = value; RaisePropertyChanged("WaterWarnEnable"); }
        }
        //快关报警
        private bool _fastStopWarnEnable = true;
        public bool FastStopWarnEnable
        {
            get { return _fastStopWarnEnable; }
            set { _fastStopWarnEnable = value; RaisePropertyChanged("FastStopWarnEnable"); }
        }
        //QBH报警
        private bool _QBHWarnEnable = true;
        public bool QBHWarnEnable
        {
            get { return _QBHWarnEnable; }
            set { _QBHWarnEnable = value; RaisePropertyChanged("QBHWarnEnable"); }
        }
        //非线性使能
        private bool _bNoLinear = false;
        /// <summary>
        /// Register 30035 holds 0 or 1. Toggling it through FunctionCommand writes both this flag
        /// and NoLinearFry.
        /// </summary>
        public bool bNoLinear
        {
            get { return _bNoLinear; }
            set { _bNoLinear = value; RaisePropertyChanged("bNoLinear"); }
        }
        //设置非线性
        private UInt16 _noLinearFry = 1;
        /// <summary>
        /// Edited value. The device register holds 10000 divided by it; see WriteNoLinearFry.
        /// </summary>
        public UInt16 NoLinearFry
        {
            get { return _noLinearFry; }
            set { _noLinearFry = value; RaisePropertyChanged("NoLinearFry"); }
        }
        //当前非线性
        private UInt16 _curNoLinearFry = 1;
        public UInt16 CurNoLinearFry
        {
            get { return _curNoLinearFry; }
            set { _curNoLinearFry = value; RaisePropertyChanged("CurNoLinearFry"); }
        }
        //腔温
        private UInt16 _warnTemperature = 30;
        /// <summary>
        /// Low byte of register 35; WarnTemperature2 is the high byte. Both start at 30 and keep
        /// their value when the device byte is 0.
        /// </summary>
        public UInt16 WarnTemperature
        {
            get { return _warnTemperature; }
            set { _warnTemperature = value; RaisePropertyChanged("WarnTemperature"); }
        }
        //过温
        private UInt16 _warnTemperature2 = 30;
        public UInt16 WarnTemperature2
        {
            get { return _warnTemperature2; }
            set { _warnTemperature2 = value; RaisePropertyChanged("WarnTemperature2"); }
        }
        //时延
        private UInt16 _qDelay = 0;
        /// <summary>
        /// Register 30607, read and written raw.
        /// </summary>
        public UInt16 QDelay
        {
            get { return _qDelay; }
            set { _qDelay = value; RaisePropertyChanged("QDelay"); }
        }
        //其它报警
        private bool _bOtherError = false;
        /// <summary>
        /// True when register 40016 is non-zero. ErrorCode shows that register as four hex digits.
        /// </summary>
        public bool bOtherError
        {
            get { return _bOtherError; }
            set { _bOtherError = value; RaisePropertyChanged("bOtherError"); }
        }
        //其它报警文案
        private String _errorCode = String.Empty;
        public String ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; RaisePropertyChanged("ErrorCode"); }
        }
        //租赁标志
        private bool _bLease = false;
        /// <summary>
        /// Read from register 36 by ReadLeaseFlage. It decides whether ReadFirstEncrypt and
        /// ReadSecondEncrypt decode the lease periods.
        /// </summary>
        public bool bLease
        {
            get { return _bLease; }
            set { _bLease = value; RaisePropertyChanged("bLease"); }
        }
        //租赁类型
        private String _leaseState = String.Empty;
        public String LeaseState
        {
            get { return _leaseState; }
            set { _leaseState = value; RaisePropertyChanged("LeaseState"); }
        }
        //第一段期限起始时间
        private String _firstStartTime = String.Empty;
        public String FirstStartTime
        {
            get { return _firstStartTime; }
            set { _firstStartTime = value; RaisePropertyChanged("FirstStartTime"); }
        }
        //第一段期限
        private String _firstLeaseDuration = "00:00:00:00";
        public String FirstLeaseDuration
        {
            get { return _firstLeaseDuration; }
            set { _firstLeaseDuration = value; RaisePropertyChanged("FirstLeaseDuration"); }
        }
        //第二段期限起始时间
        private String _secondStartTime = String.Empty;
        public String SecondStartTime
        {
            get { return _secondStartTime; }
            set { _secondStartTime = value; RaisePropertyChanged("SecondStartTime"); }
        }
        //第二段期限
        private String _secondLeaseDuration = "00:00:00";
        public String SecondLeaseDuration
        {
            get { return _secondLeaseDuration; }
            set { _secondLeaseDuration = value; RaisePropertyChanged("SecondLeaseDuration"); }
        }
        //激光器工作时长
        private String _curWorkTime = String.Empty;
        /// <summary>
        /// Formatted from registers 57 and 58 by ReadDeviceRunTime on each CurRunTime poll.
        /// </summary>
        public String CurWorkTime
        {
            get { return _curWorkTime; }
            set { _curWorkTime = value; RaisePropertyChanged("CurWorkTime"); }
        }
        //更新页面可见状态
        private bool _bUpdatePageVisibility = false;
        /// <summary>
        /// InitValue sets this true in both connection branches.
        /// </summary>
        public bool bUpdatePageVisibility
        {
            get { return _bUpdatePageVisibility; }
            set { _bUpdatePageVisibility = value; RaisePropertyChanged("bUpdatePageVisibility"); }
        }
        #endregion

        /// <summary>
        /// Builds a new RelayCommand on every get. The parameter is the name of the bound property
        /// that just changed, and each case reads that property's current value, so the binding
        /// must update the property before the command runs. Nothing happens while ModbusFactory
        /// reports no connection. The writes go straight to the Modbus instance on the calling
        /// thread, outside queueCommand and its lock.
        /// </summary>
        public ICommand FunctionCommand
        {
            get
            {
                return new RelayCommand<String>(parameter =>
                {
                    //是否连接成功
                    if (!ModbusFactory.GetInstance().isConnected)
                    {
                        return;
                    }
                    switch (parameter)
                    {
                        //全局控制
                        case "bGUICtrlAll":
                            // Toggling the master switch sets the four individual switches to
                            // match before any write. The WriteInOutCtrlState calls below
                            // therefore send the control word as 0x0F when turning on and 0x00
                            // when turning off.
                            bGUICtrlPower = bGUICtrlAll;
                            bGUICtrlFrequency = bGUICtrlAll;
                            bGUICtrlPulseWith = bGUICtrlAll;
                            bGUICtrlOpenLaser = bGUICtrlAll;
                            //关闭控制后的激光器重置状为关
                            if (!bGUICtrlAll)
                            {
                                //关闭红光指示
                                if (bRedLightState)
                                {
                                    // The red indicator is written off only when the device
                                    // reports it on.
                                    bRedLightEnable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30033, Convert.ToUInt16(bRedLightEnable));
                                }
                                //关闭红光使能
                                if (bP19Enable || bP19State)
                                {
                                    // Red and green are written off if either the requested flag
                                    // or the device-reported state is on, so a light that is on
                                    // only in the device is also cleared.
                                    bP19Enable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30031, Convert.ToUInt16(bP19Enable));
                                }
                                //关闭绿光使能
                                if (bP18Enable || bP18State)
                                {
                                    bP18Enable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30030, Convert.ToUInt16(bP18Enable));
                                }
                                WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                            }
                            else
                            {
                                // When enabling, the control register is written first. Then PD
                                // enable is requested by running this command again with
                                // bPdEnable, which writes 1 to register 30032.
                                WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                                //打开PD
                                bPdEnable = true;                               
                                // The recursion is one level deep, because the bPdEnable case only
                                // writes a register.
                                FunctionCommand.Execute("bPdEnable");
                            }
                            break;
                        //功率界面
                        case "bGUICtrlPower":
                            //若关闭其中一项 全开取消
                            if (!bGUICtrlPower)
                            {
                                // Clearing any one switch clears the master switch in the view
                                // model only. The master has no register bit, so
                                // WriteInOutCtrlState still sends just the four individual bits.
                                bGUICtrlAll = false;
                            }
                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                            break;
                        //频率界面
                        case "bGUICtrlFrequency":
                            if (!bGUICtrlFrequency)
                            {
                                bGUICtrlAll = false;
                            }
                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                            break;
                        //脉宽界面
                        case "bGUICtrlPulseWith":
                            if (!bGUICtrlPulseWith)
                            {
                                bGUICtrlAll = false;
                            }
                            WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                            break;
                        //开光界面
                        case "bGUICtrlOpenLaser":
                            //关闭控制后的激光器重置状为关
                            if (!bGUICtrlOpenLaser)
                            {
                                // Turning off the open-laser switch writes off the red indicator,
                                // red, green and PD outputs, in that order, before writing the
                                // control register. The PD step is what this path adds over the
                                // master switch's off path.
                                bGUICtrlAll = false;

                                if (bRedLightState)
                                {
                                    bRedLightEnable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30033, Convert.ToUInt16(bRedLightEnable));
                                }
                                if (bP19Enable || bP19State)
                                {
                                    bP19Enable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30031, Convert.ToUInt16(bP19Enable));
                                }
                                if (bP18Enable || bP18State)
                                {
                                    bP18Enable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30030, Convert.ToUInt16(bP18Enable));
                                }
                                //关闭pd使能
                                if (bPdEnable || bPDEnableState)
                                {
                                    bPdEnable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30032, Convert.ToUInt16(bPdEnable));
                                }
                                WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                            }
                            else
                            {
                                WriteInOutCtrlState(bGUICtrlPower, bGUICtrlFrequency, bGUICtrlPulseWith, bGUICtrlOpenLaser);
                                //打开PD
                                bPdEnable = true;                                
                                FunctionCommand.Execute("bPdEnable");
                            }
                            break;
                        //绿光
                        case "bP18Enable":
                            //关闭红光指示
                            if (bRedLightState||bRedLightEnable)
                            {
                                // Whether green is being turned on or off, the red indicator is
                                // first written off if it is requested or reported on.
                                bRedLightEnable = false;
                                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30033, Convert.ToUInt16(bRedLightEnable)); 
                            }
                            //写入绿光使能
                            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30030, Convert.ToUInt16(bP18Enable));
                            break;
                        //红光
                        case "bP19Enable":
                            // Red is written without touching the indicator. The exclusion between
                            // them is handled in the bRedLightEnable case.
                            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30031, Convert.ToUInt16(bP19Enable));
                            break;
                        //PD
                        case "bPdEnable":
                            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30032, Convert.ToUInt16(bPdEnable));
                            break;
                        //红光指示
                        case "bRedLightEnable":
                            // Turning the indicator on first writes red and green off if either is
                            // requested or reported on. Both directions wait 50 ms before writing
                            // the indicator register.
                            if (bRedLightEnable)
                            {
                                if (bP19Enable||bP19State)
                                {
                                    bP19Enable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30031, Convert.ToUInt16(bP19Enable));
                                }
                                if (bP18Enable||bP18State)
                                {
                                    bP18Enable = false;
                                    ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30030, Convert.ToUInt16(bP18Enable));
                                }
                            }
                            //写入红光指示
                            Thread.Sleep(50);
                            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30033, Convert.ToUInt16(bRedLightEnable));
                            break;
                        // Written at once as a whole register value of 0 or 1 to register 30604.
                        case "bPin9Valid":
                            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30604, Convert.ToUInt16(bPin9Valid));
                            break;
                        //激光器1有效
                        case "Ld1Valid":
                            //关闭激光器1后，激光器2、3、4无效
                            if (!Ld1Valid)
                            {
                                // The chain only changes view-model flags; the device sees it at
                                // the next WriteDataToMCU through WriteLdSwitch. Example: clearing
                                // Ld2Valid with all four on leaves only Ld1Valid, which
                                // WriteLdSwitch sends as 1.
                                Ld2Valid = false;
                                Ld3Valid = false;
                                Ld4Valid = false;
                            }
                            break;
                        //激光器2有效
                        case "Ld2Valid":
                            //关闭激光器2后，激光器3、4无效
                            if (!Ld2Valid)
                            {
                                Ld3Valid = false;
                                Ld4Valid = false;
                            }
                            break;
                        //激光器3有效
                        case "Ld3Valid":
                            //关闭激光器3后，激光器4无效
                            if (!Ld3Valid)
                            {
                                Ld4Valid = false;
                            }
                            break;
                        //非线性
                        case "bNoLinear":
                            // The enable flag and the frequency are written together, so toggling
                            // non-linear mode also sends the current NoLinearFry value.
                            WriteNoLinearEnable();
                            WriteNoLinearFry();
                            break;
                        default:
                            break;
                    }
                }, parameter => true);
            }
        }
        #region 写MCU
        /// <summary>
        /// Reads the identification data with one request per field. The production date read has
        /// its own try, so a failure there leaves ProductionDate unchanged. A failure on any other
        /// read propagates to ReadDataThread and stops the startup sequence.
        /// </summary>
        private void ReadDeviceBaseInfo()
        {
            ushort[] baseInfo = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 9, 8);
            // The SN comes from the eight registers starting at 9. CommonFunction.UshortToString
            // decodes them, and NUL characters in the result are removed.
            this.SN = CommonFunction.UshortToString(baseInfo, false).Replace("\0", "");
            try
            {
                ushort[] date = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 17, 2);
                // Register 17 is the year as a plain number. Register 18 packs the month in the
                // high byte and the day in the low byte, so 0x0C1F gives month 12 and day 31.
                this.ProductionDate = String.Format("{0}/{1}/{2}", date[0], (ushort)(date[1] >> 8), (ushort)(date[1] & 0xFF));
            }
            catch (Exception)
            {

            }
            //cpld版本号
            ushort[] baseinfoCPLDVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 28, 1);
            // Versions are shown as V plus four hex digits of the register, so 0x0102 becomes
            // V0102. The MCU version register goes through CommonFunction.UshortReverse before
            // formatting.
            this.CPLDVersion = String.Format("V{0:X4}", baseinfoCPLDVersion[0]);
            //mcu版本号
            ushort[] baseinfoMCUVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 24, 1);
            this.MCUVersion = String.Format("V{0:X4}", CommonFunction.UshortReverse(baseinfoMCUVersion[0]));
            //硬件版本号、光路板硬件版本号
            ushort[] baseInfoHWVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 29, 1);
            this.HWVersion = String.Format("V{0:X4}", baseInfoHWVersion[0]);
            ushort[] LightbaseInfoHWVersion = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30, 1);
            this.LightHWVersion = String.Format("V{0:X4}", LightbaseInfoHWVersion[0]);
            //IP
            ushort[] baseInfoIP = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 32, 2);
            // Each register holds two octets, high byte first, and the text is built in register
            // order.
            this.IPAdrress = String.Format("{0}.{1}.{2}.{3}", baseInfoIP[0] >> 8, baseInfoIP[0] & 0xFF, baseInfoIP[1] >> 8, baseInfoIP[1] & 0xFF);
        }
        //读取型号
        private void ReadMatchCode()
        {
            // Register 27 packs three fields: bits 15-12 are the type, bits 11-4 the power and
            // bits 3-0 the subtype. Example: 0x2143 gives DeviceType 2, DevicePower 0x14 = 20 and
            // DeviceSubType 3.
            ushort matchCode = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 27, 1)[0];
            this.DeviceType = (byte)((matchCode & 0xF000) >> 12);
            this.DevicePower = (UInt16)((matchCode & 0x0FF0) >> 4);
            this.DeviceSubType = (byte)((matchCode & 0x000F));
        }
        //读取功率、频率、脉宽
        private void ReadCurPowerFreyPlusewidth()
        {
            // Power goes through DataConverters.PowerValueToInput, so the register value is not
            // the displayed number. WritePower uses the inverse PowerInputToValue.
            ushort powerValue = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30001, 1)[0];
            this.CurPower = DataConverters.GetInstance().PowerValueToInput(powerValue);
            ushort[] value = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30002, 2);
            // Registers 30002 (low word) and 30003 (high word) hold the period count. A low word
            // of 5000 with a high word of 0 gives 100000 / 5000 = 20. The low-word test keeps a
            // zero count from being divided into 100000.
            if (value[0] > 0)
            {
                this.CurFrequency = Convert.ToUInt16(FreqCoefficient / (value[1] * 65536 + value[0]));
            }
            else
            {
                this.CurFrequency = 0;
            }
            // The current pulse width is stored raw in register 30000.
            this.CurPulseWidth = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30000, 1)[0];
        }
        //写入功率
        public void WritePower()
        {
            // Writes the setpoint to register 30026, which is a different register from 30001,
            // where ReadCurPowerFreyPlusewidth reads the current power.
            ushort value = DataConverters.GetInstance().PowerInputToValue(this.Power);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30026, value);
        }
        //写入频率
        public void WriteFrequency()
        {
            // Inverse of the read conversion, rounded by Convert.ToUInt32. A Frequency of 30 gives
            // 3333.33, sent as 3333, which reads back as 100000 / 3333 = 30 after rounding. A
            // Frequency of 0 divides to infinity, and Convert.ToUInt32 throws OverflowException.
            UInt32 value = Convert.ToUInt32(FreqCoefficient / this.Frequency);
            // Low word first into 30027, high word into 30028, the same word order the read side
            // uses.
            ushort[] buf = new ushort[2] { (ushort)(value & 0xFFFF), (ushort)(value >> 16) };
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 30027, buf);
        }
        //写入脉宽
        public void WritePluseWidth()
        {
            // Sent raw to register 30029, while the current pulse width is read from 30000.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30029, this.PulseWidth);
        }
        /// <summary>
        /// 读取第一脉冲占空比
        /// </summary>
        public void ReadFirstPulseHeight()
        {
            // Register 30039, read raw into the current value rather than into the edited
            // FirstPulseHeight.
            this.CurFirstPulseHeight = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30039, 1)[0];
        }
        /// <summary>
        /// 写入第一脉冲占空比
        /// </summary>
        public void WriteFirstPulseHeight()
        {
            // Copies the edit into CurFirstPulseHeight first, then writes it and the whole
            // 67-register current block. If the block write throws, the write to register 30039
            // has already happened.
            this.CurFirstPulseHeight = this.FirstPulseHeight;
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30039, this.CurFirstPulseHeight);
            WriteLdCurrentParameters();
        }
        //写入默认频率
        public void WriteDefaultFrequency()
        {
            // The displayed default changes before the write, so it shows the new value even if
            // the write throws. Registers 30597 and 30598 take the same low-word-first period
            // count as WriteFrequency, and a Dfrequency of 0 throws OverflowException in the same
            // way.
            this.DefaultFrequency = this.Dfrequency;
            UInt32 value = Convert.ToUInt32(FreqCoefficient / this.Dfrequency);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 30597, new ushort[] { (ushort)(value & 0xFFFF), (ushort)(value >> 16) });
        }
        //写入默认脉宽
        public void WriteDefaultPluseWidth()
        {
            this.DefaultPulseWidth = this.DPulseWidth;
            // The default pulse width goes raw to register 30600, the same register
            // ReadDefaultFrequencyAndPulseWidthAndPower reads.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30600, this.DPulseWidth);
        }
        //写入默认功率
        public void WriteDefaultPower()
        {
            this.DefaultPower = this.DPower;
            // The default power goes through PowerInputToValue, like WritePower, while
            // DefaultPower keeps the input form.
            ushort powerValue = DataConverters.GetInstance().PowerInputToValue(this.DPower);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30599, powerValue);
        }
        //读取CPLD状态
        private void ReadCPLDState()
        {
            // Decodes one flag per bit of register 25, highest bit first. Example: 0xC001 sets
            // bCPLDConfigOk, bPU1EnableState and bPD1State and clears the other thirteen flags.
            ushort cpldData = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 25, 1)[0];
            System.Diagnostics.Trace.WriteLine($"state = {cpldData.ToString()}");
            this.bCPLDConfigOk = (cpldData & 0x8000) == 0x8000;
            this.bPU1EnableState = (cpldData & 0x4000) == 0x4000;
            this.bPU2EnableState = (cpldData & 0x2000) == 0x2000;
            this.bPDEnableState = (cpldData & 0x1000) == 0x1000;
            this.bLaserEnableState = (cpldData & 0x0800) == 0x0800;
            this.bStopFastState = (cpldData & 0x0400) == 0x0400;
            this.bP18State = (cpldData & 0x0200) == 0x0200;
            this.bP19State = (cpldData & 0x0100) == 0x0100;
            this.bRedLightState = (cpldData & 0x0080) == 0x0080;
            this.b24VDownState = (cpldData & 0x0040) == 0x0040;
            this.b24VOverState = (cpldData & 0x0020) == 0x0020;
            this.bTempWarnState = (cpldData & 0x0010) == 0x0010;
            this.bPD4State = (cpldData & 0x0008) == 0x0008;
            this.bPD3State = (cpldData & 0x0004) == 0x0004;
            this.bPD2State = (cpldData & 0x0002) == 0x0002;
            this.bPD1State = (cpldData & 0x0001) == 0x0001;
        }

        private void ReadWarnState()
        {
            // Bits 3 to 0 of register 26 map to bTempWarnState2, bQBHWarnState, bWaterWarnState
            // and bFastStopWarnState. Higher bits are ignored.
            ushort warnData = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 26, 1)[0];
            this.bTempWarnState2 = (warnData & 0x0008) == 0x0008;
            this.bQBHWarnState = (warnData & 0x0004) == 0x0004;
            this.bWaterWarnState = (warnData & 0x0002) == 0x0002;
            this.bFastStopWarnState = (warnData & 0x0001) == 0x0001;
        }
        //读取光控
        private void ReadInOutCtrlState()
        {
            // Register 30025 is the same control word that WriteInOutCtrlState writes. Example:
            // 0x0B sets power, frequency and open-laser but not pulse width, so bGUICtrlAll
            // becomes false.
            ushort ctrlData = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30025, 1)[0];
            this.bGUICtrlPower = (ctrlData & 0x08) == 0x08;
            this.bGUICtrlPulseWith = (ctrlData & 0x04) == 0x04;
            this.bGUICtrlFrequency = (ctrlData & 0x02) == 0x02;
            this.bGUICtrlOpenLaser = (ctrlData & 0x01) == 0x01;
            if (bGUICtrlPower && bGUICtrlPulseWith && bGUICtrlFrequency && bGUICtrlOpenLaser)
            {
                bGUICtrlAll = true;
            }
            else
            {
                bGUICtrlAll = false;
            }
        }
        //写入光控
        private void WriteInOutCtrlState(bool bPower, bool bfry, bool pluseWidth, bool bOpenLaser)
        {
            // Builds the control word from the four flags: all four give 0x0F, and power plus
            // frequency gives 0x0A. The parameter order (power, frequency, pulse width, open
            // laser) differs from the bit order, so callers must pass the arguments in this order.
            ushort data = 0;
            if (bOpenLaser) { data += 0x01; }
            if (bfry) { data += 0x02; }
            if (pluseWidth) { data += 0x04; }
            if (bPower) { data += 0x08; }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30025, data);
        }
        #endregion
        #region 队列
        /// <summary>
        /// 新增下发关闭连接
        /// </summary>
        public void AddCloseConnectedToQueue()
        {
            // Queued behind anything already waiting. Earlier commands still run before register
            // 31 is written and the executor ends.
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.CloseConneced);
            }
        }
        #endregion
        #region 激光器参数设置
        //读取激光器电流参数
        private void ReadLdCurrentParameters()
        {
            // One read of 67 registers from 30500. Each value is in hundredths, rounded to two
            // decimals, and then reduced by currentOffset; 1234 with an offset of 0 gives 12.34.
            // Slots 8, 10, 13, 35, 38, 40, 43 and 65 are not read into any property.
            ushort[] ldCurrents = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30500, 67);
            this.Ld1_PowerOnCurrent = Math.Round(ldCurrents[0] / 100.0,2) - currentOffset;
            this.Ld2_PowerOnCurrent = Math.Round(ldCurrents[1] / 100.0,2) - currentOffset;
            this.Ld3_PowerOnCurrent = Math.Round(ldCurrents[2] / 100.0,2) - currentOffset;
            this.Ld1_PreCurrent = Math.Round(ldCurrents[3] / 100.0,2) - currentOffset;
            this.Ld2_PreCurrent = Math.Round(ldCurrents[4] / 100.0,2) - currentOffset;
            this.Ld3_PreCurrent = Math.Round(ldCurrents[5] / 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_1NS = Math.Round(ldCurrents[6] / 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_2NS = Math.Round(ldCurrents[7] / 100.0,2) - currentOffset;
            // The index jumps from 7 to 9, from 9 to 11 and from 12 to 14.
            // WriteLdCurrentParameters uses the same indices, so a change to one must be mirrored
            // in the other.
            this.Ld1_WorkCurent_5NS = Math.Round(ldCurrents[9]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_8NS = Math.Round(ldCurrents[11]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_10NS = Math.Round(ldCurrents[12]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_15NS = Math.Round(ldCurrents[14]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_20NS = Math.Round(ldCurrents[15]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_30NS = Math.Round(ldCurrents[16]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_40NS = Math.Round(ldCurrents[17]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_50NS = Math.Round(ldCurrents[18]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_60NS = Math.Round(ldCurrents[19]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_80NS = Math.Round(ldCurrents[20]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_100NS = Math.Round(ldCurrents[21]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_125NS = Math.Round(ldCurrents[22]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_135NS = Math.Round(ldCurrents[23]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_150NS = Math.Round(ldCurrents[24]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_160NS = Math.Round(ldCurrents[25]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_180NS = Math.Round(ldCurrents[26]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_200NS = Math.Round(ldCurrents[27]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_220NS = Math.Round(ldCurrents[28]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_250NS = Math.Round(ldCurrents[29]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_300NS = Math.Round(ldCurrents[30]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_350NS = Math.Round(ldCurrents[31]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_400NS = Math.Round(ldCurrents[32]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_450NS = Math.Round(ldCurrents[33]/ 100.0,2) - currentOffset;
            this.Ld1_WorkCurent_500NS = Math.Round(ldCurrents[34]/ 100.0,2) - currentOffset;

            // The LD2 block starts at slot 36 with LD1's pattern of gaps shifted by 30.
            this.Ld2_WorkCurent_1NS = Math.Round(ldCurrents[36]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_2NS = Math.Round(ldCurrents[37]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_5NS = Math.Round(ldCurrents[39]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_8NS = Math.Round(ldCurrents[41]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_10NS = Math.Round(ldCurrents[42]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_15NS = Math.Round(ldCurrents[44]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_20NS = Math.Round(ldCurrents[45]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_30NS = Math.Round(ldCurrents[46]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_40NS = Math.Round(ldCurrents[47]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_50NS = Math.Round(ldCurrents[48]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_60NS = Math.Round(ldCurrents[49]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_80NS = Math.Round(ldCurrents[50]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_100NS = Math.Round(ldCurrents[51]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_125NS = Math.Round(ldCurrents[52]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_135NS = Math.Round(ldCurrents[53]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_150NS = Math.Round(ldCurrents[54]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_160NS = Math.Round(ldCurrents[55]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_180NS = Math.Round(ldCurrents[56]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_200NS = Math.Round(ldCurrents[57]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_220NS = Math.Round(ldCurrents[58]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_250NS = Math.Round(ldCurrents[59]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_300NS = Math.Round(ldCurrents[60]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_350NS = Math.Round(ldCurrents[61]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_400NS = Math.Round(ldCurrents[62]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_450NS = Math.Round(ldCurrents[63]/ 100.0,2) - currentOffset;
            this.Ld2_WorkCurent_500NS = Math.Round(ldCurrents[64]/ 100.0,2) - currentOffset;

            // LD3 has a single work current, at slot 66.
            this.Ld3_WorkCurrent = Math.Round(ldCurrents[66]/ 100.0,2) - currentOffset;
        }
        //写入激光器电流参数
        private void WriteLdCurrentParameters()
        {
            // Fills the same slots and sends all 67 in one write; unfilled slots stay 0, so the
            // slots the read skips are written as 0. Convert.ToUInt16 rounds to the nearest
            // integer, so 12.34 * 100, which is 1233.999... in floating point, becomes 1234. A
            // negative result or one above 65535 throws OverflowException before anything is sent.
            ushort[] ldCurrents = new ushort[67];
            ldCurrents[0] = Convert.ToUInt16((this.Ld1_PowerOnCurrent + currentOffset) * 100);
            ldCurrents[1] = Convert.ToUInt16((this.Ld2_PowerOnCurrent + currentOffset) * 100);
            ldCurrents[2] = Convert.ToUInt16((this.Ld3_PowerOnCurrent + currentOffset) * 100);
            ldCurrents[3] = Convert.ToUInt16((this.Ld1_PreCurrent + currentOffset) * 100);
            ldCurrents[4] = Convert.ToUInt16((this.Ld2_PreCurrent + currentOffset) * 100);
            ldCurrents[5] = Convert.ToUInt16((this.Ld3_PreCurrent + currentOffset) * 100);
            ldCurrents[6] = Convert.ToUInt16((this.Ld1_WorkCurent_1NS + currentOffset) * 100);
            ldCurrents[7] = Convert.ToUInt16((this.Ld1_WorkCurent_2NS + currentOffset) * 100);
            ldCurrents[9] = Convert.ToUInt16((this.Ld1_WorkCurent_5NS + currentOffset) * 100);
            ldCurrents[11] = Convert.ToUInt16((this.Ld1_WorkCurent_8NS + currentOffset) * 100);
            ldCurrents[12] = Convert.ToUInt16((this.Ld1_WorkCurent_10NS + currentOffset) * 100);
            ldCurrents[14] = Convert.ToUInt16((this.Ld1_WorkCurent_15NS + currentOffset) * 100);
            ldCurrents[15] = Convert.ToUInt16((this.Ld1_WorkCurent_20NS + currentOffset) * 100);
            ldCurrents[16] = Convert.ToUInt16((this.Ld1_WorkCurent_30NS + currentOffset) * 100);
            ldCurrents[17] = Convert.ToUInt16((this.Ld1_WorkCurent_40NS + currentOffset) * 100);
            ldCurrents[18] = Convert.ToUInt16((this.Ld1_WorkCurent_50NS + currentOffset) * 100);
            ldCurrents[19] = Convert.ToUInt16((this.Ld1_WorkCurent_60NS + currentOffset) * 100);
            ldCurrents[20] = Convert.ToUInt16((this.Ld1_WorkCurent_80NS + currentOffset) * 100);
            ldCurrents[21] = Convert.ToUInt16((this.Ld1_WorkCurent_100NS + currentOffset) * 100);
            ldCurrents[22] = Convert.ToUInt16((this.Ld1_WorkCurent_125NS + currentOffset) * 100);
            ldCurrents[23] = Convert.ToUInt16((this.Ld1_WorkCurent_135NS + currentOffset) * 100);
            ldCurrents[24] = Convert.ToUInt16((this.Ld1_WorkCurent_150NS + currentOffset) * 100);
            ldCurrents[25] = Convert.ToUInt16((this.Ld1_WorkCurent_160NS + currentOffset) * 100);
            ldCurrents[26] = Convert.ToUInt16((this.Ld1_WorkCurent_180NS + currentOffset) * 100);
            ldCurrents[27] = Convert.ToUInt16((this.Ld1_WorkCurent_200NS + currentOffset) * 100);
            ldCurrents[28] = Convert.ToUInt16((this.Ld1_WorkCurent_220NS + currentOffset) * 100);
            ldCurrents[29] = Convert.ToUInt16((this.Ld1_WorkCurent_250NS + currentOffset) * 100);
            ldCurrents[30] = Convert.ToUInt16((this.Ld1_WorkCurent_300NS + currentOffset) * 100);
            ldCurrents[31] = Convert.ToUInt16((this.Ld1_WorkCurent_350NS + currentOffset) * 100);
            ldCurrents[32] = Convert.ToUInt16((this.Ld1_WorkCurent_400NS + currentOffset) * 100);
            ldCurrents[33] = Convert.ToUInt16((this.Ld1_WorkCurent_450NS + currentOffset) * 100);
            ldCurrents[34] = Convert.ToUInt16((this.Ld1_WorkCurent_500NS + currentOffset) * 100);

            ldCurrents[36] = Convert.ToUInt16((this.Ld2_WorkCurent_1NS + currentOffset) * 100);
            ldCurrents[37] = Convert.ToUInt16((this.Ld2_WorkCurent_2NS + currentOffset) * 100);
            ldCurrents[39] = Convert.ToUInt16((this.Ld2_WorkCurent_5NS + currentOffset) * 100);
            ldCurrents[41] = Convert.ToUInt16((this.Ld2_WorkCurent_8NS + currentOffset) * 100);
            ldCurrents[42] = Convert.ToUInt16((this.Ld2_WorkCurent_10NS + currentOffset) * 100);
            ldCurrents[44] = Convert.ToUInt16((this.Ld2_WorkCurent_15NS + currentOffset) * 100);
            ldCurrents[45] = Convert.ToUInt16((this.Ld2_WorkCurent_20NS + currentOffset) * 100);
            ldCurrents[46] = Convert.ToUInt16((this.Ld2_WorkCurent_30NS + currentOffset) * 100);
            ldCurrents[47] = Convert.ToUInt16((this.Ld2_WorkCurent_40NS + currentOffset) * 100);
            ldCurrents[48] = Convert.ToUInt16((this.Ld2_WorkCurent_50NS + currentOffset) * 100);
            ldCurrents[49] = Convert.ToUInt16((this.Ld2_WorkCurent_60NS + currentOffset) * 100);
            ldCurrents[50] = Convert.ToUInt16((this.Ld2_WorkCurent_80NS + currentOffset) * 100);
            ldCurrents[51] = Convert.ToUInt16((this.Ld2_WorkCurent_100NS + currentOffset) * 100);
            ldCurrents[52] = Convert.ToUInt16((this.Ld2_WorkCurent_125NS + currentOffset) * 100);
            ldCurrents[53] = Convert.ToUInt16((this.Ld2_WorkCurent_135NS + currentOffset) * 100);
            ldCurrents[54] = Convert.ToUInt16((this.Ld2_WorkCurent_150NS + currentOffset) * 100);
            ldCurrents[55] = Convert.ToUInt16((this.Ld2_WorkCurent_160NS + currentOffset) * 100);
            ldCurrents[56] = Convert.ToUInt16((this.Ld2_WorkCurent_180NS + currentOffset) * 100);
            ldCurrents[57] = Convert.ToUInt16((this.Ld2_WorkCurent_200NS + currentOffset) * 100);
            ldCurrents[58] = Convert.ToUInt16((this.Ld2_WorkCurent_220NS + currentOffset) * 100);
            ldCurrents[59] = Convert.ToUInt16((this.Ld2_WorkCurent_250NS + currentOffset) * 100);
            ldCurrents[60] = Convert.ToUInt16((this.Ld2_WorkCurent_300NS + currentOffset) * 100);
            ldCurrents[61] = Convert.ToUInt16((this.Ld2_WorkCurent_350NS + currentOffset) * 100);
            ldCurrents[62] = Convert.ToUInt16((this.Ld2_WorkCurent_400NS + currentOffset) * 100);
            ldCurrents[63] = Convert.ToUInt16((this.Ld2_WorkCurent_450NS + currentOffset) * 100);
            ldCurrents[64] = Convert.ToUInt16((this.Ld2_WorkCurent_500NS + currentOffset) * 100);

            ldCurrents[66] = Convert.ToUInt16((this.Ld3_WorkCurrent + currentOffset) * 100);

            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 30500, ldCurrents);
        }
        //读取低功率频率
        private void ReadFreqLowPower()
        {
            // Reads 30 registers from 30567 and maps slots to rows by position. Slots 1, 3, 5, 6
            // and 8 feed rows 0 to 4 (2, 5, 8, 10 and 15 ns), and slots 9 to 28 feed rows 5 to 24
            // (20 to 500 ns). Slots 0, 2, 4, 7 and 29 are not used.
            ushort[] frps = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30567, 30);
            WaveShapePointInfoList[0].Frequency = frps[1];
            WaveShapePointInfoList[1].Frequency = frps[3];
            WaveShapePointInfoList[2].Frequency = frps[5];
            WaveShapePointInfoList[3].Frequency = frps[6];
            WaveShapePointInfoList[4].Frequency = frps[8];
            WaveShapePointInfoList[5].Frequency = frps[9];
            WaveShapePointInfoList[6].Frequency = frps[10];
            WaveShapePointInfoList[7].Frequency = frps[11];
            WaveShapePointInfoList[8].Frequency = frps[12];
            WaveShapePointInfoList[9].Frequency = frps[13];
            WaveShapePointInfoList[10].Frequency = frps[14];
            WaveShapePointInfoList[11].Frequency = frps[15];
            WaveShapePointInfoList[12].Frequency = frps[16];
            WaveShapePointInfoList[13].Frequency = frps[17];
            WaveShapePointInfoList[14].Frequency = frps[18];
            WaveShapePointInfoList[15].Frequency = frps[19];
            WaveShapePointInfoList[16].Frequency = frps[20];
            WaveShapePointInfoList[17].Frequency = frps[21];
            WaveShapePointInfoList[18].Frequency = frps[22];
            WaveShapePointInfoList[19].Frequency = frps[23];
            WaveShapePointInfoList[20].Frequency = frps[24];
            WaveShapePointInfoList[21].Frequency = frps[25];
            WaveShapePointInfoList[22].Frequency = frps[26];
            WaveShapePointInfoList[23].Frequency = frps[27];
            WaveShapePointInfoList[24].Frequency = frps[28];

            // The FreqLowPower_*NS properties get the same values as the rows, one pulse width
            // earlier in the name. FreqLowPower_1NS has no slot and is set to 0.
            this.FreqLowPower_1NS = 0;
            this.FreqLowPower_2NS = frps[1];
            this.FreqLowPower_5NS = frps[3];
            this.FreqLowPower_8NS = frps[5];
            this.FreqLowPower_10NS = frps[6];
            this.FreqLowPower_15NS = frps[8];
            this.FreqLowPower_20NS = frps[9];
            this.FreqLowPower_30NS = frps[10];
            this.FreqLowPower_40NS = frps[11];
            this.FreqLowPower_50NS = frps[12];
            this.FreqLowPower_60NS = frps[13];
            this.FreqLowPower_80NS = frps[14];
            this.FreqLowPower_100NS = frps[15];
            this.FreqLowPower_125NS = frps[16];
            this.FreqLowPower_135NS = frps[17];
            this.FreqLowPower_150NS = frps[18];
            this.FreqLowPower_160NS = frps[19];
            this.FreqLowPower_180NS = frps[20];
            this.FreqLowPower_200NS = frps[21];
            this.FreqLowPower_220NS = frps[22];
            this.FreqLowPower_250NS = frps[23];
            this.FreqLowPower_300NS = frps[24];
            this.FreqLowPower_350NS = frps[25];
            this.FreqLowPower_400NS = frps[26];
            this.FreqLowPower_450NS = frps[27];
            this.FreqLowPower_500NS = frps[28];
        }
        //写入低功率频率
        private void WriteFreqLowPower()
        {
            // Clamps each row's Frequency to 2..4000 in place, so the view shows the clamped
            // values after a write; 5000 becomes 4000 and 0 becomes 2. The rows are then packed
            // into the same slots ReadFreqLowPower reads, and the slots it does not fill,
            // including 29, are sent as 0.
            ushort[] freqs = new ushort[30];
            for (int index = 0; index < WaveShapePointInfoList.Count; index++)
            {
                if (WaveShapePointInfoList[index].Frequency > 4000)
                {
                    WaveShapePointInfoList[index].Frequency = 4000;
                }
                if (WaveShapePointInfoList[index].Frequency < 2)//最小值是2，0表示关闭
                {
                    WaveShapePointInfoList[index].Frequency = 2;
                }
            }
            freqs[0] = 0;
            freqs[1] = WaveShapePointInfoList[0].Frequency;
            freqs[3] = WaveShapePointInfoList[1].Frequency;
            freqs[5] = WaveShapePointInfoList[2].Frequency;
            freqs[6] = WaveShapePointInfoList[3].Frequency;
            freqs[8] = WaveShapePointInfoList[4].Frequency;
            freqs[9] = WaveShapePointInfoList[5].Frequency;
            freqs[10] = WaveShapePointInfoList[6].Frequency;
            freqs[11] = WaveShapePointInfoList[7].Frequency;
            freqs[12] = WaveShapePointInfoList[8].Frequency;
            freqs[13] = WaveShapePointInfoList[9].Frequency;
            freqs[14] = WaveShapePointInfoList[10].Frequency;
            freqs[15] = WaveShapePointInfoList[11].Frequency;
            freqs[16] = WaveShapePointInfoList[12].Frequency;
            freqs[17] = WaveShapePointInfoList[13].Frequency;
            freqs[18] = WaveShapePointInfoList[14].Frequency;
            freqs[19] = WaveShapePointInfoList[15].Frequency;
            freqs[20] = WaveShapePointInfoList[16].Frequency;
            freqs[21] = WaveShapePointInfoList[17].Frequency;
            freqs[22] = WaveShapePointInfoList[18].Frequency;
            freqs[23] = WaveShapePointInfoList[19].Frequency;
            freqs[24] = WaveShapePointInfoList[20].Frequency;
            freqs[25] = WaveShapePointInfoList[21].Frequency;
            freqs[26] = WaveShapePointInfoList[22].Frequency;
            freqs[27] = WaveShapePointInfoList[23].Frequency;
            freqs[28] = WaveShapePointInfoList[24].Frequency;
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 30567, freqs);
        }
        //读取低功率起始点
        private void ReadFreqLowPowerStartEnd()
        {
            for (int index = 5; index < 25; index++)
            {
                // Each of rows 5 to 24 owns 50 consecutive registers. Row 5 starts at 30620, row 6
                // at 30670, and row 24 at 30620 + 19 * 50 = 31570. This means twenty separate
                // reads of 50 registers each.
                ushort[] lps = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, Convert.ToUInt16(30620 + (index - 5) * 50), 50);
                WaveShapePointInfoList[index].MinValue = lps[0];
                // MinValue is the first point and MaxValue the point at index PulseWidth / 10 - 1:
                // index 1 for 20 ns, 4 for 50 ns and 49 for 500 ns.
                WaveShapePointInfoList[index].MaxValue = lps[WaveShapePointInfoList[index].PulseWidth / 10 - 1];
                if (WaveShapePointInfoList[index].points == null)
                {
                    WaveShapePointInfoList[index].points = new List<WaveShapePoint>();
                }
                // The existing list object is reused and refilled, so anything already holding it,
                // such as SelectWaveShapePoints, sees the new values.
                WaveShapePointInfoList[index].points.Clear();
                for (int k = 0; k < 50; k++)
                {
                    WaveShapePointInfoList[index].points.Add(new WaveShapePoint() { X = k, Y = lps[k] });
                }
            }
            // Selecting row 5 here refreshes the chart from this background thread through
            // SetChartData's dispatcher call.
            DataGridSelectIndex = 5;
        }
        //写入低功率起始点
        private void WriteFreqLowPowerStartEnd()
        {
            // Sends rows 5 to 24 as 20 writes of 50 registers at the same addresses the read uses.
            // Each row must hold at least 50 points, otherwise the indexing throws.
            for (int index = 5; index < 25; index++)
            {
                ushort[] lps = new ushort[50];
                for (int k = 0; k < 50; k++)
                {
                    lps[k] = WaveShapePointInfoList[index].points[k].Y;
                }
                ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, Convert.ToUInt16(30620 + (index - 5) * 50), lps);
            }
        }

        /// <summary>
        /// Redraws from the current points, which also clamps their Y values to 0..255.
        /// </summary>
        public void UpdateWaveShape()
        {
            SetChartData();
        }
        //一键计算
        public void ReCalcAllWaveShape()
        {
            // In all-rows mode, rows 5 to 24 are recomputed from their stored MinValue and
            // MaxValue. The single-row branch first clamps the selected row's limits to 0..255.
            if (bAllSelect)
            {
                for (int index = 5; index < 25; index++)
                {
                    WaveShapePointInfoList[index].points = CalcWavePoints(WaveShapePointInfoList[index].PulseWidth, WaveShapePointInfoList[index].MinValue, WaveShapePointInfoList[index].MaxValue);
                }
            }
            else
            {
                //修改最大最小值的边界判定
                if (WaveShapePointInfoList[dataGridSelectIndex].MinValue > 255)
                {
                    WaveShapePointInfoList[dataGridSelectIndex].MinValue = 255;
                }
                if (WaveShapePointInfoList[dataGridSelectIndex].MinValue < 0)
                {
                    WaveShapePointInfoList[dataGridSelectIndex].MinValue = 0;
                }
                if (WaveShapePointInfoList[dataGridSelectIndex].MaxValue > 255)
                {
                    WaveShapePointInfoList[dataGridSelectIndex].MaxValue = 255;
                }
                if (WaveShapePointInfoList[dataGridSelectIndex].MaxValue < 0)
                {
                    WaveShapePointInfoList[dataGridSelectIndex].MaxValue = 0;
                }
                // The new list replaces the row's points, so SelectWaveShapePoints has to be
                // reassigned below for the chart to show it.
                WaveShapePointInfoList[dataGridSelectIndex].points = CalcWavePoints(WaveShapePointInfoList[dataGridSelectIndex].PulseWidth, WaveShapePointInfoList[dataGridSelectIndex].MinValue, WaveShapePointInfoList[dataGridSelectIndex].MaxValue);
            }
            if (dataGridSelectIndex > -1)
            {
                SelectWaveShapePoints = WaveShapePointInfoList[dataGridSelectIndex].points;
                SetChartData();
            }
        }
        //根据测试脉宽 计算两个边界值之间的值
        private List<WaveShapePoint> CalcWavePoints(UInt16 pulseWidth, UInt16 minValue, UInt16 maxValue)
        {
            // Builds 50 new points with X from 0 to 49 and sets Y from index 0 to n + 1, where n =
            // pulseWidth / 10 - 2 is the number of interior points. Example: pulse width 50 gives
            // n = 3; with minValue 100 and maxValue 200 the step is round(100 / 4, 2) = 25, so Y
            // is 100, 125, 150, 175, 200. Indices past n + 1 keep WaveShapePoint's default Y.
            WaveShapePoint[] point = new WaveShapePoint[50];
            for (int i = 0; i < 50; i++)
            {
                point[i] = new WaveShapePoint();
                point[i].X = i;
            }
            // For 20 ns, n is 0, so only points 0 and 1 are set and the interpolation loop is
            // skipped.
            int n = pulseWidth / 10 - 2;
            point[0].Y = minValue;
            point[n + 1].Y = maxValue;
            if (n > 0)
            {
                // D is rounded to two decimals before use, so later points can drift. Min 0, max
                // 10 and pulse width 80 give n = 6 and D = round(10 / 7, 2) = 1.43; point 6 is
                // then 1.43 * 6 = 8.58, which rounds to 9.
                double D = Math.Round(Convert.ToDouble(maxValue - minValue) / Convert.ToDouble(n + 1), 2);
                for (int i = 0; i < n; i++)
                {
                    UInt16 temp = Convert.ToUInt16(minValue + D * (i + 1));
                    if (maxValue - minValue != 0)
                    {
                        // When the limits differ, an interior point that rounds to maxValue is
                        // lowered by one, so it stays below the end point. Example: min 100, max
                        // 101, pulse width 50 gives D = 0.25, and the third point 100.75 rounds to
                        // 101 and is stored as 100. When the limits are equal, every interior
                        // point equals them.
                        point[i + 1].Y = Convert.ToUInt16((temp == maxValue) ? (maxValue - 1) : temp);
                    }
                    else
                    {
                        point[i + 1].Y = Convert.ToUInt16((temp == maxValue) ? maxValue : temp);
                    }
                    // Only the interior points are marked editable here. Points 0, n + 1 and the
                    // tail are not marked by this loop.
                    point[i + 1].bEdit = true;
                }
            }
            return point.ToList();
        }
        #endregion
        #region 读取默认值
        private void ReadDefaultFrequencyAndPulseWidthAndPower()
        {
            // Registers 30597 and 30598 hold the default period count, converted like the live
            // frequency. When the low word is 0, DefaultFrequency keeps its previous value. Power
            // at 30599 goes through PowerValueToInput, and the pulse width at 30600 is read raw.
            ushort[] data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30597, 2);
            if (data[0] > 0)
            {
                this.DefaultFrequency = Convert.ToUInt32(FreqCoefficient / (data[1] * 65536 + data[0]));
            }
            this.DefaultPulseWidth = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30600, 1)[0];
            ushort powerData = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30599, 1)[0];
            this.DefaultPower = DataConverters.GetInstance().PowerValueToInput(powerData);
        }

        #endregion
        #region 读写PD、激光器、pin有效
        private void ReadPdValid()
        {
            // Bits 0 to 3 of register 30043 are PD1 to PD4.
            ushort data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30043, 1)[0];
            this.Pd1Valid = (data & 0x01) == 0x01;
            this.Pd2Valid = (data & 0x02) == 0x02;
            this.Pd3Valid = (data & 0x04) == 0x04;
            this.Pd4Valid = (data & 0x08) == 0x08;
            ushort data2 = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30604, 1)[0];
            this.bPin9Valid = (data2 & 0x0001) == 0x0001;
        }
        private void WritePdValid()
        {
            // Adds 1, 2, 4 and 8 for PD1 to PD4, so PD1 plus PD3 gives 5.
            ushort data = 0;
            if (Pd1Valid) { data++; }
            if (Pd2Valid) { data += 2; }
            if (Pd3Valid) { data += 4; }
            if (Pd4Valid) { data += 8; }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30043, data);
        }
        //激光器几路有效
        private void WriteLdSwitch()
        {
            // The same encoding for LD1 to LD4 into register 30058, so LD1 plus LD2 gives 3.
            ushort data = 0;
            if (Ld1Valid) { data++; }
            if (Ld2Valid) { data += 2; }
            if (Ld3Valid) { data += 4; }
            if (Ld4Valid) { data += 8; }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30058, data);
        }
        private void ReadLdSwitch()
        {
            ushort data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30058, 1)[0];
            this.Ld1Valid = (data & 0x01) == 0x01;
            this.Ld2Valid = (data & 0x02) == 0x02;
            this.Ld3Valid = (data & 0x04) == 0x04;
            this.Ld4Valid = (data & 0x08) == 0x08;
        }

        #endregion
        #region 读写各种报警使能
        private void WriteWarnEnableState()
        {
            ushort data = 0;
            // Adds QBH 1, fast-stop 2, water 4, over-temperature 8 and cavity temperature 16, so
            // all enabled gives 31 in register 30606.
            if (QBHWarnEnable) { data++; }
            if (FastStopWarnEnable) { data += 2; }
            if (WaterWarnEnable) { data += 4; }
            if (Temp2WarnEnable) { data += 8; }
            if (TempWarnEnable) { data += 16; }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30606, data);
        }
        private void ReadWarnEnableState()
        {
            // Mirror of WriteWarnEnableState, using the same bit for each flag.
            ushort data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30606, 1)[0];
            this.QBHWarnEnable = (data & 0x01) == 0x01;
            this.FastStopWarnEnable = (data & 0x02) == 0x02;
            this.WaterWarnEnable = (data & 0x04) == 0x04;
            this.Temp2WarnEnable = (data & 0x08) == 0x08;
            this.TempWarnEnable = (data & 0x10) == 0x10;
        }
        #endregion
        #region 时延
        private void WriteQDelay()
        {
            // QDelay goes raw to register 30607 and is sent only as part of WriteDataToMCU.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30607, QDelay);
        }
        private void ReadQDelay()
        {
            QDelay = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30607, 1)[0];
        }
        #endregion
        #region 读写非线性
        private void ReadNoLinearEnable()
        {
            // Any non-zero value counts as enabled.
            ushort data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30035, 1)[0];
            this.bNoLinear = data == 0 ? false : true;
        }
        private void WriteNoLinearEnable()
        {
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30035, bNoLinear ? (ushort)1 : (ushort)0);
        }
        //读非线性
        private void ReadNoLinearFry()
        {
            // Register 30036 holds 10000 divided by the displayed value, with integer division in
            // both directions, so 400 reads as 25. The round trip is exact only for some values:
            // 300 is written as 33 and reads back as 303. A register value of 0 leaves
            // CurNoLinearFry unchanged.
            ushort fry = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30036, 1)[0];
            if (fry > 0)
            {
                this.CurNoLinearFry = Convert.ToUInt16(10000 / fry);
            }
        }
        //写非线性
        public void WriteNoLinearFry()
        {
            // CurNoLinearFry takes the edited value before the write. A NoLinearFry of 0 writes 0
            // instead of dividing by zero.
            this.CurNoLinearFry = this.NoLinearFry;
            ushort fry = 0;
            if (NoLinearFry > 0)
            {
                fry = Convert.ToUInt16(10000 / NoLinearFry);
            }
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30036, fry);
        }
        #endregion
        //清除报警
        #region 清除报警
        private RelayCommand _clearWarningCmd;
        public ICommand ClearWarningCmd
        {
            // A new RelayCommand is created and stored in the field on every get.
            get { return _clearWarningCmd = new RelayCommand(ClearWarning); }
        }
        public void ClearWarning()
        {
            // Runs only after the user confirms the prompt. Red and green are written off first;
            // then register 30037 gets 1 and, 10 ms later, 0, so the register ends at 0. These
            // writes run on the calling thread, outside the queue.
            if (MessageBox.Show(CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt_ClearAlarm"), "提示", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                bP18Enable = false;
                bP19Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30031, Convert.ToUInt16(bP19Enable));
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30030, Convert.ToUInt16(bP18Enable));
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30037, 1);
                Thread.Sleep(10);
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30037, 0);
            }
        }
        #endregion
        # region SN日期IP
        //写入SN
        public void WriteSN()
        {
            // The SN is converted by CommonFunction.StringToUshort and copied into an 8-register
            // buffer, so a shorter result is padded with zero words. A result longer than 8 words
            // throws IndexOutOfRangeException.
            if (String.IsNullOrEmpty(SN)) { return; }
            ushort[] data = CommonFunction.StringToUshort(SN);
            ushort[] buf = new ushort[8];
            for (int i = 0; i < data.Length; i++)
            {
                buf[i] = data[i];
            }
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 9, buf);
        }
        //写入IP
        public void WriteIP()
        {
            // Needs exactly four dot-separated parts, otherwise nothing is written. Each part goes
            // through Convert.ToByte, which throws FormatException or OverflowException for text
            // that is not a number from 0 to 255. The four bytes become two registers at 32
            // through CommonFunction.BytesToUshort.
            if (String.IsNullOrEmpty(IPAdrress)) { return; }
            String[] value = IPAdrress.Split('.');
            if (value.Length != 4) { return; }
            ushort[] data = new ushort[2];
            byte value1 = Convert.ToByte(value[0]);
            byte value2 = Convert.ToByte(value[1]);
            byte value3 = Convert.ToByte(value[2]);
            byte value4 = Convert.ToByte(value[3]);
            data = CommonFunction.BytesToUshort(new byte[] { value1, value2, value3, value4 });
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 32, data);
        }
        //写入生产日期
        public void WriteProductionDate()
        {
            if (String.IsNullOrEmpty(ProductionDate)) { return; }
            ushort[] date = new ushort[2];
            // DateTime.Parse uses the current culture, and text it cannot parse throws
            // FormatException. The year goes to register 17, and the month and day are packed into
            // the high and low bytes of register 18, the inverse of the read.
            DateTime dt = DateTime.Parse(this.ProductionDate);
            date[0] = Convert.ToUInt16(dt.Year);
            byte m = (byte)(dt.Month & 0xff);
            byte d = (byte)(dt.Day & 0xff);
            date[1] = Convert.ToUInt16((m << 8) + d);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 17, date);
        }
        #endregion
        #region 读ActualCurrentValue
        private void ReadLdCurrentMCU()
        {
            // Four registers from 40000, in thousandths, rounded to three decimals: 1500 reads as
            // 1.5.
            ushort[] ldc = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 40000, 4);
            this.Ld1Current = Math.Round(ldc[0] / 1000.0,3);
            this.Ld2Current = Math.Round(ldc[1] / 1000.0,3);
            this.Ld3Current = Math.Round(ldc[2] / 1000.0,3);
            this.Ld4Current = Math.Round(ldc[3] / 1000.0,3);
        }
        //读取温度
        private void ReadTemperature()
        {
            // Register 40004 carries two 8-bit values: 0x1E23 gives TemperatureValue 35 and
            // TemperatureValue2 30.
            ushort temper = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 40004, 1)[0];
            this.TemperatureValue = Convert.ToUInt16(temper & 0xFF);
            this.TemperatureValue2 = Convert.ToUInt16(temper >> 8 & 0xFF);
        }
        #endregion
        #region 读写电流监控、采样系数
        //写入电流监控、采样系数
        private void WriteLDCurrentAdcCeeficient()
        {
            // Scales by 1000 and rounds, so 1.25 becomes 1250. A coefficient above 65.535 makes
            // Convert.ToUInt16 throw OverflowException.
            ushort[] adcc = new ushort[4];
            adcc[0] = Convert.ToUInt16(this.ADCcoefficient1 * 1000);
            adcc[1] = Convert.ToUInt16(this.ADCcoefficient2 * 1000);
            adcc[2] = Convert.ToUInt16(this.ADCcoefficient3 * 1000);
            adcc[3] = Convert.ToUInt16(this.ADCcoefficient3 * 1000);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 40005, adcc);
        }
        //读取电流监控、采样系数
        private void ReadLDCurrentAdcCeeficient()
        {
            // Divides by 1000 without rounding and uses the first three of the four registers.
            ushort[] adcc = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 40005, 4);
            this.ADCcoefficient1 = adcc[0] / 1000.0;
            this.ADCcoefficient2 = adcc[1] / 1000.0;
            this.ADCcoefficient3 = adcc[2] / 1000.0;
        }
        //写入温度阈值
        private void WriteWarnTemperature()
        {
            // Packs WarnTemperature2 into the high byte and WarnTemperature into the low byte of
            // register 35: 50 and 40 give 50 * 256 + 40 = 12840. A low value above 255 carries
            // into the high byte.
            ushort data = Convert.ToUInt16(this.WarnTemperature2 * 256 + this.WarnTemperature);
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 35, data);
        }
        //读取温度阈值
        private void ReadWarnTemperature()
        {
            ushort data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 35, 1)[0];
            // A zero byte is ignored, so each threshold keeps its previous value (30 at start)
            // when the device byte is 0.
            if ((data & 0xff) > 0)
                this.WarnTemperature = Convert.ToUInt16(data & 0xff);
            if ((data >> 8 & 0xff) > 0)
                this.WarnTemperature2 = Convert.ToUInt16(data >> 8 & 0xff);
        }
        //写入电流保护阈值
        private void WriteWarnCurrent()
        {
            // Uses the same thousandths scaling as the ADC coefficients, into four registers from
            // 40009.
            ushort[] data = new ushort[4];
            data[0] = Convert.ToUInt16(this.WarnCurrent1 * 1000);
            data[1] = Convert.ToUInt16(this.WarnCurrent2 * 1000);
            data[2] = Convert.ToUInt16(this.WarnCurrent3 * 1000);
            data[3] = Convert.ToUInt16(this.WarnCurrent3 * 1000);
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 40009, data);
        }
        //读取电流保护阈值
        private void ReadWarnCurrent()
        {
            // Divides by 1000 and uses the first three of the four registers read.
            ushort[] data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 40009, 4);
            this.WarnCurrent1 = data[0] / 1000.0;
            this.WarnCurrent2 = data[1] / 1000.0;
            this.WarnCurrent3 = data[2] / 1000.0;
        }
        //读取报警状态
        private void ReadLDAlarmState()
        {
            // Bits 0 to 3 are LD1 to LD4 over-temperature, bit 4 is laser leak and bit 6 is the
            // first-channel low-current fault. Any over-temperature or low-current bit starts
            // UpdateStateWithError; a leak alone does not.
            ushort warnData = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 40015, 1)[0];
            this.bLD1OverState = (warnData & 0x01) == 0x01;
            this.bLD2OverState = (warnData & 0x02) == 0x02;
            this.bLD3OverState = (warnData & 0x04) == 0x04;
            this.bLD4OverState = (warnData & 0x08) == 0x08;
            this.bLaserLeakState = (warnData & 0x10) == 0x10;
            this.bFirstBengCurrentError = (warnData & 0x40) == 0x40;
            if (bLD1OverState || bLD2OverState || bLD3OverState || bLD4OverState || bFirstBengCurrentError)
            {
                UpdateStateWithError();
            }
            //其它报警状态
            ushort warnData2 = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 40016, 1)[0];
            // ErrorCode shows the whole of register 40016 as four hex digits, so 0x0104 appears as
            // 0104. Any non-zero value sets bOtherError.
            this.ErrorCode = String.Format("{0:X4}", warnData2);
            if (warnData2 > 0)
            {
                this.bOtherError = true;
            }
            else
            {
                this.bOtherError = false;
            }
        }
        #endregion
        #region 读写风扇
        private void ReadFan()
        {
            // Two consecutive registers, low then high, read raw. WriteFan writes them back in the
            // same order.
            ushort[] data = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 30602, 2);
            this.FanLow = data[0];
            this.FanHeight = data[1];
        }
        private void WriteFan()
        {
            ushort[] data = new ushort[2];
            data[0] = this.FanLow;
            data[1] = this.FanHeight;
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 30602, data);
        }
        #endregion
        #region 设置租赁标志
        public void WriteLeaseFlage(bool flag)
        {
            // Writes 1 for true and 0 for false to register 36. bLease is not updated here; it
            // changes only at the next ReadLeaseFlage.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 36, Convert.ToUInt16(flag));
        }

        public void ReadLeaseFlage()
        {
            ushort[] value = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 36, 1);
            // Only 0 and 1 are taken literally. Any other register value is treated like 0: bLease
            // is cleared and the permanent label is shown.
            if (value[0] == 0 || value[0] == 1)
            {
                bLease = Convert.ToBoolean(value[0]);
                if (bLease)
                {
                    LeaseState = "试用";
                }
                else
                {
                    LeaseState = "永久";
                }
            }
            else
            {
                bLease = false;
                LeaseState = "永久";
            }
        }
        #endregion
        #region 设置密文
        public void WriteFirstEncrypt(int duration, string startTime, string code)
        {
            ushort[] buf = new ushort[20];
            // Registers 0..1 get the duration (low word first), 2..3 the start date, and the code
            // words follow in slots 4..19.
            ushort[] durations = CommonFunction.BytesToUshort(CommonFunction.intToBytes(duration));
            // The code must yield at least 8 words from
            // CommonFunction.BytesToUshort(StrToToHexBytes(code)), otherwise the indexing below
            // throws. Code words go to the odd slots 5, 7, ..., 19 and random filler to the even
            // slots 4, 6, ..., 18, and all 20 registers are written from 37.
            buf[0] = durations[1];
            buf[1] = durations[0];
            buf[2] = CommonFunction.DateToUshort(startTime)[0];
            buf[3] = CommonFunction.DateToUshort(startTime)[1];
            ushort[] codeUshort = CommonFunction.BytesToUshort(CommonFunction.StrToToHexBytes(code));
            for (int i = 0, j = 0; i < 16 && j < 8; i++)
            {
                // With the code on odd i, j reaches 8 at i = 15, the last pass, so all 16 slots
                // are filled.
                if (i % 2 == 1)//密文位
                {
                    buf[4 + i] = codeUshort[j];
                    j++;
                }
                else//加密字设置任意值
                {
                    // A new RNGCryptoServiceProvider fills 2 random bytes for each filler slot.
                    // ReadFirstEncrypt reads only the first 4 registers, so the filler is never
                    // read back here.
                    RNGCryptoServiceProvider Gen = new RNGCryptoServiceProvider();
                    byte[] rands = new byte[2];
                    Gen.GetBytes(rands);
                    buf[4 + i] = CommonFunction.BytesToUshort(rands)[0];
                }
            }
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 37, buf);
        }
        //读取
        public void ReadFirstEncrypt()
        {
            // Reads 4 registers from 37 and decodes them only when bLease is true, which is why
            // ReadLeaseFlage must run first. The duration is buf[1] * 65536 + buf[0], formatted by
            // CommonFunction.GetDate, and the start comes from CommonFunction.UshortsToDate.
            ushort[] buf = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 37, 4);
            if (bLease)
            {
                this.FirstLeaseDuration = CommonFunction.GetDate(buf[1] * 65536 + buf[0]);
                this.FirstStartTime = CommonFunction.UshortsToDate(new ushort[] { buf[2], buf[3] });
            }
        }
        public void ReadDeviceRunTime()
        {
            // Registers 57 and 58 combine the same way, with the word in 58 as the high half. The
            // command is queued as CurRunTime on each polling round.
            ushort[] buf = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 57, 2);
            this.CurWorkTime = CommonFunction.GetDate(buf[1] * 65536 + buf[0]);
        }

        public void WriteSecondEncrypt(int duration, string startTime, string code)
        {
            ushort[] buf = new ushort[20];
            // Same layout as WriteFirstEncrypt, written at register 59, but the code words take
            // the even slots 4, 6, ..., 18 and the filler takes the odd ones.
            ushort[] durations = CommonFunction.BytesToUshort(CommonFunction.intToBytes(duration));
            buf[0] = durations[1];
            buf[1] = durations[0];
            buf[2] = CommonFunction.DateToUshort(startTime)[0];
            buf[3] = CommonFunction.DateToUshort(startTime)[1];
            ushort[] codeUshort = CommonFunction.BytesToUshort(CommonFunction.StrToToHexBytes(code));
            for (int i = 0, j = 0; i < 16 && j < 8; i++)
            {
                // Here j reaches 8 after i = 14, so the loop stops before i = 15 and slot 19 stays
                // 0.
                if (i % 2 == 0)//密文位
                {
                    buf[4 + i] = codeUshort[j];
                    j++;
                }
                else//加密字设置任意值
                {
                    RNGCryptoServiceProvider Gen = new RNGCryptoServiceProvider();
                    byte[] rands = new byte[2];
                    Gen.GetBytes(rands);
                    buf[4 + i] = CommonFunction.BytesToUshort(rands)[0];
                }
            }
            ModbusFactory.GetInstance().WriteMultipleRegisters(SlaveAddress, 59, buf);
        }
        public void ReadSecondEncrypt()
        {
            // Mirror of ReadFirstEncrypt at register 59, decoded only when bLease is true.
            ushort[] buf = ModbusFactory.GetInstance().ReadHoldingRegisters(SlaveAddress, 59, 4);
            if (bLease)
            {
                this.SecondLeaseDuration = CommonFunction.GetDate(buf[1] * 65536 + buf[0]);
                this.SecondStartTime = CommonFunction.UshortsToDate(new ushort[] { buf[2], buf[3] });
            }
        }
        #endregion
        #region 激光器写入MCU、flash
        /// <summary>
        /// Only queues the work. WriteDataToMCU runs later on the executor thread, so the UI waits
        /// only for the queue lock.
        /// </summary>
        public ICommand WriteDataToMCUCmd
        {
            get
            {
               return new RelayCommand(() =>
                {
                    lock (queueCommand)
                    {
                        queueCommand.Enqueue(eQueueCommond.WriteDataToMCU);
                    }
                });
            }
        }
        /// <summary>
        /// Sends the editable parameter groups to the device in a fixed order. The first failing
        /// write stops the rest, and the executor's catch then drops the queue and reports a lost
        /// connection. Register 30039 receives CurFirstPulseHeight.
        /// </summary>
        private void WriteDataToMCU()
        {
            WriteLDCurrentAdcCeeficient();
            WritePdValid();
            WriteLdSwitch();
            WriteWarnEnableState();
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30039, this.CurFirstPulseHeight);
            WriteLdCurrentParameters();
            WriteFreqLowPower();
            WriteFreqLowPowerStartEnd();
            WriteWarnCurrent();
            WriteWarnTemperature();
            WriteFan();
            WriteQDelay();
        }
        public ICommand WriteDataToFlashCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    lock (queueCommand)
                    {
                        queueCommand.Enqueue(eQueueCommond.WriteDataToFlash);
                    }
                });
            }
        }
        private void WriteDataToFlash()
        {
            // Writes 1 to register 40014 as a single command. It is queued by WriteDataToFlashCmd
            // separately from WriteDataToMCU.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 40014, 1);
        }
        //关闭通信
        private void CloseConnected()
        {
            // Writes 0 to register 31. In this class it is called only from the executor's
            // CloseConneced case, which then ends that thread.
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 31, 0);
        }
        #endregion

        #region 报警相关
        private void UpdateStateWithError()
        {
            //报警后延时更新状态
            new Thread(() =>
            {
                // Each call starts a new thread that waits 600 ms and then copies the
                // device-reported states into the requested enable flags, so outputs the device
                // switched off show as off. ReadLDAlarmState calls this on every poll while an
                // alarm bit stays set, so one short-lived thread starts per poll.
                Thread.Sleep(600);
                bP18Enable = bP18State;
                bP19Enable = bP19State;
                bRedLightEnable = bRedLightState;
                bPdEnable = bPDEnableState;
            }).Start();
        }
        #endregion
        #region 更新模式
        private void SetUpdateMode()
        {
            try
            {
                // Writes 1 to register 34 and sets CoolMainContent.isUpdateMode only if that write
                // succeeds. Errors are shown in a MessageBox on the executor thread, which keeps
                // holding the queue lock until the box is closed.
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 34, 1);
                CoolMainContent.isUpdateMode = true;
                System.Diagnostics.Trace.WriteLine($"更新模式scucess");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示");
            }
        }
        /// <summary>
        /// Writes red and green off if the device reports them on, then writes the red indicator
        /// off in every case. It clears the connection flag, aborts ReadDataThread and queues
        /// UpdateMode for the executor, which keeps running. These writes run on the caller's
        /// thread.
        /// </summary>
        public void UpdateMode()
        {
            //关闭红光
            if (bP19State)
            {
                bP19Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30031, Convert.ToUInt16(bP19Enable));
            }
            //关闭绿光
            if (bP18State)
            {
                bP18Enable = false;
                ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30030, Convert.ToUInt16(bP18Enable));
            }
            // 50 ms pauses separate the light writes from the indicator write, and the thread
            // abort from the enqueue.
            Thread.Sleep(50);
            bRedLightEnable = false;
            ModbusFactory.GetInstance().WriteSingleRegister(SlaveAddress, 30033, Convert.ToUInt16(bRedLightEnable));
            // Cleared before CloseThread, so the reader queues nothing more even if it is between
            // rounds. FunctionCommand also ignores input from this point on.
            ModbusFactory.GetInstance().isConnected = false;
            CloseThread();
            Thread.Sleep(50);
            lock (queueCommand)
            {
                queueCommand.Enqueue(eQueueCommond.UpdateMode);
            }
        }
        #endregion
    }
}

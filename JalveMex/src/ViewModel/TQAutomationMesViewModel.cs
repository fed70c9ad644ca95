/*
 * Drives a WPF test station that works against an MES server through the MesService singleton and
 * against local instruments through device singletons. LoginMes loads the user's resources and
 * processes into paired edit and query lists, and the selection setters chain into station and
 * result-history lookups. A scanned barcode goes through TestCodeValidate, which fills the product
 * fields, the test items for the chosen process and product, and the defect categories.
 * Thread_StartTest then measures each item on a background thread, steering the laser through the
 * shared CoolTQViewModel, and ExecuteCalc derives calculated items and pass/fail flags before
 * UpdateDataToMesProcess posts the results and chosen defects. A background thread polls for the
 * power meter, and a dispatcher timer renews the login.
 */
using DeviceManagerment;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PelviBex.Mes;
using PelviBex.Mes.Request.Result;
using PelviBex.Mes.Response.Entity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Model;

namespace JalveMex.ViewModel
{
    /// <summary>
    /// Every bindable property raises PropertyChanged with its own name as a string literal, so
    /// renaming a property means changing the literal to match, or the bound view stops updating.
    /// </summary>
    public class TQAutomationMesViewModel : ViewModelBase
    {
        #region  字段

        /// <summary>
        /// Set only when LoginMes gets a non-null reply; its UserId goes to every MES call that
        /// needs the operator, and GetTestDetail returns early while it is null.
        /// </summary>
        private LoginInfo loginInfo;//登录成功后返回的用户信息实体类
        /// <summary>
        /// Credentials of the last successful login, kept so the 25-minute timer can log in again
        /// with them.
        /// </summary>
        private string curUsername = string.Empty;
        private string passWord = string.Empty;
        /// <summary>
        /// Created and configured in the constructor, started by a successful LoginMes and stopped
        /// by ExitMes.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Runs DetectPowerDeviceThread for the life of the process; as a background thread it does
        /// not keep the application alive on exit.
        /// </summary>
        Thread thDetectPower;

        private string userCode = string.Empty;
        private string userName = string.Empty;
        private bool _bLogin;
        /// <summary>
        /// Selected rows of the edit-side combos; -1 means nothing is selected, and the setters
        /// below skip their reloads for -1.
        /// </summary>
        private int resourcesSelectIndex = 0;
        private int processSelectIndex = 0;
        private int stationsSelectIndex = 0;
        private int defectCategoryInfoIndex = 0;

        /// <summary>
        /// Query-side selections, held apart from the edit side so browsing earlier results leaves
        /// ResourcesSelectIndex and the other edit indexes unchanged.
        /// </summary>
        private int queryResourcesSelectIndex = 0;
        private int queryProcessSelectIndex = 0;
        private int queryStationsSelectIndex = 0;

        #region 组件数据

        //功率计
        bool _bOphirNovaiiConnect = false;
        double ophirNovaiiPower;
        bool _bThorlabsPM100DConnect = false;
        double thorlabsPM100DPower;
        int selectPowerIndex = 0;

        /// <summary>
        /// -1 means no row; Thread_StartTest moves it to the item being measured so the grid
        /// follows the run.
        /// </summary>
        int dataGridSelectIndex = -1;

        /// <summary>
        /// True while Thread_StartTest runs; StopTest and the end of a completed run set it back to
        /// false.
        /// </summary>
        bool _bStartTest = false;

        bool _bAutoOpenMOBS = false;
        bool _bAutoReadCurrent = false;
        #endregion
        #endregion

        #region 属性
        public bool bLogin
        {
            set
            {
                _bLogin = value;
                RaisePropertyChanged("bLogin");
            }
            get
            {
                return _bLogin;
            }
        }

        public string UserCode
        {
            set
            {
                userCode = value;
                RaisePropertyChanged("UserCode");
            }
            get
            {
                return userCode;
            }
        }

        public string UserName
        {
            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
            }
            get
            {
                return userName;
            }
        }

        /// <summary>
        /// Choosing a real row reloads stations for this resource with the current process, while
        /// -1 (no selection, as while the list is cleared) skips the reload and its warning box.
        /// The field is stored before the reload because GetStationsByResourceId reads
        /// ResourcesSelectIndex.
        /// </summary>
        public int ResourcesSelectIndex
        {
            set
            {
                resourcesSelectIndex = value;
                if (value != -1)
                {
                    GetStationsByResourceId();
                }
                RaisePropertyChanged("ResourcesSelectIndex");
            }
            get
            {
                return resourcesSelectIndex;
            }
        }

        private ObservableCollection<ResourceInfo> resourcesList = new ObservableCollection<ResourceInfo>();
        public ObservableCollection<ResourceInfo> ResourcesList
        {
            set
            {
                resourcesList = value;
                RaisePropertyChanged("ResourcesList");
            }
            get
            {
                return resourcesList;
            }
        }
        /// <summary>
        /// Same reload as ResourcesSelectIndex, because stations depend on both the resource and
        /// the process.
        /// </summary>
        public int ProcessSelectIndex
        {
            set
            {
                processSelectIndex = value;
                if (value != -1)
                {
                    GetStationsByResourceId();
                }
                RaisePropertyChanged("ProcessSelectIndex");
            }
            get
            {
                return processSelectIndex;
            }
        }

        private ObservableCollection<ProcessInfo> processList = new ObservableCollection<ProcessInfo>();
        public ObservableCollection<ProcessInfo> ProcessList
        {
            set
            {
                processList = value;
                RaisePropertyChanged("ProcessList");
            }
            get
            {
                return processList;
            }
        }

        /// <summary>
        /// Picks the station that TestCodeValidate, UpdateDataToMesProcess and ExecuteCalc use;
        /// GetStationsByResourceId resets it to 0 after each non-empty reload.
        /// </summary>
        public int StationsSelectIndex
        {
            set
            {
                stationsSelectIndex = value;
                RaisePropertyChanged("StationsSelectIndex");
            }
            get
            {
                return stationsSelectIndex;
            }
        }

        private ObservableCollection<StationInfo> stationsList = new ObservableCollection<StationInfo>();
        public ObservableCollection<StationInfo> StationsList
        {
            set
            {
                stationsList = value;
                RaisePropertyChanged("StationsList");
            }
            get
            {
                return stationsList;
            }
        }

        /// <summary>
        /// Test items of the current barcode; Thread_StartTest writes CheckValue into them, and
        /// ExecuteCalc reads them by fixed position and sets Result.
        /// </summary>
        private ObservableCollection<TestItemInfo> testItemList = new ObservableCollection<TestItemInfo>();
        public ObservableCollection<TestItemInfo> TestItemList
        {
            get { return testItemList; }
            set
            {
                testItemList = value;
                RaisePropertyChanged("TestItemList");
            }
        }

        /// <summary>
        /// Categories built by GetQcTestDefectByTechProcess, each carrying its own list of defect
        /// items.
        /// </summary>
        private ObservableCollection<DefectCategoryInfo> defectCategoryInfoList = new ObservableCollection<DefectCategoryInfo>();
        public ObservableCollection<DefectCategoryInfo> DefectCategoryInfoList
        {
            get { return defectCategoryInfoList; }
            set
            {
                defectCategoryInfoList = value;
                RaisePropertyChanged("DefectCategoryInfoList");
            }
        }

        public int DefectCategoryInfoIndex
        {
            get { return defectCategoryInfoIndex; }
            set
            {
                defectCategoryInfoIndex = value;
                // Choosing a category shows its DefectItemList as DefectCodeList (the same list
                // object, not a copy) and clears the code selection, since an old index would
                // point into a different list.
                if (value > -1)
                {
                    DefectCodeList = DefectCategoryInfoList[value].DefectItemList;
                    DefectCodeListIndex = -1;
                }
                RaisePropertyChanged("DefectCategoryInfoIndex");
            }
        }

        private List<DefectItem> defectCodeList = new List<DefectItem>();
        public List<DefectItem> DefectCodeList
        {
            get { return defectCodeList; }
            set
            {
                defectCodeList = value;
                RaisePropertyChanged("DefectCodeList");
            }
        }
        /// <summary>
        /// -1 means no code is chosen; AddSelectedDefectItem resets it to -1 after every add
        /// attempt.
        /// </summary>
        int defectCodeListIndex = -1;
        public int DefectCodeListIndex
        {
            get { return defectCodeListIndex; }
            set
            {
                defectCodeListIndex = value;
                RaisePropertyChanged("DefectCodeListIndex");
            }
        }

        /// <summary>
        /// Defects the operator has picked for upload; UpdateDataToMesProcess turns each one into a
        /// DefectRequest.
        /// </summary>
        private ObservableCollection<DefectItem> selectedDefectCodeList = new ObservableCollection<DefectItem>();
        public ObservableCollection<DefectItem> SelectedDefectCodeList
        {
            get { return selectedDefectCodeList; }
            set
            {
                selectedDefectCodeList = value;
                RaisePropertyChanged("SelectedDefectCodeList");
            }
        }
        /// <summary>
        /// Row chosen in the picked-defects list; DeleteDefectItem removes the entry at this index
        /// when it is above -1.
        /// </summary>
        int selectedDefectCodeIndex = -1;
        public int SelectedDefectCodeIndex
        {
            get { return selectedDefectCodeIndex; }
            set
            {
                selectedDefectCodeIndex = value;
                RaisePropertyChanged("SelectedDefectCodeIndex");
            }
        }


        /// <summary>
        /// Reloads query stations, then the result history. QueryStationsByResourceId sets
        /// QueryStationsSelectIndex to 0 when it finds stations, and that setter already calls
        /// GetTestDetail, so one change here can query the history twice.
        /// </summary>
        public int QueryResourcesSelectIndex
        {
            set
            {
                queryResourcesSelectIndex = value;
                if (value != -1)
                {
                    QueryStationsByResourceId();
                    GetTestDetail();
                }
                RaisePropertyChanged("QueryResourcesSelectIndex");
            }
            get
            {
                return queryResourcesSelectIndex;
            }
        }


        private ObservableCollection<ResourceInfo> queryResourcesList = new ObservableCollection<ResourceInfo>();
        public ObservableCollection<ResourceInfo> QueryResourcesList
        {
            set
            {
                queryResourcesList = value;
                RaisePropertyChanged("QueryResourcesList");
            }
            get
            {
                return queryResourcesList;
            }
        }


        /// <summary>
        /// Same chain as QueryResourcesSelectIndex, for the query-side process.
        /// </summary>
        public int QueryProcessSelectIndex
        {
            set
            {
                queryProcessSelectIndex = value;
                if (value != -1)
                {
                    QueryStationsByResourceId();
                    GetTestDetail();
                }
                RaisePropertyChanged("QueryProcessSelectIndex");
            }
            get
            {
                return queryProcessSelectIndex;
            }
        }

        private ObservableCollection<ProcessInfo> queryProcessList = new ObservableCollection<ProcessInfo>();
        public ObservableCollection<ProcessInfo> QueryProcessList
        {
            set
            {
                queryProcessList = value;
                RaisePropertyChanged("QueryProcessList");
            }
            get
            {
                return queryProcessList;
            }
        }

        /// <summary>
        /// Only the history is reloaded here, for the chosen station and the barcode validated
        /// last.
        /// </summary>
        public int QueryStationsSelectIndex
        {
            set
            {
                queryStationsSelectIndex = value;
                if (value != -1)
                {
                    GetTestDetail();
                }
                RaisePropertyChanged("QueryStationsSelectIndex");
            }
            get
            {
                return queryStationsSelectIndex;
            }
        }

        private ObservableCollection<StationInfo> queryStationsList = new ObservableCollection<StationInfo>();
        public ObservableCollection<StationInfo> QueryStationsList
        {
            set
            {
                queryStationsList = value;
                RaisePropertyChanged("QueryStationsList");
            }
            get
            {
                return queryStationsList;
            }
        }

        /// <summary>
        /// Result history shown on the query side; GetTestDetail clears and refills it.
        /// </summary>
        private ObservableCollection<ResultItem> resultItemList = new ObservableCollection<ResultItem>();
        public ObservableCollection<ResultItem> ResultItemList
        {
            set
            {
                resultItemList = value;
                RaisePropertyChanged("ResultItemList");
            }
            get
            {
                return resultItemList;
            }
        }

        /// <summary>
        /// Product fields are copied from the validation reply by TestCodeValidate; a validation
        /// that returns null leaves the previous product's values in place.
        /// </summary>
        private string workOrder = string.Empty;
        public string WorkOrder
        {
            set
            {
                workOrder = value;
                RaisePropertyChanged("WorkOrder");
            }
            get
            {
                return workOrder;
            }
        }
        private string productModel = string.Empty;
        public string ProductModel
        {
            set
            {
                productModel = value;
                RaisePropertyChanged("ProductModel");
            }
            get
            {
                return productModel;
            }
        }
        private string productNo = string.Empty;
        public string ProductNo
        {
            set
            {
                productNo = value;
                RaisePropertyChanged("ProductNo");
            }
            get
            {
                return productNo;
            }
        }

        private string productName = string.Empty;
        public string ProductName
        {
            set
            {
                productName = value;
                RaisePropertyChanged("ProductName");
            }
            get
            {
                return productName;
            }
        }

        private string productDesctiption = string.Empty;
        public string ProductDesctiption
        {
            set
            {
                productDesctiption = value;
                RaisePropertyChanged("ProductDesctiption");
            }
            get
            {
                return productDesctiption;
            }
        }





        #region 窗口数据绑定
        //功率计
        public bool bOphirNovaiiConnect
        {
            set
            {
                _bOphirNovaiiConnect = value;
                RaisePropertyChanged("bOphirNovaiiConnect");
            }
            get
            {
                return _bOphirNovaiiConnect;
            }
        }
        public double OphirNovaiiPower
        {
            set
            {
                ophirNovaiiPower = value;
                RaisePropertyChanged("OphirNovaiiPower");
            }
            get
            {
                return ophirNovaiiPower;
            }
        }



        public bool bThorlabsPM100DConnect
        {
            set
            {
                _bThorlabsPM100DConnect = value;
                RaisePropertyChanged("bThorlabsPM100DConnect");
            }
            get
            {
                return _bThorlabsPM100DConnect;
            }
        }

        public double ThorlabsPM100DPower
        {
            set
            {
                thorlabsPM100DPower = value;
                RaisePropertyChanged("ThorlabsPM100DPower");
            }
            get
            {
                return thorlabsPM100DPower;
            }
        }

        public int SelectPowerIndex
        {
            set
            {
                selectPowerIndex = value;
                RaisePropertyChanged("SelectPowerIndex");
            }
            get
            {
                return selectPowerIndex;
            }
        }

        public int DataGridSelectIndex
        {
            set
            {
                dataGridSelectIndex = value;
                RaisePropertyChanged("DataGridSelectIndex");
            }
            get
            {
                return dataGridSelectIndex;
            }
        }

        public bool bStartTest
        {
            set
            {
                _bStartTest = value;
                RaisePropertyChanged("bStartTest");
            }
            get
            {
                return _bStartTest;
            }
        }

        /// <summary>
        /// Starts true; Thread_StartTest sets it to true again after a completed run.
        /// </summary>
        bool _bStartTestEnable = true;
        public bool bStartTestEnable
        {
            set
            {
                _bStartTestEnable = value;
                RaisePropertyChanged("bStartTestEnable");
            }
            get
            {
                return _bStartTestEnable;
            }
        }
        public bool bAutoOpenMOBS
        {
            set
            {
                _bAutoOpenMOBS = value;
                RaisePropertyChanged("bAutoOpenMOBS");
            }
            get
            {
                return _bAutoOpenMOBS;
            }
        }
        public bool bAutoReadCurrent
        {
            set
            {
                _bAutoReadCurrent = value;
                RaisePropertyChanged("bAutoReadCurrent");
            }
            get
            {
                return _bAutoReadCurrent;
            }
        }
        #region 示波器属性
        /// <summary>
        /// Osg_bLogin becomes true only after Open succeeds, and false after a failed open or
        /// CloseOscilloscope.
        /// </summary>
        bool osg_bLogin;
        int osg_serialPortSelectIndex;
        /// <summary>
        /// Zero-based index of the channel combo; every device call adds 1, so index 0 addresses
        /// channel 1.
        /// </summary>
        int osg_channelSelectIndex;
        /// <summary>
        /// Filled once in the constructor from the serial ports present at that moment, so ports
        /// attached later do not appear.
        /// </summary>
        List<string> osg_serialPortNameList = new List<string>();

        public bool Osg_bLogin
        {
            set
            {
                osg_bLogin = value;
                RaisePropertyChanged("Osg_bLogin");
            }
            get
            {
                return osg_bLogin;
            }
        }

        public int Osg_SerialPortSelectIndex
        {
            set
            {
                osg_serialPortSelectIndex = value;
                RaisePropertyChanged("Osg_SerialPortSelectIndex");
            }
            get
            {
                return osg_serialPortSelectIndex;
            }
        }

        public List<string> Osg_SerialPortNameList
        {
            set
            {
                osg_serialPortNameList = value;
                RaisePropertyChanged("Osg_SerialPortNameList");
            }
            get
            {
                return osg_serialPortNameList;
            }
        }

        public int Osg_ChannelSelectIndex
        {
            set
            {
                osg_channelSelectIndex = value;
                RaisePropertyChanged("Osg_ChannelSelectIndex");
            }
            get
            {
                return osg_channelSelectIndex;
            }
        }

        #endregion
        #endregion
        #endregion
        public TQAutomationMesViewModel()
        {

            // The port list is written to the field directly, which raises no change notification.
            osg_serialPortNameList = SerialPort.GetPortNames().ToList();
            // The timer is only configured here; LoginMes starts it after a successful login.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMinutes(25);
            timer.Tick += timer1_Tick;
            // Device polling starts at construction, before any login.
            thDetectPower = new Thread(DetectPowerDeviceThread);
            thDetectPower.IsBackground = true;
            thDetectPower.Start();

        }

        /// <summary>
        /// Polls for the power meter every 2 seconds and opens or closes it only when its presence
        /// changes, so an attached device is opened once rather than on every scan. The loop never
        /// ends, and the property set runs on this background thread.
        /// </summary>
        private void DetectPowerDeviceThread()
        {
            while (true)
            {
                bool b = OPHIR_NOVAII.getInstance().ScanDevice();
                // Compared with the last known state: scans of false, true, true open the device
                // once, on the second scan.
                if (b != bOphirNovaiiConnect)
                {
                    if (b) OPHIR_NOVAII.getInstance().OpenDevice();
                    else OPHIR_NOVAII.getInstance().CloseDevice();
                    bOphirNovaiiConnect = b;
                }
                Thread.Sleep(2000);
            }

        }
        /// <summary>
        /// Logs in again with the stored credentials; the returned LoginInfo is discarded, so
        /// loginInfo and the loaded lists stay as they were.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            MesService.GetInstance().LoginMes(curUsername, passWord);
        }
        //登录
        public bool LoginMes(string username, string pwd)
        {
            // A null reply means failure: all state stays untouched and the method returns false.
            loginInfo = MesService.GetInstance().LoginMes(username, pwd);
            if (loginInfo != null)
            {
                curUsername = username;
                passWord = pwd;
                bLogin = true;
                UserName = loginInfo.DisplayName;
                UserCode = loginInfo.UserName;
                MesService.GetInstance().GetByCode(username);


                // Resources fill both the edit list and the query list with the same objects; a
                // null or empty reply keeps the previous lists.
                ResourceInfo[] resourceInfos = MesService.GetInstance().GetResourcesByUserId(loginInfo.UserId);
                if (resourceInfos != null && resourceInfos.Length > 0)
                {
                    ResourcesList.Clear();
                    QueryResourcesList.Clear();
                    for (int i = 0; i < resourceInfos.Length; i++)
                    {
                        ResourcesList.Add(resourceInfos[i]);
                        QueryResourcesList.Add(resourceInfos[i]);
                    }
                }

                // Processes are loaded the same way, into both the edit and the query process
                // lists.
                ProcessInfo[] processInfos = MesService.GetInstance().GetProcessByUserIdAndType(loginInfo.UserId);
                if (processInfos != null && processInfos.Length > 0)
                {
                    ProcessList.Clear();
                    QueryProcessList.Clear();
                    for (int i = 0; i < processInfos.Length; i++)
                    {
                        ProcessList.Add(processInfos[i]);
                        QueryProcessList.Add(processInfos[i]);
                    }
                }
                // Stations are fetched only when both lists received data, using whatever indexes
                // are selected (0 on the first login).
                if (resourceInfos != null && resourceInfos.Length > 0 && processInfos != null && processInfos.Length > 0)
                {
                    GetStationsByResourceId();
                    QueryStationsByResourceId();
                }
                // The timer starts only after success, so re-logins never run before credentials
                // are stored.
                timer.Start();
                return true;
            }
            else return false;
        }

        //退出
        public void ExitMes()
        {
            // Stops the re-login and clears the edit-side lists; the query lists, product fields
            // and loginInfo keep their values.
            timer.Stop();
            UserName = string.Empty;
            TestItemList.Clear();
            ResourcesList.Clear();
            ProcessList.Clear();
            StationsList.Clear();
        }
        /// <summary>
        /// 获取对应资源和工序下的工位数据
        /// </summary>
        public void GetStationsByResourceId()
        {
            // A negative index on either side shows a warning and keeps the current stations.
            if (ResourcesSelectIndex < 0 || ProcessSelectIndex < 0)
            {
                MessageBox.Show("请选择正确的资源或工序！", "提示", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Both indexes must also lie within their lists, since the indexer throws for an index
            // past the end.
            StationInfo[] stationInfos = MesService.GetInstance().GetStationsByResourceId(ResourcesList[ResourcesSelectIndex].Id, ProcessList[ProcessSelectIndex].ProcessId);
            // An empty reply keeps the old stations and selection; a non-empty reply replaces them
            // and selects the first station.
            if (stationInfos != null && stationInfos.Length > 0)
            {
                StationsList.Clear();
                for (int i = 0; i < stationInfos.Length; i++)
                {
                    StationsList.Add(stationInfos[i]);
                }
                StationsSelectIndex = 0;
            }
        }

        /// <summary>
        /// Query-side twin of GetStationsByResourceId; setting QueryStationsSelectIndex to 0 at the
        /// end also triggers GetTestDetail.
        /// </summary>
        public void QueryStationsByResourceId()
        {
            if (QueryResourcesSelectIndex < 0 || QueryProcessSelectIndex < 0)
            {
                MessageBox.Show("请选择正确的资源或工序！", "提示", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            StationInfo[] stationInfos = MesService.GetInstance().GetStationsByResourceId(QueryResourcesList[QueryResourcesSelectIndex].Id, QueryProcessList[QueryProcessSelectIndex].ProcessId);
            if (stationInfos != null && stationInfos.Length > 0)
            {
                QueryStationsList.Clear();
                for (int i = 0; i < stationInfos.Length; i++)
                {
                    QueryStationsList.Add(stationInfos[i]);
                }
                QueryStationsSelectIndex = 0;
            }
        }

        /// <summary>
        /// Kept from the last TestCodeValidate; _code is the barcode that GetTestDetail and the
        /// IPQC branch of ExecuteCalc later send to the MES.
        /// </summary>
        TestCodeInfo testCodeInfo;
        string _code = string.Empty;
        //校验条码
        public void TestCodeValidate(string code)
        {
            // Index checks come first, then empty-list checks, because an index of 0 passes the
            // first test even when its list is empty.
            if (ResourcesSelectIndex < 0 || ProcessSelectIndex < 0 || StationsSelectIndex < 0)
            {
                MessageBox.Show("请选择正确的资源、工序和工位！", "提示", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (ProcessList.Count == 0)
            {
                MessageBox.Show("您还未选择工序！", "提示", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (StationsList.Count == 0)
            {
                MessageBox.Show("您还未选择工位！", "提示", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The barcode and all per-product lists are reset before the MES call, so a failed
            // validation leaves empty item and defect lists rather than the previous product's.
            _code = code;
            TestItemList.Clear();
            DefectCategoryInfoList.Clear();
            DefectCodeList.Clear();
            SelectedDefectCodeList.Clear();

            // All five selections go to the server; a null reply ends the method here.
            testCodeInfo = MesService.GetInstance().TestCodeValidate(loginInfo.UserId, code, ResourcesList[ResourcesSelectIndex].Id, ProcessList[ProcessSelectIndex].ProcessId, StationsList[StationsSelectIndex].Id);
            if (testCodeInfo != null)
            {
                WorkOrder = testCodeInfo.workorder;
                ProductModel = testCodeInfo.ProductModel;
                ProductNo = testCodeInfo.ProductNO;
                ProductName = testCodeInfo.ProductName;
                ProductDesctiption = testCodeInfo.ProductDescription;

                // Test items depend on the product id from the reply and on the process name;
                // defects depend on the process alone.
                GetQcTestListByProduct(testCodeInfo.ItemId);//测试项目
                GetQcTestDefectByTechProcess();//不良项目
            }
        }

        /// <summary>
        /// 获取对应工序和产品的检测项目
        /// </summary>
        /// <param name="productId">产品ID</param>
        public void GetQcTestListByProduct(string productId)
        {
            // Keyed by process name rather than process id; an empty reply leaves TestItemList as
            // TestCodeValidate cleared it.
            TestItemInfo[] testItemInfos = MesService.GetInstance().GetQcTestListByProduct(ProcessList[ProcessSelectIndex].ProcessName, productId);
            if (testItemInfos != null && testItemInfos.Length > 0)
            {
                TestItemList.Clear();
                for (int i = 0; i < testItemInfos.Length; i++)
                {
                    TestItemList.Add(testItemInfos[i]);
                }
            }
        }


        /// <summary>
        /// Groups the flat defect rows by DefectCategoryId in first-seen order: rows (A, d1), (B,
        /// d2), (A, d3) give category A holding d1 and d3, then category B holding d2.
        /// </summary>
        public void GetQcTestDefectByTechProcess()
        {
            TestDefectInfo[] testDefectInfo = MesService.GetInstance().GetQcTestDefectByTechProcess(ProcessList[ProcessSelectIndex].ProcessName);
            if (testDefectInfo != null && testDefectInfo.Length > 0)
            {
                DefectCategoryInfoList.Clear();
                for (int i = 0; i < testDefectInfo.Length; i++)
                {
                    // A linear search runs for each row; a category's fields come from the first
                    // row seen for it, and later rows only add items.
                    List<DefectCategoryInfo> list = DefectCategoryInfoList.Where(p => p.DefectCategoryId == testDefectInfo[i].DefectCategoryId).ToList();
                    if (list.Count() > 0)
                    {
                        DefectItem defectItem = new DefectItem();
                        defectItem.Id = testDefectInfo[i].Id;
                        defectItem.Description = testDefectInfo[i].Description;
                        defectItem.Code = testDefectInfo[i].Code;
                        list[0].DefectItemList.Add(defectItem);
                    }
                    else
                    {
                        DefectCategoryInfo defectCategoryInfo = new DefectCategoryInfo();
                        defectCategoryInfo.DefectLevel = testDefectInfo[i].DefectLevel;
                        defectCategoryInfo.DefectCategory = testDefectInfo[i].DefectCategory;
                        // The category name also serves as the category's Description.
                        defectCategoryInfo.Description = testDefectInfo[i].DefectCategory;
                        defectCategoryInfo.DefectCategoryId = testDefectInfo[i].DefectCategoryId;

                        DefectItem defectItem = new DefectItem();
                        defectItem.Id = testDefectInfo[i].Id;
                        defectItem.Description = testDefectInfo[i].Description;
                        defectItem.Code = testDefectInfo[i].Code;
                        defectCategoryInfo.DefectItemList.Add(defectItem);
                        DefectCategoryInfoList.Add(defectCategoryInfo);
                    }
                }
                // Shows the first category's codes with none selected; DefectCategoryInfoIndex is
                // not changed here.
                if (DefectCategoryInfoList.Count() > 0)
                {
                    DefectCodeList = DefectCategoryInfoList[0].DefectItemList;
                    DefectCodeListIndex = -1;
                }
            }
        }




        //上传数据
        public void UpdateDataToMesProcess(string code)
        {
            // Any item with Result 0 asks for confirmation, and answering No cancels the upload.
            if (TestItemList.Where(p => p.Result == 0).Count() > 0)
            {
                if (MessageBox.Show("部分测试数据结果为不合格,确定上传吗！", "提示", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // Each picked defect is sent once with quantity "1"; with none picked, an empty list
            // is sent.
            List<DefectRequest> defectInfoList = new List<DefectRequest>();
            if (SelectedDefectCodeList.Count > 0)
            {
                for (int i = 0; i < SelectedDefectCodeList.Count; i++)
                {
                    DefectRequest defectInfo = new DefectRequest();
                    defectInfo.DefectDescription = SelectedDefectCodeList[i].Description;
                    defectInfo.DefectId = SelectedDefectCodeList[i].Id;
                    defectInfo.Qty = "1";
                    defectInfoList.Add(defectInfo);
                }
            }

            // Uses the barcode passed in, not the stored _code; the single success flag from the
            // MES call picks the message shown.
            if (MesService.GetInstance().UpdateLogAndMoveProcess(loginInfo.UserId, code, this.ResourcesList[ResourcesSelectIndex].Id, ProcessList[ProcessSelectIndex].ProcessId, StationsList[StationsSelectIndex].Id, TestItemList.ToList(), defectInfoList))
            {
                MessageBox.Show("测试数据上传成功！", "提示");
            }
            else
            {
                MessageBox.Show("测试数据上传失败！", "提示");
            }
        }

        /// <summary>
        /// 勾选通过或取消勾选
        /// </summary>
        public void SetResultAllQualified(bool bCheck)
        {
            // Overrides every item's result; ExecuteCalc afterwards judges every item again.
            if (TestItemList.Count > 0)
            {
                for (int i = 0; i < TestItemList.Count; i++)
                {
                    TestItemList[i].Result = bCheck ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Connects on the chosen serial port and channel; the channel combo is zero-based, hence
        /// the + 1.
        /// </summary>
        public void OpenOscilloscope()
        {
            if (!Oscilloscope_Gwinstek.getInstance().Open(Osg_SerialPortNameList[Osg_SerialPortSelectIndex], Osg_ChannelSelectIndex + 1))
            {
                Osg_bLogin = false;
                MessageBox.Show("打开示波器失败");
                return;
            }
            else
            {
                Osg_bLogin = true;
            }
        }

        /// <summary>
        /// Switches the measured channel on an open connection, with the same + 1 mapping.
        /// </summary>
        public void SetOscilloscopeChannel()
        {
            Oscilloscope_Gwinstek.getInstance().SetChannel(Osg_ChannelSelectIndex + 1);
        }

        public void CloseOscilloscope()
        {
            Oscilloscope_Gwinstek.getInstance().Close();
            Osg_bLogin = false;
        }



        #region 开始测试
        /// <summary>
        /// Waits for the reading to settle, then reads and rounds to two decimals as text, e.g.
        /// 12.3456 becomes "12.35". None waits 500 ms and returns an empty string, as does any
        /// unlisted type.
        /// </summary>
        private string GetPowerValue(PowerDeviceType type)
        {
            switch (type)
            {
                case PowerDeviceType.None:
                    {
                        //需持续一段时间
                        Thread.Sleep(500);
                        return "";
                    }
                case PowerDeviceType.THORLABS:
                    {
                        // THORLABS_PM100D waits the same 7 s as OPHIR_NOVAII before reading.
                        Thread.Sleep(7000);
                        double d = Math.Round(THORLABS_PM100D.getInstance().ReadPower(), 2);
                        return d.ToString();
                    }
                case PowerDeviceType.OPHIR_NOVAII:
                    {
                        Thread.Sleep(7000);//电子束质量需要8~10s的时间
                        return Math.Round(OPHIR_NOVAII.getInstance().ReadPower(), 2).ToString();
                    }
                default: return "";
            }
        }

        /// <summary>
        /// 根据脉宽设置示波器
        /// </summary>
        /// <param name="pw"></param>
        private void SetHorizontalVerticalValueByDiv(int pw)
        {
            // The defaults of 200 and 100 apply to any pw not listed: pw 30 gives vertical 200 and
            // horizontal 100, while pw 20 keeps vertical 100 and horizontal 200.
            int horValue = 200;
            double verValue = 100;
            switch (pw)
            {
                case 0: verValue = 50; horValue = 100; break;
                case 10: verValue = 50; horValue = 100; break;
                case 30: verValue = 200; horValue = 100; break;
                case 50: verValue = 200; horValue = 100; break;
                case 70: verValue = 500; horValue = 100; break;
                case 100: verValue = 500; horValue = 100; break;
            }
            Oscilloscope_Gwinstek.getInstance().SetHorizontalScale(horValue);
            Thread.Sleep(100);
            // The vertical value is divided by 1000 before sending, so 200 goes out as 0.2.
            Oscilloscope_Gwinstek.getInstance().SetVerticalScale(Osg_ChannelSelectIndex + 1, verValue / 1000);
            Oscilloscope_Gwinstek.getInstance().SetTriggerLevel_50();
            // The pauses let the scope apply the scales and the trigger level before GetPluseWidth
            // reads from it.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Does nothing when there are no items; an earlier run thread is aborted and replaced by a
        /// new background thread.
        /// </summary>
        public void StartRuningTest()
        {
            if (this.TestItemList == null || TestItemList.Count == 0)
            {
                return;
            }
            if (th_StartTest != null)
            {
                th_StartTest.Abort();
                th_StartTest = null;
            }
            th_StartTest = new Thread(Thread_StartTest);
            th_StartTest.IsBackground = true;
            th_StartTest.Start();
        }

        /// <summary>
        /// The current run thread, or null when none has started or StopTest ended it.
        /// </summary>
        Thread th_StartTest;

        /// <summary>
        /// 手动停止
        /// </summary>
        public void StopTest()
        {
            // Switches bP19Enable off through the shared view model before aborting the run; any
            // exception, including one from the abort, is swallowed.
            try
            {
                CoolTQViewModel.bP19Enable = false;
                // The flag is set, then FunctionCommand.Execute is called with its name, the same
                // pair SetFryAndPw uses.
                CoolTQViewModel.FunctionCommand.Execute("bP19Enable");
                if (th_StartTest != null)
                {
                    th_StartTest.Abort();
                    th_StartTest = null;
                }
                bStartTest = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes only values that differ from the device's current ones. A frequency change first
        /// switches bP19Enable off and waits 500 ms. bP18Enable is then switched on if asked, and
        /// bP19Enable only when bP18 is also asked; nothing here switches bP18Enable off.
        /// </summary>
        private void SetFryAndPw(bool bP18, bool bP19, UInt16 power, UInt16 fry)
        {

            if (CoolTQViewModel.CurFrequency != fry)
            {
                CoolTQViewModel.bP19Enable = false;
                CoolTQViewModel.FunctionCommand.Execute("bP19Enable");
                Thread.Sleep(500);
                CoolTQViewModel.Frequency = fry;
                CoolTQViewModel.WriteFrequency();
            }

            if (CoolTQViewModel.CurPower != power)
            {
                CoolTQViewModel.Power = power;
                CoolTQViewModel.WritePower();
            }

            // For example, SetFryAndPw(true, false, 0, 50) turns bP18Enable on and leaves
            // bP19Enable as it was, or off if the frequency had just changed.
            if (bP18)
            {
                if (!CoolTQViewModel.bP18Enable)
                {
                    Thread.Sleep(500);
                    CoolTQViewModel.bP18Enable = true;
                    CoolTQViewModel.FunctionCommand.Execute("bP18Enable");
                }

                if (bP19)
                {
                    if (!CoolTQViewModel.bP19Enable)
                    {
                        Thread.Sleep(500);
                        CoolTQViewModel.bP19Enable = true;
                        CoolTQViewModel.FunctionCommand.Execute("bP19Enable");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the scope scales for pw, reads the pulse width as text and multiplies it by
        /// 1,000,000,000, so "1.5E-08" gives "15"; text that does not parse yields "0".
        /// </summary>
        private string GetPluseWidth(int pw)
        {
            SetHorizontalVerticalValueByDiv(pw);

            string pw1 = Oscilloscope_Gwinstek.getInstance().GetPulseWidth();
            double d = 0;
            if (double.TryParse(pw1, out d))
            {
                return (d * 1000000000).ToString();
            }
            return "0";
        }

        /// <summary>
        /// Measures the items in list order and writes each CheckValue as text; an item whose
        /// method or standard matches no branch keeps its previous value. The branches rely on the
        /// MES TestMethod and Standard strings matching these literals exactly.
        /// </summary>
        private void Thread_StartTest()
        {
            try
            {
                bStartTest = true;
                if (TestItemList.Count > 0)
                {
                    for (int i = 0; i < TestItemList.Count; i++)
                    {
                        // Moves the grid selection to the item being measured.
                        DataGridSelectIndex = i;
                        if (TestItemList[i].TestMethod == "功率计")
                        {
                            // Each power standard first puts the laser in a fixed state, e.g.
                            // P_SLP_30%_1K sets power 30 at frequency 50 with both outputs on,
                            // then reads OPHIR_NOVAII.
                            if (TestItemList[i].Standard == "P_P18_0%_1K")
                            {
                                //P18,FRY50,PW 0
                                SetFryAndPw(true, false, 0, 50);
                                TestItemList[i].CheckValue = GetPowerValue(PowerDeviceType.OPHIR_NOVAII);
                            }
                            else if (TestItemList[i].Standard == "P_FLP_0%_1K")
                            {
                                //FLP50,PW 0
                                SetFryAndPw(true, true, 0, 50);
                                TestItemList[i].CheckValue = GetPowerValue(PowerDeviceType.OPHIR_NOVAII);
                            }
                            else if (TestItemList[i].Standard == "P_SLP_10%_1K")
                            {
                                //FRY50,PW 10
                                SetFryAndPw(true, true, 10, 50);
                                TestItemList[i].CheckValue = GetPowerValue(PowerDeviceType.OPHIR_NOVAII);
                            }
                            else if (TestItemList[i].Standard == "P_SLP_30%_1K")
                            {
                                //FRY50,PW 30
                                SetFryAndPw(true, true, 30, 50);
                                TestItemList[i].CheckValue = GetPowerValue(PowerDeviceType.OPHIR_NOVAII);
                            }
                            else if (TestItemList[i].Standard == "P_SLP_50%_1K")
                            {
                                //FRY50,PW 50
                                SetFryAndPw(true, true, 50, 50);
                                TestItemList[i].CheckValue = GetPowerValue(PowerDeviceType.OPHIR_NOVAII);
                            }
                            else if (TestItemList[i].Standard == "P_SLP_100%_1K")
                            {
                                //FRY50,PW 100
                                SetFryAndPw(true, true, 100, 50);
                                TestItemList[i].CheckValue = GetPowerValue(PowerDeviceType.OPHIR_NOVAII);
                            }
                            else if (TestItemList[i].Standard == "Beam Size")
                            {
                                //FRY50,PW 100
                                SetFryAndPw(true, true, 100, 50);

                                // Beam Size gets a fixed 8 s wait instead of going through
                                // GetPowerValue.
                                Thread.Sleep(8000);
                                TestItemList[i].CheckValue = OPHIR_NOVAII.getInstance().ReadBeamSize().ToString();
                            }
                        }
                        else if (TestItemList[i].TestMethod == "示波器")
                        {
                            switch (TestItemList[i].Standard)
                            {
                                case "PW_0%_1K":
                                    {
                                        //FRY 50 Power 0
                                        SetFryAndPw(true, true, 0, 50);

                                        // Only this first pulse-width case runs the scope's auto
                                        // setup and waits 3 s; the later cases use that setup plus
                                        // the scales set in GetPluseWidth.
                                        Oscilloscope_Gwinstek.getInstance().SetAuto();
                                        Thread.Sleep(3000);

                                        TestItemList[i].CheckValue = GetPluseWidth(0);
                                        break;
                                    }
                                case "PW_30%_1K":
                                    {
                                        //Power 30
                                        SetFryAndPw(true, true, 30, 50);
                                        // Relies on PW_0%_1K having run earlier in the list for
                                        // the auto setup.
                                        TestItemList[i].CheckValue = GetPluseWidth(30);
                                        break;
                                    }
                                case "PW_50%_1K":
                                    {
                                        //Power 50
                                        SetFryAndPw(true, true, 50, 50);
                                        TestItemList[i].CheckValue = GetPluseWidth(50);
                                        break;
                                    }
                                case "PW_100%_1K":
                                    {
                                        //Power 100
                                        SetFryAndPw(true, true, 100, 50);
                                        TestItemList[i].CheckValue = GetPluseWidth(100);
                                        break;
                                    }
                                case "PRT":
                                    {
                                        // PRT changes no laser state and measures whatever the
                                        // previous item left; parsed text is scaled by
                                        // 1,000,000,000, and other text is stored as received.
                                        string pr = Oscilloscope_Gwinstek.getInstance().GetPluseRiseTime();
                                        double d = 0;
                                        if (double.TryParse(pr, out d))
                                        {
                                            TestItemList[i].CheckValue = (d * 1000000000).ToString();
                                        }
                                        else
                                        {
                                            TestItemList[i].CheckValue = pr;
                                        }
                                        break;
                                    }
                            }
                        }
                        else if (TestItemList[i].TestMethod == "自算")
                        {
                            // Items with this method copy frequency limits from the shared view
                            // model instead of measuring.
                            if (TestItemList[i].Standard == "F_Min")
                            {
                                TestItemList[i].CheckValue = CoolTQViewModel.DefultMinFrequency.ToString();
                            }
                            else if (TestItemList[i].Standard == "F_Max")
                            {
                                TestItemList[i].CheckValue = CoolTQViewModel.DefultMaxFrequency.ToString();
                            }
                        }
                        else if (TestItemList[i].TestMethod == "万用表")
                        {
                            // Items with this method copy current readings the shared view model
                            // already holds.
                            if (TestItemList[i].Standard == "I_FLC_0%_1K")
                            {
                                TestItemList[i].CheckValue = CoolTQViewModel.LowFryCurrent.ToString();
                            }
                            else if (TestItemList[i].Standard == "I_SLC_100%_1K")
                            {
                                TestItemList[i].CheckValue = CoolTQViewModel.WarnCurrent2.ToString();
                            }
                        }
                    }
                }

                //执行计算
                ExecuteCalc();

                // Reached only when the loop and ExecuteCalc finish without an exception; an
                // exception instead shows its message from the catch.
                MessageBox.Show("测试完成，请检查测试结果", "提示");
                bStartTest = false;
                bStartTestEnable = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        //执行计算
        public void ExecuteCalc()
        {
            // Fills derived items by fixed position in TestItemList, so the MES must return the
            // items in the order these indexes assume; the chosen station's name decides which
            // formulas apply. Every item's Result is then set from its limits.
            if (StationsList[StationsSelectIndex].Name == "中试_调Q_新机测试")
            {
                /*
                 脉冲宽度衰减比(不小于):=ROUND((D7-C7)/0.9,2)    0.9
                本底电流下降值=                                        O13-J13  
                本底功率*频率/FRY最小值/PW衰减比= N14/C7/M14*1000000
                低功率1KHz功率*频率/FRY最小值/PW衰减比=     N15/C7/M15*1000000
                SLP100%1KHz功率*频率/FRY最小值/PW衰减比=	N16/C7/M16*1000000
        */

                if (TestItemList.Count < 16)
                {
                    // With fewer than 16 items, the method returns before any Result is set.
                    return;
                }

                // Item 6 = round((item 5 − item 2) / 0.9, 2); for example, 12.0 and 10.2 give 1.8
                // / 0.9 = 2.
                TestItemList[6].CheckValue = Math.Round((double.Parse(TestItemList[5].CheckValue) - double.Parse(TestItemList[2].CheckValue)) / 0.9, 2).ToString();
                // Item 12 is the plain difference item 10 − item 7.
                TestItemList[12].CheckValue = (double.Parse(TestItemList[10].CheckValue) - double.Parse(TestItemList[7].CheckValue)).ToString();
                // Items 13 to 15 divide one reading by another and by DefultMinFrequency, times
                // 1,000,000, rounded to a whole number: 3.0 / 1.5 / 20000 × 1,000,000 = 100.
                TestItemList[13].CheckValue = Math.Round(double.Parse(TestItemList[3].CheckValue) / double.Parse(TestItemList[8].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
                TestItemList[14].CheckValue = Math.Round(double.Parse(TestItemList[4].CheckValue) / double.Parse(TestItemList[9].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
                TestItemList[15].CheckValue = Math.Round(double.Parse(TestItemList[5].CheckValue) / double.Parse(TestItemList[10].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
            }
            else if (StationsList[StationsSelectIndex].Name == "中试_调Q_IPQC")
            {
                /*
                 脉冲宽度衰减比(不小于):=ROUND((D7-C7)/0.9,2)    0.9
                本底电流下降值=                                        O13-J13  
                本底功率*频率/FRY最小值/PW衰减比= N14/C7/M14*1000000
                低功率1KHz功率*频率/FRY最小值/PW衰减比=     N15/C7/M15*1000000
                SLP100%1KHz功率*频率/FRY最小值/PW衰减比=	N16/C7/M16*1000000
                 */

                TestItemList[6].CheckValue = Math.Round((double.Parse(TestItemList[5].CheckValue) - double.Parse(TestItemList[2].CheckValue)) / 0.9, 2).ToString();
                // The IPQC station repeats the formulas above and also reads items 29 to 33, so
                // its list must hold at least 34 items. For item 30, items 5, 1 and 29 at 12,
                // 11.54 and 20 give 0.46 / 92 × 100 = 0.5.
                TestItemList[12].CheckValue = (double.Parse(TestItemList[10].CheckValue) - double.Parse(TestItemList[7].CheckValue)).ToString();
                TestItemList[13].CheckValue = Math.Round(double.Parse(TestItemList[3].CheckValue) / double.Parse(TestItemList[8].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
                TestItemList[14].CheckValue = Math.Round(double.Parse(TestItemList[4].CheckValue) / double.Parse(TestItemList[9].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
                TestItemList[15].CheckValue = Math.Round(double.Parse(TestItemList[5].CheckValue) / double.Parse(TestItemList[10].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();

                //波动:=ROUND((C15-B15)/(N15*0.92*5)*100,2)
                TestItemList[30].CheckValue = Math.Round((double.Parse(TestItemList[5].CheckValue) - double.Parse(TestItemList[1].CheckValue)) / (double.Parse(TestItemList[29].CheckValue) * 0.92 * 5) * 100, 2).ToString();


                // Fetches this barcode's results from the new-machine station; items 31 to 33 hold
                // the change in items 30, 7 and 10 since then, read from the same positions in
                // that reply.
                var listResult = MesService.GetInstance().GetTestDetail(loginInfo.UserId, _code, "中试_调Q_新机测试");

                // For example, item 30 at 0.5 now and 0.3 before gives 0.2.
                TestItemList[31].CheckValue = (double.Parse(TestItemList[30].CheckValue) - double.Parse(listResult[30].CheckValue)).ToString();
                TestItemList[32].CheckValue = (double.Parse(TestItemList[7].CheckValue) - double.Parse(listResult[7].CheckValue)).ToString();
                TestItemList[33].CheckValue = (double.Parse(TestItemList[10].CheckValue) - double.Parse(listResult[10].CheckValue)).ToString();
            }
            else if (StationsList[StationsSelectIndex].Name == "中试_调Q_FQC")
            {
                /*
                脉冲宽度衰减比(不小于):=ROUND((D7-C7)/0.9,2)    0.9
                本底电流下降值=                                        O13-J13  
                本底功率*频率/FRY最小值/PW衰减比= N14/C7/M14*1000000
                低功率1KHz功率*频率/FRY最小值/PW衰减比=     N15/C7/M15*1000000
                SLP100%1KHz功率*频率/FRY最小值/PW衰减比=	N16/C7/M16*1000000
                 */

                TestItemList[6].CheckValue = Math.Round((double.Parse(TestItemList[5].CheckValue) - double.Parse(TestItemList[2].CheckValue)) / 0.9, 2).ToString();
                // The FQC station uses only the five shared formulas; any other station name skips
                // the derived items and goes straight to the limits.
                TestItemList[12].CheckValue = (double.Parse(TestItemList[10].CheckValue) - double.Parse(TestItemList[7].CheckValue)).ToString();
                TestItemList[13].CheckValue = Math.Round(double.Parse(TestItemList[3].CheckValue) / double.Parse(TestItemList[8].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
                TestItemList[14].CheckValue = Math.Round(double.Parse(TestItemList[4].CheckValue) / double.Parse(TestItemList[9].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
                TestItemList[15].CheckValue = Math.Round(double.Parse(TestItemList[5].CheckValue) / double.Parse(TestItemList[10].CheckValue) / CoolTQViewModel.DefultMinFrequency * 1000000, 0).ToString();
            }

            // Each item starts as failed (0) and is set to 1 when its check passes, so a verdict
            // from an earlier run or from SetResultAllQualified does not outlive a failing value.
            for (int i = 0; i < TestItemList.Count; i++)
            {
                TestItemList[i].Result = 0;
                // TestLow is the lower limit and TestHigh the upper limit: lower only, upper only,
                // both, or neither, in which case the item always passes.
                if (!string.IsNullOrEmpty(TestItemList[i].TestLow) && string.IsNullOrEmpty(TestItemList[i].TestHigh))
                {
                    // With a lower limit of "5" and no upper limit, a CheckValue of "6.2" passes
                    // and "4.9" fails. A CheckValue that does not parse throws FormatException and
                    // stops the loop, leaving later items with their old Result.
                    if (double.Parse(TestItemList[i].CheckValue) >= double.Parse(TestItemList[i].TestLow))
                    {
                        TestItemList[i].Result = 1;
                    }
                }
                else if (string.IsNullOrEmpty(TestItemList[i].TestLow) && !string.IsNullOrEmpty(TestItemList[i].TestHigh))
                {
                    if (double.Parse(TestItemList[i].CheckValue) <= double.Parse(TestItemList[i].TestHigh))
                    {
                        TestItemList[i].Result = 1;
                    }
                }
                else if (!string.IsNullOrEmpty(TestItemList[i].TestLow) && !string.IsNullOrEmpty(TestItemList[i].TestHigh))
                {
                    // Both limits are inclusive: with "5" and "10", the values 5 and 10 both pass.
                    if (double.Parse(TestItemList[i].CheckValue) >= double.Parse(TestItemList[i].TestLow) && double.Parse(TestItemList[i].CheckValue) <= double.Parse(TestItemList[i].TestHigh))
                    {
                        TestItemList[i].Result = 1;
                    }
                }
                else
                {
                    // CheckValue is not parsed in this case, so any text passes.
                    TestItemList[i].Result = 1;
                }
            }
        }
        #endregion


        //清除已选项目
        public void DeleteDefectItem()
        {
            // Removes the picked defect at the selected row; -1 does nothing.
            if (SelectedDefectCodeIndex > -1)
            {
                SelectedDefectCodeList.RemoveAt(SelectedDefectCodeIndex);
            }
        }

        //添加不良项目
        public void AddSelectedDefectItem()
        {
            // Adds the chosen code unless a defect with the same Id is already picked; the code
            // selection is cleared either way.
            if (DefectCodeListIndex > -1)
            {
                if (SelectedDefectCodeList.Where(p => p.Id == DefectCodeList[DefectCodeListIndex].Id).Count() == 0)
                {
                    SelectedDefectCodeList.Add(DefectCodeList[DefectCodeListIndex]);
                }
            }
            DefectCodeListIndex = -1;
        }

        /// <summary>
        /// 查询已完成的检测数据
        /// </summary>
        public void GetTestDetail()
        {
            // Does nothing before login; otherwise the history is cleared first, so a null or
            // empty reply leaves it empty.
            if (loginInfo == null) return;
            ResultItemList.Clear();
            // Looks up results for the last validated barcode at the chosen query station;
            // QueryStationsSelectIndex must point inside QueryStationsList.
            ResultItem[] resultItems = MesService.GetInstance().GetTestDetail(loginInfo.UserId, _code, QueryStationsList[QueryStationsSelectIndex].Name);
            if (resultItems != null && resultItems.Length > 0)
            {
                for (int i = 0; i < resultItems.Length; i++)
                {
                    ResultItemList.Add(resultItems[i]);
                }
            }
        }
    }
}

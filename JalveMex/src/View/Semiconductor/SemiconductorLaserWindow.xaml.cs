/*
 * Main window for the semiconductor laser device. The constructor initializes the shared
 * CoolSemiconductorViewModel, picks a device-specific XAML panel from CoolMainContent.MatchCode,
 * shows the version text and shrinks the window on short screens. Each edit button reads one
 * current value from that view model and opens a modal SemiconductorModifyValueWindow, which
 * checks the input and writes it back through the same view model. Closing queues a
 * close-connection command, waits briefly on a background thread, then shuts the application down
 * on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Modbus;

namespace JalveMex.View.Semiconductor
{
    /// <summary>
    /// SemiconductorLaserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SemiconductorLaserWindow : System.Windows.Window
    {
        public SemiconductorLaserWindow()
        {
            // Must run first, because tb_version and loadDevParas are created by the XAML and are
            // null until it loads.
            InitializeComponent();

            this.Activate();
            //界面信息初始化
            CoolSemiconductorViewModel.InitValue();

            UpdateUIByMatchCode();

            tb_version.Text = JalveMex.ViewModel.CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Version") + CoolMainContent.Version;
            //适应1366*768
            if (SystemParameters.PrimaryScreenHeight < 900)
            {
                // Scales the 1200×800 design size by the screen's ratio to 1440×900; on 1366×768
                // this gives about 1138 wide by 683 high. The branch depends only on height, so a
                // screen 900 or taller keeps the XAML's size whatever its width.
                this.Width = 1200 * SystemParameters.PrimaryScreenWidth / 1440;
                this.Height = 800 * SystemParameters.PrimaryScreenHeight / 900;
            }
        }

        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag is started only while it
            // is pressed.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 根据匹配型号更新UI界面
        /// </summary>
        private void UpdateUIByMatchCode()
        {
            string uiName = string.Empty;

            // Only this one match code has a panel; any other value leaves uiName empty, and
            // loadDevParas keeps whatever the XAML gave it.
            if (CoolMainContent.MatchCode == "半导体250W")
            {
                uiName = "/View/Semiconductor/SD250W.xaml";
            }

            if (!string.IsNullOrEmpty(uiName))
            {
                loadDevParas.Content = Application.LoadComponent(new Uri(@"/DalriRex;component" + uiName, UriKind.Relative));
            }



        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The wait runs on a new thread so the UI is not frozen, and the 500 ms pause leaves
            // the queued close command that long before the application exits.
            new System.Threading.Thread(() =>
            {
                //将关闭设备的操作压入写命令队列
                CoolSemiconductorViewModel.AddCloseConnectedToQueue();
                System.Threading.Thread.Sleep(500);
                // Shutdown must be called on the thread that owns the Application, so it is
                // marshalled back through the window's Dispatcher.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    Application.Current.Shutdown();
                }));

            }).Start();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            base.WindowState = WindowState.Minimized;
        }

        #region 保存功率、频率、脉宽
        private void btnModifyPower_Click(object sender, RoutedEventArgs e)
        {
            // Each edit handler passes the current value as text to a modal dialog owned by this
            // window; the dialog does the checking and writing, and nothing happens here after
            // ShowDialog returns.
            ushort value = CoolSemiconductorViewModel.CurPower;
            SemiconductorModifyValueWindow mvw = new SemiconductorModifyValueWindow(eValueType.Power, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyFrequency_Click(object sender, RoutedEventArgs e)
        {
            ushort value = CoolSemiconductorViewModel.CurFrequency;
            SemiconductorModifyValueWindow mvw = new SemiconductorModifyValueWindow(eValueType.Frequency, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            ushort value = CoolSemiconductorViewModel.CurPulseWidth;
            SemiconductorModifyValueWindow mvw = new SemiconductorModifyValueWindow(eValueType.PluseWidth, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyProductionDate_Click(object sender, RoutedEventArgs e)
        {
            // Production date, SN and IP are already strings and are passed as stored; the dialog
            // parses the date itself.
            string value = CoolSemiconductorViewModel.ProductionDate;
            SemiconductorModifyValueWindow mvw = new SemiconductorModifyValueWindow(eValueType.ProductionDate, value);
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifySN_Click(object sender, RoutedEventArgs e)
        {
            string value = CoolSemiconductorViewModel.SN;
            SemiconductorModifyValueWindow mvw = new SemiconductorModifyValueWindow(eValueType.SN, value);
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyIP_Click(object sender, RoutedEventArgs e)
        {
            string value = CoolSemiconductorViewModel.IPAdrress;
            SemiconductorModifyValueWindow mvw = new SemiconductorModifyValueWindow(eValueType.IP, value);
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        #endregion

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}

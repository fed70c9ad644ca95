/*
 * Main window for the TQ laser models. The constructor initializes the shared CoolTQViewModel,
 * loads one of three model-specific XAML panels chosen by CoolMainContent.MatchCode into
 * loadDevParas, shows the version text and shrinks the window on screens shorter than 900. The
 * edit buttons each read one value from CoolTQViewModel and open a modal ModifyValueWindow owned
 * by this window, covering power, frequency, pulse width, production date, SN, IP, default
 * frequency and default power. Closing queues a close-connection command, waits on a background
 * thread, then shuts the application down on the UI thread.
 */
using Fluent;
using GalaSoft.MvvmLight.Ioc;
using PelviBex.Mes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Modbus;

namespace JalveMex.View.TQ
{
    /// <summary>
    /// TalneRaWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TalneRaWindow : Window
    {
        public TalneRaWindow()
        {
            // Must run before the rest, because tb_version and loadDevParas exist only once the
            // XAML is loaded.
            InitializeComponent();

            this.Activate();
            //界面信息初始化
            CoolTQViewModel.InitValue();

            UpdateUIByMatchCode();

            tb_version.Text = JalveMex.ViewModel.CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Version") + CoolMainContent.Version;

            //适应1366*768
            if (SystemParameters.PrimaryScreenHeight < 900)
            {
                //原来1440*900  现在1366*768
                this.Width = 1200 * SystemParameters.PrimaryScreenWidth / 1440;
                // With a 1366×768 screen this yields about 1138 wide and 683 high; only the height
                // decides whether scaling happens at all.
                this.Height = 800 * SystemParameters.PrimaryScreenHeight / 900;
            }
        }
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag starts only while it is
            // pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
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

            // Exact, case-sensitive string comparison; an unlisted or null match code leaves
            // uiName empty and no panel is loaded.
            if (CoolMainContent.MatchCode == "TQ30X")
            {
                uiName = "/View/TQ/TQ30X.xaml";
            }
            else if (CoolMainContent.MatchCode == "TQ50W")
            {
                uiName = "/View/TQ/TQ50W.xaml";
            }
            else if (CoolMainContent.MatchCode == "TQ30W")
            {
                uiName = "/View/TQ/TQ30W.xaml";
            }

            if (!string.IsNullOrEmpty(uiName))
            {
                // Pack URI into the DalriRex assembly. The path must match the XAML's build
                // location, or LoadComponent throws.
                loadDevParas.Content = Application.LoadComponent(new Uri(@"/DalriRex;component" + uiName, UriKind.Relative));
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The wait runs on a new thread so the UI stays responsive, and the 500 ms pause
            // leaves the queued close command that long before the application exits.
            new System.Threading.Thread(() =>
            {
                //将关闭设备的操作压入写命令队列
                CoolTQViewModel.AddCloseConnectedToQueue();
                System.Threading.Thread.Sleep(500);
                // Shutdown must be called on the thread that owns the Application, so it goes back
                // through the window's Dispatcher.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    Application.Current.Shutdown();
                }));

            }).Start();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            // Only minimizes; the device connection and the application keep running.
            base.WindowState = WindowState.Minimized;
        }


        #region 保存功率、频率、脉宽
        private void btnModifyPower_Click(object sender, RoutedEventArgs e)
        {
            // Numeric values are turned into text for the dialog; production date, SN and IP are
            // passed as stored. Owner is set before ShowDialog, which blocks until the dialog
            // closes.
            ushort value = CoolTQViewModel.CurPower;
            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.Power, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyFrequency_Click(object sender, RoutedEventArgs e)
        {
            ushort value = CoolTQViewModel.CurFrequency;
            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.Frequency, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            ushort value = CoolTQViewModel.CurPulseWidth;
            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.PluseWidth, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyProductionDate_Click(object sender, RoutedEventArgs e)
        {
            string value = CoolTQViewModel.ProductionDate;
            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.ProductionDate, value);
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifySN_Click(object sender, RoutedEventArgs e)
        {
            string value = CoolTQViewModel.SN;
            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.SN, value);
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyIP_Click(object sender, RoutedEventArgs e)
        {
            string value = CoolTQViewModel.IPAdrress;
            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.IP, value);
            mvw.Owner = this;
            mvw.ShowDialog();
        }

        private void btnModifyDefaultFrequency_Click(object sender, RoutedEventArgs e)
        {
            // DefaultFrequency is read as a uint, unlike the ushort values above, so it can hold
            // values above 65535 when passed to the dialog.
            uint value = CoolTQViewModel.DefaultFrequency;

            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.DefaultFrequency, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        private void btnModifyDefaultPower_Click(object sender, RoutedEventArgs e)
        {
            ushort value = CoolTQViewModel.DefaultPower;

            ModifyValueWindow mvw = new ModifyValueWindow(eValueType.DefaultPower, value.ToString());
            mvw.Owner = this;
            mvw.ShowDialog();
        }
        #endregion
    }
}

/*
 * Shows the connect window and, on each MessageToken from the messenger, swaps the laser window.
 * Any open one is closed with its closing hook removed first, a window is created for the matching
 * token, and this window hides while it is open or shows again when no token matches. Closing a
 * laser window by other means is routed to its close button while the device is connected.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Modbus;
using JalveMex.View.MOPA;
using JalveMex.View.Semiconductor;
using JalveMex.View.TQ;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.View
{
    /// <summary>
    /// 连接窗口：连接成功后按匹配码打开对应激光器窗口，连接断开或升级完成后回到此窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        private Window laserWindow;

        public MainWindow()
        {
            InitializeComponent();
            // Messages may be sent from any thread, which is why OnMessageToken passes its work to
            // the Dispatcher.
            Messenger.Default.Register<MessageToken>(this, OnMessageToken);
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            CoolMainContent.ConnectCmd();
        }

        private void OnMessageToken(MessageToken token)
        {
            // WPF windows may only be created and shown on the UI thread, so the work is queued
            // there.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (laserWindow != null)
                {
                    // Unhooking first keeps this programmatic close from being turned into a
                    // close-button click.
                    laserWindow.Closing -= LaserWindow_Closing;
                    laserWindow.Close();
                    laserWindow = null;
                }
                if (token == MessageToken.TalneRa)
                {
                    laserWindow = new TalneRaWindow();
                }
                else if (token == MessageToken.MopaLaser)
                {
                    laserWindow = new MopaLaserWindow();
                }
                else if (token == MessageToken.MopaLaser500M)
                {
                    laserWindow = new MopaLaserWindow500M();
                }
                else if (token == MessageToken.Semiconductor)
                {
                    laserWindow = new SemiconductorLaserWindow();
                }
                // Any token without a window of its own leaves laserWindow null and shows the
                // connect window again.
                if (laserWindow == null)
                {
                    this.Show();
                    return;
                }
                this.Hide();
                laserWindow.Closing += LaserWindow_Closing;
                laserWindow.Show();
            }));
        }

        /// <summary>
        /// 以标题栏关闭、Alt+F4等方式关闭激光器窗口时，与窗口的关闭按钮相同：向激光器发送关闭命令后退出程序。
        /// 关闭按钮发出的关闭命令执行后连接已断开，程序退出时窗口直接关闭。
        /// </summary>
        private void LaserWindow_Closing(object sender, CancelEventArgs e)
        {
            Window window = (Window)sender;
            // Unhooked first, so the close that follows the button click passes straight through
            // instead of coming back here.
            window.Closing -= LaserWindow_Closing;
            if (ModbusFactory.GetInstance().isConnected)
            {
                // Cancels this close and runs BtnClose's Click handlers instead; when not
                // connected, the window simply closes.
                e.Cancel = true;
                ((Button)window.FindName("BtnClose")).RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }
    }
}

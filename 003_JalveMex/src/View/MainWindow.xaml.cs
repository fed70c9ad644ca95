using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Modbus;
using JalveMex.View.MOPA;
using JalveMex.View.Semiconductor;
using JalveMex.View.TQ;
using static JalveMex.Common.APSla;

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
            Messenger.Default.Register<MessageToken>(this, OnMessageToken);
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            CoolMainContent.ConnectCmd();
        }

        private void OnMessageToken(MessageToken token)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (laserWindow != null)
                {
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
                if (laserWindow == null)
                {
                    this.Show();
                    return;
                }
                this.Hide();
                laserWindow.Show();
            }));
        }
    }
}

/*
 * Firmware upgrade view. Choosing a file checks a 16-character MD5 header against the rest of the
 * file and records whether the file is MCU (.hex) or CPLD (.bin). Starting asks the device to
 * enter update mode, polls for up to about 3 s, then builds the service that matches the Modbus
 * transport and passes it ShowMsg and SetProgress as callbacks. Those callbacks marshal to the UI
 * thread. A progress value of 101 means success and 102 means the run ended without success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalveMex.Update;
using System.IO;
using static JalveMex.Common.ViewModelLocator;
using System.Threading;
using JalveMex.Modbus;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Helper;

namespace JalveMex.View
{
    /// <summary>
    /// Interaction logic for Update.xaml
    /// </summary>
    public partial class Update : UserControl
    {
        /// <summary>
        /// Starts as MCU and changes only after a selected file passes its check.
        /// </summary>
        UpdateFileType updateFileType = UpdateFileType.MCU;
        /// <summary>
        /// There is one service per transport, and the previous instance is closed and replaced on
        /// each start.
        /// </summary>
        DeviceService updateDeviceService;
        ComDeviceService comDeviceService;
        public Update()
        {
            InitializeComponent();
        }

        private void btn_SelectFile_Click(object sender, RoutedEventArgs e)
        {
            tb_check.Text = string.Empty;
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
            openFile.Filter = "MCU文件(*.hex)|*.hex|CPLD文件(*.bin)|*.bin";
            openFile.RestoreDirectory = true; openFile.Multiselect = false;
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tb_filePath.Text = openFile.FileName;
                string ext = Path.GetExtension(openFile.FileName);
                // ToLower makes the extension match case-insensitive.
                if (ext.ToLower() == ".hex")
                {
                    // 读取升级文件
                    StreamReader sReader = new StreamReader(tb_filePath.Text);
                    string fileData = sReader.ReadToEnd();
                    sReader.Close();

                    // Hex layout: characters 0–15 hold the MD5 text, character 16 is skipped, and
                    // the body follows. A file shorter than 17 characters makes Substring throw.
                    string md5 = fileData.Substring(0, 16);
                    string body = fileData.Substring(17, fileData.Length - 17);
                    // 获取数据md5信息，用于校验文件数据正确性
                    string check = Helper.MD5Encrypt.Encrypt16(body);
                    // On a mismatch the path is cleared, so start has no file to send; tb_check
                    // stays empty and updateFileType is left unchanged.
                    if (md5 != check)
                    {
                        tb_filePath.Text = string.Empty;
                        System.Windows.MessageBox.Show("文件数据校验错误.", "提示");
                        return;
                    }
                    tb_check.Text = md5;
                    updateFileType = UpdateFileType.MCU;
                }
                else if (ext.ToLower() == ".bin")
                {
                    // 读取升级文件
                    FileStream filestream = new FileStream(tb_filePath.Text, FileMode.Open, FileAccess.Read);
                    BinaryReader bReader = new BinaryReader(filestream);
                    byte[] fileData = bReader.ReadBytes((int)filestream.Length);
                    bReader.Close();

                    // Bin layout: the first 16 bytes hold the digest as text, decoded with the
                    // system default encoding, and the rest is the body. A file shorter than 16
                    // bytes gives a negative array size and throws.
                    byte[] md5 = new byte[16];
                    Array.Copy(fileData, 0, md5, 0, 16);
                    byte[] body = new byte[fileData.Length - 16];
                    Array.Copy(fileData, 16, body, 0, fileData.Length - 16);

                    // 获取数据md5信息，用于校验文件数据正确性
                    string bodyMD5 = MD5Encrypt.GetMD5Hash(body);
                    if (bodyMD5 != System.Text.Encoding.Default.GetString(md5))
                    {
                        tb_filePath.Text = string.Empty;
                        System.Windows.MessageBox.Show("文件数据校验错误.", "提示");
                        return;
                    }
                    tb_check.Text = System.Text.Encoding.Default.GetString(md5);
                    updateFileType = UpdateFileType.CPLD;
                }
            }
        }

        private void btn_StartUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The file can be deleted between selection and start, so its existence is checked
            // again here.
            if (string.IsNullOrEmpty(tb_filePath.Text) || !File.Exists(tb_filePath.Text))
            {
                MessageBox.Show("请选择一个文件", "提示");
                return;
            }
            // The switch request is skipped if the device already reports update mode.
            if (!CoolMainContent.isUpdateMode)
            {
                ShowMsg("下位机正在切换为升级模式...\n");
                btn_StartUpdate.IsEnabled = false;
                // 先设置升级模式
                if (CoolMainContent.DeviceType == 1)
                {
                    CoolTQViewModel.UpdateMode();
                }
                else if (CoolMainContent.DeviceType ==2)
                {
                    CoolMopaViewModel.UpdateMode();
                }
                // 等待下位机切换模式
                int i = 0;
                // The loop polls 30 times at 100 ms, about 3 s, blocking the click handler while
                // it waits.
                for (i = 0; i < 30; i++)
                {
                    if (CoolMainContent.isUpdateMode)
                        break;
                    System.Threading.Thread.Sleep(100);
                }
                // i reaches 30 only when the loop finished without seeing update mode.
                if (i == 30 && CoolMainContent.isUpdateMode == false)
                {
                    btn_StartUpdate.IsEnabled = true;
                    ShowMsg("下位机切换升级模式失败...\n");
                    return;
                }
            }

            // 显示进度条
            this.progressBar.Value = 0;
            this.tb_message.Clear();
            // For RTU, the shared Modbus connection is closed and a 1 s pause follows before
            // ComDeviceService is created. This path calls only Init, while the other path also
            // calls Do.
            if (CoolMainContent.eModbusType == eModbusType.RTU)
            {
                ModbusFactory.GetInstance().CloseModbus();
                System.Threading.Thread.Sleep(1000);
                if (this.comDeviceService != null)
                {
                    this.comDeviceService.Close();
                    this.comDeviceService = null;
                }
                this.comDeviceService = new ComDeviceService(tb_filePath.Text, updateFileType);
                comDeviceService.Init(new ShowMessageCallback(ShowMsg), new SetProgressCallback(SetProgress));
            }
            else
            {
                if (this.updateDeviceService != null)
                {
                    this.updateDeviceService.Close();
                    this.updateDeviceService = null;
                }
                this.updateDeviceService = new DeviceService(tb_filePath.Text, updateFileType);
                updateDeviceService.Init(new ShowMessageCallback(ShowMsg), new SetProgressCallback(SetProgress));
                // 开始发送数据
                updateDeviceService.Do();
            }
        }

        private void ShowMsg(string msg)
        {
            // BeginInvoke queues the update on the UI thread, so the callback can be invoked from
            // any thread. Each line gets a timestamp prefix.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.tb_message.AppendText(DateTime.Now.ToString() + ":" + msg);
                tb_message.ScrollToEnd();
            }), null);
        }

        private void SetProgress(double progress)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // At 101 the button is re-enabled, update mode is cleared, the user is told to
                // power-cycle the device, and a reconnect message is sent. At 102 only the button
                // is re-enabled and the bar is left as it was. Any other value sets the bar
                // directly.
                if (progress == 101.0)
                {
                    btn_StartUpdate.IsEnabled = true;
                    CoolMainContent.isUpdateMode = false;
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "升级成功，设备需要断电后重新启动");
                    Messenger.Default.Send(MessageToken.Conneced);// 重新开始连接
                }
                else if (progress == 102.0)
                {
                    btn_StartUpdate.IsEnabled = true;
                }
                else
                {
                    this.progressBar.Value = progress;
                }
            }), null);
        }
    }
}

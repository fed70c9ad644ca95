/*
 * Main device window that loads a model-specific parameter panel, opens modal editors for single
 * values, and edits wave-shape points from the chart or by pasting into the grid. Nearly every
 * action goes through the shared CoolMopaViewModel, either by calling its methods or by putting
 * commands on its queueCommand queue. Two handlers read encrypted key files and check the serial
 * number, a duration limit and an MD5 code built from duration and start time. They then write the
 * lease data to the view model and read it back. Closing queues a disconnect and shuts the
 * application down half a second later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using JalveMex.Common;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.ViewModel;
using JalveMex.Modbus;
using System.Threading;
using LiveCharts;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;
using log4net;
using JalveMex.Helper;
using PelviBex.Mes;
using JalveMex.Model;

namespace JalveMex.View.MOPA
{
    /// <summary>
    /// MopaLaserWindow500M.xaml 的交互逻辑
    /// </summary>
    public partial class MopaLaserWindow500M : Window
    {
        public MopaLaserWindow500M()
        {
            InitializeComponent();
            // Runs before the panel is loaded and the version text is set, so the view model's
            // starting values are in place when this window's content is built.
            CoolMopaViewModel.InitValue();
            UpdateUIByMatchCode();
            tb_version.Text = CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Version") + CoolMainContent.Version;

            // Only screens shorter than 900 units resize the window, scaling it by the screen
            // size. For example, on 1366x768 the width becomes 1200*1366/1440 ≈ 1138 and the
            // height 800*768/900 ≈ 683.
            if (SystemParameters.PrimaryScreenHeight < 900)
            {
                this.Width = 1200 * SystemParameters.PrimaryScreenWidth / 1440;
                this.Height = 800 * SystemParameters.PrimaryScreenHeight / 900;
            }

            // Routes every paste into dataGrid1 through OnPaste, which writes the pasted numbers
            // straight into the wave-shape points.
            DataObject.AddPastingHandler(dataGrid1, new DataObjectPastingEventHandler(this.OnPaste));
        }

        /// <summary>
        /// Only the one match code below maps to a panel. For any other code the path stays empty,
        /// and loadDevParas keeps whatever content the XAML gave it.
        /// </summary>
        private void UpdateUIByMatchCode()
        {
            string uriOfUserControl = string.Empty;
            if (CoolMainContent.MatchCode == "MOPA500M+")
            {
                uriOfUserControl = "/View/MOPA/MOPA500M.xaml";
            }

            if (!string.IsNullOrEmpty(uriOfUserControl))
            {
                // The relative path is appended to a component pack URI. LoadComponent throws if
                // no resource exists at the resulting path.
                loadDevParas.Content = Application.LoadComponent(new Uri($"/DalriRex;component{uriOfUserControl}",
                                                                  UriKind.Relative));
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check keeps it to real drags
            // started while the button is held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The wait runs on a separate thread so the UI stays responsive while the queued close
            // command has 500 ms to be picked up before the process ends.
            Thread btnThread = new Thread(delegate()
            {
                CoolMopaViewModel.AddCloseConnectedToQueue();
                Thread.Sleep(500);
                this.Dispatcher.Invoke(delegate()
                {
                    // Shutdown is marshalled back to the window's dispatcher thread, because the
                    // worker thread does not own the application objects.
                    Application.Current.Shutdown();
                });
            });
            btnThread.Start();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //设置输出功率
        private void btnModifyPower_Click(object sender, RoutedEventArgs e)
        {
            // Every modify handler opens the same modal editor, passing which value to edit and
            // its current value as text. ShowDialog blocks until the editor closes, and nothing
            // here reads the dialog result or refreshes values afterwards.
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.Power, CoolMopaViewModel.CurPower.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //设置频率
        private void btnModifyFrequency_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.Frequency, CoolMopaViewModel.CurFrequency.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //设置脉宽
        private void btnModifyPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.PluseWidth, CoolMopaViewModel.CurPulseWidth.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //设置首脉冲功率升高量
        private void btnFirstPulseHeight_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.FirstPluseHeight, CoolMopaViewModel.CurFirstPulseHeight.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //设置非线性
        private void btnNoLinear_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.NoLinearfry, CoolMopaViewModel.CurNoLinearFry.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //设置生产日期
        private void btnModifyProductionDate_Click(object sender, RoutedEventArgs e)
        {
            // Production date, SN and IP are already strings in the view model, so they are passed
            // without conversion, unlike the numeric values above.
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.ProductionDate, CoolMopaViewModel.ProductionDate);
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        private void btnModifySN_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.SN, CoolMopaViewModel.SN);
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }
        private void btnModifyIP_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.IP, CoolMopaViewModel.IPAdrress);
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //默认脉宽
        private void btnModifyDefaultPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.DefaultPluseWidth, CoolMopaViewModel.DefaultPulseWidth.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //默认频率
        private void btnModifyDefaultFrequency_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.DefaultFrequency, CoolMopaViewModel.DefaultFrequency.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        //默认功率
        private void btnModifyDefaultPower_Click(object sender, RoutedEventArgs e)
        {
            MopaModifyValueWindow powerWindow = new MopaModifyValueWindow(eValueType.DefaultPower, CoolMopaViewModel.DefaultPower.ToString());
            powerWindow.Owner = this;
            powerWindow.ShowDialog();
        }

        private void writeFlash_Click(object sender, RoutedEventArgs e)
        {
            // Runs the view model's write command directly, whereas btn_writeFlash_Click only
            // queues the same kind of request.
            CoolMopaViewModel.WriteDataToFlashCmd.Execute(null);
        }

        private void btn_writeFlash_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation appears as soon as the command is queued; it does not wait for the
            // queue to process it.
            CoolMopaViewModel.queueCommand.Enqueue(eQueueCommond.WriteDataToFlash);
            MessageBox.Show(this, "已保存flash", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btn_CalcAllWave_Click(object sender, RoutedEventArgs e)
        {
            CoolMopaViewModel.ReCalcAllWaveShape();
        }

        private void CartesianChart_DataClick(object sender, ChartPoint chartPoint)
        {
            // The clicked point's X becomes the row index, rounded by Convert.ToInt32. For
            // example, a point at X=12 selects row 12, and that index is then used to pick the
            // matching point as SelectedItem.
            dataGrid1.SelectedIndex = Convert.ToInt32(chartPoint.X);
            dataGrid1.Focus();
            dataGrid1.SelectedItem = CoolMopaViewModel.SelectWaveShapePoints[dataGrid1.SelectedIndex];
            // Setting a current column as well as the item lets ScrollIntoView bring that exact
            // cell into view.
            dataGrid1.CurrentColumn = dataGrid1.Columns[0];
            dataGrid1.ScrollIntoView(dataGrid1.SelectedItem, dataGrid1.CurrentColumn);
        }

        private void btn_UpdateWave_Click(object sender, RoutedEventArgs e)
        {
            CoolMopaViewModel.UpdateWaveShape();
        }

        private void btn_CustomSelectKeyFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "Skey文件(*.Skey)|*.Skey";      //设置文件类型
            fileDialog.RestoreDirectory = true;                 //保存对话框是否记忆上次打开的目录
            fileDialog.Multiselect = false;                      // 不允许同时选择多个文件

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Decryption, XML decoding, the duration parsing below and the writes all sit
                    // inside this try, so any failure ends up as a message box showing the
                    // exception text.
                    LeaseInfo leaseInfo = XMLHelper.DecodeXML<LeaseInfo>(FileEncrypt.Decrypt(fileDialog.FileName, FileEncryptType.SKey));
                    if (leaseInfo.SN == CoolMopaViewModel.SN)
                    {
                        // FirstLeaseDuration is read as days:hours:minutes:seconds and turned into
                        // seconds. For example, "3:2:10:5" gives 3*86400 + 2*3600 + 10*60 + 5 =
                        // 267005. Fewer than four fields, or a non-numeric field, throws and is
                        // reported by the catch below.
                        string[] arrstr = CoolMopaViewModel.FirstLeaseDuration.Split(':');
                        int max = int.Parse(arrstr[0]) * 24 * 3600 + int.Parse(arrstr[1]) * 3600 + int.Parse(arrstr[2]) * 60 + int.Parse(arrstr[3]);
                        if (leaseInfo.SecondDuration > max)
                        {
                            MessageBox.Show("您设置的加密时长超出厂商限制！", "提示");
                            return;
                        }

                        // The checked block is 8 bytes: the four bytes intToBytes returns for the
                        // duration, in its order, then the two ushorts from DateToUshort for the
                        // start time, each high byte first.
                        byte[] bTime = new byte[8];
                        bTime[0] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[0];
                        bTime[1] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[1];
                        bTime[2] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[2];
                        bTime[3] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[3];

                        ushort[] intTime = CommonFunction.DateToUshort(leaseInfo.SecondStartTime);
                        bTime[4] = (byte)((intTime[0] >> 8) & 0xFF);
                        bTime[5] = (byte)((intTime[0]) & 0xFF);
                        bTime[6] = (byte)((intTime[1] >> 8) & 0xFF);
                        bTime[7] = (byte)((intTime[1]) & 0xFF);

                        // The code from the file must equal the 32-character MD5 of that block
                        // exactly, as a case-sensitive string comparison; otherwise nothing is
                        // written.
                        if (leaseInfo.SecondCode == MD5Encrypt.GetMD5Hash_32(bTime))
                        {
                            CoolMopaViewModel.WriteSecondEncrypt(leaseInfo.SecondDuration, leaseInfo.SecondStartTime, leaseInfo.SecondCode);
                        }
                        else
                        {
                            MessageBox.Show("校验错误，写入失败！", "提示");
                            return;
                        }

                    }
                    else
                    {
                        MessageBox.Show("与设备SN码不匹配！", "提示");
                        return;
                    }

                    // Blocks the UI thread for 500 ms before reading the lease flag and both
                    // encryption segments back, so the view model shows the values after the
                    // write.
                    Thread.Sleep(500);
                    CoolMopaViewModel.ReadLeaseFlage();
                    CoolMopaViewModel.ReadFirstEncrypt();
                    CoolMopaViewModel.ReadSecondEncrypt();

                    MessageBox.Show("写入成功！", "提示");

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "提示");
                    return;
                }
                
            }
        }

        /// <summary>
        /// Handles full key files. These can set the lease flag and carry a first segment, a second
        /// segment or both, each verified with the same 8-byte MD5 scheme used for .Skey files.
        /// </summary>
        private void btn_SelectKeyFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "key文件(*.key)|*.key";      //设置文件类型
            fileDialog.RestoreDirectory = true;                 //保存对话框是否记忆上次打开的目录
            fileDialog.Multiselect = false;                      // 不允许同时选择多个文件

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    LeaseInfo leaseInfo = XMLHelper.DecodeXML<LeaseInfo>(FileEncrypt.Decrypt(fileDialog.FileName, FileEncryptType.Key));
                    
                    if (leaseInfo.SN == CoolMopaViewModel.SN)
                    {
                        // The flag is written before the duration and checksum checks below, so a
                        // return from any of those checks comes after this write.
                        CoolMopaViewModel.WriteLeaseFlage(leaseInfo.bEnable);
                        // The second duration is capped by the stored first duration only when
                        // lease mode is on and the file carries a second segment without a first
                        // one. When the file brings its own first segment, no cap applies.
                        if (CoolMopaViewModel.bLease && !leaseInfo.bFirst && leaseInfo.bSecond)
                        {
                            string[] arrstr = CoolMopaViewModel.FirstLeaseDuration.Split(':');
                            int max = int.Parse(arrstr[0]) * 24 * 3600 + int.Parse(arrstr[1]) * 3600 + int.Parse(arrstr[2]) * 60 + int.Parse(arrstr[3]);
                            if (leaseInfo.SecondDuration > max)
                            {
                                MessageBox.Show("您设置的加密时长超出厂商限制！", "提示");
                                return;
                            }
                        }
                        if (leaseInfo.bFirst)
                        {
                            byte[] bTime = new byte[8];
                            bTime[0] = CommonFunction.intToBytes(leaseInfo.FirstDuration)[0];
                            bTime[1] = CommonFunction.intToBytes(leaseInfo.FirstDuration)[1];
                            bTime[2] = CommonFunction.intToBytes(leaseInfo.FirstDuration)[2];
                            bTime[3] = CommonFunction.intToBytes(leaseInfo.FirstDuration)[3];

                            ushort[] intTime = CommonFunction.DateToUshort(leaseInfo.FirstStartTime);
                            bTime[4] = (byte)((intTime[0] >> 8) & 0xFF);
                            bTime[5] = (byte)((intTime[0]) & 0xFF);
                            bTime[6] = (byte)((intTime[1] >> 8) & 0xFF);
                            bTime[7] = (byte)((intTime[1]) & 0xFF);

                            if (leaseInfo.FirstCode == MD5Encrypt.GetMD5Hash_32(bTime))
                            {
                                CoolMopaViewModel.WriteFirstEncrypt(leaseInfo.FirstDuration, leaseInfo.FirstStartTime, leaseInfo.FirstCode);
                            }
                            else
                            {
                                MessageBox.Show("校验错误，写入失败！", "提示");
                                return;
                            }
                        }

                        // Each segment is checked and written on its own. If the first passes and
                        // the second fails its checksum, the first has already been written when
                        // the error appears.
                        if (leaseInfo.bSecond)
                        {
                            byte[] bTime = new byte[8];
                            bTime[0] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[0];
                            bTime[1] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[1];
                            bTime[2] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[2];
                            bTime[3] = CommonFunction.intToBytes(leaseInfo.SecondDuration)[3];

                            ushort[] intTime = CommonFunction.DateToUshort(leaseInfo.SecondStartTime);
                            bTime[4] = (byte)((intTime[0] >> 8) & 0xFF);
                            bTime[5] = (byte)((intTime[0]) & 0xFF);
                            bTime[6] = (byte)((intTime[1] >> 8) & 0xFF);
                            bTime[7] = (byte)((intTime[1]) & 0xFF);

                            if (leaseInfo.SecondCode == MD5Encrypt.GetMD5Hash_32(bTime))
                            {
                                CoolMopaViewModel.WriteSecondEncrypt(leaseInfo.SecondDuration, leaseInfo.SecondStartTime, leaseInfo.SecondCode);
                            }
                            else
                            {
                                MessageBox.Show("校验错误，写入失败！", "提示");
                                return;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("与设备SN码不匹配！", "提示");
                        return;
                    }

                    // Same read-back as in the .Skey handler, reached only when every written
                    // segment passed its checks.
                    Thread.Sleep(500);
                    CoolMopaViewModel.ReadLeaseFlage();
                    CoolMopaViewModel.ReadFirstEncrypt();
                    CoolMopaViewModel.ReadSecondEncrypt();

                    MessageBox.Show("写入成功！", "提示");
                    
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "提示");
                    return;
                }                                               
            }
        }

        /// <summary>
        /// Kept as a field so the delayed callback in OnPaste can read the first pasted token. A
        /// second paste within 50 ms replaces it before that callback runs.
        /// </summary>
        string[] arr;
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Clipboard data that cannot be given as Unicode text is left alone, and the handler
            // returns without changing any point.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                return;
            }
            else
            {
                string str = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                // Rows and tabs both become separators, so a pasted block is read row by row into
                // one flat list. For example, "1\t2\r\n3" becomes ["1","2","3"]. A bare "\n" is
                // not split, so "1\n2" stays one token that fails to parse.
                arr = str.Replace("\r\n", "#").Replace("\t", "#").Split('#');
                // Writing starts at the selected row and stops at index 49 or when the tokens run
                // out. For example, with row 47 selected and five tokens, rows 47-49 get the first
                // three and the last two are dropped.
                for (int i = dataGrid1.SelectedIndex,j = 0; i < 50 && j < arr.Length; i++, j++)
                {
                    // An empty or non-numeric cell leaves its point as it was.
                    ushort y;
                    if (ushort.TryParse(arr[j], out y)) CoolMopaViewModel.SelectWaveShapePoints[i].Y = y;
                }

                // After 50 ms, and after this handler has returned, the first pasted value is
                // written again to the then-selected row on the UI thread. UpdateWaveShape then
                // runs so the chart reflects all pasted points.
                Thread thread = new Thread(() =>
                {
                    Thread.Sleep(50);
                    Dispatcher.Invoke(() =>
                    {
                        ushort first;
                        // SelectedIndex is read when the callback runs, not at paste time, so a
                        // selection change within those 50 ms moves where the first value lands.
                        if (ushort.TryParse(arr[0], out first)) CoolMopaViewModel.SelectWaveShapePoints[dataGrid1.SelectedIndex].Y = first;
                        CoolMopaViewModel.UpdateWaveShape();
                    });
                });
                thread.Start();

            }
        }
    }       
}

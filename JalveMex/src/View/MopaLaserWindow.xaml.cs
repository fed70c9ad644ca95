/*
 * Drives the main window of a MOPA laser tool and hands every device action to the shared
 * CoolMopaViewModel. At construction it picks a model-specific parameter view from the device
 * match code, fills in the version text, shrinks the window on short screens and hooks pasting
 * into the wave-shape grid. Button handlers open modal value editors, queue flash writes and wave
 * recalculations, and load key files whose lease terms are checked against the device SN and a
 * hash before they are written. A chart click and a paste both work on the same
 * SelectWaveShapePoints list that the grid shows.
 */
using LiveCharts;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using JalveMex.Common;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Modbus;
using System.Windows.Markup;
using DeviceManagerment;

namespace JalveMex.View
{
    /// <summary>
    /// MopaLaserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MopaLaserWindow : Window
    {
        /// <summary>
        /// Cells from the latest paste; OnPaste fills it and its delayed UI-thread step reads it
        /// again.
        /// </summary>
        string[] arr;
        public MopaLaserWindow()
        {
            // InitializeComponent must run first, because the next steps touch named elements such
            // as sp_Mopa200W, loadDevParas, tb_version and dataGrid1.
            InitializeComponent();
            // Runs before InitValue, so any currentOffset set for the matched model is already in
            // place when InitValue runs.
            UpdateUIByMatchCode();
            CoolMopaViewModel.InitValue();
            tb_version.Text = ViewModel.CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Version") +  CoolMainContent.Version;
            // The window is scaled only on screens shorter than 900 pixels. On a 1366x768 screen
            // it becomes 1200*1366/1440 ≈ 1138 wide and 800*768/900 ≈ 683 high.
            if (SystemParameters.PrimaryScreenHeight<900)
            {
                this.Width = 1200 * SystemParameters.PrimaryScreenWidth / 1440;
                this.Height = 800 * SystemParameters.PrimaryScreenHeight / 900;
            }
            // Pastes into the grid go through OnPaste, which writes the Y values of the wave-shape
            // points.
            DataObject.AddPastingHandler(dataGrid1, new DataObjectPastingEventHandler(OnPaste));
        }
        private void UpdateUIByMatchCode()
        {
            // Both panels start collapsed, so a match code that no branch recognizes leaves them
            // hidden and loadDevParas unchanged.
            this.sp_Mopa200W.Visibility = Visibility.Collapsed;
            this.sp_Mopa70M.Visibility = Visibility.Collapsed;
            string strFile = string.Empty;
            if (CoolMainContent.MatchCode == "MOPA200M+")
            {
                strFile = "/View/MOPA/MOPA200W.xaml";
                this.sp_Mopa200W.Visibility = Visibility.Visible;
                // Only the MOPA200M+ branch sets currentOffset; MOPA250M+ shows the same panel but
                // leaves the offset alone.
                CoolMopaViewModel.currentOffset = 0.5;
            }
            else if (CoolMainContent.MatchCode == "MOPA20M+" || CoolMainContent.MatchCode == "MOPA30M+")
            {
                strFile = "/View/MOPA/MOPA20M.xaml";
                this.sp_Mopa70M.Visibility = Visibility.Visible;
            }
            else if (CoolMainContent.MatchCode == "MOPA70M+" || CoolMainContent.MatchCode == "MOPA50M+" || CoolMainContent.MatchCode== "MOPA100MINI")
            {
                strFile = "/View/MOPA/MOPA70M.xaml";
                this.sp_Mopa70M.Visibility = Visibility.Visible;
            }
            else if (CoolMainContent.MatchCode == "MOPA250M+")
            {
                strFile = "/View/MOPA/MOPA250M.xaml";
                this.sp_Mopa200W.Visibility = Visibility.Visible;
            }
            if (!string.IsNullOrEmpty(strFile))
            {
                // The relative path is joined to the component prefix to build a pack URI, and the
                // loaded XAML becomes the content of loadDevParas.
                this.loadDevParas.Content = Application.LoadComponent(new Uri("/DalriRex;component" + strFile, UriKind.Relative));
            }
        }
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Holding the left button while the mouse moves drags the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close request is queued on a worker thread, which waits 500 ms before shutting
            // down. The UI stays responsive during the wait, and the queued close has that long to
            // be handled before the application exits.
            ThreadStart threadStart = new ThreadStart(() =>
            {
                CoolMopaViewModel.AddCloseConnectedToQueue();
                System.Threading.Thread.Sleep(500);
                // Shutdown must run on the UI thread, so the worker hands it back through the
                // window's Dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.Shutdown();
                }));
            });
            new Thread(threadStart).Start();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnModifyPower_Click(object sender, RoutedEventArgs e)
        {
            // Each modify button opens the same editor with a value type and the current value as
            // text. ShowDialog blocks this window until the editor closes, and Owner ties the
            // editor to it.
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.Power, CoolMopaViewModel.CurPower.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }

        private void btnModifyFrequency_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.Frequency, CoolMopaViewModel.CurFrequency.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }

        private void btnModifyPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.PluseWidth, CoolMopaViewModel.CurPulseWidth.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }
        private void btnFirstPulseHeight_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.FirstPluseHeight, CoolMopaViewModel.CurFirstPulseHeight.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }
        private void btnNoLinear_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.NoLinearfry, CoolMopaViewModel.CurNoLinearFry.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }
        private void btnModifyProductionDate_Click(object sender, RoutedEventArgs e)
        {
            // ProductionDate, SN and IPAdrress are passed as they are, with no ToString, unlike
            // the numeric values.
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.ProductionDate, CoolMopaViewModel.ProductionDate)
            {
                Owner = this
            };
            win.ShowDialog();
        }
        private void btnModifySN_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.SN, CoolMopaViewModel.SN)
            {
                Owner = this
            };
            win.ShowDialog();
        }
        private void btnModifyIP_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.IP, CoolMopaViewModel.IPAdrress)
            {
                Owner = this
            };
            win.ShowDialog();
        }
        private void btnModifyDefaultPulseWidth_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.DefaultPluseWidth, CoolMopaViewModel.DefaultPulseWidth.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }

        private void btnModifyDefaultFrequency_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.DefaultFrequency, CoolMopaViewModel.DefaultFrequency.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }

        private void btnModifyDefaultPower_Click(object sender, RoutedEventArgs e)
        {
            MOPA.MopaModifyValueWindow win = new MOPA.MopaModifyValueWindow(eValueType.DefaultPower, CoolMopaViewModel.DefaultPower.ToString())
            {
                Owner = this
            };
            win.ShowDialog();
        }

        private void writeFlash_Click(object sender, RoutedEventArgs e)
        {
            // Runs the write through the view model's command, where btn_writeFlash_Click below
            // queues it instead.
            CoolMopaViewModel.WriteDataToFlashCmd.Execute(null);
        }

        private void btn_writeFlash_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation appears as soon as the command is queued, not after the device
            // confirms the write.
            CoolMopaViewModel.queueCommand.Enqueue(eQueueCommond.WriteDataToFlash);
            MessageBox.Show(this, "已保存flash", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btn_CalcAllWave_Click(object sender, RoutedEventArgs e)
        {
            // Recalculates every wave shape. btn_UpdateWave_Click only refreshes the current one
            // from SelectWaveShapePoints.
            CoolMopaViewModel.ReCalcAllWaveShape();
        }

        private void CartesianChart_DataClick(object sender, ChartPoint chartPoint)
        {
            // The clicked point's X is used as a grid row index; a point at X = 12 selects row 12
            // and the matching entry of SelectWaveShapePoints.
            this.dataGrid1.SelectedIndex = Convert.ToInt32(chartPoint.X);
            dataGrid1.Focus();
            dataGrid1.SelectedItem = CoolMopaViewModel.SelectWaveShapePoints[dataGrid1.SelectedIndex];
            // Setting the first column as current gives ScrollIntoView a cell to bring into view
            // along with the row.
            dataGrid1.CurrentColumn = dataGrid1.Columns[0];
            dataGrid1.ScrollIntoView(dataGrid1.SelectedItem, dataGrid1.CurrentColumn);
        }

        private void btn_UpdateWave_Click(object sender, RoutedEventArgs e)
        {
            CoolMopaViewModel.UpdateWaveShape();
        }

        private void btn_CustomSelectKeyFile_Click(object sender, RoutedEventArgs e)
        {
            // Only .Skey files are offered here, and this path writes only the second lease stage.
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Skey文件(*.Skey)|*.Skey",
                RestoreDirectory = true,
                Multiselect = false
            };
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string path = fileDialog.FileName;
                    // The file is decrypted with mode 2, where btn_SelectKeyFile_Click uses mode
                    // 1, and the result is parsed as XML into LeaseInfo. A failure at any step
                    // ends up in the catch below.
                    string xmlStr = Helper.FileEncrypt.Decrypt(path, 2);
                    Model.LeaseInfo LeaseInfo = Helper.XMLHelper.DecodeXML<Model.LeaseInfo>(xmlStr);
                    // A key is accepted only for the device whose SN it names.
                    if (LeaseInfo.SN == CoolMopaViewModel.SN)
                    {
                        string[] strTime = CoolMopaViewModel.FirstLeaseDuration.Split(':');
                        // FirstLeaseDuration must hold four colon-separated integers, weighted as
                        // days, hours, minutes and seconds. For example, "1:2:3:4" gives 86400 +
                        // 7200 + 180 + 4 = 93784 seconds, and a SecondDuration above that is
                        // refused.
                        int temp = int.Parse(strTime[0]) * 24 * 3600 + int.Parse(strTime[1]) * 3600 + int.Parse(strTime[2]) * 60 + int.Parse(strTime[3]);
                        if (LeaseInfo.SecondDuration > temp)
                        {
                            MessageBox.Show("您设置的加密时长超出厂商限制！", "提示");
                            return;
                        }
                        else
                        {
                            // The check buffer holds 8 bytes: the four bytes that intToBytes gives
                            // for the duration, then the first two ushorts from DateToUshort, each
                            // written high byte first.
                            byte[] tempArr = new byte[2 + 2 + 4];
                            tempArr[0] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[0];
                            tempArr[1] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[1];
                            tempArr[2] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[2];
                            tempArr[3] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[3];
                            ushort[] arrTime = CommonFunction.DateToUshort(LeaseInfo.SecondStartTime);
                            tempArr[4] = (byte)((arrTime[0] >> 8) & 0xff);
                            tempArr[5] = (byte)(arrTime[0] & 0xff);
                            tempArr[6] = (byte)((arrTime[1] >> 8) & 0xff);
                            tempArr[7] = (byte)(arrTime[1] & 0xff);
                            // The stage is written only when the key's code equals GetMD5Hash_32
                            // of those 8 bytes.
                            if (LeaseInfo.SecondCode == Helper.MD5Encrypt.GetMD5Hash_32(tempArr))
                            {
                                CoolMopaViewModel.WriteSecondEncrypt(LeaseInfo.SecondDuration, LeaseInfo.SecondStartTime, LeaseInfo.SecondCode);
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
                    // After the 500 ms pause, the lease flag and both stages are read back from
                    // the device before success is reported. This pause runs on the UI thread.
                    System.Threading.Thread.Sleep(500);
                    CoolMopaViewModel.ReadLeaseFlage();
                    CoolMopaViewModel.ReadFirstEncrypt();
                    CoolMopaViewModel.ReadSecondEncrypt();
                    MessageBox.Show("写入成功！", "提示");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "提示");
                }
            }
        }

        private void btn_SelectKeyFile_Click(object sender, RoutedEventArgs e)
        {
            // Only .key files are offered here. This path can write the lease flag and either or
            // both stages.
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "key文件(*.key)|*.key",
                RestoreDirectory = true,
                Multiselect = false
            };
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string path = fileDialog.FileName;
                    string xmlStr = Helper.FileEncrypt.Decrypt(path, 1);
                    Model.LeaseInfo LeaseInfo = Helper.XMLHelper.DecodeXML<Model.LeaseInfo>(xmlStr);
                    if (LeaseInfo.SN == CoolMopaViewModel.SN)
                    {
                        // The lease flag is written as soon as the SN matches, before any duration
                        // or hash check, so a later refusal still leaves the flag written.
                        CoolMopaViewModel.WriteLeaseFlage(LeaseInfo.bEnable);
                        // The duration limit applies only when bLease is set and the key carries a
                        // second stage but no first.
                        if (CoolMopaViewModel.bLease && !LeaseInfo.bFirst && LeaseInfo.bSecond)
                        {
                            string[] strTime = CoolMopaViewModel.FirstLeaseDuration.Split(':');
                            int temp = int.Parse(strTime[0]) * 24 * 3600 + int.Parse(strTime[1]) * 3600 + int.Parse(strTime[2]) * 60 + int.Parse(strTime[3]);
                            if (LeaseInfo.SecondDuration > temp)
                            {
                                MessageBox.Show("您设置的加密时长超出厂商限制！", "提示");
                                return;
                            }
                        }
                        // The first stage is checked and written before the second. A failed first
                        // check returns before the second stage is looked at.
                        if (LeaseInfo.bFirst)
                        {
                            byte[] tempArr = new byte[2 + 2 + 4];
                            tempArr[0] = CommonFunction.intToBytes(LeaseInfo.FirstDuration)[0];
                            tempArr[1] = CommonFunction.intToBytes(LeaseInfo.FirstDuration)[1];
                            tempArr[2] = CommonFunction.intToBytes(LeaseInfo.FirstDuration)[2];
                            tempArr[3] = CommonFunction.intToBytes(LeaseInfo.FirstDuration)[3];
                            ushort[] arrTime = CommonFunction.DateToUshort(LeaseInfo.FirstStartTime);
                            tempArr[4] = (byte)((arrTime[0] >> 8) & 0xff);
                            tempArr[5] = (byte)(arrTime[0] & 0xff);
                            tempArr[6] = (byte)((arrTime[1] >> 8) & 0xff);
                            tempArr[7] = (byte)(arrTime[1] & 0xff);
                            if (LeaseInfo.FirstCode == Helper.MD5Encrypt.GetMD5Hash_32(tempArr))
                            {
                                CoolMopaViewModel.WriteFirstEncrypt(LeaseInfo.FirstDuration, LeaseInfo.FirstStartTime, LeaseInfo.FirstCode);
                            }
                            else
                            {
                                MessageBox.Show("校验错误，写入失败！", "提示");
                                return;
                            }
                        }
                        // Built and checked the same way as the first stage, but from the
                        // second-stage fields.
                        if (LeaseInfo.bSecond)
                        {
                            byte[] tempArr = new byte[2 + 2 + 4];
                            tempArr[0] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[0];
                            tempArr[1] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[1];
                            tempArr[2] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[2];
                            tempArr[3] = CommonFunction.intToBytes(LeaseInfo.SecondDuration)[3];
                            ushort[] arrTime = CommonFunction.DateToUshort(LeaseInfo.SecondStartTime);
                            tempArr[4] = (byte)((arrTime[0] >> 8) & 0xff);
                            tempArr[5] = (byte)(arrTime[0] & 0xff);
                            tempArr[6] = (byte)((arrTime[1] >> 8) & 0xff);
                            tempArr[7] = (byte)(arrTime[1] & 0xff);
                            if (LeaseInfo.SecondCode == Helper.MD5Encrypt.GetMD5Hash_32(tempArr))
                            {
                                CoolMopaViewModel.WriteSecondEncrypt(LeaseInfo.SecondDuration, LeaseInfo.SecondStartTime, LeaseInfo.SecondCode);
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
                    // Both key paths finish with the same read-back and success message.
                    System.Threading.Thread.Sleep(500);
                    CoolMopaViewModel.ReadLeaseFlage();
                    CoolMopaViewModel.ReadFirstEncrypt();
                    CoolMopaViewModel.ReadSecondEncrypt();
                    MessageBox.Show("写入成功！", "提示");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "提示");
                }
            }
        }
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only Unicode text pastes are handled here; any other format returns without changes.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                return;

            var clipboard = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

            // Row and tab breaks both become '#', so the clipboard turns into one flat list of
            // cells. For example, "10\t20\r\n30" gives ["10", "20", "30"].
            arr = clipboard.Replace("\r\n", "#").Replace("\t", "#").Split('#');
            // Cells go one per row, starting at the selected row and stopping at row 49 or when
            // the cells run out. The three cells above, pasted at row 5, fill rows 5, 6 and 7.
            for(int i= this.dataGrid1.SelectedIndex,j=0;i<50&&j<arr.Length;i++,j++)
            {
                // An empty or non-numeric cell leaves its point as it was.
                ushort y;
                if (ushort.TryParse(arr[j], out y)) CoolMopaViewModel.SelectWaveShapePoints[i].Y = y;
            }
            // The paste is not cancelled, so the grid still processes it. After 50 ms the first
            // cell is written into the selected row again on the UI thread, and the wave shape is
            // refreshed from the points.
            ThreadStart threadStart = new ThreadStart(() =>
            {
                System.Threading.Thread.Sleep(50);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ushort first;
                    if (ushort.TryParse(arr[0], out first)) CoolMopaViewModel.SelectWaveShapePoints[dataGrid1.SelectedIndex].Y = first;
                    CoolMopaViewModel.UpdateWaveShape();
                }));
            });
            new Thread(threadStart).Start();
        }
    }
}

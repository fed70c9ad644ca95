/*
 * Edits one laser setting in a small dialog and writes it to the device through the shared
 * CoolMopaViewModel. The constructor uses the chosen eValueType to set a caption showing the
 * allowed range. It then shows either the text box or, for the production date, the date picker,
 * and fills it with the current value. On OK, the branch for the same type validates the input,
 * stores it in the matching view model property and calls the matching Write method before
 * closing. Invalid input shows a prompt and keeps the dialog open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalveMex.Common;
using JalveMex.Modbus;

namespace JalveMex.View.MOPA
{
    /// <summary>
    /// Interaction logic for MopaModifyValueWindow.xaml
    /// </summary>
    public partial class MopaModifyValueWindow : Window
    {
        /// <summary>
        /// Set in the constructor and read again in btnOk_Click, so both methods branch on the same
        /// set of values to stay consistent.
        /// </summary>
        private eValueType type;
        /// <summary>
        /// Parameterless form: type keeps its default value and no caption or current value is
        /// filled in.
        /// </summary>
        public MopaModifyValueWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// value is the current setting as text; it prefills the text box, or for ProductionDate is
        /// parsed into the date picker.
        /// </summary>
        public MopaModifyValueWindow(eValueType type, string value)
        {
            InitializeComponent();
            this.type = type;
            if (type == eValueType.Power)
            {
                // The caption shows the accepted range, which should match the check made for the
                // same type in btnOk_Click.
                this.title.Text = "功率(0-100)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                // Focus then SelectAll so that typing replaces the whole current value rather than
                // appending to it; every text-box branch below does the same.
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.Frequency)
            {
                this.title.Text = string.Format("频率(1-4000)");
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.PluseWidth)
            {
                this.title.Text = "脉宽(1-500)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.FirstPluseHeight)
            {
                this.title.Text = "首脉冲高度(0-100)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.ProductionDate)
            {
                this.title.Text = "生产日期";
                // The date picker replaces the text box for this type only, and btnOk_Click reads
                // date.Text instead of value.Text for it.
                this.value.Visibility = System.Windows.Visibility.Collapsed;
                this.date.Visibility = System.Windows.Visibility.Visible;
                DateTime curDate;
                // An empty or unparseable value leaves the picker with no selected date instead of
                // throwing; for example "abc" fails TryParse and the picker stays blank.
                if(!string.IsNullOrEmpty(value))
                    if (DateTime.TryParse(value, out curDate))
                    {
                        this.date.SelectedDate = curDate;
                    }
            }
            else if (type == eValueType.SN)
            {
                // SN and IP captions carry no range; their limits are the 16-character length
                // check and IsRightIP in btnOk_Click.
                this.title.Text = "SN";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.IP)
            {
                this.title.Text = "IP";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.DefaultFrequency)
            {
                this.title.Text = "默认频率(1-4000)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.DefaultPluseWidth)
            {
                this.title.Text = "默认脉宽(1-500)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.DefaultPower)
            {
                this.title.Text = "默认功率(0-100)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.NoLinearfry)
            {
                // This range goes to 10000, wider than the other frequency fields, and btnOk_Click
                // allows up to five characters for it.
                this.title.Text = "非线性频率(1-10000)";
                this.value.Visibility = System.Windows.Visibility.Visible;
                this.date.Visibility = System.Windows.Visibility.Collapsed;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
        }

        /// <summary>
        /// Closes without writing, so the view model keeps its previous value.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each branch validates, sets one property on ViewModelLocator.CoolMopaViewModel and then
        /// calls its Write method, so the property holds the new value before the write. A failed
        /// check returns early and leaves the dialog open for correction.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (type == eValueType.Power)
            {
                //第一步判断输入值是否合法
                ushort temp;
                // TryParse fails on empty text, negative numbers, non-digits and anything above
                // 65535, so all of those share the out-of-range prompt; "150" parses but exceeds
                // 100 and is rejected too.
                if (!ushort.TryParse(this.value.Text, out temp) || temp < 0 || temp > 100)
                {
                    MessageBox.Show("功率超出范围", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.Power = temp;
                ViewModelLocator.CoolMopaViewModel.WritePower();
            }
            else if (type == eValueType.Frequency)
            {
                ushort temp;
                // Example: "4001" parses to 4001, fails the upper bound and shows the prompt,
                // while "70000" fails TryParse itself because it exceeds the ushort range.
                if (!ushort.TryParse(value.Text, out temp) || temp < 1 || temp > 4000)
                {
                    MessageBox.Show("频率超出范围", "提示");
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.Frequency = temp;
                ViewModelLocator.CoolMopaViewModel.WriteFrequency();
            }
            else if (type == eValueType.PluseWidth)
            {
                ushort temp;
                if (!ushort.TryParse(value.Text, out temp) || temp < 1 || temp > 500)
                {
                    MessageBox.Show("脉宽超出范围", "提示");
                    return;
                }
                // The text already passed TryParse above, so this second parse yields the same
                // number as temp.
                ViewModelLocator.CoolMopaViewModel.PulseWidth = ushort.Parse(value.Text);
                ViewModelLocator.CoolMopaViewModel.WritePluseWidth();
            }
            else if (type == eValueType.FirstPluseHeight)
            {
                ushort temp;
                if (!ushort.TryParse(value.Text, out temp) || temp < 0 || temp > 100)
                {
                    MessageBox.Show("首脉冲高度超出范围", "提示");
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.FirstPulseHeight = ushort.Parse(value.Text);
                ViewModelLocator.CoolMopaViewModel.WriteFirstPulseHeight();
            }
            else if (type == eValueType.ProductionDate)
            {
                // The picker's text is passed on as shown, with no format or range check here.
                ViewModelLocator.CoolMopaViewModel.ProductionDate = this.date.Text;
                ViewModelLocator.CoolMopaViewModel.WriteProductionDate();
            }
            else if (type == eValueType.SN)
            {
                // Only the length is checked: up to 16 characters, empty included, so a
                // 17-character serial is rejected.
                if (this.value.Text.Length > 16)
                {
                    MessageBox.Show("字符数不能大于16个", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.SN = this.value.Text;
                ViewModelLocator.CoolMopaViewModel.WriteSN();
            }
            else if (type == eValueType.IP)
            {
                // Validation is delegated to CommonFunction.IsRightIP, and the text is written
                // only when that returns true.
                if (!JalveMex.Common.CommonFunction.IsRightIP(value.Text))
                {
                    MessageBox.Show("输入的IP地址非法","提示",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.IPAdrress = value.Text;
                ViewModelLocator.CoolMopaViewModel.WriteIP();

            }
            else if (type == eValueType.DefaultFrequency)
            {
                // The length check runs before parsing, so leading zeros count: "0400" (four
                // characters) passes while "04000" is rejected even though its value is in range.
                if (value.Text.Count() > 4)
                {
                    MessageBox.Show("频率超出范围", "提示");
                    return;
                }
                ushort temp;
                if (!ushort.TryParse(value.Text, out temp) || temp < 1 || temp > 4000)
                {
                    MessageBox.Show("频率超出范围", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.Dfrequency = ushort.Parse(value.Text);
                ViewModelLocator.CoolMopaViewModel.WriteDefaultFrequency();
            }
            else if (type == eValueType.DefaultPluseWidth)
            {
                // At most three characters, which together with the 1-500 check below bounds the
                // default pulse width.
                if (value.Text.Count() > 3)
                {
                    MessageBox.Show("脉宽超出范围", "提示");
                    return;
                }
                ushort temp;
                if (!ushort.TryParse(value.Text, out temp) || temp < 1 || temp > 500)
                {
                    MessageBox.Show("脉宽超出范围", "提示");
                    return;
                }

                ViewModelLocator.CoolMopaViewModel.DPulseWidth = ushort.Parse(value.Text);
                ViewModelLocator.CoolMopaViewModel.WriteDefaultPluseWidth();
            }
            else if (type == eValueType.DefaultPower)
            {
                //第一步判断输入值是否合法
                ushort temp;
                if (!ushort.TryParse(this.value.Text, out temp) || temp < 0 || temp > 100)
                {
                    MessageBox.Show("功率超出范围", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.DPower = ushort.Parse(value.Text);
                ViewModelLocator.CoolMopaViewModel.WriteDefaultPower();
            }
            else if (type == eValueType.NoLinearfry)
            {
                // Five characters admit values up to 99999 here, and the parse check below narrows
                // that to 1-10000.
                if (value.Text.Count() > 5)
                {
                    MessageBox.Show("频率超出范围", "提示");
                    return;
                }
                ushort temp;
                if (!ushort.TryParse(value.Text, out temp) || temp < 1 || temp > 10000)
                {
                    MessageBox.Show("频率超出范围", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                ViewModelLocator.CoolMopaViewModel.NoLinearFry = ushort.Parse(value.Text);
                ViewModelLocator.CoolMopaViewModel.WriteNoLinearFry();
            }
            // Reached after a successful write call, and also when type matched none of the
            // branches above.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the window be dragged by its border; DragMove is only called while the left button
        /// is down because WPF rejects it otherwise.
        /// </summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}

/*
 * Modal editor for one semiconductor laser setting: power, frequency, pulse width, production
 * date, serial number or IP address. The constructor records which setting is being edited, titles
 * the dialog and shows either the text box or the date picker with the current value filled in. On
 * OK the same type selects a check on the entered text; a failed check shows a message and keeps
 * the dialog open, while a passing value is stored on CoolSemiconductorViewModel, its matching
 * Write method is called and the dialog closes. Close and Cancel discard the input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalveMex.Common;
using static JalveMex.Common.ViewModelLocator;
using JalveMex.Modbus;

namespace JalveMex.View.Semiconductor
{
    /// <summary>
    /// SemiconductorModifyValueWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SemiconductorModifyValueWindow : Window
    {
        /// <summary>
        /// Set once by the two-argument constructor and read by btnOk_Click to choose the check and
        /// write path; the parameterless constructor leaves it at the enum's default value.
        /// </summary>
        private eValueType type;
        public SemiconductorModifyValueWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Inside this constructor the parameter value shadows the text box field, so the control
        /// is reached as this.value and the incoming text as value.
        /// </summary>
        public SemiconductorModifyValueWindow(eValueType type, string value)
        {
            InitializeComponent();
            this.type = type;

            // A type outside these six branches leaves the title and both editors as the XAML set
            // them.
            if (type == eValueType.Power)
            {
                title.Text = "功率(0-100)";
                this.value.Visibility = Visibility.Visible;
                // Hidden rather than Collapsed, so the unused editor still keeps its layout space.
                date.Visibility = Visibility.Hidden;
                this.value.Text = value;
                // Focus plus SelectAll lets the user type straight over the current value.
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.Frequency)
            {
                // The range shown here is the same MinFrequency and MaxFrequency pair that
                // btnOk_Click enforces.
                title.Text = string.Format("频率({0}-{1})", CoolSemiconductorViewModel.MinFrequency, CoolSemiconductorViewModel.MaxFrequency);
                this.value.Visibility = Visibility.Visible;
                date.Visibility = Visibility.Hidden;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.PluseWidth)
            {
                title.Text = "脉宽";
                this.value.Visibility = Visibility.Visible;
                date.Visibility = Visibility.Hidden;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.ProductionDate)
            {
                title.Text = "生产日期";
                this.value.Visibility = Visibility.Hidden;
                date.Visibility = Visibility.Visible;
                DateTime timeTmp;
                // A missing or unparseable stored date leaves the picker with no selection instead
                // of failing.
                if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out timeTmp))
                {
                    date.SelectedDate = timeTmp;
                }
            }
            else if (type == eValueType.SN)
            {
                title.Text = "SN";
                this.value.Visibility = Visibility.Visible;
                date.Visibility = Visibility.Hidden;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
            else if (type == eValueType.IP)
            {
                title.Text = "IP";
                this.value.Visibility = Visibility.Visible;
                date.Visibility = Visibility.Hidden;
                this.value.Text = value;
                this.value.Focus();
                this.value.SelectAll();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (type == eValueType.Power)
            {
                // Empty text, non-numeric text and values above 65535 get the range message too.
                ushort setValue;
                if (!ushort.TryParse(this.value.Text, out setValue) || setValue < 0 || setValue > 100)
                {
                    MessageBox.Show("功率超出范围", "提示");
                    return;
                }

                // The Write calls take no argument, so the view-model property has to be set
                // before each one.
                CoolSemiconductorViewModel.Power = setValue;
                CoolSemiconductorViewModel.WritePower();
            }
            else if (type == eValueType.Frequency)
            {
                ushort setValue;
                // Both bounds are inclusive: a value equal to MinFrequency or MaxFrequency is
                // accepted, one below or above is refused and the dialog stays open.
                if (!ushort.TryParse(this.value.Text, out setValue) || setValue < CoolSemiconductorViewModel.MinFrequency || setValue > CoolSemiconductorViewModel.MaxFrequency)
                {
                    MessageBox.Show("频率超出范围", "提示");
                    return;
                }

                CoolSemiconductorViewModel.Frequency = setValue;
                CoolSemiconductorViewModel.WriteFrequency();
            }
            else if (type == eValueType.PluseWidth)
            {
                // Pulse width is not range-checked here; text that is not a number is refused.
                ushort setValue;
                if (!ushort.TryParse(this.value.Text, out setValue))
                {
                    MessageBox.Show("脉宽超出范围", "提示");
                    return;
                }
                CoolSemiconductorViewModel.PulseWidth = setValue;
                CoolSemiconductorViewModel.WritePluseWidth();
            }
            else if (type == eValueType.ProductionDate)
            {
                // The date is written as the picker's display text without parsing; with no date
                // selected this is empty, and its format follows the picker's SelectedDateFormat
                // and culture.
                CoolSemiconductorViewModel.ProductionDate = date.Text;
                CoolSemiconductorViewModel.WriteProductionDate();
            }
            else if (type == eValueType.SN)
            {
                // Up to 16 characters pass, an empty string included; 17 or more are refused and
                // the dialog stays open.
                if (this.value.Text.Length > 16)
                {
                    MessageBox.Show("字符数不能大于16个", "提示");
                    return;
                }
                CoolSemiconductorViewModel.SN = this.value.Text;
                CoolSemiconductorViewModel.WriteSN();
            }
            else if (type == eValueType.IP)
            {
                // Validity is decided entirely by CommonFunction.IsRightIP; a rejected address is
                // not stored or written.
                if (!CommonFunction.IsRightIP(this.value.Text))
                {
                    MessageBox.Show("输入的IP地址非法", "提示");
                    return;
                }
                CoolSemiconductorViewModel.IPAdrress = this.value.Text;
                CoolSemiconductorViewModel.WriteIP();
            }
            // Reached after the write call, or directly when type matches no branch, in which case
            // nothing is written.
            this.Close();
        }

        /// <summary>
        /// Like BtnClose_Click, closes without storing or writing anything.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, hence the check on the pressed
                // state.
                this.DragMove();
            }
        }
    }
}

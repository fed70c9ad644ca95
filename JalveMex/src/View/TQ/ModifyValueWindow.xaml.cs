/*
 * Dialog for entering one laser parameter: the constructor titles it by eValueType and fills
 * either the text box or, for the production date, a date picker. OK checks the input for that
 * type, stores it on CoolTQViewModel, calls the matching write method and closes. Invalid input
 * shows a message and leaves the dialog open for correction, while cancel and close shut it
 * without writing. Dragging the border moves the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalveMex.Common;
using JalveMex.Modbus;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.View.TQ
{
    /// <summary>
    /// 调Q激光器参数修改窗口，确定后通过CoolTQViewModel写入设备
    /// </summary>
    public partial class ModifyValueWindow : Window
    {
        /// <summary>
        /// Fixed at construction; btnOk_Click branches on it.
        /// </summary>
        private eValueType type;

        public ModifyValueWindow(eValueType type, string value)
        {
            InitializeComponent();
            this.type = type;
            if (type == eValueType.Power)
            {
                this.title.Text = "功率(0-100)";
            }
            else if (type == eValueType.Frequency)
            {
                // The range shown comes from DefultMinFrequency and DefultMaxFrequency, the same
                // bounds btnOk_Click checks.
                this.title.Text = string.Format("频率({0}-{1})", CoolTQViewModel.DefultMinFrequency, CoolTQViewModel.DefultMaxFrequency);
            }
            else if (type == eValueType.PluseWidth)
            {
                this.title.Text = "脉宽(1-500)";
            }
            else if (type == eValueType.SN)
            {
                this.title.Text = "SN";
            }
            else if (type == eValueType.IP)
            {
                this.title.Text = "IP";
            }
            else if (type == eValueType.DefaultFrequency)
            {
                this.title.Text = string.Format("默认频率({0}-{1})", CoolTQViewModel.DefultMinFrequency, CoolTQViewModel.DefultMaxFrequency);
            }
            else if (type == eValueType.DefaultPower)
            {
                this.title.Text = "默认功率(0-100)";
            }
            // A separate if rather than else-if: ProductionDate matched none of the branches
            // above, and the else below serves every other type.
            if (type == eValueType.ProductionDate)
            {
                this.title.Text = "生产日期";
                this.value.Visibility = System.Windows.Visibility.Collapsed;
                this.date.Visibility = System.Windows.Visibility.Visible;
                DateTime curDate;
                // An empty or unparsable value leaves the picker with no selected date.
                if (!string.IsNullOrEmpty(value))
                    if (DateTime.TryParse(value, out curDate))
                    {
                        this.date.SelectedDate = curDate;
                    }
            }
            else
            {
                // Selecting the current value means typing replaces it.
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
            if (type == eValueType.Power || type == eValueType.DefaultPower)
            {
                //第一步判断输入值是否合法
                ushort temp;
                // ushort.TryParse rejects negatives, decimals and anything above 65535, and the >
                // 100 test narrows the rest to 0-100; "101" and "-5" both fail.
                if (!ushort.TryParse(this.value.Text, out temp) || temp > 100)
                {
                    MessageBox.Show("功率超出范围", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (type == eValueType.Power)
                {
                    // The Write methods take no argument, so the new value is stored on the view
                    // model before the write is called.
                    CoolTQViewModel.Power = temp;
                    CoolTQViewModel.WritePower();
                }
                else
                {
                    CoolTQViewModel.DPower = temp;
                    CoolTQViewModel.WriteDefaultPower();
                }
            }
            else if (type == eValueType.Frequency || type == eValueType.DefaultFrequency)
            {
                ushort temp;
                // Both bounds are inclusive.
                if (!ushort.TryParse(value.Text, out temp) || temp < CoolTQViewModel.DefultMinFrequency || temp > CoolTQViewModel.DefultMaxFrequency)
                {
                    MessageBox.Show("频率超出范围", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (type == eValueType.Frequency)
                {
                    CoolTQViewModel.Frequency = temp;
                    CoolTQViewModel.WriteFrequency();
                }
                else
                {
                    CoolTQViewModel.Dfrequency = temp;
                    CoolTQViewModel.WriteDefaultFrequency();
                }
            }
            else if (type == eValueType.PluseWidth)
            {
                ushort temp;
                // Accepts 1 through 500 inclusive; 0 is rejected.
                if (!ushort.TryParse(value.Text, out temp) || temp < 1 || temp > 500)
                {
                    MessageBox.Show("脉宽超出范围", "提示");
                    return;
                }
                CoolTQViewModel.PulseWidth = temp;
                CoolTQViewModel.WritePluseWidth();
            }
            else if (type == eValueType.ProductionDate)
            {
                // The date is written as the picker displays it, which follows its
                // SelectedDateFormat and the current culture; there is no fixed format.
                CoolTQViewModel.ProductionDate = this.date.Text;
                CoolTQViewModel.WriteProductionDate();
            }
            else if (type == eValueType.SN)
            {
                // Length counts UTF-16 characters, so the limit is 16 characters, not bytes.
                if (this.value.Text.Length > 16)
                {
                    MessageBox.Show("字符数不能大于16个", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                CoolTQViewModel.SN = this.value.Text;
                CoolTQViewModel.WriteSN();
            }
            else if (type == eValueType.IP)
            {
                if (!CommonFunction.IsRightIP(value.Text))
                {
                    MessageBox.Show("输入的IP地址非法", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                CoolTQViewModel.IPAdrress = value.Text;
                CoolTQViewModel.WriteIP();
            }
            // Reached by every branch that does not return early; a type that matches none of them
            // closes without writing.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Window.DragMove throws unless the left button is down, so plain mouse movement must not
        /// call it.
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

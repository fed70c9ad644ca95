/*
 * Code-behind for a device view. The constructor sets the shared CoolTQViewModel default frequency
 * range to 20–80. The two spinner handlers keep LD1HighFryCurrentOffset plus Ld1_MaxCurrent at 20
 * or below, each by cutting the other value.
 */
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.View.TQ
{
    /// <summary>
    /// LD1单路光大功率设备（联用型MOPA）
    /// LD1~4 额定电流60A
    /// LD1 高功率等级180偏置电流11.3A，低功率等级20A
    /// LD1 选通Max 40KHZ
    /// 输出功率峰值30W
    /// </summary>
    public partial class TQ30W : UserControl
    {
        public TQ30W()
        {
            InitializeComponent();
            CoolTQViewModel.DefultMinFrequency = 20;
            CoolTQViewModel.DefultMaxFrequency = 80;
        }

        private void Spinner_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The offset gives way here: with Ld1_MaxCurrent 15 and an offset of 8, the offset is
            // cut to 5, so the sum is exactly 20.
            if (CoolTQViewModel.LD1HighFryCurrentOffset > ( 20 - CoolTQViewModel.Ld1_MaxCurrent))
            {
                CoolTQViewModel.LD1HighFryCurrentOffset =(20- CoolTQViewModel.Ld1_MaxCurrent);
            }
        }

        private void Spinner_ValueChanged_Ld1_MaxCurrent(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Here the max current gives way instead: with an offset of 8 and a max of 15, the max
            // is cut to 12.
            if ((CoolTQViewModel.LD1HighFryCurrentOffset+ CoolTQViewModel.Ld1_MaxCurrent) >20)
            {
                CoolTQViewModel.Ld1_MaxCurrent = (20-CoolTQViewModel.LD1HighFryCurrentOffset);
            }
        }
    }
}

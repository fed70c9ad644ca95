/*
 * When this view is built it sets the shared CoolTQViewModel default frequency range to 30–60,
 * overwriting whatever range an earlier device view set.
 */
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.View.TQ
{
    /// <summary>
    /// LD1单路光大功率设备
    /// LD1~4 额定电流60A
    /// 输出功率峰值30W
    /// </summary>
    public partial class TQ30X : UserControl
    {
        public TQ30X()
        {
            InitializeComponent();
            CoolTQViewModel.DefultMinFrequency = 30;
            CoolTQViewModel.DefultMaxFrequency = 60;
        }
    }
}

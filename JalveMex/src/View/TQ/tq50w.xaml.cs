/*
 * When this view is built it sets the shared CoolTQViewModel default frequency range to 50–170,
 * overwriting whatever range an earlier device view set.
 */
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.View.TQ
{
    /// <summary>
    /// LD1单路光大功率设备
    /// LD1~4 额定电流90A
    /// 输出功率峰值50W
    /// </summary>
    public partial class TQ50W : UserControl
    {
        public TQ50W()
        {
            InitializeComponent();
            CoolTQViewModel.DefultMinFrequency = 50;
            CoolTQViewModel.DefultMaxFrequency = 170;
        }
    }
}

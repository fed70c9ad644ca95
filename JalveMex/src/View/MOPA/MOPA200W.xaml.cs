/*
 * Code-behind for the MOPA200W user control; its constructor only loads the control's XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;
namespace JalveMex.View.MOPA
{
    /// <summary>
    /// MOPA200W.xaml 的交互逻辑
    /// </summary>
    public partial class MOPA200W : UserControl
    {
        public MOPA200W()
        {
            InitializeComponent();
        }

    }
}

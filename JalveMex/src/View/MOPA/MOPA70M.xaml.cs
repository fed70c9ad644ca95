/*
 * Code-behind that only loads the panel's XAML layout when the control is created.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalveMex.View.MOPA
{
    /// <summary>
    /// MOPA70M.xaml 的交互逻辑
    /// </summary>
    public partial class MOPA70M : UserControl
    {
        public MOPA70M()
        {
            InitializeComponent();
        }
    }
}

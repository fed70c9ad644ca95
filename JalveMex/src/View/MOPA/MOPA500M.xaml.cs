/*
 * Code-behind that only loads the panel's XAML layout when the control is created.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalveMex.View.MOPA
{
    /// <summary>
    /// MOPA500M.xaml 的交互逻辑
    /// </summary>
    public partial class MOPA500M : UserControl
    {
        public MOPA500M()
        {
            InitializeComponent();
        }
    }
}

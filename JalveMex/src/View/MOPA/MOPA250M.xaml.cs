/*
 * Code-behind for the MOPA250M user control; its constructor only loads the matching XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;
namespace JalveMex.View.MOPA
{
    /// <summary>
    /// MOPA250M.xaml 的交互逻辑
    /// </summary>
    public partial class MOPA250M : UserControl
    {
        public MOPA250M()
        {
            InitializeComponent();
        }
    }
}

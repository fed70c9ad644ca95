/*
 * Code-behind for the MOPA20M user control, whose constructor does nothing beyond loading the
 * matching XAML through InitializeComponent.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;

namespace JalveMex.View.MOPA
{
    /// <summary>
    /// MOPA20M.xaml 的交互逻辑
    /// </summary>
    public partial class MOPA20M : UserControl
    {
        public MOPA20M()
        {
            
            InitializeComponent();
        }
    }
}

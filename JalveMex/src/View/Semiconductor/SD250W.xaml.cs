/*
 * Code-behind for the SD250W user control; SemiconductorLaserWindow loads its XAML into its device
 * panel when the match code selects it.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;
using static JalveMex.Common.ViewModelLocator;
namespace JalveMex.View.Semiconductor
{
    /// <summary>
    /// SD250W.xaml 的交互逻辑
    /// </summary>
    public partial class SD250W : UserControl
    {
        public SD250W()
        {
            InitializeComponent();
        }
    }
}

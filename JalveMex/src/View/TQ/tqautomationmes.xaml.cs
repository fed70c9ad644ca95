/*
 * Code-behind for the MES test panel, where each button, checkbox and list event forwards to
 * TqAutomationMesVM. The text in tb_code is the input for code validation and for submitting
 * results. Test runs, the oscilloscope, result queries and defect-list editing are all handled in
 * the view model.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using static JalveMex.Common.ViewModelLocator;
using Fluent;
using GalaSoft.MvvmLight.Command;
using System.Windows.Interactivity;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Messaging;
using JalveMex.Modbus;
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows.Threading;

namespace JalveMex.View.TQ
{
    public partial class TQAutomationMes : UserControl
    {
        /// <summary>
        /// Holds the most recent login dialog; each login click replaces it with a new instance.
        /// </summary>
        private Mes.LoginMes loginMes;

        public TQAutomationMes()
        {
            InitializeComponent();
        }

        private void btn_Login_Click(object sender, RoutedEventArgs e)
        {
            loginMes = new Mes.LoginMes();
            // ShowDialog is modal, so this handler does not return until the login window closes.
            loginMes.ShowDialog();
        }

        private void btn_codeCheck_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.TestCodeValidate(tb_code.Text);
        }
        private void btn_Logined_Click(object sender, RoutedEventArgs e)
        {
            // The view model's login flag is cleared before ExitMes runs, so ExitMes already sees
            // the logged-out state.
            TqAutomationMesVM.bLogin = false;
            TqAutomationMesVM.ExitMes();
        }

        private void btn_Submit_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.UpdateDataToMesProcess(tb_code.Text);
        }

        private void cb_SetAllQualified_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box passes true and unchecking it passes false, so the view model
            // follows the checkbox state.
            TqAutomationMesVM.SetResultAllQualified(true);
        }
        private void cb_SetAllQualified_Unchecked(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.SetResultAllQualified(false);
        }
        private void btn_Runing_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.StartRuningTest();
        }
        private void btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.StopTest();
        }
        private void btn_OsgNoLogin_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.OpenOscilloscope();
        }
        private void btn_OsgLogined_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.CloseOscilloscope();
        }
        private void btn_osg_SetCH_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.SetOscilloscopeChannel();
        }
        private void btn_queryResult_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.GetTestDetail();
        }
        private void btn_calc_Click(object sender, RoutedEventArgs e)
        {
            TqAutomationMesVM.ExecuteCalc();
        }

        private void selectedDefect_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A mouse-up on the selected-defect list removes an item.
            TqAutomationMesVM.DeleteDefectItem();
        }

        private void lb_DefectCode_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A mouse-up on the defect-code list adds an item to the selection.
            TqAutomationMesVM.AddSelectedDefectItem();
        }
    }
}

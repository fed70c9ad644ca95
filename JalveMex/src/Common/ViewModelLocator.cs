/*
 * Static properties that fetch the shared view models from the WPF application's resource
 * dictionary, so code and bindings all reach the same instances. Each one looks up a fixed
 * resource key and casts it with "as", so it yields null if the key is absent or holds another
 * type. The keys do not always match the property names, and Application.Current must exist when a
 * property is read.
 */
using System.Windows;
using System.Windows.Controls;
using JalveMex.ViewModel;

namespace JalveMex.Common
{
    public class ViewModelLocator
    {
        public static MainViewModel CoolMainContent
        {
            get
            {
                return Application.Current.Resources["MainViewModel"] as MainViewModel;
            }
        }
        public static TQViewModel CoolTQViewModel
        {
            get
            {
                return Application.Current.Resources["CoolTQViewModel"] as TQViewModel;
            }
        }
        public static MopaViewModel CoolMopaViewModel
        {
            get
            {
                return Application.Current.Resources["CoolMopaViewModel"] as MopaViewModel;
            }
        }
        public static SemiconductorViewModel CoolSemiconductorViewModel
        {
            get
            {
                return Application.Current.Resources["CoolSemiconductorViewModel"] as SemiconductorViewModel;
            }
        }
        public static TQAutomationMesViewModel TqAutomationMesVM
        {
            get
            {
                return Application.Current.Resources["CoolTQAutomationMesViewModel"] as TQAutomationMesViewModel;
            }
        }
    }
}

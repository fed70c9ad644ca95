/*
 * Configures logging through LogHelper.SetConfig before base WPF startup runs, so later startup
 * work can log.
 */
using System.Windows;
using JalveMex.Helper;

namespace JalveMex
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            //初始化日志
            LogHelper.SetConfig();
            base.OnStartup(e);
        }
    }
}

/*
 * Copies MainViewModel.SessionCultureInfo, when set, onto the startup thread's culture and UI
 * culture as the application object is built, so later resource lookups use it.
 */
namespace WindowsPatternLogon
{
    using System.Windows;
    using System.Threading;

    using Quavilor.Diagnosis;
    using Quavilor.Security;

    using WindowsPatternLogon.ViewModels;

    public partial class App : Application
    {
        public App()
        {
            if (MainViewModel.SessionCultureInfo != null)
            {
                Thread.CurrentThread.CurrentCulture = MainViewModel.SessionCultureInfo;
                Thread.CurrentThread.CurrentUICulture = MainViewModel.SessionCultureInfo;
            }
        }
    }
}

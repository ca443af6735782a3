using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using ZennoLix.Panda;
using ZennoLix.Panda.UI;

namespace FenraRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held while the program runs, so a second start finds it taken.
        /// </summary>
        private Mutex m_SingleInstance;
        private bool m_Started;

        /// <summary>
        /// Runs before StartupUri opens Window1: one instance only, the shared services, the
        /// strings of the user's language, the licence, and a task file given on the command line.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            try
            {
                m_SingleInstance = new Mutex(true, "Local\\" + ManagerService.ProductCode, out createdNew);
            }
            catch
            {
                MessageBox.Show(AMStringTable.STRING_APP_START_MUTEX_ERROR);
                Shutdown(1);
                return;
            }

            try
            {
                ManagerService.Start();
                if (!createdNew)
                {
                    MessageBox.Show(ManagerService.Settings.ProductName + " " + AMStringTable.STRING_ALREADY_STARTUP);
                    Shutdown(1);
                    return;
                }
                ManagerService.Settings.LastProcessId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);

                // The English strings first; the chosen language's dictionary, where the program has
                // one, goes over them. An empty, unknown or unbuilt language keeps the English texts.
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/MgrExp;component/AppData/lang/en-US.xaml", UriKind.Relative) });
                try
                {
                    CultureInfo culture = new CultureInfo(ManagerService.Settings.LastUserLanguage);
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    if (culture.Name.Length > 0 && culture.Name != "en-US")
                        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/MgrExp;component/AppData/lang/" + culture.Name + ".xaml", UriKind.Relative) });
                }
                catch (ArgumentException)
                {
                }
                catch (IOException)
                {
                }

                // The licence dialog may open and close before the main window exists; the
                // program ends only when Window1 (or an error here) shuts it down.
                new LicenseService(typeof(LicenseDialog), ManagerService.Settings.ProductCode, ManagerService.Settings.LicenseServer,
                    new DirectoryInfo(ManagerService.Settings.AllUserDataDir)).Verify();

                if (e.Args.Length > 0 && e.Args[0].EndsWith(".tsk", StringComparison.OrdinalIgnoreCase))
                    Resources["_openFile"] = e.Args[0];
            }
            catch
            {
                MessageBox.Show((ManagerService.Settings != null ? ManagerService.Settings.ProductNickname : ManagerService.ProductCode) + AMStringTable.EXCEPTION_INIT_ERROR);
                Shutdown(1);
                return;
            }

            m_Started = true;
            base.OnStartup(e);
        }

        /// <summary>
        /// Saves what the user changed, and starts the program again when a language switch asked
        /// for it.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (m_Started)
            {
                ManagerService.Stop();
                m_SingleInstance.ReleaseMutex();
                if (ManagerService.Settings.Restart)
                    Process.Start(Assembly.GetEntryAssembly().Location);
            }
            base.OnExit(e);
        }
    }
}

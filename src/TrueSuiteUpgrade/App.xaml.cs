using System;
using System.Globalization;
using System.Threading;

namespace TrueSuiteUpgrade
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App
    {
        private static Mutex _mutex;
        private static bool _isMutexAcquired;

        /// <summary>
        /// Constructor de la aplicación
        /// </summary>
        public App()
        {
            // A specific culture is reduced to its parent, so "es-MX" gives "es". A neutral
            // culture is kept as is.
            string language = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;

            //gallego, euskera, catalán, no soportados -> español
            if (language.ToLower() == "gl" || language.ToLower() == "gl-es" || language.ToLower() == "eu" || language.ToLower() == "eu-es" || language.ToLower() == "ca" || language.ToLower() == "ca-es")
            {
                language = "es";
            }
            else if (language.ToLower() == "pt")
            {
                //saneo portugués -> cultura regional actual
                language = CultureInfo.CurrentUICulture.Name;
            }
            TrueSuiteUpgrade.Properties.Resources.Culture = new CultureInfo(language);

            //check to make sure we are the only instance of this application running
            _mutex = new Mutex(false, "Singleton-TrueSuite5.0-Application");
            // The named mutex is shared across processes. If another instance holds it, the 50 ms
            // wait fails and this instance shuts down instead of running alongside it.
            if (!_mutex.WaitOne(50, false))
            {
                _isMutexAcquired = false;
                Shutdown();
            }
            else
                _isMutexAcquired = true;
        }
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            try
            {
                // Releasing a mutex this instance never acquired would throw, so release only on
                // success.
                if (_isMutexAcquired)
                {
                    _mutex.ReleaseMutex();
                }
            }
            catch (Exception)
            {
                //treat any error on the release, this could happen if the creation of the 
                //mutex failed properly occupied by other app, just leave the operation
            }
            // Runs even when the release fails, so normal exit handling still happens.
            base.OnExit(e);
        }
    }
}

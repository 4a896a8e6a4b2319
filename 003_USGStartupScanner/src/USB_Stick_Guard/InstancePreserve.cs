using System;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;

namespace USB_Stick_Guard
{
    internal class InstancePreserve : IDisposable
    {
        /// <summary>
        /// Static so the mutex stays referenced for the process lifetime and other instances keep
        /// seeing it.
        /// </summary>
        private static Mutex mutex;

        void IDisposable.Dispose()
        {
        }
        
        /* CompanyName + Executing Assembly's module name + ProductName + CultureName */
        private string getAppUniqueId()
        {
            // The culture name is part of the id, so instances running under different cultures do
            // not block each other.
            return Application.CompanyName + "{" + System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name + Application.ProductName + "." + Application.CurrentCulture.DisplayName + "-UPIDRTQ-ACV-I2B}";
        }


       /// <summary>
       /// Allows Only One Instance of the Application for the CurrentUser 
       /// Returns Terminating Status( bool ) 
       /// </summary>
       /// <returns></returns>
        public bool Terminateif_LocalInstance()
        {
            bool mutexCreated = false;

            mutex = new Mutex(false, getAppUniqueId(), out mutexCreated);

            if (!mutexCreated) // => Mutex is already created in another instance
            {
                Application.ExitThread();
                Application.Exit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Allows Only One Instance of the Application for All Users 
        /// Returns Terminating Status( bool ) 
        /// </summary>
        /// <returns></returns>
        public bool Terminateif_globallInstance()
        {
            bool mutexCreated = false;

            // The "Global\" prefix makes the name visible across all sessions, not only the
            // current one.
            mutex = new Mutex(false, "Global\\" + getAppUniqueId(), out mutexCreated);

            if (!mutexCreated) // => Mutex is already created in another instance
            {
                MessageBox.Show("It seems Another instance of " + Application.ProductName + " is already running in this Machine.", "Already Running ...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Application.ExitThread();
                Application.Exit();
                return true;
            }
            return false;
        }
    }
}

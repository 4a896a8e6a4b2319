/*
 * Stops a second copy of the application by creating a named mutex whose name is built from the
 * company name, module name, product name and culture display name. If the name already exists,
 * the user is told and the application is asked to exit. The mutex sits in one static field, so
 * every instance of this class in the process shares it.
 */
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System;

namespace USB_Stick_Guard
    {
     
        class InstancePreserve : IDisposable
        {
            /// <summary>
            /// Static, so the mutex lives as long as the process and keeps its name claimed.
            /// Terminateif_LocalInstance also reads it to see whether it has already run.
            /// </summary>
            static Mutex mutex;
          
          
            void IDisposable.Dispose()
            {
            }

            private string getAppUniqueId()
            {
                // The culture display name is part of the mutex name, so copies started under
                // different cultures get different names and do not detect each other.
                return Application.CompanyName + @"{" + Assembly.GetExecutingAssembly().ManifestModule.Name + Application.ProductName + "." + Application.CurrentCulture.DisplayName + @"-UPIDRTQ-ACV-I2B}";
            }

            public bool Terminateif_LocalInstance()
            {
                bool firstInstance;
                // A window that Main restarts in this process finds the mutex this process holds.
                if (mutex != null) return false;
                // initiallyOwned is false, so the mutex is never acquired. Only the out flag
                // reports whether the name was newly created.
                mutex = new Mutex(false, getAppUniqueId(), out firstInstance);
                if (!firstInstance)
                {
                    MessageBox.Show("It seems Another instance of " + Application.ProductName + " is already running.", "Already Running ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Application.ExitThread();
                    Application.Exit();
                    return true;
                }
                return false;
            }

            public bool Terminateif_globallInstance()
            {
                bool firstInstance;
               
               
                // The Global\ prefix puts the name in the machine-wide namespace, so a copy in
                // another user session is detected too. The mutex goes into the same static field.
                mutex = new Mutex(false, "Global\\" + getAppUniqueId(), out firstInstance);

                if (!firstInstance)
                {
                    MessageBox.Show("It seems Another instance of " + Application.ProductName + " is already running in this Machine.", "Already Running ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Application.ExitThread();
                    Application.Exit();
                    return true;
                }
                return false;
         }
        }
    }

/*
 * Starts the WinForms application with a single main form and routes unhandled UI-thread
 * exceptions to that form. If the form has not been assigned yet, the exception handler shows an
 * error box and closes the application instead.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;                                                  //DllImport

namespace Waves
{
    static class Program
    {
        /// <summary>
        /// Shared by Main and the exception handler; it stays null until the MainForm constructor
        /// returns.
        /// </summary>
        static MainForm mainform;

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();        
                      
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {      
            //We want to catch all types of unhandled exceptions in order to properly close device
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            // Set before any form is created, so exceptions on the UI thread raise ThreadException
            // instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);    // Add the event handler for WinForms UI thread exceptions
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Assigned before Run, so exceptions raised in the message loop reach the form's own
            // handler.
            mainform = new MainForm();        
            Application.Run(mainform);
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)            
        {
            // A null form means startup has not finished, so the exception cannot be handed to the
            // form.
            if (mainform != null)
                mainform.Application_ThreadException(sender, e);
            else
            {
                MessageBox.Show("An unexpected error occurred during program start:" + Environment.NewLine + e.Exception.Message + Environment.NewLine + Environment.NewLine +
                    "If you receive this message repeatedly, please report it to:" + Environment.NewLine +
                    "support@spectrometer-vendor.example" + Environment.NewLine + Environment.NewLine +
                    "The application closes now.",
                    "Unexpected error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // Exit closes all windows and ends the message loop started by Run.
                Application.Exit();
            }
        }

    }
}

using System;
using System.IO;
using System.Windows.Forms;

namespace UCExport
{
    /// <summary>
    /// Starts the main window and holds what the whole program shares: the TenantName switch and
    /// the log.
    /// </summary>
    static class Program
    {
        static readonly object logLock = new object();

        /// <summary>
        /// Adds the TenantName column to the export. Set by the /tenantname argument.
        /// </summary>
        internal static bool IsTenantNameEnabled { get; private set; }

        [STAThread]
        static void Main(string[] args)
        {
            IsTenantNameEnabled = Array.Exists(args, arg => arg.Equals("/tenantname", StringComparison.OrdinalIgnoreCase));
            Application.Run(new FormMain());
        }

        /// <summary>
        /// Appends the local date and time and the message to UCExport.log in the temp folder.
        /// It is called from catch blocks, so it never throws.
        /// </summary>
        internal static void Log(string message)
        {
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "UCExport.log"), $"{DateTime.Now} {message}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

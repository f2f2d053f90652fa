using System;
using System.IO;
using System.Windows.Forms;

namespace Calranex.Utility
{
    /// <summary>
    /// Writes one line a call to the log file beside the program and/or the console, and can show the text to the user.
    /// </summary>
    public static class Logger
    {
        public static readonly string LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetworkMigrationTool.log");

        private static readonly object _lockLogFile = new object();

        /// <summary>
        /// No caller sets the third, sixth or seventh flag; they are accepted and have no effect.
        /// </summary>
        public static void Log(string pText, bool pWriteToFile, bool pWriteToConsole, bool pUnusedFlag3, bool pIsDebug,
                               bool pShowMessageBox, bool pUnusedFlag6, bool pUnusedFlag7)
        {
            string oLine = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, pIsDebug ? "DEBUG" : "     ", pText);

            if (pWriteToFile)
            {
                lock (_lockLogFile)
                {
                    File.AppendAllText(LogFilePath, oLine + Environment.NewLine);
                }
            }

            if (pWriteToConsole)
            {
                Console.WriteLine(oLine);
            }

            if (pShowMessageBox)
            {
                MessageBox.Show(pText);
            }
        }
    }
}

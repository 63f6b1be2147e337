using System;
using System.IO;
using System.Globalization;
using System.Windows.Forms;

namespace CopyFiles
{
    /// <summary>
    /// Static singleton holding one log file path per process; every write goes through the shared
    /// lock so concurrent callers append whole entries.
    /// </summary>
    class Logger
    {
        /// <summary>
        /// The name of your system.
        /// </summary>
        static string systemName = "SecureMail";

        /// <summary>
        /// The object we'll use for our lock statements.
        /// </summary>
        static object safe = new object();

        /// <summary>
        /// The universal static log instance (lazy loading singleton pattern).
        /// See: http://www.c-sharpcorner.com/UploadFile/8911c4/singleton-design-pattern-in-C-Sharp/
        /// See: https://msdn.microsoft.com/en-us/library/ff650316.aspx
        /// </summary>
        static Logger log = new Logger();

        /// <summary>
        /// The full path of our log file.
        /// </summary>
        string logFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), systemName + "\\Logs");

        /// <summary>
        /// A private contructor to require using the static singleton instance.
        /// </summary>
        private Logger()
        {
            try
            {
                // Missing parent folders are created too, so a first run on a fresh profile works.
                if (!Directory.Exists(logFilename))
                {
                    Directory.CreateDirectory(logFilename);
                }

                // The date is fixed once at construction, so a process running past midnight keeps
                // writing to the earlier day's file.
                DateTime now = DateTime.Now;
                CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");
                // Overriding the short date pattern makes "d" format as yyyy-MM-dd, e.g.
                // 2024-03-05.txt, independent of the user's regional settings.
                ci.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
                logFilename = Path.Combine(logFilename, now.ToString("d", ci) + ".txt");
            }
            catch (Exception ex)
            {
                // On failure the path stays the Logs folder itself, so later writes fail and show
                // their own dialog.
                MessageBox.Show(systemName + " could not initialize the log file. Please contact your system administrator with the following info:\n" + ex.ToString(), systemName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Retrieves the path of the log file being used.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentPath()
        {
            return log.logFilename;
        }

        /// <summary>
        /// Logs the given string.
        /// </summary>
        /// <param name="msg"></param>
        public static void Log(String msg)
        {
            try
            {
                // Opening, writing and closing happen inside the lock so two threads never hold
                // the file open at once.
                lock (safe)
                {
                    using (StreamWriter writer = new StreamWriter(log.logFilename, true))
                    {
                        writer.WriteLine("{0} ------------------", DateTime.Now);
                        writer.WriteLine(msg);
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(systemName + " was unable to log to its log file (1). Please contact your system administrator with this info.:\n" + ex.ToString(), systemName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Logs an exception and message to the log file.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        public static void LogException(String msg, Exception ex)
        {
            try
            {
                // Only the innermost exception is written; outer messages and stack traces are
                // dropped.
                while (ex.InnerException != null) //get the actual error message
                {
                    ex = ex.InnerException;
                }
                msg += Environment.NewLine + "--------------------" + Environment.NewLine + ex.ToString() + Environment.NewLine;
                Log(msg);
            }
            catch (Exception ex2)
            {
                MessageBox.Show(systemName + " was unable to log to its log file (2). Please contact your system administrator with this info.:\n" + ex2.ToString(), systemName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

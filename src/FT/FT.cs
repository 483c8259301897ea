/*
 * Holds settings read once from the application configuration, a date-named log writer and small
 * shared types. GenericConfigManager's fields are set when the class is first used, and the
 * database and session code in the other files read them from there. ErrorLog turns an exception
 * into a single message and passes it to LogWriter, which appends one line per call to the current
 * day's file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace FT
{
    public class BasePageUI : System.Web.UI.Page
    {
    }

    public static class GenericConfigManager
    {
        public static readonly string WEBADMIN_CONN_STRING = ConfigurationManager.ConnectionStrings["WebAdmin"].ConnectionString;
        public static readonly string SINGLEINTERFACE_ACTIVE_STATUS = ConfigurationManager.AppSettings["SingleInterfaceActiveStatus"];
        /// <summary>
        /// True only for an exact "Y". A value of "y", "N" or a missing key gives false.
        /// </summary>
        public static readonly bool EXCEPTION_STACKTRACE_STATUS = ConfigurationManager.AppSettings["ExceptionStackTraceStatus"] == "Y";
        public static readonly string SSO_ENCRYPTION_KEY = ConfigurationManager.AppSettings["SSOEncryptionKey"];
    }

    public static class LogWriter
    {
        private static readonly object oLock = new object();

        public static void WriteLog(string sPage, string sMethod, string sMessage)
        {
            // Path.Combine returns LogPath itself when it is absolute, and otherwise resolves it
            // against the application root.
            string sFolder = Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["LogPath"]);
            // The lock lets only one thread of this process create the folder and append at a
            // time, so lines from concurrent calls do not collide on the file.
            lock (oLock)
            {
                Directory.CreateDirectory(sFolder);
                // The file name is the local date as eight digits, year first. Each line starts
                // with a timestamp, followed by page, method and message separated by spaces.
                File.AppendAllText(Path.Combine(sFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sPage + " " + sMethod + " " + sMessage + Environment.NewLine);
            }
        }
    }

    public static class ErrorLog
    {
        public static void WriteLog(string sPage, string sMethod, bool bStackTrace, Exception ex)
        {
            // When true, ex.ToString() adds the exception type and stack trace. Otherwise only the
            // message is written.
            LogWriter.WriteLog(sPage, sMethod, bStackTrace ? ex.ToString() : ex.Message);
        }
    }
}

namespace FT.Constant
{
    public static class Constants
    {
        public enum RequestProduct
        {
            BackOffice
        }
    }
}

namespace NetNetSL
{
    public class WebGenericResponse
    {
        public bool ResponseStatus;
    }
}

// Stand-in for the maker's SBase assembly (logging and resource texts), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.IO;

namespace SBase
{
    public static class Utils
    {
        public enum LogType
        {
            Exception,
            Error,
            Debug,
            ErrorChannelComms
        }

        /// <summary>The file log entries are appended to; the environment variable CHANNELMANAGEMENT_LOG overrides it.</summary>
        public static string LogFile = Environment.GetEnvironmentVariable("CHANNELMANAGEMENT_LOG") ?? Path.Combine(Path.GetTempPath(), "ChannelManagement.log");

        public static void WriteLog(Exception pException, LogType pLogType = LogType.Exception)
        {
            try
            {
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, pLogType, pException, Environment.NewLine));
            }
            catch (IOException)
            {
            }
        }
    }

    public static class SdlResources
    {
        private static readonly Dictionary<string, string> mTexts = new Dictionary<string, string>
        {
            { "strResult", "Result" },
            { "strResUpdateSucc", "Reservations updated successfully." },
            { "strNotRemVen", "Could not remove the venue from the internet, please try again !" },
            { "strVenInfoRem", "Venue information removed from the internet." },
            { "strRestartServ", "Please restart the PMS service." },
            { "strNotSaveRate", "Could not save the rate, please try again !" }
        };

        public static string getValue(string pKey)
        {
            string lText;
            return mTexts.TryGetValue(pKey, out lText) ? lText : pKey;
        }
    }
}

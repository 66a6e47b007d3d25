/*
 * Appends one timestamped line per call to WMCErrorLog.txt under
 * ManagedWMCRecordClass.strLogFolder.
 */
using System;
using System.IO;

namespace ManagedWMCPlugIn
{
    class ErrorLog
    {
        public static void Message(string msg)
        {
            string traceMessage;
            StreamWriter sw = File.AppendText(ManagedWMCRecordClass.strLogFolder + @"\WMCErrorLog.txt");

            try
            {
                traceMessage = string.Format("{0:G}: {1}.", DateTime.Now, msg);
                sw.WriteLine(traceMessage);
            }
            finally
            {
                // Closing in finally releases the file even if formatting or writing throws.
                sw.Close();
            }
        }
    }
}

/*
 * Runs a short demonstration of AdvancedDebug: an optional first argument picks the log file, then
 * logging is enabled, started, given three lines (one holding a hex dump of an ASCII string) and
 * stopped.
 */
using System;
using System.IO;
using System.Text;

namespace Advanced.Debug.Example
{
    public class Program
    {
        public static void Main(String[] args)
        {
            if (args.Length > 0)
            {
                AdvancedDebug.FileName = args[0];
            }
            AdvancedDebug.Enabled = true;
            AdvancedDebug.Start();
            AdvancedDebug.Add("Example started");
            AdvancedDebug.Add("Dump:" + AdvancedDebug.Pretty(new MemoryStream(Encoding.ASCII.GetBytes("Advanced.Debug example"))));
            AdvancedDebug.Add("Example done");
            AdvancedDebug.Message("Log written to " + AdvancedDebug.FileName);
            AdvancedDebug.Stop();
        }
    }
}

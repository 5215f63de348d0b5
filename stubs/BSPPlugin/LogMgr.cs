// Stand-in for the host framework's log (Obdalia.Int.Pub.Log.LogMgr): lines to standard error.
// Not part of the plug-in.
using System;

namespace Obdalia.Int.Pub.Log
{
    public class LogMgr
    {
        private readonly string _name;

        public LogMgr(string name)
        {
            _name = name;
        }

        public void LogMessage(string message)
        {
            if (Environment.GetEnvironmentVariable("DYNAMICSGP_LOG") == "1")
            {
                Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + _name + "] " + message);
            }
        }
    }
}

/*
 * Entry point that runs one synchronous pass: constructing NLMProcess already triggers the SFTP
 * sync, and processSyncDir handles every file before the final log line.
 */
using ProcessSitecoreNLM.tasks;
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.NewsML;
using log4net;
using ProcessSitecoreNLM.notification;

namespace ProcessSitecoreNLM
{
    class Program
    {
        private static ILog log = LogManager.GetLogger(typeof(Program));
        static void Main(string[] args)
        {
            log.Info("Process NLM started");
            NLMProcess process = new NLMProcess();
            process.processSyncDir();
            log.Info("Process NLM done");
        }
    }
}

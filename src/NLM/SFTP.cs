/*
 * Drives the external SFTP client named in the settings by writing a script to its standard input,
 * to download XML and PDF files, archive a file under a timestamped name, move a file to the error
 * folder, or upload a file. runSync, runMove, runErrorMove and upload each start a new process,
 * send the open and cd commands first, and close input to end the script. Each then reads all
 * output, waits for exit and passes the process to parseLog, which reads the XML log the client
 * was told to write and throws when the exit code is non-zero. Failures are handled differently by
 * each entry point: doSync only logs, runMove mails a report itself, and runErrorMove and upload
 * log and rethrow.
 */
using System;
using log4net;
using System.IO;
using ProcessSitecoreNLM;
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.constants;
using ProcessSitecoreNLM.notification;
using System.Xml.XPath;
using System.Xml;
using System.Diagnostics;

namespace ProcessSitecoreNLM.NLM
{
    class SFTP
    {
        /// <summary>
        /// A relative path, both in the /log= argument and in parseLog, so both resolve against the
        /// current directory of this process, which the started client inherits.
        /// </summary>
        private const string logname = "log.xml";

        private string sftpSession = null;
        private string sftpExec = null;
        private string sftpDir = null;
        private string sftpArchDir = null;
        private string sftpErrorDir = null;
        private string localDownloadDir = null;
        private string winscpArchScriptFile = null;
        private string winscpSyncScriptFile = null;
        private StreamReader sr = null;

        private string outputString = "";

        private ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Settings are read once here. A missing key leaves its field null, and a null field adds
        /// no text to the script lines below, so a command such as cd gets an empty argument.
        /// </summary>
        public SFTP()
        {
            sftpSession = getConfigValue(Constants.WINSCP_SESSION);
            sftpExec = getConfigValue(Constants.WINSCP_EXEC);
            sftpDir = getConfigValue(Constants.SFTP_DIR);
            sftpArchDir = getConfigValue(Constants.SFTP_ARCHIVE_DIR);
            localDownloadDir = getConfigValue(Constants.LOCAL_DOWNLOAD_DIR);
            sftpErrorDir = getConfigValue(Constants.SFTP_ERROR_DIR);
        }

        /*
         * Method to do the SFTP sync from the vendor
         */
        public void doSync()
        {
            log.Info("Started sync");

            try
            {
                runSync();
            }
            catch (Exception e)
            {
                // A sync failure is only logged; no report is sent.
                log.Info("SFTP Failed failed :" + e.Message);
            }
            log.Info("Done with sync");
        }

        /// <summary>
        /// runMove catches its own failures and mails "NewsML Move Failed", so this report goes out
        /// only for an exception that escapes runMove.
        /// </summary>
        public void doMove(String fileName)
        {
            log.Info(" Started Archive");
            try
            {
                runMove(fileName);

            }
            catch (Exception e)
            {
                Report report = new Report();
                report.send("NewsML Tranformation Failed", "Transformation failed for " + fileName + "\nReason: \n"
                                          + e.Message);
            }
            log.Info("Done with Archive");
        }

        public void doErrorMove(String fileName)
        {
            log.Info(" Started Archive");
            try
            {
                runErrorMove(fileName);

            }
            catch (Exception e)
            {
                // runErrorMove logs its errors and throws them on, so the caller knows the move failed.
                throw e;
            }
            log.Info("Done with Archive");
        }
        /// <summary>
        /// Copies every *.xml and *.pdf file in SFTP_DIR into LOCAL_DOWNLOAD_DIR. An error from the
        /// client reaches the caller as parseLog's exception.
        /// </summary>
        public void runSync()
        {
            Process winscp = new Process();
            winscp.StartInfo.FileName = sftpExec;
            winscp.StartInfo.Arguments = "/log=\"" + logname + "\"";
            winscp.StartInfo.UseShellExecute = false;
            winscp.StartInfo.RedirectStandardInput = true;
            winscp.StartInfo.RedirectStandardOutput = true;
            winscp.StartInfo.CreateNoWindow = true;
            winscp.Start();
            // Batch abort stops the script at the first error instead of prompting, and confirm
            // off stops overwrite questions, because nothing answers the redirected input.
            winscp.StandardInput.WriteLine("option batch abort");
            winscp.StandardInput.WriteLine("option confirm off");
            // The session must be open before cd and any transfer, and every later command then
            // runs against SFTP_DIR.
            winscp.StandardInput.WriteLine("open \"" + sftpSession + "\"");
            winscp.StandardInput.WriteLine("cd \"" + sftpDir + "\"");
            winscp.StandardInput.WriteLine("option transfer binary");
            winscp.StandardInput.WriteLine("get *.xml " + localDownloadDir);
            winscp.StandardInput.WriteLine("get *.pdf " + localDownloadDir);
            // Closing input ends the script, so the client exits after its last command instead of
            // waiting for more.
            winscp.StandardInput.Close();

            // Output is drained before WaitForExit, because waiting first can stall once the
            // client fills the redirected output pipe.
            String output = winscp.StandardOutput.ReadToEnd();
            log.Info(output);
            winscp.WaitForExit();
            // Called only after WaitForExit, because parseLog reads ExitCode, which is available
            // only once the process has exited.
            parseLog(winscp);
        }

        /*
         * This method will move the file to the archive directory on the SFTP site
         * and check the WinSCP output xml
         */
        public void runMove(String fileName)
        {
            try
            {
                Process winscp = new Process();
                winscp.StartInfo.FileName = sftpExec;
                winscp.StartInfo.Arguments = "/log=\"" + logname + "\"";
                winscp.StartInfo.UseShellExecute = false;
                winscp.StartInfo.RedirectStandardInput = true;
                winscp.StartInfo.RedirectStandardOutput = true;
                winscp.StartInfo.CreateNoWindow = true;
                winscp.Start();

                winscp.StandardInput.WriteLine("option batch abort");
                winscp.StandardInput.WriteLine("option confirm off");
                winscp.StandardInput.WriteLine("open \"" + sftpSession + "\"");
                winscp.StandardInput.WriteLine("cd \"" + sftpDir + "\"");
                // Appends the milliseconds since the epoch, so story.xml becomes story.xml.<ms>,
                // which may have a fractional part because TotalMilliseconds is a double. The
                // archived copy thus gets a name that differs from earlier copies of the same
                // file.
                String fname = fileName + "." + DateTime.Now.Subtract(new DateTime(1970, 1, 1).ToUniversalTime()).TotalMilliseconds;
                // The file is renamed inside SFTP_DIR first, then the renamed file is moved into
                // the archive directory, whose trailing slash makes it the target folder.
                winscp.StandardInput.WriteLine(" mv " + quoteArg(fileName) + " " + quoteArg(fname));
                winscp.StandardInput.WriteLine(" mv " + quoteArg(fname) + " " + sftpArchDir + "/");
                winscp.StandardInput.Close();

                String output = winscp.StandardOutput.ReadToEnd();
                log.Info(" Output: " + output);
                winscp.WaitForExit();
                parseLog(winscp);
            }
            catch (Exception ae)
            {
                log.Info(ae.Message);
                Report report = new Report();
                report.send("NewsML Move Failed", "Move failed for " + fileName + "\nReason: \n"
                    + ae.Message);
            }

        }

        /*
         * This method will move the file to the error directory on the SFTP site
         * and check the WinSCP output xml
         */
        public void runErrorMove(String fileName)
        {
            try
            {
                Process winscp = new Process();
                winscp.StartInfo.FileName = sftpExec;
                winscp.StartInfo.Arguments = "/log=\"" + logname + "\"";
                winscp.StartInfo.UseShellExecute = false;
                winscp.StartInfo.RedirectStandardInput = true;
                winscp.StartInfo.CreateNoWindow = true;
                winscp.StartInfo.RedirectStandardOutput = true;
                winscp.Start();
                winscp.StandardInput.WriteLine("option batch abort");
                winscp.StandardInput.WriteLine("option confirm off");
                winscp.StandardInput.WriteLine("open \"" + sftpSession + "\"");
                winscp.StandardInput.WriteLine("cd \"" + sftpDir + "\"");
                // Unlike runMove, the file keeps its name when it goes into the error directory.
                winscp.StandardInput.WriteLine(" mv " + quoteArg(fileName) + " " + sftpErrorDir + "/");
                winscp.StandardInput.Close();

                String output = winscp.StandardOutput.ReadToEnd();
                log.Info(" Output: " + output);
                winscp.WaitForExit();
                parseLog(winscp);
            }
            catch (Exception ae)
            {
                log.Info(ae.Message);
                throw;
            }

        }

        public void upload(String fileName)
        {
            try
            {
                Process winscp = new Process();
                winscp.StartInfo.FileName = sftpExec;
                winscp.StartInfo.Arguments = "/log=\"" + logname + "\"";
                winscp.StartInfo.UseShellExecute = false;
                winscp.StartInfo.RedirectStandardInput = true;
                winscp.StartInfo.RedirectStandardOutput = true;
                winscp.StartInfo.CreateNoWindow = true;
                winscp.Start();
                winscp.StandardInput.WriteLine("option batch abort");
                winscp.StandardInput.WriteLine("option confirm off");
                winscp.StandardInput.WriteLine("open " + sftpSession);
                winscp.StandardInput.WriteLine("cd \"" + sftpDir + "\"");
                winscp.StandardInput.WriteLine("option transfer binary");
                // Sends the local file to the current remote directory, SFTP_DIR, as a single
                // quoted argument.
                winscp.StandardInput.WriteLine("put " + quoteArg(fileName));
                winscp.StandardInput.Close();
                String output = winscp.StandardOutput.ReadToEnd();
                log.Info(" Output: " + output);
                winscp.WaitForExit();
                parseLog(winscp);
            }
            catch (Exception ae)
            {
                log.Info(ae.Message);
                // The caller is told that the file was not delivered.
                throw;
            }

        }

        /*
         * Quotes a value so it is passed to a WinSCP script command as one argument
         */
        private String quoteArg(String value)
        {
            // Null becomes an empty quoted argument. CR and LF are stripped so a value cannot
            // start a new script line, and inner quotes are doubled, so a"b.xml becomes
            // "a""b.xml".
            if (value == null) return "\"\"";
            return "\"" + value.Replace("\r", "").Replace("\n", "").Replace("\"", "\"\"") + "\"";
        }

        private void parseLog(Process winscp)
        {
            // Reads the log file that the /log= argument pointed the client at.
            XPathDocument doc = new XPathDocument(logname);

            XmlNamespaceManager mgr = new XmlNamespaceManager(new NameTable());
            // The elements in the log are in the session namespace, so the XPath queries must use
            // the w prefix; unprefixed names would match nothing.
            mgr.AddNamespace("w", "http://winscp.net/schema/session/1.0");
            XPathNavigator nav = doc.CreateNavigator();

            // On a non-zero exit, each message element is logged and a generic exception is
            // thrown, so the client's details remain only in the log.
            if (winscp.ExitCode != 0)
            {
                log.Info("Error occured in SFTP");

                foreach (XPathNavigator errorNode in nav.Select("//w:message", mgr))
                {
                    log.Info("SFTP Error Message" + errorNode.Value);

                }
                throw new Exception("Error in SFTP connection");
            }

            // On success, each file element's filename value is logged, and the count goes to the
            // console.
            XPathNodeIterator it = doc.CreateNavigator().Select("//w:file", mgr);
            Console.WriteLine(String.Format("There are {0} files and subdirectories:",
                                            it.Count));

            foreach (XPathNavigator entryNode in it)
            {
                // Navigate from current element (entry) to the filename/@value using relative path.
                log.Info(entryNode.SelectSingleNode("w:filename/@value", mgr).Value);
            }

        }

        /// <summary>
        /// Returns null when the key is missing from appSettings.
        /// </summary>
        private String getConfigValue(String configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}

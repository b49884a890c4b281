using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.constants;
using ProcessSitecoreNLM.notification;
using log4net;

namespace ProcessSitecoreNLM.NLM
{
    /*
     * This class encapsulates the FTP file downloads.  
     * 
     */
    class FTPDownload
    {
        private String ftpHost = null;
        private String ftpUser = null;
        private String ftpPassword = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(FTPDownload));

        public FTPDownload(String host, String user, String passwd)
        {
            ftpHost = host;
            ftpUser = user;
            ftpPassword = passwd;
        }


        /*
         * This method will get a list of the files from the FTP site specified and 
         * copy all files to the specified file path
         */
        public void downloadFiles(String filePath)
        {
            String[] fileArray = getFileList();
            // A null list means the listing failed; it has already been logged, so there is
            // nothing to download.
            if (fileArray == null) return;

            foreach (String tokenFName in fileArray)
            {
                try
                {
                    // Each file is fetched on its own, so one failed download does not stop the
                    // rest.
                    downloadFile(filePath, tokenFName);


                }
                catch (Exception e)
                {
                    log.Info(e.Message);
                }


            }
        }

        /*
         * Will download the file specified from the FTP site to the specified file path
         */
        public void downloadFile(String filePath, String fileName)
        {
            FileStream fs = null;
            FtpWebResponse response = null;
            try
            {
                // FileMode.Create truncates an existing local file. It is opened before the
                // request, so a failed download deletes it below.
                fs = new FileStream(filePath + @"\" + fileName, FileMode.Create);
                FtpWebRequest req = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpHost + "/" + fileName));
                req.Method = WebRequestMethods.Ftp.DownloadFile; //"RETR"; 
                req.UseBinary = true;
                req.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                response = (FtpWebResponse)req.GetResponse();
                Stream stream = response.GetResponseStream();
                // The response is read in a loop until Read returns 0, because ContentLength may
                // be -1 for FTP downloads.
                int bufferSize = 2048;      //2K Chunks of data to read in.
                int readCount;
                byte[] buffer = new byte[bufferSize];
                readCount = stream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    fs.Write(buffer, 0, readCount);
                    readCount = stream.Read(buffer, 0, bufferSize);
                }
                

                stream.Close();
                fs.Close();
                response.Close();
                
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                // No empty or partial file is left to pass for a completed download.
                if (fs != null)
                {
                    fs.Close();
                    File.Delete(filePath + @"\" + fileName);
                }
                if (response != null) response.Close();
            }
        }
        /*
         * Returns a list of the files on the FTP site
         */
        public String[] getFileList()
        {
            String[] fList;
            StringBuilder result = new StringBuilder();
            WebResponse response = null;
            try
            {
                FtpWebRequest req = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpHost + @"/"));
                req.UseBinary = true;
                req.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                req.Method = WebRequestMethods.Ftp.ListDirectoryDetails; //"LIST"; 
                response = req.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);

                string line = reader.ReadLine();

                while (line != null)
                {
                    // processLine returns null for lines to skip, such as files too new to fetch
                    // or lines the pattern cannot handle.
                    line = processLine(line);
                    if (line != null)
                    {
                        result.Append(line);
                        result.Append("\n");
                    }
                    line = reader.ReadLine();
                }
                // to remove the trailing '\n'
                result.Remove(result.ToString().LastIndexOf('\n'), 1);

                reader.Close();
                response.Close();
                // Each element is a bare file name taken from the listing.
                fList = result.ToString().Split('\n');
                return fList;

            }
            catch (Exception e)
            {
                log.Info(e.Message);
                // Closing the response also closes the stream the reader is on.
                if (response != null) response.Close();
                fList = null;
                return fList;
            }
        }

        /*
         * This method will check the file creation date is less than 5 minutes from
         * the current time
         */
        private String processLine(String line)
        {
            String resVal = null;
            Group dateTimeGrp = null;
            DateTime fileDT;
            // Groups 1 to 10 consume the permissions field and the next four fields of a
            // Unix-style LIST line; group 11 collects the rest, meaning the date, time and name.
            Regex r = new Regex(@"([a-z-]*)(\s)*(\w)*(\s)*(\w)*(\s)*(\w)*(\s)*(\w)*(\s)*([\w\s:.]*)", RegexOptions.IgnoreCase);

            MatchCollection mc = r.Matches(line);
            if (mc.Count > 0)
            {
                Match m = mc[0];
                log.Info("RegEX First Match value :" + m.Value);
                dateTimeGrp = m.Groups[11];
                if (dateTimeGrp.Success)
                {
                    String dtVal = dateTimeGrp.Value;
                    // Empty items are dropped, so padded spacing such as "Jan  5" keeps the indexes.
                    String[] dtValArray = dtVal.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // A line with no date and name, such as "total 8", is skipped.
                    if (dtValArray.Length < 4) return null;
                    // build the date value 
                    String dateVal = dtValArray[0] + " " + dtValArray[1] + " " + dtValArray[2];
                    // name of the file
                    String fileValue = dtValArray[3];
                    // Recent files show a time and no year, so ParseExact uses the current year;
                    // older files show a year instead of the time.
                    String[] format = { "MMM d HH:mm", "MMM d yyyy" };
                    // A null provider means the current culture, so month names must match that
                    // culture.
                    fileDT = DateTime.ParseExact(dateVal, format, null, System.Globalization.DateTimeStyles.None);
                    // A listing shows a time only for the last six months, so a date more than six
                    // months ahead, such as late December seen in January, is from last year.
                    if (fileDT > DateTime.Now.AddMonths(6)) fileDT = fileDT.AddYears(-1);

                    log.Info(fileDT + fileValue);
                    //Check the date if it is less than 5 minutes don't 
                    //get the file

                    DateTime compareTo = DateTime.Now.AddMinutes(-5);
                    // Files changed within the last five minutes are skipped because they may
                    // still be uploading. They are picked up on a later run.
                    if (fileDT.CompareTo(compareTo) >= 0) { }
                    else
                    {
                        resVal = fileValue;
                    }
                }
                else
                {
                    log.Info("\tRegEX Group didn't match");
                }
            }
            return resVal;
        }

        /*
         * This method will delete the specified file on the FTP site
         */
        private void deleteFile(String fileName)
        {
            FtpWebRequest req = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpHost + "/" + fileName));
            req.Credentials = new NetworkCredential(ftpUser, ftpPassword);
            req.Method = WebRequestMethods.Ftp.DeleteFile; //"DELE";
            FtpWebResponse response = (FtpWebResponse)req.GetResponse();
            Stream stream = response.GetResponseStream();
            int bufferSize = 2048;      //2K Chunks of data to read in.
            int readCount;
            byte[] buffer = new byte[bufferSize];
            // The response body of a DELETE is read to the end and thrown away before the response
            // is closed.
            readCount = stream.Read(buffer, 0, bufferSize);
            while (readCount > 0)
            {
                readCount = stream.Read(buffer, 0, bufferSize);

            }
            stream.Close();
            response.Close();
        }


        private String getConfigValue(String configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}

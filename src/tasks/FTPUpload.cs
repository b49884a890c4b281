/*
 * Uploads a local file to an FTP host in 2 KB chunks, optionally into a subdirectory, and mails a
 * Report on success or on transfer failure. getPublicationDir loads a NewsML file from
 * NEWSML_OUTPUT_DIR and returns the FormalName of the first Source Party that has one.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using log4net;
using ProcessSitecoreNLM;
using ProcessSitecoreNLM.constants;
using ProcessSitecoreNLM.notification;


namespace ProcessSitecoreNLM.tasks
{
     /*
      * This is the FTP upload tasks for NewsML file.
      * The transfer is done using FTP
      * If the copy fails the task will email the Editorial Sys Ops Support
      * with the details.
      */
    class FTPUpload
    {
        private String ftpHost = null;
        private String ftpUsername = null;
        private String ftpPassword = null;
        private Report report = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(FTPUpload));

        public FTPUpload(String host, String user, String passwd)
        {
            ftpHost = host;
            ftpUsername = user;
            ftpPassword = passwd;

        }
        /*
			Function: uploadFile

			Description: This function is used to upload the file
							to the droplocation
		*/
        public void uploadFile(String fileName, String dir)
        {
            FileInfo fileInf = new FileInfo(fileName);

            FtpWebRequest reqFTP;
            String uri = null;
            if (dir != null)
            {
                uri = "ftp://" + ftpHost + "/" + dir + "/" + fileInf.Name;
            }
            else
                uri = "ftp://" + ftpHost + "/" + fileInf.Name;
            // A new Report is built for each upload, carrying the file and dir.
            report = new Report(fileName, dir);
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
          
            reqFTP.Credentials = new NetworkCredential(ftpUsername, ftpPassword);
            // With KeepAlive off, the control connection is closed after this upload instead of
            // being kept for reuse.
            reqFTP.KeepAlive = false;
            reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
            reqFTP.UseBinary = true;
            // The length is declared up front from the size of the local file.
            reqFTP.ContentLength = fileInf.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            // Opened outside the try, so a missing or unreadable file throws to the caller and no
            // report is sent.
            FileStream fs = fileInf.OpenRead();
            Stream strm = null;
            try
            {
                strm = reqFTP.GetRequestStream();
                int contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    strm.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                strm.Close();
                fs.Close();
                log.Info(" File :" + fileName + " has been uploaded to server :" + ftpHost);
                // Success also sends a report: the subject names the file and host, and the body
                // is empty.
                report.send(" File :" + fileName + " has been uploaded to server :" + ftpHost, "");
            }
            catch (Exception e)
            {
                log.Info("Upload Error :" + e.Message);
                // Transfer failures are logged and mailed rather than rethrown, so the method
                // returns normally in both cases.
                report.send("FTP Upload Error", e.Message);
            }
            finally
            {
                if (strm != null) strm.Close();
                if (fs != null) fs.Close();
            }
        }

        /* 
         * This method will return the publicationDir from the NewsML
         */
        public String getPublicationDir(String xmlFileName)
        {
            //Load the newsML file
            XmlDocument nml = new XmlDocument();
            XmlTextReader xmlreader = new XmlTextReader(getConfigValue(Constants.NEWSML_OUTPUT_DIR) + @"\" + xmlFileName);
            // With no resolver, external DTDs or entities named in the file are not fetched while
            // it is read.
            xmlreader.XmlResolver = null;
            try
            {
                xmlreader.Read();
                nml.Load(xmlreader);
            }
            finally
            {
                xmlreader.Close();
            }
            XmlNodeList parties = null;
            String publicationDir = null;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nml.NameTable);
            nsmgr.AddNamespace("ce", "http://www.zentatro.com/dtd");
            try
            {
                
                // The path has no prefix, so it matches only elements in no namespace; the ce
                // binding above plays no part in it.
                parties = nml.SelectNodes("//NewsML/NewsItem/NewsComponent/AdministrativeMetadata/Source/Party", nsmgr);

                // The first Party with a FormalName wins, so FormalName="Sports" returns "Sports".
                // The result is null if none matches or the selection fails. Load errors above are
                // not caught and reach the caller.
                foreach (XmlNode node in parties)
                {
                    if (node.Attributes.GetNamedItem("FormalName") != null)
                    {
                        publicationDir = node.Attributes.GetNamedItem("FormalName").Value;
                        break;
                    }
                }
                log.Info("$$ pubDir " + publicationDir);
            }
            catch (Exception e)
            {
                log.Info(e.Message);
            }

            return publicationDir;
        }

        private String getConfigValue(String configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}

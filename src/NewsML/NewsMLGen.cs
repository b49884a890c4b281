using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.XPath;
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.constants;
using ProcessSitecoreNLM.notification;
using ProcessSitecoreNLM.tasks;
using log4net;

namespace ProcessSitecoreNLM.NewsML
{
   /*
    * This class will generate the newsml file for send to downstream
    * It takes the NLM xml file as input and create a newsml output file
    * in the specified output directory
    */
    class NewsMLGen
    {
        private String nlmFileName = null;

        private String transformXSL = null;

        private String newsMLOutputDir = null;

        private String nlmInputDir = null;

        private String newsMLDropDir = null;

        private Report report = null;

        private List<String> imageList = new List<String>();

        private List<String> filesList = new List<String>();

        private NLM.NLMXMLObject nlmObj = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(NewsMLGen));

        /*
         * Constructor to initalize the NLM file and the XSL to be used 
         * to do the transform
         */
        public NewsMLGen(String nlmInputDir, String newsMLOutputDir, String newsMLDropDir, String nlmFileName, String transformXSL)
        {
            this.nlmInputDir = nlmInputDir;
            this.newsMLOutputDir = newsMLOutputDir;
            this.nlmFileName = nlmFileName;
            this.transformXSL = transformXSL;
            this.newsMLDropDir = newsMLDropDir;
            log.Info("###NLMInputDir=" + this.nlmInputDir);
            report = new Report();

        }

        /*
         * Method to be called to start the transform.
         * The above constructor must have been called prior to this method.
         */
        public void doCreate()
        {
            // Both names stay null until the NLM object is built, so a failure before then leaves
            // no temp file behind to delete.
            String cleanfName = null;
            String newsMLoutputFile = null;
			try
            {
                nlmObj = new NLMXMLObject(nlmFileName);
                nlmObj.populate();

                // The entry is recorded as an add before the transform runs, so it stays recorded
                // even if the transform or validation later fails.
                nlmObj.updateAddEntry();
                cleanfName = cleanupNLMQuotes(this.nlmFileName);
                // The output is named after the article ID, so a later add for the same article
                // overwrites the earlier output.
                newsMLoutputFile = nlmObj.articleID + ".xml";
                // The transform reads the quote-cleaned copy, not the original file.
                String newsMLOutput = doNewsMLTransform(cleanfName, newsMLoutputFile);
                Validation valid = new Validation(newsMLOutput);
                // A failed validation only sends an email; the method still returns normally and
                // the caller sees no error.
                if (!valid.load())
                {
                    report.send("NewsML Failed Validation", " Please check the NewsML for article " + nlmObj.articleID);
                }
                log.Info("Done with the NewsML transform");
                // The temp copy is deleted only on success; if an earlier step throws, the copy is
                // left in the input folder.
                deleteTempFile(cleanfName);
                log.Info("Done cleaning up...temp NLM file");
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                // "throw e" resets the stack trace, so the log line above holds the only record of
                // where the error started.
                throw e;
            }
        }

        /*
         * Method to be called to start delete
         * The above constructor must have been called prior to this method.
         */
        public void doDelete()
        {
            String cleanfName = null;
            String newsMLoutputFile = null;
            try
            {
                nlmObj = new NLMXMLObject(nlmFileName);
                nlmObj.populate();

                nlmObj.updateDeleteEntry();
                cleanfName = cleanupNLMQuotes(this.nlmFileName);
                // The "_del" suffix keeps a delete's output apart from the add output for the same
                // article ID.
                newsMLoutputFile = nlmObj.articleID + "_del.xml";
                String newsMLOutput =  doNewsMLTransform(cleanfName, newsMLoutputFile);
                
                log.Info("Done with the NewsML transform");
                deleteTempFile(cleanfName);
                log.Info("Done cleaning up...temp NLM file");
                try
                {
                    // The copy overwrites any file of the same name already in the drop folder.
                    System.IO.File.Copy(newsMLOutput, newsMLDropDir + @"\" + newsMLoutputFile, true);
                }
                catch (Exception fe)
                {
                    log.Info(fe.Message);
                    report.send("NewsML Copy to drop location failed for " + newsMLoutputFile,
                                            " Please check the privileges on " + newsMLDropDir);
                }
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                throw e;
            }
        }

        /*
        * Private method to do the transform 
        */
        private String doNewsMLTransform(String cleanfName ,String fName)
        {
            String newsMLoutputFile = null;
            try
            {
                log.Info(" file to be parsed: " + nlmInputDir + @"\" + cleanfName + " by XSL " + this.transformXSL);
                /* we have an NLM file parse the file and create
                 * the NewsML outpu file
                 */
                NewsMLTransform newsMLTrans = new NewsMLTransform(nlmInputDir + @"\" + cleanfName,
                                                                                             transformXSL);
                // The output folder is read from configuration here, not taken from
                // newsMLOutputDir, so the constructor argument has no effect on where the file is
                // written.
                newsMLoutputFile = getConfigValue(Constants.NEWSML_OUTPUT_DIR) + @"\" + fName;



                log.Info("NLM File##" + cleanfName + ": XSL FILE##" + this.transformXSL + "NEWSML File##" + (newsMLoutputFile));

                newsMLTrans.doTransformStringSaxon(newsMLoutputFile);
                return newsMLoutputFile;
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                throw e;
            }
        }

        /* This method will clean any quotes errors in the
         * NLM file.
         * It will create a copy of the file and replace the quotes with char quotes
         */
        private String cleanupNLMQuotes(String fileName)
        {
            System.IO.StreamReader streamReader = null;
            System.IO.StreamWriter streamWriter = null;
            // The temp name is the original name with a prefix, in the same input folder; for
            // example "a.xml" becomes "newsML_temp_a.xml".
            String newFileName = "newsML_temp_" + fileName;
            try
            {
                String path = nlmInputDir + @"\" + fileName;
                streamReader = new System.IO.StreamReader(path);
                string data = streamReader.ReadToEnd();
                streamReader.Close();
                // Only the hex entity spellings of curly double quotes are replaced; literal curly
                // quote characters and decimal entities are left as they are.
                data = System.Text.RegularExpressions.Regex.Replace(data, "(&#x201C;|&#x201D;)", "\"");
                // The same rule applies to curly single quotes, which become ASCII apostrophes.
                data = System.Text.RegularExpressions.Regex.Replace(data, "(&#x2019;|&#x2018;)", "'");
                path = nlmInputDir + @"\" + newFileName;
                streamWriter = new System.IO.StreamWriter(path);
                streamWriter.Write(data);
                streamWriter.Close();
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                // If reading or writing fails, the original name is returned, so the transform
                // runs on the uncleaned file. deleteTempFile then leaves the original input alone.
                newFileName = fileName;
            }
            finally
            {
                if (streamReader != null) streamReader.Close();
                if (streamWriter != null) streamWriter.Close();
            }
            return newFileName;
        }

        /// <summary>
        /// A missing file and a failed delete are both only logged, never thrown.
        /// </summary>
        private void deleteTempFile(String fileName)
        {
            // The original input is not a temp copy; it is what a failed cleanup hands back.
            if (fileName.Equals(nlmFileName)) return;
            String path = nlmInputDir + @"\" + fileName;
            log.Info("temp File : " + path);
            if (System.IO.File.Exists(path))
            {
                log.Info("file exists for delete");
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (Exception)
                {
                    log.Info("couldn't delete the file " + path);
                }
            }
            else
            {
                log.Info("file doesn't exist for delete");
            }

        }

        private String getConfigValue(String configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }

    }
}

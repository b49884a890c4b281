/*
 * Runs one pass over the sync directory. The constructor reads three directory paths from app
 * settings, creates a Report, and calls doSync on a new SFTP instance, so doSync has run before
 * any file is listed. processSyncDir then takes each .xml file in ordinal name order and copies it
 * into the NLM input directory, which is the same setting NewsMLProcess reads. It passes the file
 * on as a delete (name contains _Del or _del) or a create, then moves the XML and any matching PDF
 * into the processed directory. Any failure sends a report and moves the copy to the error
 * directory instead.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using ProcessSitecoreNLM.constants;
using log4net;
using ProcessSitecoreNLM.NewsML;
using ProcessSitecoreNLM.tasks;
using ProcessSitecoreNLM.notification;

namespace ProcessSitecoreNLM.NLM
{
    class NLMProcess
    {
        /// <summary>
        /// Messages are logged under the Program logger name, not under this class's name.
        /// </summary>
        private ILog log = LogManager.GetLogger(typeof(Program));

        private string syncNLMPath = null;
        private string processNLMPath = null;
        private string newsMLPath = null;
        private SFTP sftp = null;
        private Report report = null;

        public NLMProcess()
        {
            syncNLMPath = getConfigValue(Constants.NLM_SYNC_DIR);
            processNLMPath = getConfigValue(Constants.NLM_INPUT_DIR);
            newsMLPath = getConfigValue(Constants.NEWSML_OUTPUT_DIR);
            report = new Report();

            sftp = new SFTP();
            sftp.doSync();
        }

        public void processSyncDir()
        {
            string destinationPath = null;
            FileInfo fileMove = null;
            DirectoryInfo nlmFeedInfo = new DirectoryInfo(syncNLMPath);

            // Only .xml files are listed here; a PDF beside one is found through the name derived
            // below.
            FileInfo[] nlmFiles = nlmFeedInfo.GetFiles("*.xml");
            // By name, as Windows lists them, so an article's add runs before its _Del
            Array.Sort(nlmFiles, (a, b) => String.CompareOrdinal(a.Name, b.Name));
            foreach (FileInfo fi in nlmFiles)
            {
                log.Info(fi);
                fileMove = null;
                
                /*Create pdf filename */
                string pdfFileName = fi.Name;
                // The PDF name is the text between the first underscore and ".xml" (matched
                // case-insensitively). For example, "ABC_12345.xml" gives "12345.pdf" and
                // "ABC_12345_Del.xml" gives "12345_Del.pdf". With no underscore, IndexOf returns
                // -1, indexOne becomes 0, and the whole base name is used.
                int indexOne = pdfFileName.IndexOf("_");
                indexOne++;
                int indexTwo = pdfFileName.IndexOf(".xml", StringComparison.OrdinalIgnoreCase);
                pdfFileName = pdfFileName.Substring(indexOne, indexTwo - indexOne);
                pdfFileName+=".pdf";

                // pathFrom first names the copy in the input directory; it is reused below for the
                // processed and error destinations.
                string pathFrom = processNLMPath + "\\" + fi.Name;
                //Delete PDF file before being copied//
                string pdfFile = getConfigValue(Constants.NLM_PROCESSED)+"\\"+pdfFileName;
                // Any exception in these steps lands in the catch below, including one rethrown by
                // generateNewsML or deleteNewsML.
                try
                {
                    /* copy xml file to process folder, this will not conflict
                     * with sitecore input file system watcher if ignore file 
                     * disable */
                    File.SetAttributes(fi.FullName, FileAttributes.Normal);
                    // An earlier copy with the same name is overwritten; the attribute reset above
                    // lets the sync original be deleted at the end even if it was read-only.
                    fi.CopyTo(pathFrom, true);

                    // fileMove tracks the input-directory copy, and only its Name is handed to the
                    // transform.
                    fileMove = new FileInfo(pathFrom);
                    
                    /*
                     * Do Transformation 
                     */
                    if (fi.Name.Contains("_Del") || fi.Name.Contains("_del"))
                        deleteNewsML(fileMove.Name);
                    else
                    {
                        generateNewsML(fileMove.Name);
                        // On the create path the PDF is copied, not moved, so the sync copy is
                        // still there for the move to the processed directory below.
                        if(File.Exists(syncNLMPath + "\\" + pdfFileName))
                            File.Copy(syncNLMPath + "\\" + pdfFileName, newsMLPath + "\\" + pdfFileName, true);
                    }

                    /* Move files to sent_files, delete 
                     * original instance and copy PDF
                     * file if available. 
                     */
                    destinationPath = getConfigValue(Constants.NLM_PROCESSED);
                    pathFrom = destinationPath + "\\" + fileMove.Name;
                    // Existing files in the processed directory are deleted first, because MoveTo
                    // and File.Move throw when the destination already exists.
                    if (File.Exists(pathFrom)) 
                        File.Delete(pathFrom);
                    if (File.Exists(pdfFile)) 
                        File.Delete(pdfFile);

                    fileMove.MoveTo(pathFrom);
                    // The PDF is moved only when a file with the derived name sits in the sync
                    // directory; doMove is then called for the PDF name and afterwards for the XML
                    // name.
                    if (File.Exists(syncNLMPath + "\\" + pdfFileName))
                    {
                        File.Move(syncNLMPath + "\\" + pdfFileName, pdfFile);
                        sftp.doMove(pdfFileName);
                    }
                    sftp.doMove(fi.Name);
                    // The sync original is deleted last. The error path below also deletes it
                    // after moving the copy, so a failed file is not listed again on the next run
                    // unless that cleanup itself throws.
                    fi.Delete();
                }
                catch (Exception e)
                {
                    report.send("NewsML Tranformation Failed", "Transformation failed for "+fi.Name+"\nReason: \n"+e.Message);
                    // Cleanup errors are only logged, so one bad file does not stop the loop over
                    // the remaining files.
                    try
                    {
                        destinationPath = getConfigValue(Constants.NLM_ERROR);
                        pathFrom = destinationPath + "\\" + fileMove.Name;
                        if (File.Exists(pathFrom)) File.Delete(pathFrom);
                        fileMove.MoveTo(pathFrom);
                        sftp.doErrorMove(fi.Name);
                        fi.Delete();
                    }
                    catch (Exception ex)
                    {
                        log.Info(ex.Message);
                    }

                }
            }
        }

        /*This function will delete a file */
        private void deleteFile(string fileFullName)
        {
            log.Info("Delete File : "+fileFullName);
            // A missing file is logged and skipped, and a delete error is logged and swallowed, so
            // callers never see an exception from here.
            if (File.Exists(fileFullName))
            {
                log.Info("file exists for delete");
                try
                {
                    File.Delete(fileFullName);
                }catch(Exception)
                {
                    log.Info("couldn't delete the file "+fileFullName);
                }
            }
            else
                log.Info("file doesn't exist for delete");
        }

        /* This function will create a NewsML file */
        private void generateNewsML(string nlmFileName)
        {
            // The exception is logged and rethrown so that processSyncDir's catch sends the report
            // and diverts the file to the error directory.
            try
            {
                NewsMLProcess newsMLProcess = new NewsMLProcess(nlmFileName);
                newsMLProcess.doProcessCreate();
            }catch(Exception e)
            {
                log.Info(e.Message);
                throw e;
            }
        }

        /* This function will generate a NewsML Deletion file */
        private void deleteNewsML(string nlmFileName)
        {
            // Like generateNewsML, this logs and rethrows so that the caller handles the failure.
            try
            {
                NewsMLProcess newsMLProcess = new NewsMLProcess(nlmFileName);
                newsMLProcess.doProcessDelete();
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                throw e;
            }
        }

        /* Utility */
        private string getConfigValue(string configName)
        {
            // A key absent from appSettings yields null.
            return ConfigurationManager.AppSettings[configName];
        }
    }
}

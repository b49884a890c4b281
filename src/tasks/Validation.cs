/*
 * Checks whether a file parses as XML. load returns true on success; on failure it returns false
 * and keeps the exception message for getErrorMesg. dispose closes the reader that load opened,
 * whichever way load ended.
 */
using System;
using System.Xml;
using log4net;


namespace ProcessSitecoreNLM.tasks
{
    /**
     * Validation class to validate if
     * the input xml file is a valid xml file
     **/

    class Validation
    {
        private static ILog log = LogManager.GetLogger(typeof(Validation));

        private XmlDocument xmlDoc = null;
        private XmlTextReader reader = null;
        private string xmlFile = null;
        private string errorMesg = null;

        public Validation(string xmlFile)
        {
            this.xmlFile = xmlFile;
        }

        public bool load()
        {
            try
            {
                xmlDoc = new XmlDocument();
                reader = new XmlTextReader(xmlFile);
                // No external resource is resolved, so the file is judged only on its own text.
                reader.XmlResolver = null;
                reader.Read();
                xmlDoc.Load(reader);
                return true;
            }
            catch (Exception e)
            {
                xmlDoc = null;
                // Only the most recent failure message is kept, and a later successful load does
                // not clear it.
                errorMesg = e.Message;
                log.Info(e.Message);
                return false;
            }
        }

        public string getErrorMesg()
        {
            return errorMesg;
        }

        public void dispose()
        {
            xmlDoc = null;
            if(reader != null)
                reader.Close();
        }
    }
}

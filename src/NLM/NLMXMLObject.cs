/*
 * Reads article metadata from an NLM XML file in the input directory and writes it to the
 * processing_list table through MySqlDBObject. The constructor only stores the file name and
 * creates the database helper, so no file is opened until populate runs. populate must come first:
 * updateAddEntry converts the date strings it fills, and updateDeleteEntry needs the articleID it
 * sets.
 */
using System;
using System.Linq;
using System.Xml;
using log4net;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using ProcessSitecoreNLM.database;
using ProcessSitecoreNLM.constants;

namespace ProcessSitecoreNLM.NLM
{
    class NLMXMLObject
    {
        private static ILog log = LogManager.GetLogger(typeof(NLMXMLObject));
        /* paramaters */
        private string _xmlFile = null;
        private string filePath = null;
        /* item attributes */
        public string articleID = null;
        public string publishDate = null;
        public string createdDate = null;
        public string modifiedDate = null;
        public string issueDate = null;
        public string article_title = null;
        public string jid = null;
        public string update = null;
        /*dbhelper*/
        private MySqlDBObject dbObject = null;

        public NLMXMLObject(string xmlFile)
        {
            //XML file name
            _xmlFile = xmlFile;
            //Initialize Database Object
            dbObject = new MySqlDBObject();
        }

        public string XmlFile
        {
            get { return _xmlFile; }
            set { _xmlFile = value; }
        }

        /*
         * This function will populate data from xml file
         */
        public void populate()
        {
            string storyDateTime = "";
            string lastUpdateDateTime = "";
            XmlNode n;
            XmlNode metaGroup = null;
            /* Open XML file */
            XmlDocument xmlDoc = new XmlDocument();

            /** Get File Path **/
            filePath = getConfigValue(Constants.NLM_INPUT_DIR);

            log.Info("_xmlFile for getArticle " + filePath + "\\" + _xmlFile);
            /** Load XML file **/
            XmlTextReader reader = new XmlTextReader(filePath + "\\" + _xmlFile);
            // With the resolver cleared, no external resource is fetched while loading. The
            // finally block closes the reader even when Load throws.
            reader.XmlResolver = null;
            try
            {
                reader.Read();

                xmlDoc.Load(reader);
            }
            finally
            {
                reader.Close();
            }

            // SelectSingleNode returns null for an absent path, so a file lacking article-id,
            // journal-id or article-title throws a NullReferenceException here. When several
            // article-id elements exist, the first in document order is taken.
            n = xmlDoc.SelectSingleNode("//article/front/article-meta/article-id");
            articleID = n.InnerText;

            n = xmlDoc.SelectSingleNode("//article/front/journal-meta/journal-id");
            jid = n.InnerText;

            n = xmlDoc.SelectSingleNode("//article/front/article-meta/title-group/article-title");
            article_title = n.InnerText;

            // Only the first pub-date's pub-type is kept; MySqlDBObject treats the value
            // "ecorrected" specially.
            n = xmlDoc.SelectSingleNode("//article/front/article-meta/pub-date");
            if (n != null)
            {
                XmlAttribute pubDateAttribute = n.Attributes["pub-type"];
                if (pubDateAttribute != null)
                {
                    update = pubDateAttribute.Value;
                }
            }

            metaGroup = xmlDoc.SelectSingleNode("//article/front/article-meta/custom-meta-group");

            // A missing custom-meta-group throws here, and every child must contain both meta-name
            // and meta-value.
            foreach (XmlNode info in metaGroup.ChildNodes)
            {
                log.Info(info.SelectSingleNode("meta-name").InnerText + " Value : " + info.SelectSingleNode("meta-value").InnerText);
                if (info.SelectSingleNode("meta-name").InnerText.Equals("story_datetime"))
                {
                    storyDateTime = info.SelectSingleNode("meta-value").InnerText;

                    publishDate = storyDateTime;
                    // modifiedDate starts as the story time and is replaced below only by a
                    // strictly later update time.
                    if(modifiedDate==null || modifiedDate.Length == 0)
                        modifiedDate = storyDateTime;

                    createdDate = storyDateTime;
                }
                else if (info.SelectSingleNode("meta-name").InnerText.Equals("lastupdated_datetime"))
                {
                    lastUpdateDateTime = info.SelectSingleNode("meta-value").InnerText;
                }
                else if (info.SelectSingleNode("meta-name").InnerText.Equals("issue_date"))
                {
                    issueDate = info.SelectSingleNode("meta-value").InnerText;
                }

            }

            // Both strings must be non-empty for the comparison to run. For example, a story at
            // 10:00 and a last update at 11:00 the same day make modifiedDate the update string,
            // while an equal or earlier update keeps the story time. Convert.ToDateTime parses
            // with the current culture and throws on text it cannot parse.
            if (storyDateTime.Length > 0 && lastUpdateDateTime.Length > 0)
            {
                DateTime storyDate = Convert.ToDateTime(storyDateTime);
                DateTime lastUpdatedDate = Convert.ToDateTime(lastUpdateDateTime);
                if (lastUpdatedDate.CompareTo(storyDate) > 0)
                    modifiedDate = lastUpdateDateTime;
            }
            
        } //populate

        /*
         * This function will update the Database 
         */
        public void updateAddEntry()
        {
            // Convert.ToDateTime returns DateTime.MinValue for a null string, so a missing
            // issue_date is saved as that minimum date rather than failing.
            dbObject.saveProcessingList(articleID, jid, getDateTime(publishDate), getDateTime(createdDate), getDateTime(modifiedDate), getDateTime(issueDate), article_title, update);

        }

        public void updateDeleteEntry()
        {
            // This marks the existing row using the articleID that populate set.
            dbObject.updateProcessDelete(articleID);
        }

        /* Utility functions*/

        private DateTime getDateTime(string dateTime)
        {
            return Convert.ToDateTime(dateTime);
        }

        /* Get Configuration value */
        private string getConfigValue(string configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}

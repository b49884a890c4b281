/*
 * Emails a subject and body to the comma-separated recipient list read from app settings. The list
 * is read when the Report is constructed, and a new SMTP instance handles delivery on each send.
 * Both constructors load the recipients; one also stores an article id and a publication.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using ProcessSitecoreNLM.database;
using log4net;
using ProcessSitecoreNLM.constants;

namespace ProcessSitecoreNLM.notification
{
    class Report
    {
        private static ILog log = LogManager.GetLogger(typeof(Report));

        private string articleId = null;
        private string publication = null;
        private List<string> recipients = new List<string>();
        private string adminEmail = null;

        public Report(string articleId, string publication)
        {
            this.articleId = articleId;
            this.publication = publication;

            recipients = getRecipients();
        }

        public Report()
        {
            recipients = getRecipients();
        }

        public void send(string subject,string bodyContent)
        {
            SMTP smtp = new SMTP();
            
            smtp.sendMessage(subject, bodyContent, recipients);
        }

        private List<string> getRecipients()
        {
            List<string> ls = new List<string>();
            
            adminEmail = getConfigValue(Constants.SMTP_RECIPIENTS);
            ls.AddRange(getList(adminEmail));

            return ls;
        }
       
        private List<string> getList(string email)
        {
            try
            {
                // A missing setting makes Split throw on null, which is caught and yields an empty
                // list, so send then mails no one. Entries keep any surrounding spaces after the
                // split; SMTP trims each one before use.
                return new List<string>(email.Split(','));
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        private string getConfigValue(string configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}

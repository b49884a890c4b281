/*
 * Sends plain-text UTF-8 mail using a host, port and sender read from app settings at
 * construction. Each recipient is trimmed and checked against a simple pattern first; a
 * non-matching address is skipped without logging. A send failure is logged and swallowed, so in
 * the list overload the next recipient is still tried. Only the list overload sets network
 * credentials on the client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Configuration;
using System.Net.Mime;
using System.Net.Sockets;
using log4net;
using ProcessSitecoreNLM.constants;

namespace ProcessSitecoreNLM.notification
{
    class SMTP
    {
        private static ILog log = LogManager.GetLogger(typeof(SMTP));
        private string host = null;
        private string port = null;
        private string sender = null;
        
        public SMTP()
        {
            host = getConfigValue(Constants.SMTP_HOST);
            port = getConfigValue(Constants.SMTP_PORT);
            sender = getConfigValue(Constants.SMTP_SENDER);
        }

        /*
         * Send Message 
         * */ 
        public void sendMessage(string subject, string bodyContent, List<string> recipients)
        { 
            foreach (string sendTo in recipients)
            {
                if (validateEmailAddress(sendTo.Trim()))
                {
                    log.Info("Valid email : " + sendTo);

                    try
                    {
                        MailMessage mail = new MailMessage(sender, sendTo.Trim(), subject, bodyContent);
                        mail.BodyEncoding = Encoding.UTF8;
                        // The port is converted for each message, so a non-numeric setting throws
                        // inside the try and is logged like a send failure.
                        SmtpClient client = new SmtpClient(host, Convert.ToInt32(port));
                        client.Credentials = new System.Net.NetworkCredential("YOUR_SMTP_USERNAME", "YOUR_SMTP_PASSWORD"); 
                        client.Send(mail);
                        log.Info("notification was sent out.");
                    }
                    catch (Exception e)
                    {
                        log.Info(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the list overload, Trim is called outside any try here, so a null address throws
        /// to the caller.
        /// </summary>
        public void sendMessage(string subject, string bodyContent, string sendTo)
        {
            if (validateEmailAddress(sendTo.Trim()))
            {
                log.Info("Valid email : " + sendTo);

                try
                {
                    MailMessage mail = new MailMessage(sender, sendTo.Trim(), subject, bodyContent);
                    mail.BodyEncoding = Encoding.UTF8;
                    SmtpClient client = new SmtpClient(host, Convert.ToInt32(port));

                    client.Send(mail);
                    log.Info("notification was sent out.");
                }
                catch (Exception e)
                {
                    log.Info(e.Message);
                }
            }
        }

        /*Validate Email Address*/
        private Boolean validateEmailAddress(String emailAddress)
        {
            try
            {
                // The pattern is unanchored. Any text that contains word characters, an @, a
                // label, a dot and two or three letters matches, even with extra text around it,
                // and a longer ending still matches on its first letters.
                System.Text.RegularExpressions.Regex objNaturalPattern = new System.Text.RegularExpressions.Regex("\\w+@[a-zA-Z0-9_-]+?\\.[a-zA-Z]{2,3}");
                if (objNaturalPattern.IsMatch(emailAddress))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private string getConfigValue(string configName)
        {
            return System.Configuration.ConfigurationManager.AppSettings[configName];
        }
    }
}

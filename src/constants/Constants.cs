/*
 * Holds the appSettings key names that the other classes pass to ConfigurationManager.AppSettings,
 * for the database, SMTP, SFTP client, directory and XSL settings.
 */
using System;

namespace ProcessSitecoreNLM.constants
{
    class Constants
    {
        public Constants()
        {
        }

        /// <summary>
        /// Each value matches its field name, so the key in the config file reads the same as the
        /// constant.
        /// </summary>
        public static String CONN_STRING = "CONN_STRING";
        public static String SMTP_HOST = "SMTP_HOST";
        public static String SMTP_PORT = "SMTP_PORT";
        public static String SMTP_RECIPIENTS = "SMTP_RECIPIENTS";
        public static String SMTP_SENDER = "SMTP_SENDER";

        public static String WINSCP_SESSION = "WINSCP_SESSION";
        public static String WINSCP_EXEC = "WINSCP_EXEC";
        public static String WINSCP_SYNC_SCRIPT_FILE = "WINSCP_SYNC_SCRIPT_FILE";
        public static String WINSCP_ARCH_SCRIPT_FILE = "WINSCP_ARCH_SCRIPT_FILE";
 

        public static String SFTP_DIR = "SFTP_DIR";
        public static String SFTP_ARCHIVE_DIR = "SFTP_ARCHIVE_DIR";
        public static String SFTP_ERROR_DIR = "SFTP_ERROR_DIR";
        public static String LOCAL_DOWNLOAD_DIR = "LOCAL_DOWNLOAD_DIR";
        public static String NLM_INPUT_DIR = "NLM_INPUT_DIR";
        public static String NLM_SYNC_DIR = "NLM_SYNC_DIR";
        public static String NLM_PROCESSED = "NLM_PROCESSED";
        public static String NLM_ERROR = "NLM_ERROR";
        public static String NEWSML_DROP_DIR = "NEWSML_DROP_DIR";
        public static String NEWSML_OUTPUT_DIR = "NEWSML_OUTPUT_DIR";
        
        /// <summary>
        /// The one exception: NEWSMLXSL_PATH looks up the key NEWSMLXSL.
        /// </summary>
        public static String NEWSMLXSL_PATH = "NEWSMLXSL";
    }
}

/*
 * Shared helpers for the tests. They make a fresh work folder under the temp folder and set it as
 * the current folder, build unique ids, and write small NLM articles. They also return the To
 * addresses of maildir messages that hold some text, and read an article's processing_list row
 * through the CONN_STRING setting.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;

// The tests change the current folder, which the program's relative settings resolve against.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ProcessSitecoreNLM.Tests
{
    static class Fixture
    {
        /* The repository root, where services.sh keeps the maildir in work/mail */
        public static readonly string Root = findRoot(AppDomain.CurrentDomain.BaseDirectory);

        /* A fresh working folder laid out as start.sh lays out work/, made the current folder */
        public static string NewWorkFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // name.
            string dir = Path.Combine(Path.GetTempPath(), "nlm-test-" + Guid.NewGuid().ToString("N"));
            foreach (string sub in new[] { "vendor/feed", "vendor/archive", "vendor/error", "nlm/sync", "nlm/input",
                                           "nlm/processed", "nlm/error", "newsml/output", "newsml/drop" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            Environment.CurrentDirectory = dir;
            return dir;
        }

        public static string UniqueId(string prefix)
        {
            // Ticks makes the id differ between runs, so rows left in the shared database by
            // earlier runs do not match.
            return prefix + DateTime.Now.Ticks;
        }

        /* Writes an NLM article whose title and body hold the entity forms of curly quotes */
        public static void WriteNlm(string path, string id, string pubType = "epub",
                                    string story = "2026-12-01 10:00:00", string updated = "2026-12-02 10:00:00")
        {
            // The article carries the id as a pii article-id, the journal JNL, a pub-date of the
            // given type, and story, last-updated and issue times as custom-meta pairs.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<article><front>"
                + "<journal-meta><journal-id>JNL</journal-id></journal-meta><article-meta>"
                + "<article-id pub-id-type=\"pii\">" + id + "</article-id>"
                + "<title-group><article-title>Title of &#x201C;" + id + "&#x201D;</article-title></title-group>"
                + "<pub-date pub-type=\"" + pubType + "\"><year>2026</year></pub-date><custom-meta-group>"
                + "<custom-meta><meta-name>story_datetime</meta-name><meta-value>" + story + "</meta-value></custom-meta>"
                + "<custom-meta><meta-name>lastupdated_datetime</meta-name><meta-value>" + updated + "</meta-value></custom-meta>"
                + "<custom-meta><meta-name>issue_date</meta-name><meta-value>2026-12-01 00:00:00</meta-value></custom-meta>"
                + "</custom-meta-group></article-meta></front><body><p>It&#x2019;s the body.</p></body></article>");
        }

        /* The To address of each mail in the maildir whose headers or body hold text */
        public static List<string> MailsTo(string text)
        {
            List<string> to = new List<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "work/mail/new")))
            {
                // Line endings are normalised first, so the first blank line splits header from
                // body whether the mail used CRLF or LF.
                string mail = File.ReadAllText(file).Replace("\r\n", "\n");
                int split = mail.IndexOf("\n\n");
                string head = mail.Substring(0, split);
                string body = mail.Substring(split + 2);
                // The base64 text is joined into one line before decoding, so the search below
                // runs on the plain body.
                if (head.Contains("Content-Transfer-Encoding: base64"))
                    body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "")));
                if (!(head + body).Contains(text)) continue;
                foreach (string line in head.Split('\n'))
                    if (line.StartsWith("To: ")) to.Add(line.Substring(4));
            }
            // Sorting lets tests compare against a fixed array, for example editor@ before ops@.
            to.Sort();
            return to;
        }

        /* process_flag, complete_flag and modified_date of an article's row, or null */
        public static object[] Row(string articleId)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.AppSettings["CONN_STRING"]))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("select process_flag, complete_flag, modified_date from processing_list where article_number=@id", conn);
                cmd.Parameters.AddWithValue("@id", articleId);
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // An article with no row gives null rather than an empty array.
                    if (!reader.Read()) return null;
                    // The three columns come back as int, int and DateTime, which is what the
                    // tests compare against.
                    return new object[] { reader.GetInt32(0), reader.GetInt32(1), reader.GetDateTime(2) };
                }
            }
        }

        /// <summary>
        /// Walks up parent folders until one holds the solution file; if none does,
        /// GetDirectoryName eventually gives null and Path.Combine throws.
        /// </summary>
        private static string findRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "ProcessSitecoreNLM.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}

using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.NewsML;
using ProcessSitecoreNLM.tasks;
using Xunit;

namespace ProcessSitecoreNLM.Tests
{
    public class JobTests
    {
        [Fact]
        public void DeleteFileFlagsRowAndDropsDeleteNewsML()
        {
            string dir = Fixture.NewWorkFolder();
            string id = Fixture.UniqueId("D");
            Fixture.WriteNlm(dir + "/vendor/feed/JNL_" + id + ".xml", id);
            // A second file for the same id, with a _Del suffix; the test expects it to set
            // process_flag to 2 and to produce a lowercase _del NewsML in both output and drop.
            Fixture.WriteNlm(dir + "/vendor/feed/JNL_" + id + "_Del.xml", id);
            // A quote cleanup that cannot write its temp copy leaves the input to be processed
            Directory.CreateDirectory(dir + "/nlm/input/newsML_temp_JNL_" + id + ".xml");

            new NLMProcess().processSyncDir();

            Assert.True(File.Exists(dir + "/nlm/processed/JNL_" + id + ".xml"));
            Assert.Equal(2, Fixture.Row(id)[0]);
            Assert.True(File.Exists(dir + "/newsml/output/" + id + "_del.xml"));
            Assert.True(File.Exists(dir + "/newsml/drop/" + id + "_del.xml"));
            Assert.Single(Directory.GetFiles(dir + "/vendor/archive", "JNL_" + id + "_Del.xml.1*"));
        }

        [Fact]
        public void FailedFileIsReportedAndMovedAsideAndTheRunGoesOn()
        {
            string dir = Fixture.NewWorkFolder();
            string id = Fixture.UniqueId("F");
            string bad = "BAD_" + id + ".xml";
            // Unclosed tags make the transform fail for this file, while the good article beside
            // it must still reach newsml/output, which shows the run continues.
            File.WriteAllText(dir + "/vendor/feed/" + bad, "<article><front>");
            Fixture.WriteNlm(dir + "/vendor/feed/JNL_" + id + ".xml", id);

            new NLMProcess().processSyncDir();

            // Both recipients of the failure mail are expected, in sorted order.
            Assert.Equal(new[] { "editor@example.com", "ops@example.com" }, Fixture.MailsTo("Transformation failed for " + bad));
            Assert.True(File.Exists(dir + "/nlm/error/" + bad));
            Assert.True(File.Exists(dir + "/vendor/error/" + bad));
            Assert.True(File.Exists(dir + "/newsml/output/" + id + ".xml"));
        }

        [Fact]
        public void SftpUploadPutsFileInTheSiteFolder()
        {
            string dir = Fixture.NewWorkFolder();
            File.WriteAllText(dir + "/upload.xml", "<a/>");

            new SFTP().upload(dir + "/upload.xml");

            Assert.Equal("<a/>", File.ReadAllText(dir + "/vendor/feed/upload.xml"));
            // A local file that does not exist must make upload throw.
            Assert.ThrowsAny<Exception>(() => new SFTP().upload(dir + "/missing.xml"));
        }

        [Fact]
        public void TransformGivesNewsMLAndArticleID()
        {
            string dir = Fixture.NewWorkFolder();
            string id = Fixture.UniqueId("T");
            Fixture.WriteNlm(dir + "/nlm/input/JNL_" + id + ".xml", id);
            // The NEWSMLXSL setting gives the stylesheet path.
            NewsMLTransform transform = new NewsMLTransform(dir + "/nlm/input/JNL_" + id + ".xml", ConfigurationManager.AppSettings["NEWSMLXSL"]);

            Assert.Equal(id, transform.getArticleID());
            Assert.Contains("<NewsItemId>" + id + "</NewsItemId>", transform.doTransformString());
            // doTransform returns a reader over the result; ReadToFollowing moves it to the first
            // Party element.
            XmlReader reader = transform.doTransform();
            reader.ReadToFollowing("Party");
            Assert.Equal("JNL", reader.GetAttribute("FormalName"));
        }
    }

    /* A local FTP server, Debian's python3-pyftpdlib, for FTPDownload and FTPUpload */
    public class FtpServer : IDisposable
    {
        /// <summary>
        /// Host and port in one string, matching the -i and -p arguments below.
        /// </summary>
        public const string Host = "127.0.0.1:2121";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "nlm-ftp-" + Guid.NewGuid().ToString("N"));
        private Process server;

        public FtpServer()
        {
            Directory.CreateDirectory(Dir);
            // pyftpdlib switches: -i and -p set the address, -w allows writes, -u and -P set the
            // login, and -d sets the served folder.
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 2121 -w -u nlm -P nlm -d " + Dir);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            server = Process.Start(start);
            // Standard error is read asynchronously so the server's logging cannot fill the pipe
            // and stall it.
            server.BeginErrorReadLine();
            // Polls the port up to 50 times, 100 ms apart (about 5 seconds), until a connection
            // succeeds; if none does, the constructor returns anyway and the tests fail later.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 2121).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one FtpServer for all tests in this class and disposes it
    /// after the last one.
    /// </summary>
    public class FtpTests : IClassFixture<FtpServer>
    {
        private FtpServer ftp;

        public FtpTests(FtpServer ftp)
        {
            this.ftp = ftp;
        }

        [Fact]
        public void DownloadSkipsFilesChangedInTheLastFiveMinutes()
        {
            string local = Fixture.NewWorkFolder() + "/nlm/sync";
            File.WriteAllText(ftp.Dir + "/old.xml", "old");
            // Ten minutes old, so it passes the five-minute rule; new.xml is just written and must
            // be skipped.
            File.SetLastWriteTime(ftp.Dir + "/old.xml", DateTime.Now.AddMinutes(-10));
            File.WriteAllText(ftp.Dir + "/new.xml", "new");
            // Listed with its year in place of the time
            File.WriteAllText(ftp.Dir + "/year.xml", "year");
            File.SetLastWriteTime(ftp.Dir + "/year.xml", DateTime.Now.AddYears(-1));

            new FTPDownload(FtpServer.Host, "nlm", "nlm").downloadFiles(local);

            Assert.Equal("old", File.ReadAllText(local + "/old.xml"));
            Assert.False(File.Exists(local + "/new.xml"));
            Assert.Equal("year", File.ReadAllText(local + "/year.xml"));
        }

        [Fact]
        public void UploadPutsNewsMLInItsPublicationFolderAndMailsIt()
        {
            string dir = Fixture.NewWorkFolder();
            string id = Fixture.UniqueId("U");
            Fixture.WriteNlm(dir + "/nlm/input/JNL_" + id + ".xml", id);
            // Creates the NewsML in newsml/output that is uploaded below.
            new NewsMLProcess("JNL_" + id + ".xml").doProcessCreate();
            FTPUpload upload = new FTPUpload(FtpServer.Host, "nlm", "nlm");
            // The folder comes from the file name; for this article the test expects JNL.
            string publicationDir = upload.getPublicationDir(id + ".xml");
            Directory.CreateDirectory(ftp.Dir + "/" + publicationDir);

            upload.uploadFile(dir + "/newsml/output/" + id + ".xml", publicationDir);

            Assert.True(File.Exists(ftp.Dir + "/JNL/" + id + ".xml"));
            // The upload must produce two mails that mention the file.
            Assert.Equal(2, Fixture.MailsTo(id + ".xml has been uploaded").Count);
        }
    }
}

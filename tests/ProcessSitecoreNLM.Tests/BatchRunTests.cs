/*
 * Runs the built ProcessSitecoreNLM.exe under mono as a separate process, in a fresh work folder
 * whose vendor feed holds one NLM article and its PDF, then checks what the run leaves behind. It
 * expects NewsML with plain quotes and the PDF in newsml/output, and both inputs in nlm/processed.
 * It also expects one archived copy of each input in vendor/archive, an empty feed, and a
 * process_flag of 0 in the article's database row.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ProcessSitecoreNLM.Tests
{
    public class BatchRunTests
    {
        /* The built program, started as a user starts it, on a feed holding one article and its PDF */
        [Fact]
        public void BatchRunPublishesAndArchivesAnArticle()
        {
            string dir = Fixture.NewWorkFolder();
            string id = Fixture.UniqueId("A");
            Fixture.WriteNlm(dir + "/vendor/feed/JNL_" + id + ".xml", id);
            File.WriteAllText(dir + "/vendor/feed/" + id + ".pdf", "%PDF-1.4");

            // The exe path is wrapped in quotes so a space in the test output folder does not
            // split it into two arguments for mono.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProcessSitecoreNLM.exe") + "\"");
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Mono's IO mapping makes file paths match without regard to case or separator style,
            // so paths the program builds still find the files.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                // Reading all of standard output before waiting keeps the child from blocking on a
                // full pipe.
                program.StandardOutput.ReadToEnd();
                program.WaitForExit();
            }

            string newsML = File.ReadAllText(dir + "/newsml/output/" + id + ".xml");
            Assert.Contains("<Party FormalName=\"JNL\" />", newsML);
            // The quote cleanup: the entity forms of curly quotes come out as plain quotes
            Assert.Contains("<HeadLine>Title of \"" + id + "\"</HeadLine>", newsML);
            Assert.Contains("It's the body.", newsML);
            Assert.True(File.Exists(dir + "/newsml/output/" + id + ".pdf"));
            Assert.True(File.Exists(dir + "/nlm/processed/JNL_" + id + ".xml"));
            Assert.True(File.Exists(dir + "/nlm/processed/" + id + ".pdf"));
            Assert.Single(Directory.GetFiles(dir + "/vendor/archive", "JNL_" + id + ".xml.1*"));
            Assert.Single(Directory.GetFiles(dir + "/vendor/archive", id + ".pdf.1*"));
            Assert.Empty(Directory.GetFiles(dir + "/vendor/feed"));
            // Element 0 of Row is process_flag; a full run leaves it at 0.
            Assert.Equal(0, Fixture.Row(id)[0]);
        }
    }
}

/*
 * Checks single rules against the real database, files and maildir. It covers MySqlDBObject's
 * processing_list writes, NLMXMLObject's choice of modified date, Validation's parser message, and
 * SMTP's handling of recipients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProcessSitecoreNLM.database;
using ProcessSitecoreNLM.NLM;
using ProcessSitecoreNLM.notification;
using ProcessSitecoreNLM.tasks;
using Xunit;

namespace ProcessSitecoreNLM.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ProcessingListFlagsAndLaterOnlyUpdates()
        {
            MySqlDBObject db = new MySqlDBObject();
            string id = Fixture.UniqueId("R");
            DateTime day1 = new DateTime(2026, 12, 1, 10, 0, 0);
            DateTime day2 = day1.AddDays(1);

            // The fifth argument, day2, is the one that lands in modified_date; a new row starts
            // with process_flag 1 and complete_flag 0.
            Assert.True(db.saveProcessingList(id, "JNL", day1, day1, day2, day1, "title", "ecorrected"));
            Assert.Equal(new object[] { 1, 0, day2 }, Fixture.Row(id));
            // updateProcessDelete sets process_flag to 2 and leaves the date alone.
            db.updateProcessDelete(id);
            Assert.Equal(new object[] { 2, 0, day2 }, Fixture.Row(id));

            // An update whose modified date is not later changes nothing
            Assert.False(db.saveProcessingList(id, "JNL", day1, day1, day1, day1, "title", "ecorrected"));
            Assert.Equal(new object[] { 2, 0, day2 }, Fixture.Row(id));

            // A modified date one day later is accepted, stores the new date and resets
            // process_flag from 2 to 1.
            Assert.True(db.saveProcessingList(id, "JNL", day1, day1, day2.AddDays(1), day1, "title", "ecorrected"));
            Assert.Equal(new object[] { 1, 0, day2.AddDays(1) }, Fixture.Row(id));
            db.updateProcessDelete(id);
            // updateProcessUpdate after a delete puts process_flag back to 1.
            db.updateProcessUpdate(id);
            Assert.Equal(1, Fixture.Row(id)[0]);
        }

        [Fact]
        public void ModifiedDateIsLastUpdatedOnlyWhenLater()
        {
            string dir = Fixture.NewWorkFolder();
            Fixture.WriteNlm(dir + "/nlm/input/later.xml", "L", "epub", "2026-12-01 10:00:00", "2026-12-02 10:00:00");
            Fixture.WriteNlm(dir + "/nlm/input/earlier.xml", "E", "epub", "2026-12-01 10:00:00", "2026-11-30 10:00:00");
            // Only the file name is passed, while the files sit in nlm/input under the current
            // folder.
            NLMXMLObject later = new NLMXMLObject("later.xml");
            NLMXMLObject earlier = new NLMXMLObject("earlier.xml");

            later.populate();
            earlier.populate();

            // Here last-updated 12-02 is later than the story time 12-01, so it is used; for
            // earlier, 11-30 is not later, so the story time 12-01 is kept.
            Assert.Equal("2026-12-02 10:00:00", later.modifiedDate);
            Assert.Equal("2026-12-01 10:00:00", earlier.modifiedDate);
        }

        [Fact]
        public void ValidationReportsTheParsersMessage()
        {
            string file = Fixture.NewWorkFolder() + "/broken.xml";
            File.WriteAllText(file, "<NewsML><NewsItem>");
            Validation validation = new Validation(file);

            Assert.False(validation.load());
            // An unclosed element gives a parser message containing "not closed".
            Assert.Contains("not closed", validation.getErrorMesg());
        }

        [Fact]
        public void MailGoesOnlyToValidAddresses()
        {
            string subject = Fixture.UniqueId("Check ");

            // The test expects the hyphen-and-digit domain to be kept and the bare word to be
            // dropped without stopping the send.
            new SMTP().sendMessage(subject, "body", new List<string> { "good@mail-2.example.com", "not-an-address" });

            Assert.Equal(new[] { "good@mail-2.example.com" }, Fixture.MailsTo(subject));
        }
    }
}

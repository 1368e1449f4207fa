/*
 * Each run gets its own netDumbster SMTP server on port 25, and the server's received mail is
 * checked after the child process exits. The /mail value is split on tildes. mailSwitch supplies
 * the first five fields and an empty separator, and the tests append the subject and body, for
 * seven fields in all.
 */
using System.Linq;
using netDumbster.smtp;
using Xunit;

namespace ENG_Builder.Tests
{
    /// <summary>
    /// The notification mail, received by an SMTP server on port 25 of this machine. The tests of
    /// this class run one after another, so only one of them binds the port at a time.
    /// </summary>
    public class MailTests
    {
        const string mailSwitch = "/mail:localhost~user~secret~eng@example.com~edi@example.com~";

        static SmtpMessage[] runWithMail(string[] switches, string mail)
        {
            using SimpleSmtpServer server = SimpleSmtpServer.Start(25);
            // Run returns only once the child has exited, so any mail sent during the run has
            // already reached the server before it is disposed.
            JobTests.Run(switches.Append(mail).ToArray());
            return server.ReceivedEmail;
        }

        [Fact]
        public void SuccessSendsTheGivenSubjectAndBodyWithoutQuotes()
        {
            // The outer quotes and the stray quote inside the body are all removed.
            SmtpMessage[] mails = runWithMail(JobTests.Switches(JobTests.WorkFolder("a.txt")), mailSwitch + "\"ENG data\"~\"Abstract \"built\"");
            SmtpMessage mail = Assert.Single(mails);
            Assert.Equal("ENG data", mail.Headers["Subject"]);
            Assert.Equal("Abstract built", mail.MessageParts[0].BodyData.Trim());
            Assert.Equal("edi@example.com", mail.ToAddresses.Single().Address);
        }

        [Theory]
        [InlineData("/i", "a.txt")]
        [InlineData("", null)]
        public void FailureSendsTheErrorSubject(string extra, string file)
        {
            // The empty extra switch passes an empty argument, so the empty folder alone causes
            // that failure. Either failure replaces the given subject "done" with a fixed error
            // subject.
            string wd = file == null ? JobTests.WorkFolder() : JobTests.WorkFolder(file);
            SmtpMessage mail = Assert.Single(runWithMail(JobTests.Switches(wd).Append(extra).ToArray(), mailSwitch + "done~ok"));
            Assert.Equal("**Error while creating ENG data**", mail.Headers["Subject"]);
        }

        [Fact]
        public void MailWithoutSevenFieldsSendsNothing()
        {
            // With only six fields, no mail is sent even though the build succeeds.
            Assert.Empty(runWithMail(JobTests.Switches(JobTests.WorkFolder("a.txt")), "/mail:localhost~user~secret~eng@example.com~edi@example.com~done"));
        }
    }
}

/*
 * Exercises GraphService mail sending as the app. The four tests cover sending with a From alias
 * on behalf of another mailbox, building a message from plain subject and body strings, refusing
 * an unknown sender, and removing the draft when an attachment fails. Every result is checked by
 * reading the sender's sent items or messages back through Tenant.GetAsync. Subjects carry a new
 * Guid where messages are looked up by subject, so earlier runs cannot match.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using RaldeTro;
using Xunit;

namespace BackEnd.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Seeding Random with the size makes the content repeatable for a given size, while
        /// different sizes get different bytes.
        /// </summary>
        private static FileAttachment File(string name, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            return new FileAttachment { Name = name, Size = size, ContentBytes = bytes };
        }

        [Fact]
        public async Task SendsAsAliasWithSmallAndLargeAttachments()
        {
            var service = new GraphService();
            // The app is loaded from the encrypted file written by Tenant.WriteAppFile, not from
            // an object; the client calls then follow the same order as Tenant.AppClient.
            service.InitAzureAppFromFile(Tenant.WriteAppFile());
            service.InitApplicationClient();
            service.ApplicationClient();
            var small = File("small.txt", 1000);
            // The sizes lie far apart, so ordering the read-back attachments by size pairs index 0
            // with the small file and index 1 with the large one.
            var large = File("large.bin", 7000001);
            var message = new Message
            {
                Subject = "Report",
                From = new Recipient { EmailAddress = new EmailAddress { Address = Tenant.AnnaAlias } },
                ToRecipients = new[] { new Recipient { EmailAddress = new EmailAddress { Address = Tenant.Jonas } } },
                Attachments = new MessageAttachmentsCollectionPage { small, large }
            };

            // From holds the alias while the second argument names the sending mailbox; the sent
            // copy lands in that mailbox, and the call sets message.Id, which the next line needs.
            await service.SendEmailAnyUserWithAliasAsync(message, Tenant.Anna);

            var sent = "users/" + Tenant.Anna + "/mailFolders/sentItems/messages/" + message.Id;
            Assert.Equal(Tenant.AnnaAlias, (string)(await Tenant.GetAsync(service, sent))["from"]["emailAddress"]["address"]);
            var attachments = (await Tenant.GetAsync(service, sent + "/attachments"))["value"].OrderBy(a => (int)a["size"]).ToList();
            Assert.Equal(new[] { "small.txt", "large.bin" }, attachments.Select(a => (string)a["name"]));
            Assert.Equal(new[] { 1000, 7000001 }, attachments.Select(a => (int)a["size"]));
            // The large file's full content is compared byte for byte after a base64 decode, not
            // only its size.
            Assert.Equal(large.ContentBytes, Convert.FromBase64String((string)attachments[1]["contentBytes"]));
        }

        [Fact]
        public async Task CreatesAndSendsHtmlMail()
        {
            var service = Tenant.AppClient(new GraphService());
            var subject = "Html " + Guid.NewGuid();

            // The fourth argument is the sending mailbox and the last the display name shown as
            // sender, as the read-back of that mailbox's sent items confirms.
            await service.CreateEmailAndSendAnyUserAsync(subject, "<b>Hi</b>", "html", Tenant.Jonas, Tenant.Anna, "Jonas");

            var sent = (await Tenant.GetAsync(service, "users/" + Tenant.Jonas + "/mailFolders/sentItems/messages"))["value"]
                .Single(m => (string)m["subject"] == subject);
            Assert.Equal("html", (string)sent["body"]["contentType"]);
            Assert.Equal("Jonas", (string)sent["from"]["emailAddress"]["name"]);
        }

        [Fact]
        public async Task UnknownSenderIsRefused()
        {
            var service = Tenant.AppClient(new GraphService());

            // The sender is resolved before anything is sent; an address with no matching user
            // throws a plain Exception naming the address.
            var ex = await Assert.ThrowsAsync<Exception>(() =>
                service.SendEmailAnyUserWithAliasAsync("S", "B", "text", "nobody@northwind.example", Tenant.Anna));

            Assert.Equal("No user found with the email: nobody@northwind.example", ex.Message);
        }

        [Fact]
        public async Task FailedAttachmentDeletesTheDraft()
        {
            var service = Tenant.AppClient(new GraphService());
            var subject = "Broken " + Guid.NewGuid();
            // The attachment has neither Size nor ContentBytes, so sending throws
            // InvalidOperationException, and no draft with this subject may remain in the sender's
            // messages.
            var message = new Message
            {
                Subject = subject,
                From = new Recipient { EmailAddress = new EmailAddress { Address = Tenant.Mia } },
                Attachments = new MessageAttachmentsCollectionPage { new FileAttachment { Name = "no-size.txt" } }
            };

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.CreateEmailAndSendAnyUserAsync(message));

            var drafts = (await Tenant.GetAsync(service, "users/" + Tenant.Mia + "/messages"))["value"];
            Assert.DoesNotContain(drafts, m => (string)m["subject"] == subject);
        }
    }
}

/*
 * Sends through IEmailSender with the SMTP provider to a netDumbster server on loopback and checks
 * what arrives, after parsing the single received message back into a MimeKit MimeMessage.
 * CreateEmailSender targets the server's random port, or a given port for the test where nothing
 * listens. Further tests cover the argument checks that reject input before anything is sent and
 * the option validation that fails at start.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using FluentEmail.Core.Models;
using FluentEmail.MailKitSmtp;
using Microsoft.Extensions.Options;
using MimeKit;
using netDumbster.smtp;

namespace Substantive.Infrastructure.EmailSender.Tests;

public sealed class SmtpEmailSenderTests : IDisposable
{
    /// <summary>
    /// A random loopback port, created anew for each test, since xUnit builds one instance per
    /// test.
    /// </summary>
    private readonly SimpleSmtpServer server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();

    private IEmailSender CreateEmailSender(int? port = null)
    {
        return TestServices.CreateEmailSender(options =>
        {
            options.EmailServiceProvider = EmailServiceProvider.Smtp;
            // UseSsl and RequiresAuthentication stay false, so the MailKit stub connects without
            // SSL and does not authenticate.
            options.SmtpClientOptions = new SmtpClientOptions { Server = "127.0.0.1", Port = port ?? server.Configuration.Port };
        });
    }

    private MimeMessage ReceivedMessage()
    {
        // Fails unless exactly one message arrived; its raw Data is reloaded so headers and parts
        // can be asserted.
        SmtpMessage received = Assert.Single(server.ReceivedEmail);
        return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(received.Data)));
    }

    [Fact]
    public async Task SendPlainEmailAsync_DeliversTextFromDefaultSender()
    {
        bool sent = await CreateEmailSender().SendPlainEmailAsync(TestServices.Address("to@example.com"), "Plain subject", "Plain body");

        Assert.True(sent);
        MimeMessage message = ReceivedMessage();
        // No sender was passed, so From is the DefaultSender that TestServices sets.
        Assert.Equal("sender@example.com", Assert.Single(message.From.Mailboxes).Address);
        Assert.Equal("to@example.com", Assert.Single(message.To.Mailboxes).Address);
        Assert.Equal("Plain subject", message.Subject);
        // Trim tolerates the line break a MIME text part can end with.
        Assert.Equal("Plain body", message.TextBody.Trim());
    }

    [Fact]
    public async Task SendGeneralEmailAsync_DeliversBodyInLayoutWithAttachment()
    {
        var attachment = new Attachment
        {
            Filename = "note.txt",
            ContentType = "text/plain",
            Data = new MemoryStream(Encoding.UTF8.GetBytes("attached text"))
        };

        bool sent = await CreateEmailSender().SendGeneralEmailAsync(TestServices.Address("to@example.com"),
            "General subject", "<p>Hello <b>world</b></p>", [attachment]);

        Assert.True(sent);
        MimeMessage message = ReceivedMessage();
        Assert.StartsWith("<!DOCTYPE html>", message.HtmlBody);
        // The layout puts the body on its own line, four spaces in, after <body>; normalizing line
        // endings lets the check hold for CRLF as well as LF.
        Assert.Contains("<body>\n    <p>Hello <b>world</b></p>", message.HtmlBody.ReplaceLineEndings("\n"));
        // With ContentType "text/plain" the attachment comes back as a TextPart, whose Text is the
        // decoded content.
        TextPart part = Assert.IsType<TextPart>(Assert.Single(message.Attachments));
        Assert.Equal(("note.txt", "attached text"), (part.FileName, part.Text));
    }

    [Fact]
    public async Task SendBroadcastEmailAsync_DeliversToEveryRecipientInBlindCopy()
    {
        string[] recipients = ["one@example.com", "two@example.com", "three@example.com"];

        bool sent = await CreateEmailSender().SendBroadcastEmailAsync(
            recipients.Select(TestServices.Address).ToList(), "Broadcast subject", "Broadcast body");

        Assert.True(sent);
        // The recipients appear only in the SMTP envelope, in the given order, while the To, Cc
        // and Bcc headers are all empty, so no recipient sees the others.
        Assert.Equal(recipients, Assert.Single(server.ReceivedEmail).BccAddresses.Select(address => address.Address));
        MimeMessage message = ReceivedMessage();
        Assert.Empty(message.To);
        Assert.Empty(message.Cc);
        Assert.Empty(message.Bcc);
    }

    [Fact]
    public async Task SendEmailAsync_DeliversSenderReplyToCcAndPriority()
    {
        // Sender replaces the DefaultSender, and MailPriority.High must arrive as
        // MessageImportance.High.
        var mailMessage = new MailMessage
        {
            Sender = new MailAddress { EmailAddress = "boss@example.com", Name = "Boss" },
            ReplyTo = TestServices.Address("reply@example.com"),
            Recipients = [TestServices.Address("to@example.com")],
            Cc = [TestServices.Address("cc@example.com")],
            Subject = "Full subject",
            Body = "Full body",
            Priority = MailPriority.High
        };

        bool sent = await CreateEmailSender().SendEmailAsync(mailMessage);

        Assert.True(sent);
        MimeMessage message = ReceivedMessage();
        MailboxAddress from = Assert.Single(message.From.Mailboxes);
        Assert.Equal(("Boss", "boss@example.com"), (from.Name, from.Address));
        Assert.Equal("reply@example.com", Assert.Single(message.ReplyTo.Mailboxes).Address);
        Assert.Equal("cc@example.com", Assert.Single(message.Cc.Mailboxes).Address);
        Assert.Equal(MessageImportance.High, message.Importance);
        Assert.Equal("Full body", message.TextBody.Trim());
    }

    [Fact]
    public async Task InvalidInput_RaisesArgumentException()
    {
        IEmailSender emailSender = CreateEmailSender();

        // A malformed address, an empty subject and a message with no recipients each throw
        // ArgumentException, and the empty mailbox afterwards shows none of them reached the
        // server.
        await Assert.ThrowsAsync<ArgumentException>(
            () => emailSender.SendPlainEmailAsync(TestServices.Address("not-an-address"), "Subject", "Body").AsTask());
        await Assert.ThrowsAsync<ArgumentException>(
            () => emailSender.SendPlainEmailAsync(TestServices.Address("to@example.com"), "", "Body").AsTask());
        await Assert.ThrowsAsync<ArgumentException>(
            () => emailSender.SendEmailAsync(new MailMessage { Subject = "Subject", Body = "Body" }).AsTask());
        Assert.Empty(server.ReceivedEmail);
    }

    [Fact]
    public async Task SendEmailAsync_ReturnsFalseWhenNoServerListens()
    {
        // Port 0 makes the system pick a free port; stopping the listener leaves nothing there, so
        // the connection is refused and the send returns false.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        bool sent = await CreateEmailSender(closedPort).SendPlainEmailAsync(TestServices.Address("to@example.com"), "Subject", "Body");

        Assert.False(sent);
    }

    [Theory]
    [InlineData(EmailServiceProvider.None, "Misconfigured: EmailServiceProvider value is missing or invalid.")]
    [InlineData(EmailServiceProvider.Smtp, "Misconfigured: SmtpClientOptions is required for SMTP provider.")]
    public void Start_FailsValidationWhenMisconfigured(EmailServiceProvider provider, string message)
    {
        // TestServices runs the startup validation, which throws OptionsValidationException for a
        // missing provider or for Smtp without SmtpClientOptions.
        var exception = Assert.Throws<OptionsValidationException>(
            () => TestServices.CreateEmailSender(options => options.EmailServiceProvider = provider));

        Assert.Contains(message, exception.Message);
    }

    public void Dispose()
    {
        server.Dispose();
    }
}

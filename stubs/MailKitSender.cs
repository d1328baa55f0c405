// Stand-in for the FluentEmail.MailKit package, which the NuGet registry here does not serve:
// the SMTP options and a sender that delivers FluentEmail messages over SMTP with the served MailKit.
using FluentEmail.Core;
using FluentEmail.Core.Interfaces;
using FluentEmail.Core.Models;
using MailKit.Net.Smtp;
using MimeKit;

namespace FluentEmail.MailKitSmtp;

/// <summary>
/// What an SMTP connection needs.
/// </summary>
public class SmtpClientOptions
{
    /// <summary>The host name of the SMTP server.</summary>
    public string Server { get; set; } = string.Empty;

    /// <summary>The port of the SMTP server.</summary>
    public int Port { get; set; } = 25;

    /// <summary>The user name to authenticate with.</summary>
    public string User { get; set; } = string.Empty;

    /// <summary>The password to authenticate with.</summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>Whether the connection uses SSL from its start.</summary>
    public bool UseSsl { get; set; }

    /// <summary>Whether the server requires authentication with <see cref="User"/> and <see cref="Password"/>.</summary>
    public bool RequiresAuthentication { get; set; }
}

/// <summary>
/// Sends emails over SMTP with MailKit.
/// </summary>
public class MailKitSender : ISender
{
    private readonly SmtpClientOptions smtpClientOptions;

    public MailKitSender(SmtpClientOptions smtpClientOptions)
    {
        this.smtpClientOptions = smtpClientOptions;
    }

    /// <inheritdoc/>
    public SendResponse Send(IFluentEmail email, CancellationToken? token = null)
    {
        return SendAsync(email, token).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    public async Task<SendResponse> SendAsync(IFluentEmail email, CancellationToken? token = null)
    {
        CancellationToken cancellationToken = token ?? CancellationToken.None;
        var response = new SendResponse();

        try
        {
            MimeMessage message = CreateMessage(email.Data);

            using var client = new SmtpClient();
            // This always connects to the server; FluentEmail.MailKit can instead write to a
            // pickup directory, which this stub has no option for.
            await client.ConnectAsync(smtpClientOptions.Server, smtpClientOptions.Port, smtpClientOptions.UseSsl, cancellationToken).ConfigureAwait(false);

            if (smtpClientOptions.RequiresAuthentication)
            {
                await client.AuthenticateAsync(smtpClientOptions.User, smtpClientOptions.Password, cancellationToken).ConfigureAwait(false);
            }

            await client.SendAsync(message, cancellationToken).ConfigureAwait(false);
            await client.DisconnectAsync(true, cancellationToken).ConfigureAwait(false);
            response.MessageId = message.MessageId;
        }
        catch (Exception exception)
        {
            response.ErrorMessages.Add(exception.Message);
        }

        return response;
    }

    private static MimeMessage CreateMessage(EmailData data)
    {
        // EmailData headers are not copied here, unlike FluentEmail.MailKit, which adds them to
        // the message.
        var message = new MimeMessage { Subject = data.Subject };
        message.From.Add(ToMailbox(data.FromAddress));
        message.To.AddRange(data.ToAddresses.Select(ToMailbox));
        message.Cc.AddRange(data.CcAddresses.Select(ToMailbox));
        message.Bcc.AddRange(data.BccAddresses.Select(ToMailbox));
        message.ReplyTo.AddRange(data.ReplyToAddresses.Select(ToMailbox));
        message.Importance = data.Priority switch
        {
            Priority.High => MessageImportance.High,
            Priority.Low => MessageImportance.Low,
            _ => MessageImportance.Normal
        };

        var builder = new BodyBuilder();
        if (data.IsHtml)
        {
            builder.HtmlBody = data.Body;
            builder.TextBody = data.PlaintextAlternativeBody;
        }
        else
        {
            builder.TextBody = data.Body;
        }

        foreach (Attachment attachment in data.Attachments)
        {
            if (attachment.ContentType == null)
            {
                builder.Attachments.Add(attachment.Filename, attachment.Data);
            }
            else
            {
                builder.Attachments.Add(attachment.Filename, attachment.Data, ContentType.Parse(attachment.ContentType));
            }
        }

        message.Body = builder.ToMessageBody();
        return message;
    }

    private static MailboxAddress ToMailbox(Address address)
    {
        return new MailboxAddress(address.Name, address.EmailAddress);
    }
}

// Stand-in for the FluentEmail.SendGrid package, which the NuGet registry here does not serve:
// a sender that delivers FluentEmail messages through the served SendGrid client.
// The environment variable SENDGRID_API_URL, where it is set, replaces the client's default host.
using FluentEmail.Core;
using FluentEmail.Core.Interfaces;
using FluentEmail.Core.Models;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace FluentEmail.SendGrid;

/// <summary>
/// Sends emails through the SendGrid mail send API.
/// </summary>
public class SendGridSender : ISender
{
    private readonly SendGridClient client;
    private readonly bool sandBoxMode;

    public SendGridSender(string apiKey, bool sandBoxMode = false)
    {
        string? host = Environment.GetEnvironmentVariable("SENDGRID_API_URL");
        this.client = host == null ? new SendGridClient(apiKey) : new SendGridClient(apiKey, host);
        this.sandBoxMode = sandBoxMode;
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
        EmailData data = email.Data;
        var message = new SendGridMessage();
        message.SetFrom(ToEmail(data.FromAddress));
        message.SetSubject(data.Subject);

        if (data.ToAddresses.Any())
        {
            message.AddTos(data.ToAddresses.Select(ToEmail).ToList());
        }

        if (data.CcAddresses.Any())
        {
            message.AddCcs(data.CcAddresses.Select(ToEmail).ToList());
        }

        if (data.BccAddresses.Any())
        {
            message.AddBccs(data.BccAddresses.Select(ToEmail).ToList());
        }

        if (data.ReplyToAddresses.Any())
        {
            message.SetReplyTo(ToEmail(data.ReplyToAddresses[0]));
        }

        if (data.IsHtml)
        {
            message.HtmlContent = data.Body;
            message.PlainTextContent = data.PlaintextAlternativeBody;
        }
        else
        {
            message.PlainTextContent = data.Body;
        }

        foreach (var attachment in data.Attachments)
        {
            await message.AddAttachmentAsync(attachment.Filename, attachment.Data, attachment.ContentType,
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        // The email's priority, headers and tags are not read in this stub, whereas
        // FluentEmail.SendGrid passes them on as headers and categories.
        message.SetSandBoxMode(sandBoxMode);

        Response answer = await client.SendEmailAsync(message, cancellationToken).ConfigureAwait(false);

        var response = new SendResponse();
        if (!answer.IsSuccessStatusCode)
        {
            string body = await answer.Body.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            response.ErrorMessages.Add($"{(int)answer.StatusCode} {answer.StatusCode}: {body}");
        }

        return response;
    }

    private static EmailAddress ToEmail(Address address)
    {
        return new EmailAddress(address.EmailAddress, address.Name);
    }
}

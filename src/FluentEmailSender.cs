/*
 * Turns mail requests into FluentEmail messages and sends them through whichever ISender is
 * registered. Each convenience method checks its recipients and texts, builds a MailMessage and
 * passes it to SendEmailAsync. SendEmailAsync validates the message again, copies addresses,
 * priority, body or layout template and attachments onto a new fluent email, then sends it. A
 * failed send is logged and returned as false; invalid input throws ArgumentException.
 */
using FluentEmail.Core;
using FluentEmail.Core.Models;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Substantive.Infrastructure.EmailSender;

internal class FluentEmailSender : IEmailSender
{
    private readonly IFluentEmailFactory fluentEmailFactory;
    private readonly ILogger<FluentEmailSender> logger;

    public FluentEmailSender(IFluentEmailFactory fluentEmailFactory,
        ILogger<FluentEmailSender> logger)
    {
        this.fluentEmailFactory = fluentEmailFactory;
        this.logger = logger;
    }

    public async ValueTask<bool> SendEmailAsync(MailMessage mailMessage, CancellationToken cancellationToken = default)
    {
        List<ValidationResult> results = [];
        // With false, TryValidateObject checks only Required attributes, then calls the object's
        // own Validate if they pass; nested MailAddress objects are not walked.
        bool validateAllProperties = false;

        bool isValid = Validator.TryValidateObject(
          mailMessage,
          new ValidationContext(mailMessage),
          results,
          validateAllProperties
        );

        if (!isValid)
        {
            // ValidationResult.ToString returns its message, so the exception lists each message
            // on its own line.
            throw new ArgumentException(
              string.Join("\r\n", results),
              nameof(mailMessage)
            );
        }

        IFluentEmail fluentEmail = fluentEmailFactory.Create();
        // Body also goes in as the plain-text alternative, next to the body or template set below.
        fluentEmail.To(mailMessage.Recipients)
            .CC(mailMessage.Cc)
            .BCC(mailMessage.Bcc)
            .Subject(mailMessage.Subject)
            .PlaintextAlternativeBody(mailMessage.Body);

        // Without a Sender, the fluent email keeps the default sender registered with
        // AddFluentEmail.
        if (mailMessage.Sender != null)
        {
            fluentEmail.SetFrom(mailMessage.Sender.EmailAddress, mailMessage.Sender.Name);
        }

        if (mailMessage.ReplyTo != null)
        {
            fluentEmail.ReplyTo(mailMessage.ReplyTo.EmailAddress, mailMessage.ReplyTo.Name);
        }

        switch (mailMessage.Priority)
        {
            case MailPriority.Low:
                fluentEmail.LowPriority();
                break;
            case MailPriority.High:
                fluentEmail.HighPriority();
                break;
            case MailPriority.Normal:
            default:
                break;
        }

        switch (mailMessage.LayoutTemplate)
        {
            case MailLayoutTemplate.GeneralMessage:

                // GetLinkedResource gives the manifest name of the embedded Razor file, which the
                // Razor renderer added at startup reads from this assembly and renders with Body
                // as the model.
                string templateBody = MailLayoutTemplate.GeneralMessage.GetLinkedResource();
                var model = new { mailMessage.Body };

                fluentEmail.UsingTemplateFromEmbedded(templateBody, model, GetType().GetTypeInfo().Assembly);
                break;

            default:
                fluentEmail.Body(mailMessage.Body, mailMessage.IsHtml);
                break;
        }

        // Needed because SendGeneralEmailAsync can pass null attachments, which replaces the empty
        // default.
        if (mailMessage.Attachments != null)
        {
            fluentEmail.Attach(mailMessage.Attachments);
        }

        SendResponse response = await fluentEmail.SendAsync().ConfigureAwait(false);

        // Send failures come back in SendResponse; they are logged and turned into false, not
        // thrown.
        if (!response.Successful)
        {
            var errorMessages = string.Join(", ", response.ErrorMessages.Where(s => !string.IsNullOrWhiteSpace(s)));
            // Only To addresses are listed; for a broadcast, whose addresses all sit in Bcc, this
            // string is empty.
            var recipients = string.Join(", ", mailMessage.Recipients.Select(i => i.EmailAddress));

            logger.LogSendEmailFailed(mailMessage.Sender?.EmailAddress ?? string.Empty, recipients, errorMessages);
            return false;
        }

        return true;
    }


    /// <summary>
    /// Recipient and texts are checked before any async work, so bad input throws at the call,
    /// while validation errors inside SendEmailAsync surface only when the task is awaited.
    /// </summary>
    public ValueTask<bool> SendGeneralEmailAsync(MailAddress recipient, string subject, string body,
        IEnumerable<Attachment>? attachments = null, MailPriority priority = MailPriority.Normal, CancellationToken cancellationToken = default)
    {
        List<ValidationResult> results = [];
        bool validateAllProperties = false;

        bool isValid = Validator.TryValidateObject(
          recipient,
          new ValidationContext(recipient),
          results,
          validateAllProperties
        );

        if (!isValid)
        {
            throw new ArgumentException(
              string.Join("\r\n", results),
              nameof(recipient)
            );
        }

        // Stricter than MailMessage: an empty body throws here, though MailMessage itself allows
        // it.
        ArgumentException.ThrowIfNullOrEmpty(subject);
        ArgumentException.ThrowIfNullOrEmpty(body);

        var mailMessage = new MailMessage
        {
            Recipients = [recipient],
            Subject = subject,
            Body = body,
            Priority = priority,
            LayoutTemplate = MailLayoutTemplate.GeneralMessage,
            Attachments = attachments,
            IsHtml = true
        };

        return SendEmailAsync(mailMessage, cancellationToken);
    }


    public ValueTask<bool> SendPlainEmailAsync(MailAddress recipient, string subject, string body,
        MailPriority priority = MailPriority.Normal, CancellationToken cancellationToken = default)
    {
        List<ValidationResult> results = [];
        bool validateAllProperties = false;

        bool isValid = Validator.TryValidateObject(
          recipient,
          new ValidationContext(recipient),
          results,
          validateAllProperties
        );

        if (!isValid)
        {
            throw new ArgumentException(
              string.Join("\r\n", results)
            );
        }

        ArgumentException.ThrowIfNullOrEmpty(subject);
        ArgumentException.ThrowIfNullOrEmpty(body);

        // No layout, and IsHtml stays false, so the body goes out as plain text.
        var mailMessage = new MailMessage
        {
            Recipients = [recipient],
            Subject = subject,
            Body = body,
            Priority = priority
        };

        return SendEmailAsync(mailMessage, cancellationToken);
    }

    public ValueTask<bool> SendBroadcastEmailAsync(IList<MailAddress> recipients, string subject, string body,
        MailPriority priority = MailPriority.Normal, CancellationToken cancellationToken = default)
    {
        List<ValidationResult> results = [];
        // results is shared across the loop, but the first invalid address throws, so the message
        // holds only that address's errors.
        foreach (MailAddress recipient in recipients)
        {
            bool validateAllProperties = false;

            bool isValid = Validator.TryValidateObject(
              recipient,
              new ValidationContext(recipient),
              results,
              validateAllProperties
            );

            if (!isValid)
            {
                throw new ArgumentException(
                  string.Join("\r\n", results)
                );
            }
        }

        // An empty recipients list passes the loop; SendEmailAsync's MailMessage validation then
        // rejects it with "Must have recipient at least 1".
        ArgumentException.ThrowIfNullOrEmpty(subject);
        ArgumentException.ThrowIfNullOrEmpty(body);

        // Recipients go in Bcc only, so none of them sees the others' addresses.
        var mailMessage = new MailMessage
        {
            Bcc = recipients,
            Subject = subject,
            Body = body,
            Priority = priority
        };

        return SendEmailAsync(mailMessage, cancellationToken);
    }
}

using FluentEmail.Core.Models;

namespace Substantive.Infrastructure.EmailSender;

/// <summary>
/// Sends mail through the FluentEmail sender registered by AddEmailSender. Each method returns
/// false when the sender reports a failed send, and the failure is logged. It throws
/// ArgumentException when the message or an address fails validation, or when a convenience method
/// gets an empty subject or body. Exceptions raised by the sender itself reach the caller. General
/// emails use the GeneralMessage layout and send the body as HTML. Plain emails use no layout and
/// send the body as text. Broadcast emails put every recipient in blind copy, and a message needs
/// at least one address in To, Cc or Bcc.
/// </summary>
public interface IEmailSender
{
    /// <summary>
    /// Sends an email asynchronously.
    /// </summary>
    /// <param name="mailMessage">The email message to send.</param>
    /// <param name="cancellationToken">Optional. A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A ValueTask that represents the asynchronous operation. It returns true if the email was sent successfully, otherwise false.</returns>
    ValueTask<bool> SendEmailAsync(MailMessage mailMessage, CancellationToken cancellationToken = default);


    /// <summary>
    /// Sends a general email asynchronously using the provided recipient, subject, and body.
    /// </summary>
    /// <param name="recipient">The recipient of the email.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="body">The body of the email.</param>
    /// <param name="attachments">Optional. The list of attachments to be included in the email.</param>
    /// <param name="priority">Optional. Email priority associated with an email message</param>
    /// <param name="cancellationToken">Optional. A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A ValueTask that represents the asynchronous operation. It returns true if the email was sent successfully, otherwise false.</returns>
    ValueTask<bool> SendGeneralEmailAsync(MailAddress recipient, string subject, string body,
        IEnumerable<Attachment>? attachments = null, MailPriority priority = MailPriority.Normal, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a plain email asynchronously using the provided recipient, subject, and body.
    /// </summary>
    /// <param name="recipient">The recipient of the email.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="body">The body of the email.</param>
    /// <param name="priority">Optional. Email priority associated with an email message</param>
    /// <param name="cancellationToken">Optional. A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A ValueTask that represents the asynchronous operation. It returns true if the email was sent successfully, otherwise false.</returns>
    ValueTask<bool> SendPlainEmailAsync(MailAddress recipient, string subject, string body,
        MailPriority priority = MailPriority.Normal, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends one email asynchronously to many recipients, all of them placed in blind copy.
    /// </summary>
    /// <param name="recipients">The recipients of the email.</param>
    /// <param name="subject">The subject of the email.</param>
    /// <param name="body">The body of the email.</param>
    /// <param name="priority">Optional. Email priority associated with an email message</param>
    /// <param name="cancellationToken">Optional. A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A ValueTask that represents the asynchronous operation. It returns true if the email was sent successfully, otherwise false.</returns>
    ValueTask<bool> SendBroadcastEmailAsync(IList<MailAddress> recipients, string subject, string body,
        MailPriority priority = MailPriority.Normal, CancellationToken cancellationToken = default);
}

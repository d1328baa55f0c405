/*
 * Source-generated logging for a failed send, called by FluentEmailSender with the sender, the
 * comma-joined recipients and the error messages.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Substantive.Infrastructure.EmailSender;

[ExcludeFromCodeCoverage]
internal static partial class LoggerExtensions
{
    /// <summary>
    /// Logged at Error level with event id 50002; FluentEmailSender leaves the optional exception
    /// unset.
    /// </summary>
    [LoggerMessage(
        EventId = 50002,
        EventName = "SendEmailFailed",
        Level = LogLevel.Error,
        Message = "Failed to send email from {senderEmail} to {recipientEmails} with error messages : {errorMessages}")]
    public static partial void LogSendEmailFailed(this ILogger logger, string senderEmail, string recipientEmails, string errorMessages, Exception? exception = null);
}

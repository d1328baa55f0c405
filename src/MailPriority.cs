/*
 * Send priority; FluentEmailSender maps Low and High, while Normal adds nothing.
 */
namespace Substantive.Infrastructure.EmailSender;

public enum MailPriority
{
    Normal,
    Low,
    High
}

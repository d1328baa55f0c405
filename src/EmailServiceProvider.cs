/*
 * Chooses the delivery backend; None fails EmailSenderOptions validation.
 */
namespace Substantive.Infrastructure.EmailSender;

public enum EmailServiceProvider
{
    None,
    Smtp,
    MailGun,
    SendGrid,
    AzureAD
}

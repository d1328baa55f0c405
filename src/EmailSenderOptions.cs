/*
 * Top-level email configuration, checked when options validation runs. The chosen provider decides
 * which nested options block must be present. Smtp, MailGun and SendGrid each need their own
 * block, and MailGun and SendGrid also pass on whatever their own Validate yields. AzureAD needs
 * nothing here, and any other value, None included, is reported as misconfigured.
 */
using FluentEmail.MailKitSmtp;
using System.ComponentModel.DataAnnotations;

namespace Substantive.Infrastructure.EmailSender;

/// <summary>
/// Represents the configuration options for email.
/// </summary>
public class EmailSenderOptions : IValidatableObject
{
    /// <summary>
    /// Required on an enum never fails, because an unset property holds None, the zero value; the
    /// default case below is what rejects it.
    /// </summary>
    [Required]
    public EmailServiceProvider EmailServiceProvider { get; set; }

    /// <summary>
    /// The default email sender used for sending general emails.
    /// </summary>
    public MailAddress DefaultSender { get; set; }

    public SmtpClientOptions SmtpClientOptions { get; set; }

    public SendGridOptions SendGridOptions { get; set; }

    public MailGunOptions MailGunOptions { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        switch (EmailServiceProvider)
        {
            case EmailServiceProvider.Smtp:

                // Only a missing block is reported; the contents of the SMTP options are not
                // checked here.
                if (SmtpClientOptions == null)
                {
                    yield return new ValidationResult(
                        "Misconfigured: SmtpClientOptions is required for SMTP provider.",
                        ["SmtpClientOptions"]);
                }
                break;

            case EmailServiceProvider.MailGun:

                if (MailGunOptions == null)
                {
                    yield return new ValidationResult(
                        "Misconfigured: MailGunOptions is required for MailGun provider.",
                        ["MailGunOptions"]);
                }
                else
                {
                    foreach (ValidationResult result in MailGunOptions.Validate(validationContext))
                    {
                        yield return result;
                    }
                }

                break;

            case EmailServiceProvider.SendGrid:

                if (SendGridOptions == null)
                {
                    yield return new ValidationResult(
                            "Misconfigured: SendGridOptions is required for SendGrid provider.",
                            ["SendGridOptions"]);
                }
                else
                {
                    foreach (ValidationResult result in SendGridOptions.Validate(validationContext))
                    {
                        yield return result;
                    }
                }
                break;

            // AzureAD settings live in AzureADOptions, bound outside this class, so there is
            // nothing to check here.
            case EmailServiceProvider.AzureAD:
                break;

            // None, the zero value, lands here, as does any cast integer outside the enum, such as
            // (EmailServiceProvider)9.
            default:
                yield return new ValidationResult(
                        "Misconfigured: EmailServiceProvider value is missing or invalid.",
                        ["EmailServiceProvider"]);
                break;
        }
    }
}

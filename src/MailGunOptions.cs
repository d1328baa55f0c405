/*
 * Holds the MailGun settings; data annotations mark domain and key as required, and Validate adds
 * no checks, so EmailSenderOptions gets no extra results from it.
 */
using FluentEmail.Mailgun;
using System.ComponentModel.DataAnnotations;

namespace Substantive.Infrastructure.EmailSender;

public class MailGunOptions : IValidatableObject
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "Misconfigured: DomainName is required for MailGun provider.")]
    public string DomainName { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessage = "Misconfigured: ApiKey is required for MailGun provider.")]
    public string ApiKey { get; set; }

    /// <summary>
    /// Defaults to the USA region when configuration leaves it unset.
    /// </summary>
    [Required]
    public MailGunRegion Region { get; set; } = MailGunRegion.USA;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return [];
    }
}

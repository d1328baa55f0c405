/*
 * Holds the SendGrid key and sandbox flag passed to AddSendGridSender; Validate returns nothing,
 * leaving the required key to data annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace Substantive.Infrastructure.EmailSender;

public class SendGridOptions : IValidatableObject
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "Misconfigured: ApiKey is required for SendGrid option.")]
    public string ApiKey { get; set; }

    public bool SandBoxMode { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return [];
    }
}

/*
 * Adds format checking to the FluentEmail address type, so the Validator calls in
 * FluentEmailSender reject malformed addresses.
 */
using System.ComponentModel.DataAnnotations;
using FluentEmail.Core.Models;

namespace Substantive.Infrastructure.EmailSender;

public class MailAddress : Address, IValidatableObject
{
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
            // EmailAddressAttribute treats null as valid, so only an address that is present but
            // malformed yields a result.
            var validator = new EmailAddressAttribute();
            if (!validator.IsValid(base.EmailAddress))
            {
                yield return new ValidationResult(
                    "Misconfigured: EmailAddress value has an invalid format.",
                    ["EmailAddress"]);
            }
    }
}

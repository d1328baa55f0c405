/*
 * Describes one email for FluentEmailSender. Validator checks the Required attributes and, once
 * they pass, Validate demands at least one address across Recipients, Cc and Bcc, and a non-empty
 * subject.
 */
using FluentEmail.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace Substantive.Infrastructure.EmailSender
{
    public class MailMessage : IValidatableObject
    {
        public MailAddress? Sender { get; set; }

        public MailAddress? ReplyTo { get; set; }

        public IEnumerable<MailAddress> Recipients { get; set; } = Enumerable.Empty<MailAddress>();

        public IEnumerable<MailAddress> Cc { get; set; } = Enumerable.Empty<MailAddress>();

        public IEnumerable<MailAddress> Bcc { get; set; } = Enumerable.Empty<MailAddress>();

        /// <summary>
        /// AllowEmptyStrings lets an empty subject pass this attribute, so Validate below is what
        /// rejects it; Body may stay empty.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public required string Subject { get; init; }

        [Required(AllowEmptyStrings = true)]
        public required string Body { get; init; }

        /// <summary>
        /// Any value other than GeneralMessage sends Body as it is, without a layout.
        /// </summary>
        public MailLayoutTemplate LayoutTemplate { get; init; } = MailLayoutTemplate.None;

        public IEnumerable<Attachment> Attachments { get; set; } = Enumerable.Empty<Attachment>();

        public MailPriority Priority { get; init; } = MailPriority.Normal;

        public bool IsHtml { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // For example, a broadcast with an empty Bcc list and no other addresses gets this
            // result.
            if (!Recipients.Any() && !Cc.Any() && !Bcc.Any())
            {
                yield return new ValidationResult(
                    "Must have recipient at least 1",
                    ["Recipients", "Cc", "Bcc"]);
            }

            if (string.IsNullOrEmpty(Subject))
            {
                yield return new ValidationResult(
                    "Email subject cannot be null",
                    ["Subject"]);
            }
        }
    }
}

/*
 * Names the layout template, if any, that wraps the body.
 */
namespace Substantive.Infrastructure.EmailSender;

public enum MailLayoutTemplate
{
    None,

    [LinkedResource("Substantive.Infrastructure.EmailSender.LayoutTemplates.GeneralMessage.cshtml")]
    GeneralMessage
}

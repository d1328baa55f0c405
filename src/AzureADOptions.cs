/*
 * Settings for the Azure AD token request and the Graph base address, bound by the caller outside
 * EmailSenderOptions.
 */
namespace Substantive.Infrastructure.EmailSender.CustomSender;

public class AzureADOptions
{
    public string? Instance { get; set; }
    public string? Tenant { get; set; }
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
    public string? GraphResource { get; set; }
}

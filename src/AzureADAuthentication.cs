using Microsoft.Extensions.Options;

namespace Substantive.Infrastructure.EmailSender.CustomSender;


public class AzureADAuthentication
{
    private readonly AzureADOptions azureAdOptions;

    public AzureADAuthentication(IOptions<AzureADOptions> azureAdOptions)
    {
        this.azureAdOptions = azureAdOptions.Value;
    }
}

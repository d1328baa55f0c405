using FluentEmail.Core;
using FluentEmail.Core.Interfaces;
using FluentEmail.Core.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Substantive.Infrastructure.EmailSender.CustomSender;

/// <summary>
/// Represents a custom mail sender that uses Azure Active Directory (AAD) for authentication.
/// </summary>
public partial class AzureADMailSender : ISender
{
    private readonly IMemoryCache memoryCache;
    private readonly AzureADAuthentication azureADAuthentication;
    private readonly AzureADOptions azureADOptions;

    public AzureADMailSender(IMemoryCache memoryCache, AzureADAuthentication azureADAuthentication,
        IOptions<AzureADOptions> azureADOptions)
    {
        this.memoryCache = memoryCache;
        this.azureADAuthentication = azureADAuthentication;
        this.azureADOptions = azureADOptions.Value;
    }
}

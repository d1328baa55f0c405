using System.Net.Http.Json;
using Microsoft.Extensions.Options;

namespace Substantive.Infrastructure.EmailSender.CustomSender;


/// <summary>
/// Gets application tokens from Azure AD with the client credentials grant. AddEmailSender
/// registers it as a singleton, so this one HttpClient serves every token request.
/// </summary>
public class AzureADAuthentication
{
    private readonly AzureADOptions azureAdOptions;
    private readonly HttpClient httpClient = new();

    public AzureADAuthentication(IOptions<AzureADOptions> azureAdOptions)
    {
        this.azureAdOptions = azureAdOptions.Value;
    }

    /// <summary>
    /// Requests an application token for the Graph resource from Azure AD, with the client credentials grant.
    /// </summary>
    /// <param name="cancellationToken">Optional. A cancellation token that can be used to cancel the operation.</param>
    /// <returns>The token that Azure AD issued.</returns>
    /// <exception cref="HttpRequestException">Azure AD answered with an error.</exception>
    public async Task<AzureADToken> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        using var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_id"] = azureAdOptions.ClientId ?? string.Empty,
            ["client_secret"] = azureAdOptions.ClientSecret ?? string.Empty,
            ["grant_type"] = "client_credentials",
            ["scope"] = $"{azureAdOptions.GraphResource?.TrimEnd('/')}/.default"
        });
        string tokenUrl = $"{azureAdOptions.Instance?.TrimEnd('/')}/{azureAdOptions.Tenant}/oauth2/v2.0/token";

        using HttpResponseMessage response = await httpClient.PostAsync(tokenUrl, form, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        // A body of JSON null deserializes to null, which is turned into an exception instead of a
        // null token.
        return await response.Content.ReadFromJsonAsync<AzureADToken>(cancellationToken).ConfigureAwait(false)
            ?? throw new HttpRequestException("Azure AD answered with no token.");
    }
}

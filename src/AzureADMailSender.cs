using FluentEmail.Core;
using FluentEmail.Core.Interfaces;
using FluentEmail.Core.Models;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Substantive.Infrastructure.EmailSender.CustomSender;

/// <summary>
/// Represents a custom mail sender that uses Azure Active Directory (AAD) for authentication.
/// </summary>
public partial class AzureADMailSender : ISender
{
    /// <summary>
    /// One token is cached under the key typeof(AzureADToken). Every sender sharing this
    /// IMemoryCache reads and replaces that same entry.
    /// </summary>
    private readonly IMemoryCache memoryCache;
    private readonly AzureADAuthentication azureADAuthentication;
    private readonly AzureADOptions azureADOptions;
    private readonly HttpClient httpClient = new();

    public AzureADMailSender(IMemoryCache memoryCache, AzureADAuthentication azureADAuthentication,
        IOptions<AzureADOptions> azureADOptions)
    {
        this.memoryCache = memoryCache;
        this.azureADAuthentication = azureADAuthentication;
        this.azureADOptions = azureADOptions.Value;
    }

    /// <inheritdoc/>
    public SendResponse Send(IFluentEmail email, CancellationToken? token = null)
    {
        // ISender requires a synchronous Send, so this blocks the calling thread until the
        // asynchronous send completes.
        return SendAsync(email, token).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Sends the email with the Microsoft Graph sendMail request, as the user of its from address,
    /// with the application token of Azure AD, kept in the memory cache until it expires.
    /// </summary>
    /// <param name="email">The email to send.</param>
    /// <param name="token">Optional. A cancellation token that can be used to cancel the operation.</param>
    /// <returns>The response, with the status and body of Graph's answer in its error messages when it is not a success.</returns>
    public async Task<SendResponse> SendAsync(IFluentEmail email, CancellationToken? token = null)
    {
        // A missing token becomes CancellationToken.None, so the send can't be cancelled.
        CancellationToken cancellationToken = token ?? CancellationToken.None;

        // A new token is fetched when the entry is missing and also when HasExpired is true, even
        // if the cache still holds the entry.
        if (!memoryCache.TryGetValue(typeof(AzureADToken), out AzureADToken? accessToken) || accessToken!.HasExpired)
        {
            accessToken = await azureADAuthentication.GetTokenAsync(cancellationToken).ConfigureAwait(false);
            // The entry expires at the token's ExpireOn. That value is local time, so
            // DateTimeOffset applies the local offset.
            memoryCache.Set(typeof(AzureADToken), accessToken, new DateTimeOffset(accessToken.ExpireOn));
        }

        EmailData data = email.Data;
        // The from address names the Graph user whose mailbox sends the message.
        using var request = new HttpRequestMessage(HttpMethod.Post,
            $"{azureADOptions.GraphResource?.TrimEnd('/')}/v1.0/users/{data.FromAddress.EmailAddress}/sendMail");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken.AccessToken);
        // Only Low and High map to their own importance, and every other priority becomes
        // "normal". With saveToSentItems false, no copy is kept in Sent Items.
        request.Content = JsonContent.Create(new
        {
            message = new
            {
                subject = data.Subject,
                body = new { contentType = data.IsHtml ? "HTML" : "Text", content = data.Body },
                toRecipients = ToRecipients(data.ToAddresses),
                ccRecipients = ToRecipients(data.CcAddresses),
                bccRecipients = ToRecipients(data.BccAddresses),
                replyTo = ToRecipients(data.ReplyToAddresses),
                importance = data.Priority switch
                {
                    Priority.Low => "low",
                    Priority.High => "high",
                    _ => "normal"
                },
                attachments = data.Attachments.Select(ToFileAttachment).ToArray()
            },
            saveToSentItems = false
        });

        using HttpResponseMessage answer = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

        // A success leaves ErrorMessages empty. A failure adds one entry such as "400 BadRequest:
        // " followed by Graph's body.
        var response = new SendResponse();
        if (!answer.IsSuccessStatusCode)
        {
            string body = await answer.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            response.ErrorMessages.Add($"{(int)answer.StatusCode} {answer.StatusCode}: {body}");
        }

        return response;
    }

    private static object[] ToRecipients(IEnumerable<Address> addresses)
    {
        // An empty address list gives an empty array, never null, so Graph receives [] for that
        // field.
        return addresses.Select(address => new { emailAddress = new { address = address.EmailAddress, name = address.Name } })
            .ToArray<object>();
    }

    private static Dictionary<string, string?> ToFileAttachment(Attachment attachment)
    {
        // The stream is read from its current position to the end and held in memory. Base64 then
        // turns every 3 bytes into 4 characters, so 300 bytes become 400.
        using var content = new MemoryStream();
        attachment.Data.CopyTo(content);

        return new Dictionary<string, string?>
        {
            ["@odata.type"] = "#microsoft.graph.fileAttachment",
            ["name"] = attachment.Filename,
            ["contentType"] = attachment.ContentType,
            ["contentBytes"] = Convert.ToBase64String(content.ToArray())
        };
    }
}

/*
 * Deserialized Azure AD token response; setting expires_in stamps a local expiry time, which the
 * mail sender's cache reads.
 */
using System;
using System.Text.Json.Serialization;

namespace Substantive.Infrastructure.EmailSender;

public class AzureADToken
{
    private double expiresIn;

    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonIgnore]
    public DateTime ExpireOn { get; set; }

    [JsonPropertyName("expires_in")]
    public double ExpiresIn
    {
        get => expiresIn;
        set
        {
            // Expiry counts from the moment the value is set: an expires_in of 3600 gives an
            // ExpireOn of now plus 3600 seconds.
            ExpireOn = DateTime.Now.AddSeconds(value);
            expiresIn = value;
        }
    }

    [JsonIgnore]
    public bool HasExpired => DateTime.Now >= ExpireOn;
}

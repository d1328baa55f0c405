// Stand-in for the FluentEmail.Mailgun package, which the NuGet registry here does not serve:
// the Mailgun regions and a sender that posts FluentEmail messages to the Mailgun messages API.
// The environment variable MAILGUN_API_URL, where it is set, replaces the region's API address.
using System.Net.Http.Headers;
using System.Text;
using FluentEmail.Core;
using FluentEmail.Core.Interfaces;
using FluentEmail.Core.Models;

namespace FluentEmail.Mailgun;

/// <summary>
/// The region whose Mailgun API receives the messages.
/// </summary>
public enum MailGunRegion
{
    USA,
    EU
}

/// <summary>
/// Sends emails through the Mailgun messages API.
/// </summary>
public class MailgunSender : ISender
{
    private readonly HttpClient httpClient;
    private readonly string domainName;

    public MailgunSender(string domainName, string apiKey, MailGunRegion region = MailGunRegion.USA)
    {
        string baseAddress = Environment.GetEnvironmentVariable("MAILGUN_API_URL")
            ?? (region == MailGunRegion.EU ? "https://api.eu.mailgun.net/v3/" : "https://api.mailgun.net/v3/");

        this.domainName = domainName;
        this.httpClient = new HttpClient { BaseAddress = new Uri(baseAddress) };
        this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
            "Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"api:{apiKey}")));
    }

    /// <inheritdoc/>
    public SendResponse Send(IFluentEmail email, CancellationToken? token = null)
    {
        return SendAsync(email, token).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    public async Task<SendResponse> SendAsync(IFluentEmail email, CancellationToken? token = null)
    {
        EmailData data = email.Data;
        using var form = new MultipartFormDataContent();
        form.Add(new StringContent(Format(data.FromAddress)), "from");
        AddAddresses(form, "to", data.ToAddresses);
        AddAddresses(form, "cc", data.CcAddresses);
        AddAddresses(form, "bcc", data.BccAddresses);
        AddAddresses(form, "h:Reply-To", data.ReplyToAddresses);
        form.Add(new StringContent(data.Subject ?? string.Empty), "subject");

        if (data.IsHtml)
        {
            form.Add(new StringContent(data.Body), "html");
        }

        string? text = data.IsHtml ? data.PlaintextAlternativeBody : data.Body;
        if (text != null)
        {
            form.Add(new StringContent(text), "text");
        }

        foreach (Attachment attachment in data.Attachments)
        {
            var file = new StreamContent(attachment.Data);
            file.Headers.ContentType = MediaTypeHeaderValue.Parse(attachment.ContentType ?? "application/octet-stream");
            form.Add(file, "attachment", attachment.Filename);
        }

        using HttpResponseMessage answer = await httpClient
            .PostAsync($"{domainName}/messages", form, token ?? CancellationToken.None).ConfigureAwait(false);

        // MessageId stays unset in this stub, whereas FluentEmail.Mailgun takes it from Mailgun's
        // answer; the email's tags and headers are not read here either, though that package sends
        // them as o:tag and h: fields.
        var response = new SendResponse();
        if (!answer.IsSuccessStatusCode)
        {
            string body = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
            response.ErrorMessages.Add($"{(int)answer.StatusCode} {answer.StatusCode}: {body}");
        }

        return response;
    }

    private static void AddAddresses(MultipartFormDataContent form, string name, IEnumerable<Address> addresses)
    {
        foreach (Address address in addresses)
        {
            form.Add(new StringContent(Format(address)), name);
        }
    }

    private static string Format(Address address)
    {
        return string.IsNullOrEmpty(address.Name) ? address.EmailAddress : $"{address.Name} <{address.EmailAddress}>";
    }
}

/*
 * Sends plain emails through IEmailSender with the Mailgun, SendGrid and Azure AD providers and
 * checks the HTTP requests recorded by one WireMock server. The constructor points the stub
 * senders' API addresses at that server through process-wide environment variables, and
 * CreateEmailSender does the same for the Azure AD instance and Graph resource. Each test maps
 * canned answers with Answer before sending, then reads the requests back from server.LogEntries.
 */
using System.Text;
using System.Text.Json;
using Substantive.Infrastructure.EmailSender.CustomSender;
using Microsoft.Extensions.DependencyInjection;
using WireMock.RequestBuilders;
using WireMock.ResponseBuilders;
using WireMock.Server;

namespace Substantive.Infrastructure.EmailSender.Tests;

/// <summary>
/// The Mailgun, SendGrid and Azure AD providers, each API stood in for by one WireMock server on loopback.
/// </summary>
public sealed class HttpProviderTests : IDisposable
{
    /// <summary>
    /// Started on a free port; xUnit builds a new instance for each test, so each test gets its own
    /// server, mappings and request log, and Dispose stops it.
    /// </summary>
    private readonly WireMockServer server = WireMockServer.Start();

    public HttpProviderTests()
    {
        // MailgunSender posts to the relative path "{domain}/messages", so the base needs "/v3/"
        // with its trailing slash for requests to reach /v3/mg.example.com/messages; both
        // variables are read when a sender is constructed, which is why they are set here, before
        // any test builds one.
        Environment.SetEnvironmentVariable("MAILGUN_API_URL", server.Url + "/v3/");
        // The SendGrid client appends /v3/mail/send to this host, the path the SendGrid tests map.
        Environment.SetEnvironmentVariable("SENDGRID_API_URL", server.Url);
    }

    /// <summary>
    /// Fills the options of every HTTP provider, so one helper serves each test and only the
    /// provider argument differs.
    /// </summary>
    private IEmailSender CreateEmailSender(EmailServiceProvider provider)
    {
        return TestServices.CreateEmailSender(
            options =>
            {
                options.EmailServiceProvider = provider;
                options.MailGunOptions = new MailGunOptions { DomainName = "mg.example.com", ApiKey = "mailgun-key" };
                options.SendGridOptions = new SendGridOptions { ApiKey = "sendgrid-key", SandBoxMode = true };
            },
            services => services.Configure<AzureADOptions>(options =>
            {
                options.Instance = server.Url + "/";
                options.Tenant = "tenant-id";
                options.ClientId = "client-id";
                options.ClientSecret = "client-secret";
                options.GraphResource = server.Url;
            }));
    }

    private void Answer(string path, int statusCode, string body = "{}")
    {
        server.Given(Request.Create().WithPath(path).UsingPost())
            .RespondWith(Response.Create().WithStatusCode(statusCode).WithBody(body));
    }

    private Task<bool> SendAsync(IEmailSender emailSender)
    {
        return emailSender.SendPlainEmailAsync(TestServices.Address("to@example.com"), "Api subject", "Api body").AsTask();
    }

    [Fact]
    public async Task MailGun_PostsMessageWithApiKey()
    {
        Answer("/v3/mg.example.com/messages", 200);

        Assert.True(await SendAsync(CreateEmailSender(EmailServiceProvider.MailGun)));

        var request = Assert.Single(server.LogEntries).RequestMessage;
        // The key travels as Basic authentication with the user "api", as built in the
        // MailgunSender constructor; the multipart form body is only checked to contain each
        // field.
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("api:mailgun-key")), request.Headers!["Authorization"][0]);
        Assert.Contains("to@example.com", request.Body);
        Assert.Contains("Api subject", request.Body);
        Assert.Contains("Api body", request.Body);
    }

    [Fact]
    public async Task SendGrid_PostsMessageInSandBoxMode()
    {
        Answer("/v3/mail/send", 202, "");

        Assert.True(await SendAsync(CreateEmailSender(EmailServiceProvider.SendGrid)));

        JsonElement json = JsonDocument.Parse(Assert.Single(server.LogEntries).RequestMessage.Body!).RootElement;
        JsonElement personalization = json.GetProperty("personalizations")[0];
        Assert.Equal("to@example.com", personalization.GetProperty("to")[0].GetProperty("email").GetString());
        Assert.Equal("Api subject", personalization.GetProperty("subject").GetString());
        Assert.Equal("Api body", json.GetProperty("content")[0].GetProperty("value").GetString());
        // SandBoxMode = true from CreateEmailSender must arrive as
        // mail_settings.sandbox_mode.enable.
        Assert.True(json.GetProperty("mail_settings").GetProperty("sandbox_mode").GetProperty("enable").GetBoolean());
    }

    [Fact]
    public async Task AzureAD_FetchesOneTokenForTwoSendMailRequests()
    {
        // An expires_in of 3599 seconds keeps the token valid across both sends, so the second
        // send must reuse it rather than ask again.
        Answer("/tenant-id/oauth2/v2.0/token", 200, """{"token_type":"Bearer","expires_in":3599,"access_token":"graph-token"}""");
        Answer("/v1.0/users/sender@example.com/sendMail", 202, "");
        IEmailSender emailSender = CreateEmailSender(EmailServiceProvider.AzureAD);

        Assert.True(await SendAsync(emailSender));
        Assert.True(await SendAsync(emailSender));

        var token = Assert.Single(server.LogEntries, entry => entry.RequestMessage.Path.EndsWith("/token")).RequestMessage;
        Assert.Contains("grant_type=client_credentials", token.Body);
        var sendMails = server.LogEntries.Where(entry => entry.RequestMessage.Path.EndsWith("/sendMail")).ToList();
        Assert.Equal(2, sendMails.Count);
        foreach (var sendMail in sendMails)
        {
            Assert.Equal("Bearer graph-token", sendMail.RequestMessage.Headers!["Authorization"][0]);
            JsonElement message = JsonDocument.Parse(sendMail.RequestMessage.Body!).RootElement.GetProperty("message");
            Assert.Equal("to@example.com", message.GetProperty("toRecipients")[0].GetProperty("emailAddress").GetProperty("address").GetString());
            Assert.Equal("Api subject", message.GetProperty("subject").GetString());
            Assert.Equal("Api body", message.GetProperty("body").GetProperty("content").GetString());
        }
    }

    [Theory]
    [InlineData(EmailServiceProvider.MailGun, "/v3/mg.example.com/messages", 401)]
    [InlineData(EmailServiceProvider.SendGrid, "/v3/mail/send", 401)]
    [InlineData(EmailServiceProvider.AzureAD, "/v1.0/users/sender@example.com/sendMail", 403)]
    public async Task ApiError_ReturnsFalse(EmailServiceProvider provider, string path, int statusCode)
    {
        // Mapped for every case so that the Azure AD case fails at sendMail rather than at the
        // token; Mailgun and SendGrid leave it unused.
        Answer("/tenant-id/oauth2/v2.0/token", 200, """{"expires_in":3599,"access_token":"graph-token"}""");
        Answer(path, statusCode, """{"message":"refused"}""");

        // A refused API call gives false, not an exception.
        Assert.False(await SendAsync(CreateEmailSender(provider)));
    }

    public void Dispose()
    {
        server.Stop();
    }
}

// The library's one short example: a back end that registers the email sender from the configuration
// section "EmailSender" (appsettings.json, overridden on the command line) and sends one general email,
// with a small attachment, to the address given as its argument.
using System.Text;
using FluentEmail.Core.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Substantive.Infrastructure.EmailSender;
using Substantive.Infrastructure.EmailSender.CustomSender;

// Command-line switches begin with '-', so the first argument without one is taken as the
// recipient, and the switches stay available as configuration overrides.
string recipient = args.FirstOrDefault(arg => !arg.StartsWith('-'))
    ?? throw new ArgumentException("Give the recipient's address as the argument.");

HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);
builder.Services.AddEmailSender(options => builder.Configuration.GetSection("EmailSender").Bind(options));
// The Azure AD provider reads AzureADOptions, which are bound here from the "AzureAD" section,
// apart from the "EmailSender" section given to AddEmailSender.
builder.Services.Configure<AzureADOptions>(builder.Configuration.GetSection("AzureAD"));

using IHost host = builder.Build();
// Starting the host runs the options validation, so a misconfigured section throws here, before
// any email is built.
await host.StartAsync();

var attachment = new Attachment
{
    Filename = "hello.txt",
    ContentType = "text/plain",
    Data = new MemoryStream(Encoding.UTF8.GetBytes("Hello from the attachment."))
};

IEmailSender emailSender = host.Services.GetRequiredService<IEmailSender>();
bool sent = await emailSender.SendGeneralEmailAsync(new MailAddress { EmailAddress = recipient },
    "Hello from Substantive.Infrastructure.EmailSender", "<p>This is a <b>general</b> email.</p>", [attachment]);

// A refused or failed delivery comes back as false, not as an exception.
Console.WriteLine(sent ? $"The email was sent to {recipient}." : $"The email was not sent to {recipient}.");
await host.StopAsync();

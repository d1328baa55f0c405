/*
 * Builds a fresh service provider per call the way a host does: logging, any extra registrations,
 * then AddEmailSender with DefaultSender preset before the test's own settings so a test can
 * replace it. Validate runs the option checks a host start would run, so a misconfiguration throws
 * here, before IEmailSender is resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Substantive.Infrastructure.EmailSender.Tests;

/// <summary>
/// Joins the library as a back end does: logging, AddEmailSender, the validation on start, then IEmailSender.
/// </summary>
internal static class TestServices
{
    public static readonly MailAddress Sender = new() { EmailAddress = "sender@example.com", Name = "Sender" };

    public static IEmailSender CreateEmailSender(Action<EmailSenderOptions> configureOptions,
        Action<IServiceCollection>? configureServices = null)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        configureServices?.Invoke(services);
        services.AddEmailSender(options =>
        {
            options.DefaultSender = Sender;
            configureOptions(options);
        });

        ServiceProvider provider = services.BuildServiceProvider();
        provider.GetRequiredService<IStartupValidator>().Validate();
        return provider.GetRequiredService<IEmailSender>();
    }

    public static MailAddress Address(string emailAddress)
    {
        return new MailAddress { EmailAddress = emailAddress };
    }
}

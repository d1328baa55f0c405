using System.Diagnostics.CodeAnalysis;
using Substantive.Infrastructure.EmailSender.CustomSender;
using FluentEmail.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Substantive.Infrastructure.EmailSender;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds the email services to the specified service collection and configures email options.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configureOptions">Optional delegate to configure <see cref="EmailSenderOptions"/> options.</param>
    /// <returns>Void</returns>
    public static void AddEmailSender(this IServiceCollection services, Action<EmailSenderOptions>? configureOptions = null)
    {
        ArgumentNullException.ThrowIfNull(services);

        // configure and validate email options
        EmailSenderOptions senderOptions = new EmailSenderOptions();
        // The options are built once here because the provider and sender must be read while
        // registering. Configuration applied later never changes which sender is registered.
        configureOptions?.Invoke(senderOptions);

        // Validation runs when the host starts. The registrations below have already read the
        // values before any validation.
        services.AddOptionsWithValidateOnStart<EmailSenderOptions>()
            .Configure(senderOptions.ToAction()).ValidateDataAnnotations();

        // add the fluent email services
        FluentEmailServicesBuilder builder = services
            .AddFluentEmail(senderOptions.DefaultSender.EmailAddress, senderOptions.DefaultSender.Name)
            .AddRazorRenderer();

        switch (senderOptions.EmailServiceProvider)
        {
            // None registers no sender, and start-up validation then rejects it through the
            // default branch of Validate.
            case EmailServiceProvider.None:
                break;

            case EmailServiceProvider.Smtp:
                builder.AddMailKitSender(senderOptions.SmtpClientOptions);
                break;

            case EmailServiceProvider.MailGun:
                builder.AddMailGunSender(
                    senderOptions.MailGunOptions.DomainName,
                    senderOptions.MailGunOptions.ApiKey,
                    senderOptions.MailGunOptions.Region
                );
                break;

            case EmailServiceProvider.SendGrid:
                builder.AddSendGridSender(
                    senderOptions.SendGridOptions.ApiKey,
                    senderOptions.SendGridOptions.SandBoxMode
                );
                break;

            case EmailServiceProvider.AzureAD:
                // the caller binds AzureADOptions with services.Configure<AzureADOptions>(...)
                services.AddMemoryCache();
                services.AddSingleton<AzureADAuthentication>();
                // A singleton, so one HttpClient and one cached token serve every send.
                services.AddSingleton<ISender, AzureADMailSender>();
                break;
        }

        // the email sender is registered as transient
        services.AddTransient<IEmailSender, FluentEmailSender>();
    }

    /// <summary>
    /// Converts an instance of EmailSenderOptions to an action that sets the properties of an EmailSenderOptions instance.
    /// </summary>
    /// <param name="wrappedOptions">The wrapped EmailSenderOptions instance.</param>
    /// <returns>An action that sets the properties of an EmailSenderOptions instance.</returns>
    [return: MaybeNull]
    public static Action<EmailSenderOptions> ToAction([MaybeNull] this EmailSenderOptions wrappedOptions)
    {
        // Null input gives a null action. Nested options are copied by reference, so they stay
        // shared with senderOptions.
        return wrappedOptions == null ? null : (options) =>
        {
            options.EmailServiceProvider = wrappedOptions.EmailServiceProvider;
            options.DefaultSender = wrappedOptions.DefaultSender;
            options.SmtpClientOptions = wrappedOptions.SmtpClientOptions;
            options.SendGridOptions = wrappedOptions.SendGridOptions;
            options.MailGunOptions = wrappedOptions.MailGunOptions;
        };
    }
}

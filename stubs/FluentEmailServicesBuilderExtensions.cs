// Stand-in for the builder extensions of the FluentEmail.Razor, FluentEmail.MailKit, FluentEmail.Mailgun
// and FluentEmail.SendGrid packages, which the NuGet registry here does not serve.
using FluentEmail.Core.Interfaces;
using FluentEmail.Mailgun;
using FluentEmail.MailKitSmtp;
using FluentEmail.Razor;
using FluentEmail.SendGrid;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Registers the template renderer and the senders of FluentEmail.
/// </summary>
public static class FluentEmailServicesBuilderExtensions
{
    /// <summary>
    /// Registers <see cref="RazorRenderer"/> as the <see cref="ITemplateRenderer"/>.
    /// </summary>
    public static FluentEmailServicesBuilder AddRazorRenderer(this FluentEmailServicesBuilder builder)
    {
        builder.Services.AddSingleton<ITemplateRenderer, RazorRenderer>();
        return builder;
    }

    /// <summary>
    /// Registers <see cref="MailKitSender"/> as the <see cref="ISender"/>; the options are read when it sends.
    /// </summary>
    public static FluentEmailServicesBuilder AddMailKitSender(this FluentEmailServicesBuilder builder, SmtpClientOptions smtpClientOptions)
    {
        // Unlike FluentEmail.MailKit, which uses TryAdd, this always adds, so with two senders
        // registered the last one is resolved.
        builder.Services.AddSingleton<ISender>(_ => new MailKitSender(smtpClientOptions));
        return builder;
    }

    /// <summary>
    /// Registers <see cref="MailgunSender"/> as the <see cref="ISender"/>.
    /// </summary>
    public static FluentEmailServicesBuilder AddMailGunSender(this FluentEmailServicesBuilder builder,
        string domainName, string apiKey, MailGunRegion mailGunRegion = MailGunRegion.USA)
    {
        builder.Services.AddSingleton<ISender>(_ => new MailgunSender(domainName, apiKey, mailGunRegion));
        return builder;
    }

    /// <summary>
    /// Registers <see cref="SendGridSender"/> as the <see cref="ISender"/>.
    /// </summary>
    public static FluentEmailServicesBuilder AddSendGridSender(this FluentEmailServicesBuilder builder,
        string apiKey, bool sandBoxMode = false)
    {
        builder.Services.AddSingleton<ISender>(_ => new SendGridSender(apiKey, sandBoxMode));
        return builder;
    }
}

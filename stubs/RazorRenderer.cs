// Stand-in for the FluentEmail.Razor package, which the NuGet registry here does not serve:
// a template renderer that compiles and renders Razor templates with the served RazorLight.
using System.Security.Cryptography;
using System.Text;
using FluentEmail.Core.Interfaces;
using RazorLight;

namespace FluentEmail.Razor;

/// <summary>
/// Renders Razor templates given as strings, with their model, through RazorLight.
/// </summary>
public class RazorRenderer : ITemplateRenderer
{
    private readonly RazorLightEngine engine = new RazorLightEngineBuilder()
        .UseNoProject()
        .UseMemoryCachingProvider()
        .Build();

    /// <inheritdoc/>
    public string Parse<T>(string template, T model, bool isHtml = true)
    {
        return ParseAsync(template, model, isHtml).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    public Task<string> ParseAsync<T>(string template, T model, bool isHtml = true)
    {
        // the template's own hash is its key, so that each template is compiled once
        string key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(template)));
        return this.engine.CompileRenderStringAsync(key, template, model);
    }
}

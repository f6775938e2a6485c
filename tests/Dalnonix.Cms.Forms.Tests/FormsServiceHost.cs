/*
 * Starts a host site on a TestServer (or on Kestrel at 127.0.0.1, for what only a real server
 * does) the way a site adds the service: MVC, then AddDalnonixFormsService with one OpenID Connect
 * client whose authority is an https address on 127.0.0.1 where nothing listens, so tokens are
 * checked against its given signing key. One form is served in two locales. Also makes signed
 * tokens for that client or another.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

using Dalnonix.Cms.Forms.Core;
using Dalnonix.Cms.Forms.Core.Model;
using Dalnonix.Cms.Forms.DependencyInjection;

namespace Dalnonix.Cms.Forms.Tests;

internal sealed class FormsServiceHost : IAsyncDisposable
{
    public const string FormKey = "3f2504e04f8941d39a0c0305e82c3301";
    public const string Authority = "https://127.0.0.1:1/";
    public const string Audience = "forms";

    public static readonly SymmetricSecurityKey SigningKey = new(RandomNumberGenerator.GetBytes(32));

    private readonly WebApplication _app;

    private FormsServiceHost(WebApplication app, bool kestrel)
    {
        _app = app;
        Client = kestrel ? new HttpClient { BaseAddress = new Uri(app.Urls.First()) } : app.GetTestClient();
    }

    public HttpClient Client { get; }

    public static async Task<FormsServiceHost> StartAsync(Action<DalnonixFormsServiceOptions>? configure = null, string environment = "Production", Dictionary<string, string?>? settings = null, bool kestrel = false)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = environment });
        builder.Configuration.AddInMemoryCollection(settings ?? []);
        _ = kestrel ? builder.WebHost.UseUrls("http://127.0.0.1:0") : builder.WebHost.UseTestServer();
        builder.Services.AddControllers();
        builder.Services.AddDalnonixFormsService(options =>
        {
            options.OpenIDConnectClients.Add(new OpenIDConnectClient { ClientId = "site", Authority = Authority, Audience = Audience, SigningKeys = [SigningKey] });
            configure?.Invoke(options);
        });
        builder.Services.Configure<DalnonixFormsCoreOptions>(options =>
        {
            foreach (string locale in new[] { "en", "sv" })
            {
                options.Forms.Add(new FormContainer { Key = FormKey, Locale = locale, Title = "Contact " + locale, Elements = [new FormElement { Key = "email", Type = "Text", Label = "Email" }] });
            }
        });

        WebApplication app = builder.Build();
        await app.StartAsync();
        var host = new FormsServiceHost(app, kestrel);
        host.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", CreateToken(Authority, SigningKey));
        return host;
    }

    public static string CreateToken(string issuer, SecurityKey key) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = issuer,
        Audience = Audience,
        Subject = new ClaimsIdentity([new Claim("name", "site")]),
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
    });

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}

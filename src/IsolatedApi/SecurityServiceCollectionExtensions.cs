/*
 * Sets up authentication and authorization for the API host from the configured OpenID Connect
 * clients. Each distinct authority gets its own JWT bearer scheme, plus one fallback scheme that
 * always fails. The default scheme is a policy scheme. For each request it reads the bearer token
 * without validating it, and forwards the request to the scheme whose authority matches the
 * token's issuer. The default authorization policy needs an authenticated user from the fallback
 * scheme or any authority scheme.
 */
using System.IdentityModel.Tokens.Jwt;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;

using Dalnonix.Cms.Forms.Core;

namespace Dalnonix.Cms.Forms.IsolatedApi;

internal static class SecurityServiceCollectionExtensions
{
    /// <summary>
    /// Shared instance used only to parse tokens when choosing a scheme; signature and lifetime
    /// checks happen later in the chosen JWT bearer scheme.
    /// </summary>
    static private readonly JwtSecurityTokenHandler JwtSecurityTokenHandler = new();

    public static IServiceCollection ConfigureAuthentication(this IServiceCollection services, IServiceProvider hostServices, bool isDevelopment)
    {
        // Options are read once here, so clients added later are not picked up until the API host
        // is rebuilt.
        DalnonixFormsServiceOptions serviceOptions = hostServices.GetRequiredService<IOptions<DalnonixFormsServiceOptions>>().Value;

        // The default policy lists every authority scheme. An [Authorize] endpoint can then be
        // satisfied by any configured provider, and the fallback scheme is named so that a scheme
        // always exists.
        _ = services.AddAuthorizationBuilder()
            .SetDefaultPolicy(new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .AddAuthenticationSchemes(SecurityDefaults.FallbackScheme)
            .AddAuthenticationSchemes([.. serviceOptions.OpenIDConnectClients.DistinctBy(x => x.Authority).Select(SecurityDefaults.OpenIDConnectScheme)])
            .Build());

        // The policy scheme becomes the default, so plain [Authorize] and UseAuthentication go
        // through the selector below.
        AuthenticationBuilder authenticationBuilder = services.AddAuthentication(SecurityDefaults.AuthenticationScheme);

        // Setup a noop handler to ensure that the default authentication scheme is always available
        _ = authenticationBuilder.AddScheme<AuthenticationSchemeOptions, NoopDefaultHandler>(SecurityDefaults.FallbackScheme, _ => { });

        // Clients that share an authority share one scheme. Example: clients (A, audience x), (A,
        // audience y) and (B, no audience) give scheme A with ValidAudiences [x, y], and scheme B
        // with audience validation turned off.
        foreach (OpenIDConnectClient client in serviceOptions.OpenIDConnectClients.DistinctBy(x => x.Authority))
        {
            string[] audiences = [.. serviceOptions.OpenIDConnectClients
                .Where(x => x.Authority.Equals(client.Authority, StringComparison.Ordinal) && !string.IsNullOrEmpty(x.Audience))
                .Select(x => x.Audience)
                .Distinct(StringComparer.Ordinal)];

            _ = authenticationBuilder.AddJwtBearer(SecurityDefaults.OpenIDConnectScheme(client), options =>
            {
                options.Authority = client.Authority;
                // DistinctBy keeps the first client of each authority, so this Audience comes from
                // that client; ValidAudiences below covers the others.
                options.Audience = client.Audience;
                // Outside development, the discovery document and keys must be fetched over HTTPS.
                options.RequireHttpsMetadata = !isDevelopment;

                options.TokenValidationParameters = new TokenValidationParameters
                {
                    RequireSignedTokens = true,
                    ValidateAudience = audiences.Length > 0,
                    ValidAudiences = audiences,
                    ValidateIssuer = true,
                    ValidateIssuerSigningKey = true,
                    ValidateLifetime = true,
                    TokenDecryptionKeys = client.EncryptionKeys,
                    ValidIssuer = client.Authority,
                    IssuerSigningKeys = client.SigningKeys,
                    NameClaimType = SecurityDefaults.NameClaimType
                };
            });
        }

        _ = authenticationBuilder.AddPolicyScheme(SecurityDefaults.AuthenticationScheme, SecurityDefaults.AuthenticationScheme, options =>
        {
            // A request without an Authorization header goes to the fallback scheme. That scheme
            // always fails, so an [Authorize] endpoint answers such a request with a challenge.
            options.ForwardDefaultSelector = ctx =>
            {
                string? authorization = ctx.Request.Headers.Authorization;

                if (StringValues.IsNullOrEmpty(authorization))
                {
                    return SecurityDefaults.FallbackScheme;
                }

                System.Net.Http.Headers.AuthenticationHeaderValue header = System.Net.Http.Headers.AuthenticationHeaderValue.Parse(authorization);

                // The scheme name is compared case-sensitively. The token is only decoded here to
                // read its issuer, and the chosen JWT bearer scheme validates it.
                if (header.Scheme.Equals(JwtBearerDefaults.AuthenticationScheme, StringComparison.Ordinal) && JwtSecurityTokenHandler.CanReadToken(header.Parameter))
                {
                    JwtSecurityToken token = JwtSecurityTokenHandler.ReadJwtToken(header.Parameter);
                    // Issuer and authority must match exactly, character for character, including
                    // any trailing slash.
                    OpenIDConnectClient? client = serviceOptions.OpenIDConnectClients.FirstOrDefault(x => x.Authority.Equals(token.Issuer, StringComparison.Ordinal));

                    if (client != null)
                    {
                        return SecurityDefaults.OpenIDConnectScheme(client);
                    }

                    // Return the first client authentication scheme, if there is any, as the scheme is needed for authorization to proceed.
                    return serviceOptions.OpenIDConnectClients.Any() ? SecurityDefaults.OpenIDConnectScheme(serviceOptions.OpenIDConnectClients.First()) : SecurityDefaults.FallbackScheme;
                }

                // Authorization headers with a non-bearer scheme, or tokens that cannot be read as
                // JWTs, fall back to the failing scheme.
                return SecurityDefaults.FallbackScheme;
            };
        });

        return services;
    }
}

/// <summary>
/// Always returns a failed result, so a request routed here is never authenticated.
/// </summary>
internal sealed class NoopDefaultHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public NoopDefaultHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, System.Text.Encodings.Web.UrlEncoder encoder) : base(options, logger, encoder)
    {
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.Fail("Authentication failed."));
}

/// <summary>
/// Scheme names and claim types shared by the authentication setup.
/// </summary>
internal static class SecurityDefaults
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Sonar", "S2068:\"credentials\" should not be hard-coded", Justification = "This is NOT a password")]
    public const string AuthenticationScheme = "opti-forms-policy-scheme";

    public const string FallbackScheme = "opti-forms-fallback-scheme";

    public const string OpenIDConnectSchemePrefix = "opti-forms-oidc-scheme-";

    public const string RoleClaimType = "role";

    public const string NameClaimType = "name";

    /// <summary>
    /// The authority is appended unchanged, so authority "A" gives the scheme name
    /// "opti-forms-oidc-scheme-A". This is unique for each distinct authority.
    /// </summary>
    public static string OpenIDConnectScheme(OpenIDConnectClient client) => OpenIDConnectSchemePrefix + client.Authority;
}

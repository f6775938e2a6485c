/*
 * Stand-in for an OpenID Connect provider, so that the example host can be tried without a real
 * sign-in service. It makes an RSA key when it starts, serves the discovery document and the JWKS
 * with the public key, and at POST /connect/token signs a JWT for the form fields client_id and
 * audience, valid for an hour. It checks no client secret: every caller gets a token.
 */
using System.Security.Claims;
using System.Security.Cryptography;

using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var signingKey = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };

WebApplication app = WebApplication.CreateBuilder(args).Build();

// The issuer is the base address as the request reached it, so it equals the authority that a
// client was set up with.
static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(new Dictionary<string, object>
{
    ["issuer"] = Issuer(request),
    ["jwks_uri"] = $"{Issuer(request)}/.well-known/jwks.json",
    ["token_endpoint"] = $"{Issuer(request)}/connect/token",
    ["id_token_signing_alg_values_supported"] = new[] { SecurityAlgorithms.RsaSha256 },
}));

app.MapGet("/.well-known/jwks.json", () =>
{
    RSAParameters publicKey = signingKey.Rsa.ExportParameters(false);
    return Results.Json(new Dictionary<string, object>
    {
        ["keys"] = new[]
        {
            new Dictionary<string, string>
            {
                ["kty"] = "RSA",
                ["use"] = "sig",
                ["alg"] = SecurityAlgorithms.RsaSha256,
                ["kid"] = signingKey.KeyId,
                ["n"] = Base64UrlEncoder.Encode(publicKey.Modulus),
                ["e"] = Base64UrlEncoder.Encode(publicKey.Exponent),
            },
        },
    });
});

app.MapPost("/connect/token", (HttpRequest request, [FromForm(Name = "client_id")] string clientId, [FromForm] string audience) =>
{
    string token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = Issuer(request),
        Audience = audience,
        Subject = new ClaimsIdentity([new Claim("sub", clientId), new Claim("name", clientId)]),
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256),
    });

    return Results.Json(new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
}).DisableAntiforgery();

app.Run();

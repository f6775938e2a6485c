/*
 * The forms API through HTTP on a TestServer host: each job once, then the error paths, sign-in,
 * HEAD and CORS that the jobs rest on.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

using Microsoft.IdentityModel.Tokens;

using Dalnonix.Cms.Forms.Problems;

namespace Dalnonix.Cms.Forms.Tests;

/// <summary>
/// Each test starts its own host, so no in-memory submissions carry over between tests; the host's
/// client sends a bearer token for the "site" client unless a test clears it.
/// </summary>
public class FormsApiTests
{
    private const string FormsPath = "/_forms/v1/forms";
    private const string FormPath = $"{FormsPath}/{FormsServiceHost.FormKey}";

    [Fact]
    public async Task GetForm_AnswersCamelCasedForm()
    {
        await using var host = await FormsServiceHost.StartAsync();
        HttpClient client = host.Client;
        // Clearing the token shows that reading a form needs no sign-in.
        client.DefaultRequestHeaders.Authorization = null;

        // Upper-case "SV" still finds the "sv" definition, because locales are compared ignoring
        // case.
        HttpResponseMessage response = await client.GetAsync($"{FormPath}?locale=SV");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        JsonElement form = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Contact sv", form.GetProperty("title").GetString());
        Assert.Equal("email", form.GetProperty("elements")[0].GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{FormsPath}/{Guid.NewGuid():N}?locale=en")).StatusCode);
        // Without a locale query the request is answered with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync(FormPath)).StatusCode);
    }

    [Fact]
    public async Task SubmitSteps_MergesFields_AndRefusesStepsAfterFinalizing()
    {
        await using var host = await FormsServiceHost.StartAsync();

        // The first step sends no submissionKey and gets a new key; the second step sends that key
        // back and must receive the same key.
        string key = await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey, locale = "en", currentStep = 1, fields = new { email = "a@b.c" } });
        Assert.Equal(key, await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey, submissionKey = key, locale = "en", currentStep = 2, fields = new { name = "Ann" } }));
        // The third step sends no fields, so the fields stored by the earlier steps must remain
        // after it.
        await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey, submissionKey = key, locale = "en", currentStep = 3, isFinalized = true });

        JsonElement submission = await host.Client.GetFromJsonAsync<JsonElement>($"{FormPath}/submissions/{key}");
        Assert.Equal(3, submission.GetProperty("currentStep").GetInt32());
        Assert.True(submission.GetProperty("isFinalized").GetBoolean());
        // A field sent as "email" is read back under "__field_email".
        Assert.Equal("a@b.c", submission.GetProperty("fields").GetProperty("__field_email").GetString());
        Assert.Equal("Ann", submission.GetProperty("fields").GetProperty("__field_name").GetString());

        // Any further step for a finalized submission is answered with 400.
        HttpResponseMessage refused = await host.Client.PutAsJsonAsync(FormsPath, new { formKey = FormsServiceHost.FormKey, submissionKey = key, locale = "en" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
    }

    [Fact]
    public async Task SubmitMultipart_ReadsTheDataPart()
    {
        await using var host = await FormsServiceHost.StartAsync();
        // In a multipart body the submission JSON travels in the part named "Data".
        using var content = new MultipartFormDataContent
        {
            { new StringContent(JsonSerializer.Serialize(new { formKey = FormsServiceHost.FormKey, locale = "en", fields = new { email = "m@b.c" } })), "Data" },
        };

        HttpResponseMessage response = await host.Client.PutAsync(FormsPath, content);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        string key = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("submissionKey").GetString()!;
        JsonElement submission = await host.Client.GetFromJsonAsync<JsonElement>($"{FormPath}/submissions/{key}");
        Assert.Equal("m@b.c", submission.GetProperty("fields").GetProperty("__field_email").GetString());
    }

    [Fact]
    public async Task ListSubmissions_PagesWithToken_AndFilters()
    {
        await using var host = await FormsServiceHost.StartAsync();
        // Three submissions are started in this order; only the second is "sv" and finalized.
        string first = await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey, locale = "en" });
        string second = await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey, locale = "sv", isFinalized = true });
        string third = await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey, locale = "en" });

        // With pageSize 2 the first page holds the first two in start order, and its token leads
        // to the third.
        JsonElement page = await host.Client.GetFromJsonAsync<JsonElement>($"{FormPath}/submissions?pageSize=2");
        Assert.Equal([first, second], Keys(page));
        string token = page.GetProperty("continuationToken").GetString()!;
        JsonElement last = await host.Client.GetFromJsonAsync<JsonElement>($"{FormPath}/submissions?pageSize=2&continuationToken={token}");
        Assert.Equal([third], Keys(last));
        // The last page carries a null token.
        Assert.Equal(JsonValueKind.Null, last.GetProperty("continuationToken").ValueKind);

        // Filtering on en and not finalized leaves out the second submission.
        JsonElement filtered = await host.Client.GetFromJsonAsync<JsonElement>($"{FormPath}/submissions?locale=en&isFinalized=false");
        Assert.Equal([first, third], Keys(filtered));
    }

    [Fact]
    public async Task SignIn_RequiresToken_FromAnyConfiguredAuthority()
    {
        var otherKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("another signing key of 32 bytes!"));
        // Like the host's own authority, nothing listens here, so the token is checked against
        // otherKey alone.
        const string otherAuthority = "https://127.0.0.1:2/";
        await using var host = await FormsServiceHost.StartAsync(options => options.OpenIDConnectClients.Add(
            new OpenIDConnectClient { ClientId = "other", Authority = otherAuthority, Audience = FormsServiceHost.Audience, SigningKeys = [otherKey] }));
        host.Client.DefaultRequestHeaders.Authorization = null;

        // Listing submissions without a token is 401; a token from the second configured authority
        // is accepted.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync($"{FormPath}/submissions")).StatusCode);
        host.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", FormsServiceHost.CreateToken(otherAuthority, otherKey));
        Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync($"{FormPath}/submissions")).StatusCode);
    }

    [Fact]
    public async Task RequestBodyOverTheLimit_IsRefused()
    {
        // Kestrel is used because the body size limit is checked against a real server; the limit
        // is 100 bytes.
        await using var host = await FormsServiceHost.StartAsync(options => options.MaxRequestBodySize = 100, kestrel: true);

        // A small body passes first, so the later refusal comes from size and not from the route.
        await SubmitAsync(host.Client, new { formKey = FormsServiceHost.FormKey });
        // One hundred characters of text plus the JSON around them exceed the 100-byte limit.
        HttpResponseMessage response = await host.Client.PutAsJsonAsync(FormsPath, new { formKey = FormsServiceHost.FormKey, fields = new { text = new string('x', 100) } });

        Assert.False(response.IsSuccessStatusCode);
        Assert.Contains("too large", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString());
    }

    /// <summary>
    /// The cases are a wrong media type, JSON broken at the email value, and a literal null body;
    /// an empty errorPath checks only the status and the problem content type.
    /// </summary>
    [Theory]
    [InlineData("text/plain", "{}", "")]
    [InlineData("application/json", "{\"fields\":{\"email\":}", "$.fields.email")]
    [InlineData("application/json", "null", "")]
    public async Task SubmitUnreadableBody_AnswersBadRequestProblem(string mediaType, string body, string errorPath)
    {
        await using var host = await FormsServiceHost.StartAsync();

        HttpResponseMessage response = await host.Client.PutAsync(FormsPath, new StringContent(body, Encoding.UTF8, mediaType));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("application/problem+json", response.Content.Headers.ContentType?.MediaType);
        JsonElement problem = await response.Content.ReadFromJsonAsync<JsonElement>();
        if (errorPath.Length > 0)
        {
            Assert.Equal(ProblemCodes.InvalidModel, problem.GetProperty("code").GetString());
            // Errors are keyed by the JSON path where reading failed.
            Assert.True(problem.GetProperty("errors").TryGetProperty(errorPath, out _));
        }
    }

    [Fact]
    public async Task UnknownFormOrSubmission_AnswersNotFound()
    {
        await using var host = await FormsServiceHost.StartAsync();
        string unknown = Guid.NewGuid().ToString("N");

        // Submitting to an unknown form and sending an unknown submission key for a known form
        // both answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.PutAsJsonAsync(FormsPath, new { formKey = unknown })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.PutAsJsonAsync(FormsPath, new { formKey = FormsServiceHost.FormKey, submissionKey = unknown })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync($"{FormPath}/submissions/{unknown}")).StatusCode);
        // Reading an unknown submission and listing an unknown form both answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync($"{FormsPath}/{unknown}/submissions")).StatusCode);
    }

    [Theory]
    [InlineData("pageSize=0")]
    [InlineData("continuationToken=3f2504e04f8941d39a0c0305e82c3301")]
    public async Task ListSubmissions_BadPaging_AnswersInvalidModel(string query)
    {
        await using var host = await FormsServiceHost.StartAsync();

        HttpResponseMessage response = await host.Client.GetAsync($"{FormPath}/submissions?{query}");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(ProblemCodes.InvalidModel, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Fact]
    public async Task HeadOnForm_AnswersOkWithoutBody()
    {
        await using var host = await FormsServiceHost.StartAsync();

        HttpResponseMessage response = await host.Client.SendAsync(new HttpRequestMessage(HttpMethod.Head, $"{FormPath}?locale=en"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // HEAD answers 200 with an empty body.
        Assert.Empty(await response.Content.ReadAsByteArrayAsync());
    }

    [Theory]
    [InlineData("https://site.example", true)]
    [InlineData("https://other.example", false)]
    public async Task CorsPreflight_AllowsOnlyOriginsListedInConfiguration(string origin, bool allowed)
    {
        // Allowed origins come from configuration; only a listed origin receives
        // Access-Control-Allow-Origin on the preflight.
        await using var host = await FormsServiceHost.StartAsync(settings: new() { ["Dalnonix:Forms:Service:FormCorsPolicy:AllowOrigins:0"] = "https://site.example" });
        var request = new HttpRequestMessage(HttpMethod.Options, FormsPath);
        request.Headers.Add("Origin", origin);
        request.Headers.Add("Access-Control-Request-Method", "PUT");

        HttpResponseMessage response = await host.Client.SendAsync(request);

        Assert.Equal(allowed, response.Headers.Contains("Access-Control-Allow-Origin"));
    }

    /// <summary>
    /// Asserts 200 and returns the submissionKey from the answer.
    /// </summary>
    private static async Task<string> SubmitAsync(HttpClient client, object submission)
    {
        HttpResponseMessage response = await client.PutAsJsonAsync(FormsPath, submission);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("submissionKey").GetString()!;
    }

    /// <summary>
    /// Returns the submissionKey of each value in page order.
    /// </summary>
    private static string[] Keys(JsonElement page) => [.. page.GetProperty("values").EnumerateArray().Select(x => x.GetProperty("submissionKey").GetString()!)];
}

/*
 * The embedded OpenAPI document under /_forms/v1/docs: served in Development, hidden when
 * EnableOpenApiDocumentation is false.
 */
using System.Net;
using System.Text.Json;

namespace Dalnonix.Cms.Forms.Tests;

public class OpenApiDocumentTests
{
    private const string DocumentPath = "/_forms/v1/docs/openapi.json";

    [Fact]
    public async Task Development_ServesTheDocumentOfTheFourOperations()
    {
        // The document is served only when the environment is Development.
        await using var host = await FormsServiceHost.StartAsync(environment: "Development");

        using JsonDocument document = JsonDocument.Parse(await host.Client.GetStringAsync(DocumentPath));

        // Collects the operationId of every operation under every path.
        string?[] operations = [.. document.RootElement.GetProperty("paths").EnumerateObject()
            .SelectMany(path => path.Value.EnumerateObject()).Select(operation => operation.Value.GetProperty("operationId").GetString())];
        // Sorted first, so the order of paths and methods in the document does not matter.
        Assert.Equal(["GetForm", "GetSubmission", "ListSubmissions", "SubmitForm"], operations.Order());
    }

    [Fact]
    public async Task DisabledDocumentation_AnswersNotFound()
    {
        // With the flag off, the document answers 404 even in Development.
        await using var host = await FormsServiceHost.StartAsync(options => options.EnableOpenApiDocumentation = false, environment: "Development");

        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync(DocumentPath)).StatusCode);
    }
}

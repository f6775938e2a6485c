/*
 * Builds a FormSubmission from the request body for MVC model binding. Multipart requests carry
 * the JSON in a form part named "data", matched case-insensitively, while JSON requests are read
 * from the body stream, and any other content type is rejected. Malformed JSON becomes an
 * InvalidModelException holding the error under its JSON path, and field names are prefixed before
 * binding succeeds.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Dalnonix.Cms.Forms.Core;
using Dalnonix.Cms.Forms.Core.Model;
using Dalnonix.Cms.Forms.Service.Content;

namespace Dalnonix.Cms.Forms.Content;

internal class FormSubmissionJsonBinder : IModelBinder
{
    /// <summary>
    /// Shared by every binding, so the options are built only once; case-insensitive matching lets
    /// "formKey" and "FormKey" fill the same property.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        ArgumentNullException.ThrowIfNull(bindingContext);

        HttpRequest request = bindingContext.HttpContext.Request;
        FormSubmissionRequestModel? model;

        try
        {
            // Form content is checked first, so a multipart body is never parsed as raw JSON.
            if (request.HasFormContentType)
            {
                model = JsonSerializer.Deserialize<FormSubmissionRequestModel>(
                    request.Form.FirstOrDefault(submissionPart => submissionPart.Key.Equals("data", StringComparison.OrdinalIgnoreCase)).Value.ToString(),
                    JsonSerializerOptions);
            }
            else if (request.HasJsonContentType())
            {
                model = await JsonSerializer.DeserializeAsync<FormSubmissionRequestModel>(
                    bindingContext.HttpContext.Request.Body,
                    JsonSerializerOptions);
            }
            else
            {
                throw new InvalidSubmitOperationException("Submission data request should be in multipart/form-data or application/json format.");
            }
        }
        catch (JsonException jsonException)
        {
            var invalidModel = new InvalidModelException("The request body cannot be deserialized to a valid submission request.", jsonException);

            // if path isn't available, we will store the error in ""
            // in a List so supporting multiple validation errors in future if needed
            invalidModel.Errors.Add(jsonException.Path ?? string.Empty, [jsonException.Message]);
            throw invalidModel;
        }

        // A body holding the JSON literal null deserializes without error to null, so it is
        // rejected here.
        if (model == null)
        {
            throw new InvalidSubmitOperationException("Submission data should be json format.");
        }

        var submissionModel = new FormSubmission()
        {
            FormKey = model.FormKey,
            Locale = model.Locale,
            Fields = model.Fields.ToDictionary(x => $"__field_{x.Key}", x => x.Value),
            IsFinalized = model.IsFinalized,
            SubmissionKey = model.SubmissionKey,
            HostedPageUrl = model.HostedPageUrl,
            CurrentStep = model.CurrentStep,
        };

        bindingContext.Result = ModelBindingResult.Success(submissionModel);
    }
}

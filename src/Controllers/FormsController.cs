/*
 * Serves the forms API under the isolated base path. Each action passes its route and query values
 * to IFormRepository and returns that repository's result. Fetching a form definition is open to
 * anyone and returns 404 when the repository finds nothing. Submitting a form, reading one
 * submission and listing submissions need a user that passes the default policy.
 */
using Azure;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using Dalnonix.Cms.Forms.Content;
using Dalnonix.Cms.Forms.Core;
using Dalnonix.Cms.Forms.Core.Model;
using Dalnonix.Cms.Forms.Service.OpenApi;

namespace Dalnonix.Cms.Forms.Controllers;

/// <summary>
/// The route template resolves to "Forms", relative to the base path that the isolated host maps.
/// [Authorize] applies the default policy to every action that does not opt out.
/// </summary>
[Route("[controller]")]
[Authorize]
internal class FormsController : RestControllerBase
{
    private readonly IFormRepository _formRepository;

    public FormsController(IFormRepository formRepository)
    {
        _formRepository = formRepository;
    }

    /// <summary>
    /// The formKey route constraint rejects invalid keys before the action runs, so a bad key gets
    /// no match instead of reaching the repository.
    /// </summary>
    [HttpGet("{key:formKey}")]
    [ProducesResponseType(typeof(FormContainer), StatusCodes.Status200OK)]
    [AllowAnonymous]
    public async Task<IActionResult> GetAsync([FromRoute] string key, [FromQuery] string locale, CancellationToken cancellationToken)
    {
        FormContainer? formContainer = await _formRepository.GetAsync(key, locale, cancellationToken);

        // Uses its own serializer options, so property names and dictionary keys are camel-cased
        // no matter how the host's JSON is set up.
        return formContainer == null ? NotFound() : new JsonResult(formContainer, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = new CamelCaseNamingPolicy(), DictionaryKeyPolicy = new CamelCaseNamingPolicy() });
    }

    /// <summary>
    /// PUT on the controller route itself. The body is read by FormSubmissionJsonBinder, and the
    /// marker attribute flags the action as one that takes a form submission.
    /// </summary>
    [HttpPut]
    [ConsumesFormSubmission]
    [ProducesResponseType(typeof(SubmitFormResult), StatusCodes.Status200OK)]

    public async Task<IActionResult> SubmitAsync([ModelBinder(typeof(FormSubmissionJsonBinder))] FormSubmission formSubmission, CancellationToken cancellationToken = default)
    {
        // Default options are passed on every call; the client cannot change them.
        SubmitFormOptions submitOptions = new();

        SubmitFormResult result = await _formRepository.SubmitAsync(formSubmission, submitOptions, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Both keys are checked by their route constraints; options are bound from the query string.
    /// </summary>
    [HttpGet("{formKey:formKey}/submissions/{submissionKey:submissionKey}")]
    [ProducesResponseType(typeof(FormSubmission), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetSubmissionAsync([FromRoute] string formKey, [FromRoute] string submissionKey, [FromQuery] GetSubmissionOptions options, CancellationToken cancellationToken)
    {
        FormSubmission? result = await _formRepository.GetSubmissionAsync(formKey, submissionKey, options, cancellationToken);

        return Ok(result);
    }

    /// <summary>
    /// Returns one page of submissions for the form; paging and filter values come from the query
    /// string through ListSubmissionOptions.
    /// </summary>
    [HttpGet("{formKey:formKey}/submissions")]
    [ProducesResponseType(typeof(Page<FormSubmission>), StatusCodes.Status200OK, "application/json")]
    public async Task<IActionResult> ListSubmissionsAsync([FromRoute] string formKey, [FromQuery] ListSubmissionOptions options, CancellationToken cancellationToken)
    {
        IPagedEnumerable<FormSubmission>? result = await _formRepository.ListSubmissionsAsync(formKey, options, cancellationToken);

        return Ok(result);
    }
}

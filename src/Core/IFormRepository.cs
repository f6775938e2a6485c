/*
 * Stores form definitions and their submissions for FormsController: fetches a form in one locale,
 * saves a submission step, reads one submission and lists a form's submissions a page at a time.
 */
using Dalnonix.Cms.Forms.Core.Model;

namespace Dalnonix.Cms.Forms.Core;

internal interface IFormRepository
{
    Task<FormContainer?> GetAsync(string key, string locale, CancellationToken cancellationToken);

    Task<SubmitFormResult> SubmitAsync(FormSubmission formSubmission, SubmitFormOptions options, CancellationToken cancellationToken);

    Task<FormSubmission?> GetSubmissionAsync(string formKey, string submissionKey, GetSubmissionOptions options, CancellationToken cancellationToken);

    Task<IPagedEnumerable<FormSubmission>?> ListSubmissionsAsync(string formKey, ListSubmissionOptions options, CancellationToken cancellationToken);
}

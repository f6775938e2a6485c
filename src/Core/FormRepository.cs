/*
 * Serves the form definitions from DalnonixFormsCoreOptions and keeps submissions in memory for
 * the life of the application. Every stored submission is a snapshot that a later step replaces,
 * never changes, so a submission handed out stays as it was; one lock guards the list, which keeps
 * the order in which the submissions were started. A continuation token is the key of the first
 * submission of the next page.
 */
using Microsoft.Extensions.Options;

using Dalnonix.Cms.Forms.Core.Content;
using Dalnonix.Cms.Forms.Core.Model;

namespace Dalnonix.Cms.Forms.Core;

/// <summary>
/// Registered as a singleton, so _submissions is shared by every request for the life of the
/// application, and each read or write of the list takes the lock on the list itself.
/// </summary>
internal sealed class FormRepository : IFormRepository
{
    /// <summary>
    /// Used when ListSubmissionOptions.PageSize is null.
    /// </summary>
    private const int DefaultPageSize = 20;

    private readonly DalnonixFormsCoreOptions _options;
    /// <summary>
    /// New submissions are appended and later steps replace an entry at the same index, so index
    /// order is always the order in which submissions were started.
    /// </summary>
    private readonly List<FormSubmission> _submissions = [];

    public FormRepository(IOptions<DalnonixFormsCoreOptions> options)
    {
        _options = options.Value;
    }

    public Task<FormContainer?> GetAsync(string key, string locale, CancellationToken cancellationToken)
    {
        // Locale is compared ordinally and ignoring case, so "SV" finds the "sv" definition; an
        // unknown key or locale yields null rather than an exception.
        FormContainer? form = _options.Forms.FirstOrDefault(x => ContentKey.Equals(x.Key, key) && string.Equals(x.Locale, locale, StringComparison.OrdinalIgnoreCase));
        return Task.FromResult(form);
    }

    public Task<SubmitFormResult> SubmitAsync(FormSubmission formSubmission, SubmitFormOptions options, CancellationToken cancellationToken)
    {
        // An unknown form key throws ResourceNotFoundException before anything is stored.
        EnsureFormExists(formSubmission.FormKey);

        // The copy is built outside the lock with its own Fields dictionary, so later changes to
        // the caller's dictionary do not reach the stored snapshot.
        var submission = new FormSubmission
        {
            FormKey = formSubmission.FormKey,
            Locale = formSubmission.Locale,
            SubmissionKey = formSubmission.SubmissionKey,
            IsFinalized = formSubmission.IsFinalized,
            CurrentStep = formSubmission.CurrentStep,
            HostedPageUrl = formSubmission.HostedPageUrl,
            Fields = new Dictionary<string, object>(formSubmission.Fields),
        };

        lock (_submissions)
        {
            // A null or empty key starts a new submission; any other key must name a stored
            // submission of the same form.
            if (string.IsNullOrEmpty(submission.SubmissionKey))
            {
                submission.SubmissionKey = ContentKey.New();
                _submissions.Add(submission);
            }
            else
            {
                int index = IndexOf(submission.FormKey, submission.SubmissionKey);
                FormSubmission stored = _submissions[index];
                // The finalized check reads the stored snapshot, so a step that sets IsFinalized
                // is accepted once and every later step for that key throws.
                if (stored.IsFinalized)
                {
                    throw new InvalidSubmitOperationException($"Submission '{stored.SubmissionKey}' is finalized and takes no more steps.");
                }

                // Fields that the new step does not send keep their stored values.
                submission.FormKey = stored.FormKey;
                submission.SubmissionKey = stored.SubmissionKey;
                submission.Fields = new Dictionary<string, object>(stored.Fields);
                foreach (KeyValuePair<string, object> field in formSubmission.Fields)
                {
                    submission.Fields[field.Key] = field.Value;
                }

                // The replaced snapshot may still be held by an earlier caller; it is not changed.
                _submissions[index] = submission;
            }
        }

        return Task.FromResult(new SubmitFormResult { SubmissionKey = submission.SubmissionKey });
    }

    public Task<FormSubmission?> GetSubmissionAsync(string formKey, string submissionKey, GetSubmissionOptions options, CancellationToken cancellationToken)
    {
        lock (_submissions)
        {
            // Returns the stored snapshot itself; an unknown key throws ResourceNotFoundException
            // from IndexOf instead of returning null.
            return Task.FromResult<FormSubmission?>(_submissions[IndexOf(formKey, submissionKey)]);
        }
    }

    public Task<IPagedEnumerable<FormSubmission>?> ListSubmissionsAsync(string formKey, ListSubmissionOptions options, CancellationToken cancellationToken)
    {
        EnsureFormExists(formKey);

        int pageSize = options.PageSize ?? DefaultPageSize;
        // Zero or negative sizes are refused.
        if (pageSize < 1)
        {
            throw new NotSupportedException("The page size must be at least 1.");
        }

        List<FormSubmission> formSubmissions;
        lock (_submissions)
        {
            // The form's submissions are copied under the lock, so paging and filtering run on
            // that copy without holding it.
            formSubmissions = [.. _submissions.Where(x => ContentKey.Equals(x.FormKey, formKey))];
        }

        int start = 0;
        if (options.ContinuationToken is not null)
        {
            // The token is looked up among all of the form's submissions before the filters run; a
            // key that is not there throws.
            start = formSubmissions.FindIndex(x => ContentKey.Equals(x.SubmissionKey, options.ContinuationToken));
            if (start < 0)
            {
                throw new NotSupportedException("The continuation token is not one that this service issued.");
            }
        }

        // A null Locale or IsFinalized filter matches every submission.
        List<FormSubmission> matching = [.. formSubmissions.Skip(start).Where(x =>
            (options.Locale is null || string.Equals(x.Locale, options.Locale, StringComparison.OrdinalIgnoreCase)) &&
            (options.IsFinalized is null || x.IsFinalized == options.IsFinalized))];

        // Example: three matching submissions with pageSize 2 return the first two, and the key of
        // matching[2] becomes the token; with exactly two matching there is no token.
        string? continuationToken = matching.Count > pageSize ? matching[pageSize].SubmissionKey : null;
        return Task.FromResult<IPagedEnumerable<FormSubmission>?>(new SubmissionPage([.. matching.Take(pageSize)], continuationToken));
    }

    private void EnsureFormExists(string formKey)
    {
        // Checks the key only, in any locale.
        if (!_options.Forms.Any(x => ContentKey.Equals(x.Key, formKey)))
        {
            throw new ResourceNotFoundException($"Form '{formKey}' was not found.");
        }
    }

    /// <summary>
    /// Called under the lock; a key of another form counts as not found.
    /// </summary>
    private int IndexOf(string formKey, string submissionKey)
    {
        // Both keys must match, so a submission key of another form counts as not found.
        int index = _submissions.FindIndex(x => ContentKey.Equals(x.SubmissionKey, submissionKey) && ContentKey.Equals(x.FormKey, formKey));
        return index >= 0 ? index : throw new ResourceNotFoundException($"Submission '{submissionKey}' of form '{formKey}' was not found.");
    }

    private sealed record SubmissionPage(IReadOnlyList<FormSubmission> Values, string? ContinuationToken) : IPagedEnumerable<FormSubmission>;
}

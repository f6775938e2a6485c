/*
 * Paging and filters for listing a form's submissions, bound from the query string. A filter left
 * out matches every submission.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal sealed class ListSubmissionOptions
{
    public int? PageSize { get; set; }

    public string? ContinuationToken { get; set; }

    public string? Locale { get; set; }

    public bool? IsFinalized { get; set; }
}

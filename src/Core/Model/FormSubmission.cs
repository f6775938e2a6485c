/*
 * One submission of a form: the values entered so far under their "__field_" names, and where the
 * user is in the form.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal sealed class FormSubmission
{
    public string FormKey { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    public string SubmissionKey { get; set; } = string.Empty;

    public bool IsFinalized { get; set; }

    public int CurrentStep { get; set; }

    public string HostedPageUrl { get; set; } = string.Empty;

    public Dictionary<string, object> Fields { get; set; } = [];
}

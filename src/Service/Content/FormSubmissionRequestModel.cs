/*
 * Request shape for a form submission. Its strings default to empty and Fields to an empty
 * dictionary, so missing JSON properties never leave them null.
 */
namespace Dalnonix.Cms.Forms.Service.Content;

internal sealed class FormSubmissionRequestModel
{
    public string FormKey { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    public string SubmissionKey { get; set; } = string.Empty;

    public bool IsFinalized { get; set; }

    public int CurrentStep { get; set; }

    public string HostedPageUrl { get; set; } = string.Empty;

    public Dictionary<string, object> Fields { get; set; } = [];
}

/*
 * The answer to a saved submission step: the key that later steps send back.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal sealed class SubmitFormResult
{
    public string SubmissionKey { get; set; } = string.Empty;
}

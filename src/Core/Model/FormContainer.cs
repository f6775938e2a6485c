/*
 * A form definition in one locale: its key, title and elements.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

public sealed class FormContainer
{
    public string Key { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public IList<FormElement> Elements { get; set; } = [];
}

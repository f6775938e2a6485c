/*
 * One element of a form definition, such as a text field, with its key, type and label.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

public sealed class FormElement
{
    public string Key { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;
}

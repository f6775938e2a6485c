/*
 * Marker attribute, used once per action, that flags an action as taking a form submission.
 */
namespace Dalnonix.Cms.Forms.Service.OpenApi;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
internal class ConsumesFormSubmissionAttribute : Attribute
{
}

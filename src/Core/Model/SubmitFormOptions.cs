/*
 * Options for saving a submission; the service passes the defaults on every call.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal sealed class SubmitFormOptions
{
}

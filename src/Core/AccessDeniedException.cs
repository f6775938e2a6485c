/*
 * Thrown when the caller may not reach a resource; mapped to 403 Forbidden.
 */
namespace Dalnonix.Cms.Forms.Core;

internal class AccessDeniedException : Exception
{
}

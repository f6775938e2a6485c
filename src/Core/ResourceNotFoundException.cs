/*
 * Thrown when a form or submission asked for does not exist; mapped to 404 Not Found.
 */
namespace Dalnonix.Cms.Forms.Core;

internal class ResourceNotFoundException : Exception
{
    public ResourceNotFoundException(string message) : base(message)
    {
    }
}

/*
 * Thrown when a submission cannot be accepted as sent, such as a body of the wrong content type or
 * a step on a finalized submission; mapped to 400 Bad Request.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal class InvalidSubmitOperationException : Exception
{
    public InvalidSubmitOperationException(string message) : base(message)
    {
    }
}

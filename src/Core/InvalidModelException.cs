/*
 * Thrown when a request body cannot be turned into a valid model. Errors maps a JSON path to its
 * messages; ProblemDetailsMiddleware writes them out as a validation problem.
 */
namespace Dalnonix.Cms.Forms.Core;

internal class InvalidModelException : Exception
{
    public InvalidModelException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public IDictionary<string, IList<string>> Errors { get; } = new Dictionary<string, IList<string>>();
}

/*
 * Problem code strings; nameof makes each value equal its constant's name, such as "NotFound".
 */
namespace Dalnonix.Cms.Forms.Problems;

internal static class ProblemCodes
{
    public const string NotFound = nameof(NotFound);
    public const string InvalidModel = nameof(InvalidModel);
    public const string InvalidContentType = nameof(InvalidContentType);
}

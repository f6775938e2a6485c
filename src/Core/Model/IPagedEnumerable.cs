/*
 * One page of results, and the token that asks for the next page, or null on the last one.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal interface IPagedEnumerable<T>
{
    IReadOnlyList<T> Values { get; }

    string? ContinuationToken { get; }
}

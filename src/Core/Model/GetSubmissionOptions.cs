/*
 * Options for reading one submission, bound from the query string.
 */
namespace Dalnonix.Cms.Forms.Core.Model;

internal sealed class GetSubmissionOptions
{
}

/*
 * Reads and writes the "code" entry of the problem-details extensions.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Forms.Problems
{
    internal static class ProblemDetailsExtensions
    {
        private const string CodeKey = "code";

        public static string ProblemCode(this ProblemDetails problem)
        {
            // Returns an empty string when the entry is missing or is not a string.
            if (problem.Extensions.TryGetValue(CodeKey, out var value) && value is string code)
            {
                return code;
            }

            return string.Empty;
        }

        public static void ProblemCode(this ProblemDetails problem, string code)
        {
            // A null or empty code removes the entry rather than storing it, so an empty code is
            // never written out.
            if (!string.IsNullOrEmpty(code))
            {
                problem.Extensions[CodeKey] = code;
            }
            else if (problem.Extensions.ContainsKey(CodeKey))
            {
                problem.Extensions.Remove(CodeKey);
            }
        }
    }
}

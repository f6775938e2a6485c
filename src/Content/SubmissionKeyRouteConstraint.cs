/*
 * Route constraint that accepts a submission key segment only when its value, turned into text
 * with the invariant culture, passes ContentKey.IsValid. A missing or null route value fails the
 * match, so the route is not selected.
 */
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Dalnonix.Cms.Forms.Core.Content;

namespace Dalnonix.Cms.Forms.Content;

internal sealed class SubmissionKeyRouteConstraint : IRouteConstraint, IParameterPolicy
{
    public const string Key = "submissionKey";

    public bool Match(HttpContext? httpContext, IRouter? route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
    {
        ArgumentNullException.ThrowIfNull(routeKey);
        ArgumentNullException.ThrowIfNull(values);

        if (values.TryGetValue(routeKey, out object? routeValue) && routeValue is not null)
        {
            string? parameterValueString = Convert.ToString(routeValue, CultureInfo.InvariantCulture);
            return parameterValueString is not null && ContentKey.IsValid(parameterValueString);
        }

        return false;
    }
}

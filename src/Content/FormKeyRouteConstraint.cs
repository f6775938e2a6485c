/*
 * Route constraint that matches only when the route value exists, is not null, and passes
 * ContentKey.IsValid once converted with the invariant culture. Requests with invalid keys then
 * find no matching route. Routes use it through the name "formKey".
 */
using System.Globalization;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

using Dalnonix.Cms.Forms.Core.Content;

namespace Dalnonix.Cms.Forms.Content;

internal sealed class FormKeyRouteConstraint : IRouteConstraint
{
    public const string Key = "formKey";

    public bool Match(HttpContext? httpContext, IRouter? route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
    {
        ArgumentNullException.ThrowIfNull(routeKey);
        ArgumentNullException.ThrowIfNull(values);

        return values.TryGetValue(routeKey, out object? routeValue) && routeValue != null && Convert.ToString(routeValue, CultureInfo.InvariantCulture) is string value && ContentKey.IsValid(value);
    }
}

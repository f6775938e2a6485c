/*
 * Finds controllers for the API even when they are internal. A type counts only if it is a
 * concrete, non-nested, non-generic class from the assembly of TApiAssemblyType and carries
 * ApiController.
 */
using System.Reflection;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Dalnonix.Cms.Forms.IsolatedApi
{
    internal sealed class InternalApiControllerFeatureProvider<TApiAssemblyType> : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo)
        {
            if (!typeInfo.IsClass || typeInfo.IsAbstract || typeInfo.IsNested || typeInfo.ContainsGenericParameters)
            {
                return false;
            }

            // ApiController is found through inheritance as well, so subclasses of
            // RestControllerBase qualify, while the abstract base itself is excluded above.
            return typeInfo.Assembly == typeof(TApiAssemblyType).Assembly
                && typeInfo.IsDefined(typeof(ApiControllerAttribute));
        }
    }
}

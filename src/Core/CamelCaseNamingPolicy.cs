/*
 * JSON naming policy that writes property names and dictionary keys in camel case.
 */
using System.Text.Json;

namespace Dalnonix.Cms.Forms.Core;

internal sealed class CamelCaseNamingPolicy : JsonNamingPolicy
{
    public override string ConvertName(string name) => CamelCase.ConvertName(name);
}

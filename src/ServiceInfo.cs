/*
 * Fixed routing values for the service API and the version it reports. The specification path is
 * composed from the constants as "/_forms/v1/docs/openapi.json".
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Dalnonix.Cms.Forms
{
    internal static class ServiceInfo
    {
        public const string BasePath = "/_forms/v1";

        private const string OpenApiDocumentName = "openapi.json";

        internal const string OpenApiSegment = "docs";

        public static class Content
        {
            public const string OpenApiSpecification = $"{BasePath}/{OpenApiSegment}/{OpenApiDocumentName}";
        }

        public const string ServiceVersionHeader = "opti-api-version";
        public static readonly string ApiVersion = typeof(ServiceInfo).Assembly.GetName().Version!.ToString(3);
    }
}

/*
 * Holds the forms service settings. The OpenID Connect client list is get-only, so it is always
 * created empty and callers can only add to it.
 */
using System.Collections.Generic;

using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Forms
{
    public class DalnonixFormsServiceOptions
    {
        public bool? EnableOpenApiDocumentation { get; set; }

        public FormCorsPolicy? FormCorsPolicy { get; set; }

        public ICollection<OpenIDConnectClient> OpenIDConnectClients { get; } = [];

        public long? MaxRequestBodySize { get; set; } = 30000000;
    }
}

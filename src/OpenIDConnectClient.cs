/*
 * Describes one OpenID Connect client, identified by client ID, authority and audience, with
 * optional key lists for encryption and signing.
 */
using System.Collections.Generic;

using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Forms
{
    public sealed class OpenIDConnectClient
    {
        /// <summary>
        /// Defaults to empty, which the Required validation attribute rejects, so each configured
        /// client must set this.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string ClientId { get; set; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        public string Authority { get; set; } = string.Empty;

        [System.ComponentModel.DataAnnotations.Required]
        public string Audience { get; set; } = string.Empty;

        public IList<SecurityKey> EncryptionKeys { get; set; } = [];

        public IList<SecurityKey> SigningKeys { get; set; } = [];

    }
}

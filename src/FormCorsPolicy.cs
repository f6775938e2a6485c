/*
 * CORS settings for forms; by default no origins are listed and credentials are not allowed.
 */
using System.Collections.Generic;

namespace Dalnonix.Cms.Forms
{
    public class FormCorsPolicy
    {

        public bool AllowCredentials { get; set; } = default;

        public ICollection<string> AllowOrigins { get; set; } = [];

    }
}

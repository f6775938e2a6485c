/*
 * Holds the forms core settings: the form definitions that the site serves, one entry for each
 * form and locale. The list is get-only, so it is bound from configuration and added to in code.
 */
using Dalnonix.Cms.Forms.Core.Model;

namespace Dalnonix.Cms.Forms.Core;

public class DalnonixFormsCoreOptions
{
    public ICollection<FormContainer> Forms { get; } = [];
}

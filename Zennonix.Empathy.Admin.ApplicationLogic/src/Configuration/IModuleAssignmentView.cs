/*
 * View that receives the ITenantModule values together with an ILocalizationService in a single
 * Show call.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IModuleAssignmentView
    {
        void Show(IEnumerable<ITenantModule> modules, ILocalizationService localizationService);
    }
}

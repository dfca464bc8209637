using Ninject.Core;
using Ninject.Core.Behavior;
using Zennonix.EnterpriseInsight.Services;

namespace Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight
{
    /// <summary>
    /// Binds the EnterpriseInsight service factories that MonitoringRepository and
    /// HierarchyLoader take by injection. The factories cache their proxies per URL.
    /// </summary>
    public class EnterpriseInsightModule : StandardModule
    {
        public override void Load()
        {
            Bind<IConfigurationServiceFactory>().To<ConfigurationServiceFactory>().Using(new SingletonBehavior());
            Bind<ISecurityServiceFactory>().To<SecurityServiceFactory>().Using(new SingletonBehavior());
        }
    }
}

/*
 * Registers the admin application-logic services with the Ninject kernel. Each binding uses
 * SingletonBehavior, so every request for an interface receives the one instance created the first
 * time it is resolved.
 */
using Ninject.Core;
using Ninject.Core.Behavior;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public class SystemModule : StandardModule
    {
        public override void Load()
        {
            Bind<IMessageBroker>().To<MessageBroker>().Using(new SingletonBehavior());
            // As a singleton, StatusManager captures the synchronization context of the thread
            // that first resolves it, and every later status update is posted there.
            Bind<IStatusManager>().To<StatusManager>().Using(new SingletonBehavior());

            // Access, user and role repositories share one instance each across all consumers.
            Bind<ICurrentAccess>().To<CurrentAccess>().Using(new SingletonBehavior());
            Bind<IUserRepository>().To<UserRepository>().Using(new SingletonBehavior());
            Bind<IRoleRepository>().To<RoleRepository>().Using(new SingletonBehavior());

            // Group, user-group and tenant repositories share one instance each.
            Bind<IGroupRepository>().To<GroupRepository>().Using(new SingletonBehavior());
            Bind<IUserGroupRepository>().To<UserGroupRepository>().Using(new SingletonBehavior());
            Bind<ITenantRepository>().To<TenantRepository>().Using(new SingletonBehavior());

            // Security and configuration object repositories are also single instances.
            Bind<ISecurityObjectRepository>()
                .To<SecurityObjectRepository>().Using(new SingletonBehavior());
            Bind<IConfigurationObjectRepository>()
                .To<ConfigurationObjectRepository>().Using(new SingletonBehavior());

            Bind<IMonitoringRepository>().To<MonitoringRepository>().Using(new SingletonBehavior());

            // Media control creation and media requests share one instance each as well.
            Bind<IMediaControlCreator>().To<MediaControlCreator>().Using(new SingletonBehavior());
            Bind<IMediaRequest>().To<MediaRequest>().Using(new SingletonBehavior());
        }
    }
}

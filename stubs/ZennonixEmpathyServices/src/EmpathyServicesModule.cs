// Replaces the Empathy client library's service wiring: binds the service interfaces to the in-memory stand-in,
// one shared instance each.
using Ninject.Core;
using Ninject.Core.Behavior;

namespace Zennonix.Empathy.Services
{
    public class EmpathyServicesModule : StandardModule
    {
        public override void Load()
        {
            Bind<IConfigurationService>().To<ConfigurationService>().Using<SingletonBehavior>();
            Bind<ISecurityService>().To<SecurityService>().Using<SingletonBehavior>();
            Bind<ISystemService>().To<SystemService>().Using<SingletonBehavior>();
            Bind<IMediaService>().To<MediaService>().Using<SingletonBehavior>();
            Bind<IReportingService>().To<ReportingService>().Using<SingletonBehavior>();
            Bind<IEmailService>().To<EmailService>().Using<SingletonBehavior>();
            Bind<NotificationDispatcher>().To<NotificationDispatcher>().Using<SingletonBehavior>();
        }
    }
}

/*
 * Ninject module that binds the program's services, presenters and views. The settings,
 * localization, application context, main presenter and main view are singletons; the dialog
 * adapters and the other views get a new instance on each request. Presenters are bound by
 * scanning the assembly of MainPresenter with reflection, and then a list of explicit bindings
 * follows for the views and some presenter interfaces. IMainPresenter is bound once more after the
 * scan, with singleton behaviour.
 */
using System.Linq;
using Ninject.Core;
using Ninject.Core.Behavior;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The program's own bindings: the framework services nothing else provides, the presenters of
	/// the application logic and the forms of the views.
	/// </summary>
	public class AdminModule : StandardModule
	{
		public override void Load()
		{
			Bind<IAppSettings>().To<AppSettings>().Using(new SingletonBehavior());
			Bind<ILocalizationService>().To<LocalizationService>().Using(new SingletonBehavior());
			Bind<IApplicationContext>().To<AdminApplicationContext>().Using(new SingletonBehavior());
			// Without a behaviour these dialog adapters are transient, so each request gets a
			// fresh adapter.
			Bind<ISaveFileDialog>().To<SaveFileDialogAdapter>();
			Bind<ILoadFileDialog>().To<LoadFileDialogAdapter>();

			// Each presenter interface of the application logic goes to the class implementing it
			// (transient); the main presenter is the one singleton.
			var presenterTypes = typeof(MainPresenter).Assembly.GetTypes()
				.Where(type => type.IsClass && !type.IsAbstract && typeof(IPresenter).IsAssignableFrom(type));
			// BindPresenter is private and generic, so it is found by reflection with NonPublic |
			// Instance and closed over each interface/class pair at run time. Bind<T>() needs its
			// type arguments at compile time.
			var bindPresenter = typeof(AdminModule).GetMethod("BindPresenter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			foreach (var type in presenterTypes)
			{
				// Only interfaces that derive from IPresenter count, and IPresenter itself is
				// excluded. For example, a class implementing IFooPresenter and IBarPresenter is
				// bound under both of them, once each.
				foreach (var presenterInterface in type.GetInterfaces().Where(i => i != typeof(IPresenter) && typeof(IPresenter).IsAssignableFrom(i)))
				{
					// The filters above ensure that the class implements the interface, so the
					// TPresenter : TInterface constraint holds when MakeGenericMethod closes the
					// method.
					bindPresenter.MakeGenericMethod(presenterInterface, type).Invoke(this, null);
				}
			}
			Bind<IMainPresenter>().To<MainPresenter>().Using(new SingletonBehavior());

			// The main view is a singleton, so every request for IMainView gets the same MainForm.
			Bind<IMainView>().To<MainForm>().Using(new SingletonBehavior());
			// The remaining views are transient, so each resolution builds a new form.
			Bind<IStartPageView>().To<StartPageView>();
			Bind<ILogView>().To<LogView>();
			Bind<ISplashView>().To<SplashView>();
			Bind<IServerConfigurationView>().To<ServerConfigurationView>();
			Bind<ISelectServerTypeView>().To<SelectServerTypeView>();
			Bind<IModuleEditorView>().To<ModuleEditorView>();
			Bind<ITenantEditorView>().To<TenantEditorView>();
			Bind<ITenantParametersPresenter>().To<TenantParametersPresenter>();
			Bind<IModuleAssignmentPresenter>().To<ModuleAssigmentPresenter>();
			Bind<ISelectModuleView>().To<SelectModuleView>();
			Bind<IModuleWizardView>().To<ModuleWizardView>();
			Bind<IServerAssignmentPresenter>().To<ServerAssignmentPresenter>();
			Bind<ISelectServerView>().To<SelectServerView>();
			Bind<ISelectTenantView>().To<SelectTenantView>();
			Bind<ITenantImportView>().To<TenantImportView>();
			Bind<IAgendaEditorView>().To<AgendaEditorView>();
			Bind<ITextBlockView>().To<TextBlockView>();
			Bind<IPortalEditorView>().To<PortalEditorView>();
			Bind<IThemeCreatorView>().To<ThemeCreatorView>();
			Bind<IThemeLoaderView>().To<ThemeLoaderView>();
			Bind<IVideoIdentView>().To<VideoIdentView>();
			Bind<IVideoIdentDataView>().To<VideoIdentDataView>();
			Bind<IVideoIdentSetupView>().To<VideoIdentSetupView>();
			Bind<IStaticContentEditorView>().To<StaticContentEditorView>();
			Bind<ApplicationLogic.Reporting.ISystemUsageView>().To<SystemUsageView>();
			Bind<IInvitationEditorView>().To<InvitationEditorView>();
			Bind<IWhatsAppConfigurationView>().To<WhatsAppConfigurationView>();
			Bind<ApplicationLogic.Configuration.IReportedAbuseView>().To<ReportedAbuseView>();
			Bind<IWaitingTimeFormulaView>().To<WaitingTimeFormulaView>();
			Bind<IMediaEditorView>().To<MediaEditorView>();
			Bind<ISelectMediaTypeView>().To<SelectMediaTypeView>();
			Bind<ApplicationLogic.Security.IUserEditorView>().To<UserEditorView>();
			Bind<ILocalizationEditorView>().To<LocalizationEditorView>();
			Bind<ApplicationLogic.Security.IRoleEditorView>().To<RoleEditorView>();
			Bind<IThemeSwitcherView>().To<ThemeSwitcherView>();
			Bind<ApplicationLogic.Security.ISecurityView>().To<SecurityView>();
			Bind<ITvBackgroundEditorView>().To<TvBackgroundEditorView>();
			Bind<IScreenRecordingView>().To<ScreenRecordingView>();
			Bind<IChatTranscriptConfigurationView>().To<ChatTranscriptConfigurationView>();
			Bind<ApplicationLogic.Reporting.ISurveyEditorView>().To<SurveyEditorView>();
			Bind<IGroupEditorView>().To<GroupEditorView>();
			Bind<IGroupParametersPresenter>().To<GroupParametersPresenter>();
			Bind<IQueueSizeEditorView>().To<QueueSizeEditorView>();
			Bind<IRoutingView>().To<RoutingView>();
			Bind<IPopupRuleView>().To<PopupRuleView>();
		}

		/// <summary>
		/// Bind&lt;TInterface&gt;() is generic, and this wrapper is what makes it callable from the
		/// reflective loop in Load.
		/// </summary>
		private void BindPresenter<TInterface, TPresenter>() where TPresenter : TInterface
		{
			Bind<TInterface>().To<TPresenter>();
		}
	}
}

/*
 * Registers the admin framework's services with the Ninject kernel. Types bound with
 * SingletonBehavior share one instance across the kernel. The three factory methods each resolve a
 * concrete persister or settings object from the kernel and tie it to the object that requested
 * it, so each form or control gets its own.
 */
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Activation;
using Ninject.Core.Behavior;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.Framework
{
	public class FrameworkModule : StandardModule
	{
		public override void Load()
		{
			base.Bind<IFormStatePersister>().ToMethod(CreateFormStatePersister);
			base.Bind<IDockLayoutPersister>().ToMethod(CreateDockLayoutPersister);
			base.Bind<IUserSettings>().ToMethod(CreateUserSettings);
			base.Bind<IScreenValidator>().To<ScreenValidator>().Using<SingletonBehavior>();
			base.Bind<IMessageBoxFactory>().To<MessageBoxFactory>().Using<SingletonBehavior>();
			base.Bind<IExceptionHandler>().To<ExceptionHandler>().Using<SingletonBehavior>();
			base.Bind<IUserInteraction>().To<UserInteraction>();
			base.Bind<IUserInteractionService>().To<UserInteraction>();
			base.Bind<IScopeExecutor>().To<ScopeExecutor>().Using<SingletonBehavior>();
			base.Bind<IBitmapManipulator>().To<BitmapManipulator>();
			base.Bind<ILockManager>().To<LockManager>().Using<SingletonBehavior>();
		}

		private IFormStatePersister CreateFormStatePersister(IContext context)
		{
			// ParentContext is the activation that asked for this dependency; a requester that is
			// not a Form yields null and leaves Form unset.
			var form = context.ParentContext.Instance as Form;
			var formStatePersister = this.Kernel.Get<FormStatePersister>();
			formStatePersister.Form = form;
			return formStatePersister;
		}

		private IDockLayoutPersister CreateDockLayoutPersister(IContext context)
		{
			var form = context.ParentContext.Instance as Form;
			var dockLayoutPersister = this.Kernel.Get<DockLayoutPersister>();
			dockLayoutPersister.Form = form;
			return dockLayoutPersister;
		}

		private IUserSettings CreateUserSettings(IContext context)
		{
			// UserSettings is initialized with the requesting control, or with null when the
			// requester is not a Control.
			var control = context.ParentContext.Instance as Control;
			var userSettings = this.Kernel.Get<UserSettings>();
			userSettings.Initialize(control);
			return userSettings;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.Commands;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Start of the admin client: builds the kernel, hooks the crash handling and runs the main
	/// form, which connects to the server once it is shown.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The command instances; their [Subscribe] handlers live as long as the program.
		/// </summary>
		private static readonly List<object> commands = new List<object>();

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			var kernel = CreateKernel();
			var context = kernel.Get<IApplicationContext>();

			// CrashManager gets its context by hand; it is not injected.
			var crashManager = kernel.Get<CrashManager>();
			crashManager.Context = context;
			Application.ThreadException += crashManager.OnThreadException;
			AppDomain.CurrentDomain.UnhandledException += crashManager.OnUnhandledException;

			// The connection is established from Shown on the UI thread, after the status bar
			// is attached.
			var mainPresenter = kernel.Get<IMainPresenter>();
			mainPresenter.MainForm.Shown += (sender, e) => mainPresenter.EstablishConnection();

			Application.Run((ApplicationContext)context);
		}

		/// <summary>
		/// Builds the kernel as Main uses it: modules, the application context owning the main
		/// form, and every command activated once. The stand-in server is configured from the
		/// application settings first.
		/// </summary>
		public static IKernel CreateKernel()
		{
			ConfigureServer();

			// Controls created from here on post to the UI thread through this context; the status
			// manager and the UI subscriptions capture it.
			if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
			{
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			}

			var kernel = new StandardKernel(
				new MessageBrokerModule(),
				new LoggerModule(),
				new FrameworkModule(),
				new SystemModule(),
				new EmpathyServicesModule(),
				new EnterpriseInsightModule(),
				new AdminModule());

			// The stand-in signs in with the login of the settings, when they name one.
			var appSettings = kernel.Get<IAppSettings>();
			if (!string.IsNullOrEmpty(appSettings.Username))
			{
				ServiceConfiguration.Username = appSettings.Username;
				ServiceConfiguration.Password = appSettings.Password;
			}

			// The media documents show an item through the control registered for its type.
			var mediaControls = kernel.Get<IMediaControlCreator>();
			foreach (MediaItemType type in Enum.GetValues(typeof(MediaItemType)))
			{
				var isPicture = type == MediaItemType.Image || type == MediaItemType.Screenshots;
				mediaControls.Register(type, isPicture ? typeof(MediaImageDetails) : typeof(MediaFileDetails));
			}

			// The main form exists before the main presenter and the status manager are resolved.
			var context = (AdminApplicationContext)kernel.Get<IApplicationContext>();
			context.MainForm = (Form)kernel.Get<IMainView>();

			var commandTypes = new[] { typeof(CommandBase).Assembly, typeof(Program).Assembly }
				.SelectMany(assembly => assembly.GetTypes())
				.Where(type => type.IsClass && !type.IsAbstract && typeof(CommandBase).IsAssignableFrom(type));
			lock (commands)
			{
				foreach (var type in commandTypes)
				{
					commands.Add(kernel.Get(type));
				}
			}
			return kernel;
		}

		/// <summary>
		/// Points the Empathy stand-in at the data file and address of the application settings; a
		/// setting left out keeps the stand-in's own value.
		/// </summary>
		private static void ConfigureServer()
		{
			var settings = ConfigurationManager.AppSettings;
			if (!string.IsNullOrEmpty(settings["EmpathyDataFile"]))
			{
				ServiceConfiguration.DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["EmpathyDataFile"]);
			}
			if (!string.IsNullOrEmpty(settings["EmpathyBaseAddress"]))
			{
				ServiceConfiguration.CurrentBaseAddress = settings["EmpathyBaseAddress"];
			}
		}
	}
}

/*
 * Builds a plain-text crash report with three blocks. The system block covers time, user, machine,
 * OS and runtime, process bitness and culture. The application block covers the entry assembly,
 * the configured version and how the application was started. An exception block follows only when
 * Exception has been set, so set it before calling ToString. The report is assembled fresh on each
 * call. The ClickOnce check goes through a separate non-inlined method, so a runtime without
 * ApplicationDeployment reports a local start instead of failing.
 */
using System;
using System.Deployment.Application;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zennonix.Empathy.Admin.Framework
{
	public class CrashInformation
	{
		private readonly IAppSettings appSettings;

		public Exception Exception { get; set; }

		public CrashInformation(IAppSettings appSettings)
		{
			this.appSettings = appSettings;
		}

		public override string ToString()
		{
			// The invariant culture makes the writer format the timestamp the same way whatever
			// the user's culture, while the Culture line still reports the current one.
			using (var writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.WriteLine("System:");
				// g gives the short date and short time, and zzz gives the offset from UTC, e.g.
				// +02:00.
				writer.WriteLine("Timestamp:\t{0:g} {0:zzz}", DateTime.Now);
				writer.WriteLine("User name:\t{0}\\{1}", Environment.UserDomainName, Environment.UserName);
				writer.WriteLine("Machine name:\t{0}", Environment.MachineName);
				writer.WriteLine("Version:\t{0}, .NET {1}", Environment.OSVersion, Environment.Version);
				// A 4-byte pointer means a 32-bit process; any other pointer size is reported as
				// 64-bit.
				writer.WriteLine("Mode:\t\t{0}", IntPtr.Size == 4 ? "32-bit" : "64-bit");
				writer.WriteLine("Culture:\t{0}", CultureInfo.CurrentCulture.Name);
				writer.WriteLine();
				writer.WriteLine("Application:");
				writer.WriteLine("Assembly:\t{0}", Assembly.GetEntryAssembly());
				writer.WriteLine("Version:\t{0}", appSettings.Version);
				writer.WriteLine("Start:\t\t{0}", IsNetworkDeployed() ? "ClickOnce" : "Local");
				if (this.Exception != null)
				{
					writer.WriteLine();
					this.AppendException(writer);
				}
				return writer.ToString();
			}
		}

		/// <summary>
		/// Mono's System.Deployment has no ApplicationDeployment; the read is kept in its own method
		/// so the TypeLoadException can be caught, and such a start counts as local.
		/// </summary>
		private static bool IsNetworkDeployed()
		{
			try
			{
				return ReadIsNetworkDeployed();
			}
			catch (TypeLoadException)
			{
				return false;
			}
		}

		/// <summary>
		/// Keeping the ApplicationDeployment reference out of IsNetworkDeployed means the type is
		/// resolved only when this method is compiled at its call, which happens inside the try
		/// block there.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ReadIsNetworkDeployed()
		{
			return ApplicationDeployment.IsNetworkDeployed;
		}

		private void AppendException(TextWriter writer)
		{
			writer.WriteLine("Exception:");
			writer.WriteLine("Source:\t{0}", this.Exception.Source);
			writer.WriteLine("Target site:\t{0}", this.Exception.TargetSite);
			// Exception.ToString includes the type, message, stack trace and inner exceptions.
			writer.WriteLine("Details:\t{0}", this.Exception);
		}
	}
}

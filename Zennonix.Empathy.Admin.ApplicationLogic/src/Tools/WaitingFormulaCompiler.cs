/*
 * Compiles a user-written formula into an in-memory class derived from WaitingCustomer and returns
 * an instance of it. The formula text becomes the body of a Calculate override inside a fixed
 * source template. Compile errors are gathered into a SyntaxErrorException, with line numbers
 * relative to the formula.
 */
using log4net;

using System.CodeDom.Compiler;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using Microsoft.CSharp;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
	public static class WaitingFormulaCompiler
	{
		static readonly CSharpCodeProvider compiler = new CSharpCodeProvider();
		/// <summary>
		/// Shared counter that gives each compiled class a distinct name; the first call produces
		/// WaitingCustomer_100001.
		/// </summary>
		static int nextScriptId = 100000;

		public static WaitingCustomer Compile(string formula)
		{
			var classNamePrefix = "WaitingCustomer_";
			int scriptId = Interlocked.Increment(ref nextScriptId);
			var className = classNamePrefix + scriptId.ToString(CultureInfo.InvariantCulture);
			// Besides System.dll, this references this assembly for the WaitingCustomer base, plus
			// the assemblies of Tenant, DataContractAttribute and log4net's ILog.
			var compilerSetting = new CompilerParameters(new string[] {
				"System.dll",
				Assembly.GetExecutingAssembly().Location,
				Assembly.GetAssembly(typeof(Tenant)).Location,
				Assembly.GetAssembly(typeof(DataContractAttribute)).Location,
				Assembly.GetAssembly(typeof(ILog)).Location,
			});
			compilerSetting.GenerateExecutable = false;
			compilerSetting.GenerateInMemory = true;
			var templateCode = "using System;\r\n"
				+ "using System.Globalization;\r\n"
				+ "using log4net;\r\n"
				+ "\r\n"
				+ "namespace DynamicCode\r\n"
				+ "{\r\n"
				+ "\tpublic class " + className + " : Zennonix.Empathy.Admin.ApplicationLogic.Tools.WaitingCustomer\t{\r\n"
				+ "\t\tpublic override void Calculate()\r\n"
				+ "\t\t{\r\n"
				+ formula
				+ "\t\t}\r\n"
				+ "\t}\r\n"
				+ "}\r\n";

			var results = compiler.CompileAssemblyFromSource(compilerSetting, new string[] { templateCode });

			if (results.Errors.HasErrors)
			{
				var sb = new StringBuilder();
				foreach (CompilerError err in results.Errors)
				{
					sb.AppendFormat("Ln {0}, Col {1}: ({2}) {3}\r\n", err.Line - 9, err.Column, err.ErrorNumber, err.ErrorText);
				}
				throw new SyntaxErrorException(sb.ToString());
			}
			else
			{
				// The instance is returned with Log null and new Tenant, Group, ClientSession,
				// StatsGroup and StatsQueue objects set; Calculate is not called here.
				WaitingCustomer instance = (WaitingCustomer)results.CompiledAssembly.CreateInstance("DynamicCode." + className);
				instance.Log = null;
				instance.Tenant = new Tenant { Id = 1, Name = "Tenant" };
				instance.Group = new Group { Id = 1, Name = "Group" };
				instance.Session = new ClientSession { Language = "de" };
				instance.StatsGroup = new StatsGroup();
				instance.StatsQueue = new StatsQueue();

				return instance;
			}
		}

	}
}

using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Text;

using Microsoft.CSharp;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
	/// <summary>
	/// Compiles the check script of an ID-card item: C# statements that see the read value as the
	/// string <c>input</c> and return true when it is valid.
	/// </summary>
	public static class IdCardScriptCompiler
	{
		static readonly CSharpCodeProvider compiler = new CSharpCodeProvider();

		public static Func<string, bool> Compile(string script)
		{
			var compilerSetting = new CompilerParameters(new string[] { "System.dll", "System.Core.dll" });
			compilerSetting.GenerateExecutable = false;
			compilerSetting.GenerateInMemory = true;
			// The script is pasted as the body of Check, so it must be valid C# statements.
			var templateCode = "using System;\r\n"
				+ "using System.Linq;\r\n"
				+ "using System.Text.RegularExpressions;\r\n"
				+ "\r\n"
				+ "public static class IdCardItemScript\r\n"
				+ "{\r\n"
				+ "\tpublic static bool Check(string input)\r\n"
				+ "\t{\r\n"
				+ script + "\r\n"
				+ "\t}\r\n"
				+ "}\r\n";

			var results = compiler.CompileAssemblyFromSource(compilerSetting, new string[] { templateCode });
			if (results.Errors.HasErrors)
			{
				var sb = new StringBuilder();
				foreach (CompilerError err in results.Errors)
				{
					// Subtracting 8 removes the template lines before the script.
					sb.AppendFormat("Ln {0}, Col {1}: ({2}) {3}\r\n", err.Line - 8, err.Column, err.ErrorNumber, err.ErrorText);
				}
				throw new SyntaxErrorException(sb.ToString());
			}
			var check = results.CompiledAssembly.GetType("IdCardItemScript").GetMethod("Check");
			return (Func<string, bool>)Delegate.CreateDelegate(typeof(Func<string, bool>), check);
		}
	}
}

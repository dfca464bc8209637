using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Zennonix Empathy Administrator")]
[assembly: AssemblyProduct("Zennonix Empathy Administrator")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

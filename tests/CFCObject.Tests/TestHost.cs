using System;
using System.IO;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.CFCObject.PLCopenXML;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CFCObject.Tests
{
	/// <summary>The tests start the host as the example does and import their charts through its path.</summary>
	static class TestHost
	{
		static int s_nFile;

		/// <summary>The namespace of the chart's addData names (the part before "cfcelementtype").</summary>
		public static readonly string DataNs = Namespaces.CFCElementType.Replace("cfcelementtype", "");

		/// <summary>Imports a chart given as XML (with a &lt;CFC&gt; element) into a new POU named name.</summary>
		public static ICFCImplementationObject Import(string stXml, out MetaObject pou, string stName = null)
		{
			Program.Start();
			string stDir = Path.Combine(Path.GetTempPath(), "cfctests" + System.Environment.ProcessId + "_" + (++s_nFile));
			Directory.CreateDirectory(stDir);
			string stFile = Path.Combine(stDir, (stName ?? "PLC_PRG") + ".xml");
			File.WriteAllText(stFile, stXml);
			try
			{
				return Program.ImportChart(stFile, out pou);
			}
			finally
			{
				Directory.Delete(stDir, true);
			}
		}

		/// <summary>Runs action with the host's compiler version set to version, then sets the version back.</summary>
		public static void WithVersion(Version version, System.Action action)
		{
			Version old = Host.CompilerVersionManager.Version;
			try
			{
				Host.CompilerVersionManager.Version = version;
				action();
			}
			finally
			{
				Host.CompilerVersionManager.Version = old;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.CFCObject.PLCopenXML;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.POUObject;

namespace Example
{
	/// <summary>
	/// Plays the host IDE: at its start it makes a project with an application and starts the
	/// plug-in's system instances; each command then does what the IDE does for one job and
	/// prints the result. Each command is a static method `Command_name(string[] args)` of this
	/// partial class (a dash in the name is an underscore), in a file of its own.
	/// </summary>
	public static partial class Program
	{
		public static Project Project { get; private set; }

		public static MetaObject Application { get; private set; }

		/// <summary>The system instances the host made, for the calls the IDE makes of them.</summary>
		public static List<ISystemInstanceRequiresInitialization> SystemInstances { get; } = new List<ISystemInstanceRequiresInitialization>();

		static bool s_started;

		public static int Main(string[] args)
		{
			MethodInfo command = args.Length == 0 ? null : typeof(Program).GetMethod("Command_" + args[0].Replace('-', '_'), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			if (command == null)
			{
				Console.Error.WriteLine("usage: Example COMMAND ARGS...; commands: " + string.Join(", ", typeof(Program).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
					.Where(m => m.Name.StartsWith("Command_")).Select(m => m.Name.Substring(8).Replace('_', '-'))));
				return 1;
			}
			try
			{
				Start();
				command.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args.Skip(1).ToArray() }, null);
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
				return 1;
			}
		}

		/// <summary>
		/// The host's start: a primary project with an application, and the plug-in's system
		/// instances (the classes marked [SystemInterface]), CFCObjectServices first, each told that
		/// all are available.
		/// </summary>
		public static void Start()
		{
			if (s_started)
				return;
			s_started = true;
			Project = Host.ObjectManager.CreateProject();
			Host.Engine.Projects.PrimaryProject = Project;
			Application = Host.ObjectManager.AddObject(Project.Handle, Guid.Empty, "Application", new HostApplication());
			foreach (Type type in typeof(CFCObjectServices).Assembly.GetTypes()
				.Where(t => t.GetCustomAttribute<SystemInterfaceAttribute>() != null && typeof(ISystemInstanceRequiresInitialization).IsAssignableFrom(t))
				.OrderBy(t => t != typeof(CFCObjectServices)))
			{
				ISystemInstanceRequiresInitialization instance = (ISystemInstanceRequiresInitialization)Activator.CreateInstance(type);
				SystemInstances.Add(instance);
				instance.OnAllSystemInstancesAvailable();
			}
		}

		/// <summary>Adds a POU with the given name under the application, as the IDE's add-object dialog does.</summary>
		public static MetaObject AddPou(string stName, HostPou pou)
		{
			return Host.ObjectManager.AddObject(Project.Handle, Application.ObjectGuid, stName, pou);
		}

		/// <summary>
		/// Imports the first &lt;CFC&gt; element of the file as the body of a new POU named after the
		/// file, as the IDE's PLCopen XML import does; the reporter's messages go to stderr.
		/// </summary>
		public static ICFCImplementationObject ImportChart(string stFile, out MetaObject pouMeta)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stFile);
			XmlElement cfc = doc.GetElementsByTagName("CFC").OfType<XmlElement>().FirstOrDefault();
			HostPou pou = new HostPou();
			pouMeta = AddPou(Path.GetFileNameWithoutExtension(stFile), pou);
			PLCopenXMLBodyImporter importer = new PLCopenXMLBodyImporter();
			if (cfc == null || !importer.CanImportBody(cfc, pou))
				throw new InvalidDataException(stFile + " holds no CFC body.");
			PLCopenXMLReporter reporter = new PLCopenXMLReporter();
			ICFCImplementationObject impl = (ICFCImplementationObject)importer.ImportBody(cfc, pou, reporter);
			Report(reporter);
			pou.Implementation = impl;
			return impl;
		}

		public static void Report(PLCopenXMLReporter reporter)
		{
			foreach (string stWarning in reporter.Warnings)
				Console.Error.WriteLine("warning: " + stWarning);
			foreach (string stError in reporter.Errors)
				Console.Error.WriteLine("error: " + stError);
		}

		/// <summary>One line for an item: its id, class and texts.</summary>
		public static string Describe(ICFCItem item)
		{
			string stTexts = item is ICFCElement element ? " " + string.Join(" | ", element.Texts.Cast<ICFCText>().Select(t => "\"" + t.Text + "\"")) : "";
			if (item is ICFCConnection connection)
				stTexts = " " + connection.SourcePinId + " -> " + connection.DestinationPinId;
			return item.Id + " " + item.GetType().Name + stTexts;
		}
	}
}

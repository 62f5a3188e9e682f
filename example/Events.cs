using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `events FILE`: what the watchers do on the IDE's events. The chart goes into a POU under
		/// the application; the compiler version is set to 3.5.16.0 (the IDE raises its change) and
		/// a compile of the application starts. Prints the language-model updates the plug-in asked
		/// for and the POU's CFCProperty, then whether an edit of the list GVL_ConnectionMark is
		/// refused.
		/// </summary>
		static void Command_events(string[] args)
		{
			ImportChart(args[0], out MetaObject pou);
			Host.CompilerVersionManager.Version = new Version(3, 5, 16, 0);
			Host.LanguageModelManager.RaiseBeforeCompile(Application.ObjectGuid);
			Console.WriteLine("Language-model updates: " + string.Join(", ", Host.Engine.LanguageModelUpdates.Select(u => Host.ObjectManager.GetMetaObjectStub(u.ProjectHandle, u.ObjectGuid).Name)));
			ICFCProperty property = Host.ObjectManager.GetMetaObjectStub(Project.Handle, pou.ObjectGuid).GetProperty(CFCProperty.TypeGuid) as ICFCProperty;
			Console.WriteLine("CFCProperty: " + (property == null ? "none" : "UseExplicitExecutionOrder = " + property.UseExplicitExecutionOrder));
			MetaObject gvl = Host.ObjectManager.AddObject(Project.Handle, Application.ObjectGuid, "GVL_ConnectionMark", new HostGvl());
			try
			{
				Host.ObjectManager.SetObject(Host.ObjectManager.GetObjectToModify(Project.Handle, gvl.ObjectGuid), true);
				Console.WriteLine("Edit of GVL_ConnectionMark: allowed");
			}
			catch (ApplicationException e)
			{
				Console.WriteLine("Edit of GVL_ConnectionMark: refused: " + e.Message);
			}
		}
	}
}

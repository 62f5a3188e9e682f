using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `repair FILE`: the IDE compiles the chart, lists the POUs with invalid connections and
		/// lets the plug-in repair the chart's; prints the result, the language-model updates asked
		/// for, the stored chart after it and the POUs still listed.
		/// </summary>
		static void Command_repair(string[] args)
		{
			ImportChart(args[0], out MetaObject pou);
			GetLanguageModel(pou, out _, out _);
			ICFCCheckAndRepairConnections repair = SystemInstances.OfType<ICFCCheckAndRepairConnections>().Single();
			PrintInvalid("Invalid connections in:", repair);
			bool bRepaired = repair.TryRepairInvalidConnections(Project.Handle, pou.ObjectGuid, out int nProcessed);
			Console.WriteLine("Repaired: " + bRepaired + ", connections removed: " + nProcessed);
			Console.WriteLine("Language-model updates: " + string.Join(", ", Host.Engine.LanguageModelUpdates.Select(u => Host.ObjectManager.GetMetaObjectStub(u.ProjectHandle, u.ObjectGuid).Name)));
			Console.WriteLine("After:");
			foreach (ICFCItem item in StoredChart(pou).Items)
				Console.WriteLine("  " + Describe(item));
			PrintInvalid("Still invalid in:", repair);
		}

		static void PrintInvalid(string stTitle, ICFCCheckAndRepairConnections repair)
		{
			Console.WriteLine(stTitle + " " + string.Join(", ", repair.GetObjectsWithInvalidConnections(Project.Handle).Select(g => Host.ObjectManager.GetMetaObjectStub(Project.Handle, g).Name)));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Refactoring;

namespace Example
{
	public static partial class Program
	{
		/// <summary>`rename FILE OLD NEW`: the chart's variable OLD is renamed to NEW.</summary>
		static void Command_rename(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			ApplyRefactoring(pou, new RenameVariableOperation(args[1], args[2]), FindReferences(pou, impl, args[1]));
		}

		/// <summary>`remove-var FILE NAME`: the variable NAME is removed from its declaration.</summary>
		static void Command_remove_var(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			ApplyRefactoring(pou, new RemoveVariableOperation(args[1]), FindReferences(pou, impl, args[1]));
		}

		/// <summary>
		/// `add-var FILE TYPE.NAME`: the input NAME is added after the inputs of the POU TYPE; its
		/// cross references are the boxes that call TYPE.
		/// </summary>
		static void Command_add_var(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			int nDot = args[1].LastIndexOf('.');
			string stType = args[1].Substring(0, Math.Max(nDot, 0));
			List<ICFCElement> calls = impl.Items.OfType<CFCBoxElement>().Where(b => ((ICFCText)b.Texts[b.Inputs.Count + b.Outputs.Count]).Text.Equals(stType, StringComparison.OrdinalIgnoreCase)).ToList<ICFCElement>();
			if (calls.Count == 0)
				throw new ArgumentException("No box calls " + stType + ".");
			IVariable variable = new Variable(args[1].Substring(nDot + 1), null, VarFlag.Input);
			ApplyRefactoring(pou, new AddVariableOperation(variable, calls[0].Inputs.Count - (calls[0].EnEno ? 1 : 0)), calls.Select(b => CreateNode(pou, b.Id, 0, stType, AccessFlag.Invokation)).ToList());
		}

		/// <summary>
		/// `reorder FILE BOXID NAME...`: the POU that the box calls gets its variables in this order,
		/// those not named following in their order on the box (EN and ENO are not variables).
		/// </summary>
		static void Command_reorder(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			ICFCElement box = impl.Find(long.Parse(args[1])) as CFCBoxElement;
			if (box == null)
				throw new ArgumentException(args[1] + " is no box.");
			List<IVariable> variables = box.Texts.Cast<ICFCText>().Take(box.Inputs.Count + box.Outputs.Count)
				.Select((t, i) => (t.Text, i)).Where(p => !box.EnEno || (p.i != 0 && p.i != box.Inputs.Count))
				.Select(p => (IVariable)new Variable(p.Text, null, p.i < box.Inputs.Count ? VarFlag.Input : VarFlag.Output)).ToList();
			IEnumerable<IVariable> newOrder = args.Skip(2).Select(n => variables.FirstOrDefault(v => v.OrgName.Equals(n, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException(n + " is no pin of the box."));
			ApplyRefactoring(pou, new ReorderVariablesOperation(newOrder.Concat(variables.Except(newOrder))), new List<ICrossReferenceNode> { CreateNode(pou, box.Id, 0, string.Empty, AccessFlag.Invokation) });
		}

		/// <summary>
		/// The cross references of a variable as the IDE finds them in the chart: each use of the name
		/// as a word in a text or a parameter. In an input or output element and in a box's instance
		/// text the use lies at the element, as the chart's language model places it; elsewhere at the
		/// text. A box's input text is written, the instance text is an input of the call.
		/// </summary>
		public static List<ICrossReferenceNode> FindReferences(MetaObject pou, ICFCImplementationObject impl, string stName)
		{
			Regex word = new Regex(@"(?<!\w)" + Regex.Escape(stName) + @"(?!\w)", RegexOptions.IgnoreCase);
			List<ICrossReferenceNode> nodes = new List<ICrossReferenceNode>();
			foreach (ICFCElement element in impl.Items.OfType<ICFCElement>())
			{
				for (int i = 0; i < element.Texts.Count; i++)
				{
					bool bInstance = element is CFCBoxElement && i == element.Inputs.Count + element.Outputs.Count + 1;
					bool bAtElement = bInstance || element is CFCInputElement || element is CFCOutputElement;
					AccessFlag access = bInstance ? AccessFlag.Input : element is CFCOutputElement || i < element.Inputs.Count ? AccessFlag.Write : AccessFlag.Read;
					foreach (Match m in word.Matches(((ICFCText)element.Texts[i]).Text))
						nodes.Add(CreateNode(pou, bAtElement ? element.Id : element.Texts[i].Id, m.Index, m.Value, access));
				}
				foreach (ICFCParameter parameter in element.Parameters?.Cast<ICFCParameter>() ?? Enumerable.Empty<ICFCParameter>())
				{
					foreach (Match m in word.Matches(parameter.Identifier))
						nodes.Add(CreateNode(pou, parameter.Id, m.Index, m.Value, AccessFlag.Write));
				}
			}
			return nodes;
		}

		/// <summary>A cross reference to the text at the offset in the item, made by the cross-reference service.</summary>
		public static ICrossReferenceNode CreateNode(MetaObject pou, long nId, int nOffset, string stText, AccessFlag access)
		{
			ISourcePosition position = Host.CrossReferenceService.CreateSourcePosition(pou.ProjectHandle, pou.ObjectGuid, PositionHelper.CombinePosition(nId, (short)nOffset), null, (short)stText.Length);
			IAccessInfo2 accessInfo = Host.CrossReferenceService.CreateAccessInfo(position, access, Application.ObjectGuid, pou.ObjectGuid);
			return Host.CrossReferenceService.CreateNode(stText, accessInfo, CrossRefSearchType.Implementation, CrossRefOccurence.Implementation, CrossReferenceMatchType.Exact | CrossReferenceMatchType.ExactTextMatch);
		}

		/// <summary>
		/// Hands the operation with the cross references to the refactoring service, which lets the
		/// chart change itself and stores the POU; then prints whether it changed and its items.
		/// </summary>
		static void ApplyRefactoring(MetaObject pou, object operation, List<ICrossReferenceNode> nodes)
		{
			Console.WriteLine("cross references: " + nodes.Count);
			Console.WriteLine("changed: " + Host.RefactoringService.Refactor(pou.ProjectHandle, pou.ObjectGuid, operation, nodes));
			foreach (ICFCItem item in StoredChart(pou).Items)
				Console.WriteLine(Describe(item) + (item is ICFCElement element ? " at " + element.Bounds.X + "," + element.Bounds.Y : ""));
		}
	}
}

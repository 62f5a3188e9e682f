using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `xref FILE NAME`: the IDE's search for NAME in the project (implementation and
		/// localization, exact match) asks the chart for the cross references that only it knows.
		/// The host knows the signature of each POU that a box calls as the box shows it: its pin
		/// texts (inputs, then outputs) and its parameters (inputs). Prints one line a node: the
		/// text, the access, the object and item of its position, and the variable of the signature.
		/// </summary>
		static void Command_xref(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			foreach (ICFCElement box in impl.Items.OfType<CFCBoxElement>())
			{
				ICFCText[] texts = box.Texts.Cast<ICFCText>().ToArray();
				string stType = texts[box.Inputs.Count + box.Outputs.Count].Text;
				if (Host.LanguageModelManager.FindSignaturesByName(Project.Handle, pou.ObjectGuid, stType).Length > 0)
					continue;
				IVariable[] variables = texts.Take(box.Inputs.Count + box.Outputs.Count).Select((t, i) => new Variable(t.Text, null, i < box.Inputs.Count ? VarFlag.Input : VarFlag.Output))
					.Concat((box.Parameters?.Cast<ICFCParameter>() ?? Enumerable.Empty<ICFCParameter>()).Select(p => new Variable(p.Identifier, null, VarFlag.Input)))
					.Where(v => v.OrgName.Length > 0).ToArray();
				Host.LanguageModelManager.RegisterSignature(new Signature(stType, "FUNCTION_BLOCK", variables));
			}
			foreach (CrossReferenceNode node in new CFCRefactoringSupport().GetAdditionalCrossReferences(args[1], Guid.Empty, CrossRefSearchType.Implementation | CrossRefSearchType.Localization, CrossRefOccurence.Implementation, CrossReferenceMatchType.Exact, Application.ObjectGuid))
			{
				SourcePosition position = (SourcePosition)node.AccessInfo.Position;
				PositionHelper.SplitPosition(position.Position, out long nId, out short nOffset);
				Console.WriteLine(node.Text + " " + node.AccessInfo.Access + " in " + Host.ObjectManager.GetObjectToRead(position.ProjectHandle, position.ObjectGuid).Name + " at " + nId + (node.Signature != null ? " (" + node.Signature.OrgName + "." + node.Variable.OrgName + ")" : ""));
			}
		}
	}
}

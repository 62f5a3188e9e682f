using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `assist FILE`: the chart editor asks each text of the chart, and each parameter of a box,
		/// for the input assistant categories that help to fill it, and the input assistant lists the
		/// items of the plug-in's own category, the connection marks, for each sink mark. Prints one
		/// line a text or parameter: its element, index and text, then the categories (name, the POU
		/// types and flags that are set); then one line a sink mark with the mark names offered.
		/// </summary>
		static void Command_assist(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			foreach (ICFCElement element in impl.Items.OfType<ICFCElement>())
			{
				for (int i = 0; i < element.Texts.Count; i++)
					Console.WriteLine(element.Id + " " + element.GetType().Name + " text " + i + " \"" + ((ICFCText)element.Texts[i]).Text + "\": " + Categories(((IInputAssistantClient)element.Texts[i]).InputAssistantCategories));
				foreach (ICFCParameter parameter in element.Parameters?.Cast<ICFCParameter>() ?? Enumerable.Empty<ICFCParameter>())
					Console.WriteLine(element.Id + " " + element.GetType().Name + " parameter \"" + parameter.Identifier + "\": " + Categories(((IInputAssistantClient)parameter).InputAssistantCategories));
			}
			foreach (CFCSinkConnectionMark mark in impl.Items.OfType<CFCSinkConnectionMark>())
			{
				IInputAssistantItem[] items = mark.InputAssistantCategories.OfType<ConnectionMarksInputAssistantCategory>()
					.SelectMany(c => c.GetItems(false, Project.Handle, pou.ObjectGuid)).ToArray();
				Console.WriteLine("Connection marks offered at " + mark.Id + " \"" + mark.Name + "\": " + string.Join(", ", items.Select(item => item.Name)));
			}
		}

		/// <summary>The categories one after the other: name, then the POU types and the flags that are set.</summary>
		static string Categories(IInputAssistantCategory[] categories)
		{
			if (categories == null)
				return "(none)";
			return string.Join(", ", categories.Select(c => c.Name
				+ (c is StructuredTypesInputAssistantCategory structured && structured.POUTypes != null ? " of " + string.Join("/", structured.POUTypes) : "")
				+ (c is InputAssistantCategory category && category.Flags != CategoryFlags.None ? " [" + category.Flags + "]" : "")));
		}
	}
}

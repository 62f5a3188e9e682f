using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `compile FILE`: the IDE's compile of the imported chart. Prints the POU's language model
		/// (the declarations, then the statements, one a line), each element's execution order and
		/// the position text of the first element that has one, as a compiler message would show it.
		/// </summary>
		static void Command_compile(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			GetLanguageModel(pou, out ISequenceStatement declarations, out ISequenceStatement statements);
			Console.WriteLine("Declarations:");
			foreach (string stLine in Lines(declarations))
				Console.WriteLine("  " + stLine);
			Console.WriteLine("Statements:");
			foreach (string stLine in Lines(statements))
				Console.WriteLine("  " + stLine);
			Console.WriteLine("Execution order:");
			ICFCItem first = null;
			foreach (ICFCItem item in impl.Items)
			{
				if (impl.GetExecutionOrder(item) < 0)
					continue;
				Console.WriteLine("  " + impl.GetExecutionOrder(item) + ": " + Describe(item));
				first = first ?? item;
			}
			if (first != null)
				Console.WriteLine("Position text of " + first.Id + ": " + ((ILanguageModelContributor)impl).GetPositionText(first.Id));
		}

		/// <summary>The POU's language model, as the IDE's compiler asks for it: with a new builder of the host.</summary>
		public static void GetLanguageModel(MetaObject pou, out ISequenceStatement declarations, out ISequenceStatement statements)
		{
			((ILanguageModelProvider)pou.Object).GetLanguageModel(Host.LanguageModelManager.CreateLanguageModelBuilder(), out declarations, out statements);
		}

		/// <summary>The statements one a line: sequences are taken apart, an empty text is left out.</summary>
		public static IEnumerable<string> Lines(IStatement statement)
		{
			if (statement is SequenceStatement sequence)
				return sequence.Statements.SelectMany(Lines);
			string stText = statement.ToString().Trim().Replace("\r\n", "\n    ");
			return stText.Length == 0 ? Enumerable.Empty<string>() : new[] { stText };
		}
	}
}

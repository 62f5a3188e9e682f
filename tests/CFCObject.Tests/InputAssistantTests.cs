/*
 * Tests the input assistant categories that chart texts, parameters and elements report, and the
 * connection mark names a sink mark offers. Categories are read by casting a text, parameter or
 * element to IInputAssistantClient. Mark names come from
 * ConnectionMarksInputAssistantCategory.GetItems for the project and the chart's object. Names
 * joins category names with commas and returns null for a null array, so no categories can be told
 * apart from an empty list.
 */
using System;
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J14: the categories that the editor gets for each text, and the connection marks offered for a sink mark, as `assist` asks for them.</summary>
	public class InputAssistantTests
	{
		/// <summary>TON t1 fed by go, with the parameter PT.</summary>
		static readonly string Box = Chart.Parameter(Chart.Block(3, "TON", "functionblock", 1, "t1", new[] { ("IN", 2) }, "Q"), "PT", "T#3s");

		static T Single<T>(ICFCImplementationObject impl) => impl.Items.OfType<T>().Single();

		/// <summary>The categories of the text, as the editor asks the text for them.</summary>
		static IInputAssistantCategory[] Categories(ICFCElement element, int nText) => ((IInputAssistantClient)element.Texts[nText]).InputAssistantCategories;

		static string Names(IInputAssistantCategory[] categories) => categories == null ? null : string.Join(", ", categories.Select(c => c.Name));

		/// <summary>The mark names that the sink mark offers, as `assist` lists them.</summary>
		static string[] Marks(ICFCElement sink, MetaObject pou) =>
			((IInputAssistantClient)sink).InputAssistantCategories.OfType<ConnectionMarksInputAssistantCategory>().SelectMany(c => c.GetItems(false, Program.Project.Handle, pou.ObjectGuid)).Select(i => i.Name).ToArray();

		[Fact]
		public void TheTextsAndParametersOfABoxAndASinkMarkGetTheirCategoriesAndTheSinkMarkOffersTheSourceMarks()
		{
			ICFCImplementationObject impl = Chart.Import("AssistJob", out MetaObject pou, Chart.In(1, "go"), Chart.Con(2, 1), Box, Chart.Con(4, 1), Chart.Mark(5, "M1", 5, 5, 4), Chart.Mark(6, "M1", 5, 6, 0));
			ICFCElement box = Single<CFCBoxElement>(impl), sink = Single<CFCSinkConnectionMark>(impl);
			// Of the box's first four texts, the first two report no categories, the third reports
			// function blocks, conversion operators and keywords, and the fourth reports
			// instances.
			Assert.Equal(new[] { null, null, "Function blocks, Conversion operators, Keywords", "Instances" }, Enumerable.Range(0, 4).Select(i => Names(Categories(box, i))));
			// The box as a whole reports the same categories as its third text.
			Assert.Equal(Names(Categories(box, 2)), Names(((IInputAssistantClient)box).InputAssistantCategories));
			Assert.Equal(CategoryFlags.None, ((InputAssistantCategory)Categories(box, 3)[0]).Flags);
			Assert.Equal("Variables", Names(((IInputAssistantClient)box.Parameters[0]).InputAssistantCategories));
			Assert.Equal("Variables", Names(Categories(Single<CFCInputElement>(impl), 0)));
			Assert.Equal("Connection mark", Names(Categories(sink, 0)));
			// The sink offers exactly one name, M1.
			Assert.Equal(new[] { "M1" }, Marks(sink, pou));
		}

		[Fact]
		public void AJumpOffersLabelsAndAComposerOrSelectorTheStructuredTypesForItsTypeTextOnly()
		{
			ICFCImplementationObject impl = Chart.Import("AssistShapes", out _, Chart.In(1, "x"), Chart.Con(2, 1), "<jump localId='3' label='L1' executionOrderId='1'><position x='5' y='3'/><connectionPointIn><connection refLocalId='2'/></connectionPointIn></jump>",
				"<label localId='4' label='L1' executionOrderId='2'><position x='1' y='4'/></label>", Chart.Con(5, 1), Chart.Vendor(6, "selector", Chart.Inputs(("POINT", 5)) + Chart.Outputs("X")), Chart.Con(7, 6, "X"), Chart.Vendor(8, "composer", Chart.Inputs(("X", 7)) + Chart.Outputs("POINT")));
			Assert.Equal("Labels", Names(Categories(Single<CFCJumpElement>(impl), 0)));
			Assert.Null(Categories(Single<CFCLabelElement>(impl), 0));
			// The selector is checked on text 0 and the composer on text 1. On that text each
			// reports only structured types of functions and function blocks, and on its other
			// text it reports nothing.
			foreach ((ICFCElement element, int nType) in new[] { ((ICFCElement)Single<CFCSelectorElement>(impl), 0), (Single<CFCComposerElement>(impl), 1) })
			{
				StructuredTypesInputAssistantCategory types = Assert.IsType<StructuredTypesInputAssistantCategory>(Categories(element, nType).Single());
				Assert.Equal(new[] { Operator.Function, Operator.FunctionBlock }, types.POUTypes);
				Assert.Equal(CategoryFlags.None, types.Flags);
				Assert.Null(Categories(element, 1 - nType));
			}
		}

		[Fact]
		public void ConnectionMarkNamesAreOfferedOnceEachWhateverTheirCaseAndARoutedSinkMarkOffersVariables()
		{
			ICFCImplementationObject impl = Chart.Import("AssistMarks", out MetaObject pou, Chart.In(1, "a"), Chart.Con(2, 1), Chart.Mark(3, "M1", 5, 3, 2), Chart.Con(4, 1), Chart.Mark(5, "m1", 5, 5, 4),
				Chart.Con(6, 1), Chart.Mark(7, "M2", 5, 7, 6), Chart.Mark(8, "M2", 5, 8, 0));
			CFCSinkConnectionMark sink = Single<CFCSinkConnectionMark>(impl);
			// M1 and m1 are offered once. The names are upper-cased before comparing because the
			// spelling that is kept is not checked.
			Assert.Equal(new[] { "M1", "M2" }, Marks(sink, pou).Select(s => s.ToUpperInvariant()).OrderBy(s => s));
			// An object guid with no chart behind it yields no marks.
			Assert.Empty(new ConnectionMarksInputAssistantCategory().GetItems(false, Program.Project.Handle, Guid.NewGuid()));

			// Once routed over two editors, the sink's text offers variables instead of connection
			// marks.
			sink.IsRoutedOver2Editors = true;
			Assert.Equal("Variables", Names(Categories(sink, 0)));
			// Under 3.5.15 the routed sink still reports the mark category, which gives the two
			// names.
			TestHost.WithVersion(new Version(3, 5, 15, 0), () => Assert.Equal(2, Marks(sink, pou).Length));
		}
	}
}

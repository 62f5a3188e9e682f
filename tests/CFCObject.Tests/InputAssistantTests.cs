using System;
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J14: the categories that the editor gets for each text, and the connection marks offered for a sink mark, as `assist` asks for them.</summary>
	public class InputAssistantTests
	{
		static string In(int nId, string stName) => $"<inVariable localId='{nId}'><position x='1' y='{nId}'/><connectionPointOut/><expression>{stName}</expression></inVariable>";

		/// <summary>A vendor element of the type with the inputs (fed by the connectors given) and the outputs.</summary>
		static string Vendor(int nId, string stType, (string stName, int nFrom)[] inputs, params string[] outputs) =>
			$"<vendorElement localId='{nId}'><position x='5' y='{nId}'/><inputVariables>{string.Concat(inputs.Select(i => $"<variable formalParameter='{i.stName}'><connectionPointIn><connection refLocalId='{i.nFrom}'/></connectionPointIn></variable>"))}</inputVariables>"
			+ $"<outputVariables>{string.Concat(outputs.Select(o => $"<variable formalParameter='{o}'><connectionPointOut/></variable>"))}</outputVariables>"
			+ $"<addData><data name='{TestHost.DataNs}cfcelementtype' handleUnknown='implementation'><ElementType>{stType}</ElementType></data></addData></vendorElement>";

		/// <summary>TON t1 fed by go, with the parameter PT.</summary>
		static readonly string Box = "<block localId='3' typeName='TON' instanceName='t1' executionOrderId='1'><position x='5' y='1'/><inputVariables><variable formalParameter='IN'><connectionPointIn><connection refLocalId='2'/></connectionPointIn></variable></inputVariables>"
			+ "<inOutVariables/><outputVariables><variable formalParameter='Q'><connectionPointOut/></variable></outputVariables><addData><data name='" + TestHost.DataNs + "cfccalltype' handleUnknown='implementation'><CallType>functionblock</CallType></data>"
			+ "<data name='p' handleUnknown='implementation'><cfcBlockParameters><p identifier='PT' value='T#3s'/></cfcBlockParameters></data></addData></block>";

		static ICFCImplementationObject Import(string stName, out MetaObject pou, params string[] parts) => TestHost.Import("<CFC>" + string.Concat(parts) + "</CFC>", out pou, stName);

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
			ICFCImplementationObject impl = Import("AssistJob", out MetaObject pou, In(1, "go"), Chart.Con(2, 1), Box, Chart.Con(4, 1), Vendor(5, "sourceConnectionMark", new[] { ("M1", 4) }), Vendor(6, "sinkConnectionMark", new (string, int)[0], "M1"));
			ICFCElement box = Single<CFCBoxElement>(impl), sink = Single<CFCSinkConnectionMark>(impl);
			Assert.Equal(new[] { null, null, "Function blocks, Conversion operators, Keywords", "Instances" }, Enumerable.Range(0, 4).Select(i => Names(Categories(box, i))));
			Assert.Equal(Names(Categories(box, 2)), Names(((IInputAssistantClient)box).InputAssistantCategories));
			Assert.Equal(CategoryFlags.None, ((InputAssistantCategory)Categories(box, 3)[0]).Flags);
			Assert.Equal("Variables", Names(((IInputAssistantClient)box.Parameters[0]).InputAssistantCategories));
			Assert.Equal("Variables", Names(Categories(Single<CFCInputElement>(impl), 0)));
			Assert.Equal("Connection mark", Names(Categories(sink, 0)));
			Assert.Equal(new[] { "M1" }, Marks(sink, pou));
		}

		[Fact]
		public void AJumpOffersLabelsAndAComposerOrSelectorTheStructuredTypesForItsTypeTextOnly()
		{
			ICFCImplementationObject impl = Import("AssistShapes", out _, In(1, "x"), Chart.Con(2, 1), "<jump localId='3' label='L1' executionOrderId='1'><position x='5' y='3'/><connectionPointIn><connection refLocalId='2'/></connectionPointIn></jump>",
				"<label localId='4' label='L1' executionOrderId='2'><position x='1' y='4'/></label>", Chart.Con(5, 1), Vendor(6, "selector", new[] { ("POINT", 5) }, "X"), Chart.Con(7, 6, "X"), Vendor(8, "composer", new[] { ("X", 7) }, "POINT"));
			Assert.Equal("Labels", Names(Categories(Single<CFCJumpElement>(impl), 0)));
			Assert.Null(Categories(Single<CFCLabelElement>(impl), 0));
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
			ICFCImplementationObject impl = Import("AssistMarks", out MetaObject pou, In(1, "a"), Chart.Con(2, 1), Vendor(3, "sourceConnectionMark", new[] { ("M1", 2) }), Chart.Con(4, 1), Vendor(5, "sourceConnectionMark", new[] { ("m1", 4) }),
				Chart.Con(6, 1), Vendor(7, "sourceConnectionMark", new[] { ("M2", 6) }), Vendor(8, "sinkConnectionMark", new (string, int)[0], "M2"));
			CFCSinkConnectionMark sink = Single<CFCSinkConnectionMark>(impl);
			Assert.Equal(new[] { "M1", "M2" }, Marks(sink, pou).Select(s => s.ToUpperInvariant()).OrderBy(s => s));
			Assert.Empty(new ConnectionMarksInputAssistantCategory().GetItems(false, Program.Project.Handle, Guid.NewGuid()));

			sink.IsRoutedOver2Editors = true;
			Assert.Equal("Variables", Names(Categories(sink, 0)));
			Version version = Host.CompilerVersionManager.Version;
			Host.CompilerVersionManager.Version = new Version(3, 5, 15, 0);
			try
			{
				Assert.Equal(2, Marks(sink, pou).Length);
			}
			finally
			{
				Host.CompilerVersionManager.Version = version;
			}
		}
	}
}

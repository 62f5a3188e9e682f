using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J3 compile and J4a execution order: the chart imported, its POU asked for its language model as `compile` does.</summary>
	public class CompileTests
	{
		/// <summary>
		/// Returns the statement lines and gives back the declaration lines through the out
		/// parameter.
		/// </summary>
		static string[] Lines(MetaObject pou, out string[] declarations)
		{
			Program.GetLanguageModel(pou, out ISequenceStatement decls, out ISequenceStatement statements);
			declarations = Program.Lines(decls).ToArray();
			return Program.Lines(statements).ToArray();
		}

		/// <summary>
		/// Imports parts as a chart under the POU name stName, then compiles it.
		/// </summary>
		static string[] Compile(string stName, out ICFCImplementationObject impl, out string[] declarations, params string[] parts)
		{
			impl = Chart.Import(stName, out MetaObject pou, parts);
			return Lines(pou, out declarations);
		}

		/// <summary>The lines without their position pragmas.</summary>
		static string[] Strip(string[] lines) => lines.Select(s => Regex.Replace(s, @"\{p -?\d+\}", "")).ToArray();

		/// <summary>
		/// The id of a chart item passed as object, for example a pin.
		/// </summary>
		static long Id(object item) => ((ICFCItem)item).Id;

		/// <summary>
		/// Builds a vendor element at x 5 and y equal to id, with stName as its alternative text.
		/// executionOrderId is written only when nOrder is above zero, so 0 leaves the element
		/// unnumbered.
		/// </summary>
		static string Vendor(int id, string stType, string stName, int nOrder, string stVariables) => Chart.Vendor(id, stType,
			$"<position x='5' y='{id}'/><alternativeText><xhtml xmlns='http://www.w3.org/1999/xhtml'>{stName}</xhtml></alternativeText>{stVariables}", nOrder > 0 ? $" executionOrderId='{nOrder}'" : "");

		[Fact]
		public void AddBoxComputesIntoItsImplicitVariableThatTheOutputReads()
		{
			string[] statements = Compile("AddC", out ICFCImplementationObject impl, out string[] declarations, Chart.Sum);
			CFCBoxElement box = impl.Items.OfType<CFCBoxElement>().Single();
			// The implicit variable is named from the POU name and the box's output pin id. For
			// example, pin id 42 in AddC gives AddC__ImpVar__42.
			string stVar = "AddC__ImpVar__" + Id(box.Outputs[0]);
			Assert.Equal(new[] { "VAR_TEMP {attribute 'hide'} " + stVar + ": __LAZY; END_VAR" }, declarations);
			Assert.Equal(new[] { $"{{p {box.Id}}}{stVar} := ({{p {Id(box.Inputs[0])}}}a) + ({{p {Id(box.Inputs[1])}}}b);", "c := " + stVar + ";" }, statements);
		}

		[Fact]
		public void ElementsAreNumberedInItemsOrderAndCompiledInIt()
		{
			ICFCImplementationObject impl = Chart.Import("Order4", out MetaObject pou, Chart.In(1, "a", 1, 2), Chart.Con(2, 1), Chart.Out(3, "c", 9, 2, 1, 2), Chart.Con(4, 1), Chart.Out(5, "d", 9, 4, 2, 4));
			ICFCItem input = impl.Items.OfType<CFCInputElement>().Single();
			CFCOutputElement[] outputs = impl.Items.OfType<CFCOutputElement>().ToArray();
			// The input element gets -1 and is not numbered. The two outputs get 0 and 1 in their
			// Items order, and they compile in that order.
			Assert.Equal(new[] { -1, 0, 1 }, new[] { input, outputs[0], outputs[1] }.Select(impl.GetExecutionOrder));
			Assert.Equal(new[] { "c := a;", "d := a;" }, Lines(pou, out _));

			impl.Items.Remove(outputs[1]);
			// Moving the second output in front of the first swaps both their execution orders and
			// their statements.
			impl.Items.Insert(impl.Items.IndexOf(outputs[0]), outputs[1]);
			Assert.Equal(new[] { 1, 0 }, outputs.Select(impl.GetExecutionOrder));
			Assert.Equal(new[] { "d := a;", "c := a;" }, Lines(pou, out _));
		}

		[Fact]
		public void AnOlderCompilerGetsTheElementsTextsParsed()
		{
			// Under compiler version 3.5, the implicit variable has no POU prefix and is declared
			// in VAR between implicit on and implicit off. The sum is written without input
			// positions, while the output statement carries its own position.
			TestHost.WithVersion(new Version(3, 5, 0, 0), () =>
			{
				string[] statements = Compile("AddOld", out ICFCImplementationObject impl, out string[] declarations, Chart.Sum);
				CFCBoxElement box = impl.Items.OfType<CFCBoxElement>().Single();
				string stVar = "ImpVar__" + Id(box.Outputs[0]);
				Assert.Equal($"VAR {{implicit on}} {{attribute 'hide'}} {stVar}: __LAZY; {{implicit off}} END_VAR", Regex.Replace(declarations.Single(), @"\s+", " "));
				Assert.Equal(new[] { $"{{p {box.Id}}}{stVar} := a + b;", $"{{p {impl.Items.OfType<CFCOutputElement>().Single().Id}}}c := {stVar};" }, statements);
			});
		}

		[Fact]
		public void EnEnoWrapsTheCallAndAnInstanceIsCalledAndRead()
		{
			// ADD is wired with EN and outputs ENO and Out1. The TON instance t1 is fed by go and
			// a T#2s input.
			string[] statements = Compile("Calls", out ICFCImplementationObject impl, out _,
				Chart.In(1, "en", 1, 1), Chart.In(2, "a", 1, 2), Chart.In(3, "go", 1, 3), Chart.In(4, "T#2s", 1, 4), Chart.Con(11, 1, "en"), Chart.Con(12, 2, "a"), Chart.Con(13, 3, "go"), Chart.Con(14, 4, "T#2s"), Chart.Con(15, 2, "a"),
				Chart.Block(20, "ADD", "operator", 1, null, new[] { ("EN", 11), ("In1", 12), ("In2", 15) }, "ENO", "Out1"), Chart.Con(21, 20, "ENO"), Chart.Con(22, 20, ""),
				Chart.Out(23, "ok", 9, 1, 2, 21), Chart.Out(24, "c", 9, 2, 3, 22),
				Chart.Block(30, "TON", "functionblock", 4, "t1", new[] { ("IN", 13), ("PT", 14) }, "Q", "ET"), Chart.Con(31, 30, "Q"), Chart.Out(32, "q", 9, 3, 5, 31));
			CFCBoxElement add = impl.Items.OfType<CFCBoxElement>().First();
			string stEno = "Calls__ImpVar__" + Id(add.Outputs[0]), stSum = "Calls__ImpVar__" + Id(add.Outputs[1]);
			Assert.Equal(new[]
			{
				$"IF en THEN {{cfc_conditional_statement}} {{nobp}} {stSum} := (a) + (a);  {{bp}} END_IF", "{nobp}", stEno + " := en;", "{bp}", "ok := " + stEno + ";",
				$"IF {stEno} THEN {{cfc_conditional_statement}} {{nobp}} c := {stSum}; {{bp}} END_IF",
				"t1(IN := go, PT := T#2s);", "{assert(hastype(variable:t1, TON), 'Not an instance of t1')}", "q := t1.Q;"
			}, Strip(statements));
		}

		[Fact]
		public void JumpsLabelsMarksComposerAndSelectorGiveTheirStatements()
		{
			// Builds a jump and a return, each conditioned on an input, a label L1, marks M and m
			// passing s on to d, and a POINT selector feeding a POINT composer.
			string[] statements = Compile("Shapes", out ICFCImplementationObject impl, out string[] declarations,
				Chart.In(1, "x", 1, 1), Chart.Con(2, 1), $"<jump localId='3' label='L1' executionOrderId='1'><position x='5' y='1'/><connectionPointIn><connection refLocalId='2'/></connectionPointIn></jump>",
				Chart.In(4, "y", 1, 2), Chart.Con(5, 4), $"<return localId='6' executionOrderId='2'><position x='5' y='2'/><connectionPointIn><connection refLocalId='5'/></connectionPointIn></return>",
				"<label localId='7' label='L1' executionOrderId='3'><position x='1' y='3'/></label>",
				Chart.In(8, "s", 1, 4), Chart.Con(9, 8), Chart.Mark(10, "M", 5, 4, 9), Chart.Mark(11, "m", 7, 4, 0), Chart.Con(12, 11), Chart.Out(13, "d", 9, 4, 4, 12),
				Chart.In(14, "pt", 1, 5), Chart.Con(15, 14), Vendor(16, "selector", "POINT", 0, Chart.Inputs(("POINT", 15)) + Chart.Outputs("X", "Y")), Chart.Con(17, 16, "X"), Chart.Con(18, 16, "Y"),
				Vendor(19, "composer", "POINT", 5, Chart.Inputs(("X", 17), ("Y", 18)) + Chart.Outputs("POINT")), Chart.Con(20, 19), Chart.Out(21, "p", 9, 5, 6, 20));
			string stVar = "Shapes__ImpVar__" + Id(impl.Items.OfType<CFCComposerElement>().Single().Outputs[0]);
			Assert.Equal(new[] { "VAR_TEMP {attribute 'hide'} " + stVar + ": POINT; END_VAR" }, declarations);
			Assert.Equal(new[]
			{
				"IF x THEN {cfc_conditional_statement} {nobp} JMP L1; {bp} END_IF", "IF y THEN {cfc_conditional_statement} {nobp} RETURN; {bp} END_IF", "L1:", "d := s;",
				"{assert(NOT isenumtype(POINT), 'Composer with multiple inputs is not supported for enumerations.')}", stVar + ".X := pt.X;", stVar + ".Y := pt.Y;", "p := " + stVar + ";"
			}, statements.Where(s => !s.Contains("Selector")));
		}

		[Fact]
		public void UnknownOperatorsMissingInputsAndUnknownTypesGiveErrorsInsteadOfStatements()
		{
			// Builds an unknown operator FOO, a SUB box with an unconnected input, an output
			// variable with no connection, and a composer of type 1x.
			string[] statements = Compile("Errors", out ICFCImplementationObject impl, out _,
				Chart.In(1, "a", 1, 1), Chart.Con(2, 1), Chart.Box(3, "FOO", 5, 1, 1, 2), Chart.Con(10, 1), Chart.Box(4, "SUB", 5, 3, 2, 10, 0), Chart.Con(5, 4), Chart.Out(6, "e", 9, 3, 3, 5),
				"<outVariable localId='7' executionOrderId='4'><position x='9' y='5'/><connectionPointIn/><expression>f</expression></outVariable>",
				Chart.Con(8, 1), Vendor(9, "composer", "1x", 5, Chart.Inputs(("X", 8)) + Chart.Outputs("1x")));
			long[] ids = impl.Items.OfType<CFCBoxElement>().Select(b => b.Id).ToArray();
			Assert.Equal(new[]
			{
				$"{{p {ids[0]}}}{{error 'Unknown operator.'}}", "{error 'Too many inputs for the box'}", $"{{p {ids[1]}}}{{error 'Expression expected at the input'}}",
				"e := Errors__ImpVar__" + Id(impl.Items.OfType<CFCBoxElement>().Last().Outputs[0]) + ";", "{error 'Expression expected at the input'}",
				"{error 'Type must be implicitly convertible to the size of \"INT\".'}"
			}, statements);
		}

		[Fact]
		public void ParametersAreSetByTheInitMethodOrInAFunctionBeforeTheCallAndRetainedOnesAddTheRetainFlag()
		{
			// PT is set on t1 as a parameter with value T#3s.
			Chart.Import("Retain", out MetaObject pou, Chart.In(1, "go", 1, 1), Chart.Con(2, 1), Chart.Parameter(Chart.Block(3, "TON", "functionblock", 1, "t1", new[] { ("IN", 2) }, "Q", "ET"), "PT", "T#3s"));
			Lines(pou, out string[] declarations);
			// Parameters are applied through a hidden temporary BOOL that is initialised by
			// calling __InitializeParameters_Retain.
			Assert.Equal(new[] { "VAR_TEMP {attribute 'hide'} __bInitParameters_Retain: BOOL := __InitializeParameters_Retain(); END_VAR" }, declarations);
			// Registering TON.PT as a Retain variable makes the next compile add a RETAIN
			// __initRetains flag as the second declaration.
			Host.LanguageModelManager.GetOrAddPrecompileContext(Program.Application.ObjectGuid)
				.RegisterIdentifier(pou.ObjectGuid, "TON.PT", new IdentifierInfo(null, new Variable("PT", new HostType("TIME", TypeClass.Userdef), VarFlag.Retain)));
			Lines(pou, out declarations);
			Assert.Equal("VAR RETAIN {attribute 'hide'} __initRetains : BOOL := TRUE; END_VAR", Regex.Replace(declarations[1], @"\s+", " "));

			((HostPou)pou.Object).Interface.Text = "(* f *) FUNCTION Retain : BOOL";
			// With the interface changed to a FUNCTION, the parameter is assigned directly as the
			// first statement. The declarations then hold only the interface text.
			Assert.Equal("t1.PT := T#3s;", Lines(pou, out declarations)[0]);
			Assert.Equal(new[] { "(* f *) FUNCTION Retain : BOOL" }, declarations);
		}

		[Fact]
		public void PositionTextsNameTheElementAndItsPageAlsoForTemporaryIds()
		{
			Program.Start();
			// A page-oriented chart, created outside any POU; its first item serves as the page
			// that owns c.
			PageOrientedCFCImplementationObject impl = (PageOrientedCFCImplementationObject)new PageOrientedCFCImplementationObjectFactory().Create();
			CFCInputElement a = new CFCInputElement();
			CFCOutputElement c = new CFCOutputElement { OwningPage = (ICFCPage)impl.Items[0] };
			((ICFCText)a.Texts[0]).Text = "a";
			((ICFCText)c.Texts[0]).Text = "c";
			impl.Items.Add(a);
			impl.Items.Add(c);
			impl.Items.Add(new CFCConnection { SourcePin = (ICFCPin)a.Outputs[0], DestinationPin = (ICFCPin)c.Inputs[0] });
			// Before the chart belongs to a POU, items carry temporary negative ids.
			Assert.True(c.Id < -1);
			MetaObject pou = Program.AddPou("Temp", new HostPou { Implementation = impl });
			Program.GetLanguageModel(pou, out _, out ISequenceStatement statements);
			Statement assignment = Leaves(statements).Single();
			Assert.Equal("c := a;", assignment.ToString());
			// The position text names the temporary id and the page.
			Assert.Equal($"position {c.Id} (Page)", impl.GetPositionText(assignment.Position.Position));
		}

		/// <summary>
		/// Flattens nested sequence statements into their leaf statements, in order.
		/// </summary>
		static IEnumerable<Statement> Leaves(IStatement statement) => statement is SequenceStatement sequence ? sequence.Statements.SelectMany(Leaves) : new[] { (Statement)statement };
	}
}

/*
 * Builds small charts from XML fragments and imports each into a POU named Refactor. It then runs
 * rename, remove, add and reorder operations through the host's refactoring service and checks the
 * stored result. Each operation gets cross-reference nodes, either found for a name or made for
 * one element and text offset. The service edits the stored object, so every check after a
 * refactor reloads it with Program.StoredChart rather than reusing the imported instance. Item
 * order is not asserted unless a test says so, so text lists are compared after an ordinal sort.
 */
using System.Drawing;
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Refactoring;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J11: the refactoring service hands an operation with the cross references to the chart, which runs its visitor.</summary>
	public class RefactoringTests
	{
		/// <summary>
		/// An input element with the given id at column 1 and row y, which is 2 unless a test
		/// spreads elements over more rows.
		/// </summary>
		static string In(int id, string text, int y = 2) => Chart.In(id, text, 1, y);

		/// <summary>An output element at (12, y) fed through the connector id + 100.</summary>
		static string Out(int id, int from, string text, string pin = null, int y = 2) => Chart.Con(id + 100, from, pin) + Chart.Out(id, text, 12, y, id, id + 100);

		/// <summary>A TON box t1 at (5, id); ins and outs are (pin, source id or 0) and pin names; a source feeds it through the connector source + 200.</summary>
		static string Ton(int id, (string pin, int from)[] ins, params string[] outs) => string.Concat(ins.Where(i => i.from > 0).Select(i => Chart.Con(i.from + 200, i.from)))
			+ Chart.Block(id, "TON", "functionblock", id, "t1", ins.Select(i => (i.pin, i.from > 0 ? i.from + 200 : 0)).ToArray(), outs);

		/// <summary>
		/// Every test imports under the same name and gets back the POU that the refactor calls
		/// address.
		/// </summary>
		static ICFCImplementationObject Import(out MetaObject pou, params string[] parts) => Chart.Import("Refactor", out pou, parts);

		/// <summary>
		/// Addresses the operation to the POU through its project handle and object guid; the tests
		/// assert false where the operation leaves the chart as it was.
		/// </summary>
		static bool Refactor(MetaObject pou, object operation, params ICrossReferenceNode[] nodes) => Host.RefactoringService.Refactor(pou.ProjectHandle, pou.ObjectGuid, operation, nodes);

		/// <summary>
		/// Single throws when no element or more than one element has the text, so each chart keeps
		/// the looked-up texts unique.
		/// </summary>
		static ICFCElement Element(ICFCImplementationObject impl, string text) => impl.Items.OfType<ICFCElement>().Single(e => e.Texts.Cast<ICFCText>().Any(t => t.Text == text));

		/// <summary>
		/// Joins the texts in stored order; a TON box gives its pin names, then its type, then its
		/// instance, as in "IN|PT|Q|ET|TON|t1".
		/// </summary>
		static string Texts(ICFCElement element) => string.Join("|", element.Texts.Cast<ICFCText>().Select(t => t.Text));

		static ICFCConnection[] Connections(ICFCImplementationObject impl) => impl.Items.OfType<ICFCConnection>().ToArray();

		[Fact]
		public void RenameChangesTheTextsThatUseTheVariableAndNoOther()
		{
			// Input a feeds output c, input ab at row 4 feeds the box pin IN, and output a.x at
			// row 6 is fed from pin Q, so a is named whole, as a prefix of a.x, and never inside
			// ab.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "a"), Out(3, 1, "c"), In(4, "ab", 4), Ton(6, new[] { ("IN", 4), ("PT", 0) }, "Q", "ET"), Out(8, 6, "a.x", "Q", 6));
			Assert.True(Refactor(pou, new RenameVariableOperation("a", "speed"), Program.FindReferences(pou, impl, "a").ToArray()));
			impl = Program.StoredChart(pou);
			// Only the whole name and the part before the dot change; ab shares the leading letter
			// but is another variable, and the box keeps all its texts.
			Assert.Equal(new[] { "speed", "c", "ab", "IN|PT|Q|ET|TON|t1", "speed.x" }.OrderBy(s => s, System.StringComparer.Ordinal), impl.Items.OfType<ICFCElement>().Select(Texts).OrderBy(s => s, System.StringComparer.Ordinal));
			// The references for t1 come from the reloaded chart, because the elements now carry
			// the renamed texts.
			Assert.True(Refactor(pou, new RenameVariableOperation("t1", "timer"), Program.FindReferences(pou, impl, "t1").ToArray()));
			Assert.Equal("IN|PT|Q|ET|TON|timer", Texts(Element(Program.StoredChart(pou), "TON")));
		}

		[Fact]
		public void RenameAtABoxTakesTheTextsItsKindAllows()
		{
			ICFCImplementationObject impl = Import(out MetaObject pou, Ton(6, new[] { ("IN", 0), ("PT", 0) }, "Q", "ET"));
			ICFCElement box = Element(impl, "TON");
			// An instance rename (an input of the call) skips a pin of the same name; a declaration changes nothing.
			Assert.False(Refactor(pou, new RenameVariableOperation("IN", "x"), Program.CreateNode(pou, box.Id, 0, "IN", AccessFlag.Declaration)));
			// With Input access the text IN matches a pin name, which the rename skips, so nothing
			// changes.
			Assert.False(Refactor(pou, new RenameVariableOperation("IN", "x"), Program.CreateNode(pou, box.Id, 0, "IN", AccessFlag.Input)));
			// The same access on the instance text renames it.
			Assert.True(Refactor(pou, new RenameVariableOperation("t1", "x"), Program.CreateNode(pou, box.Id, 0, "t1", AccessFlag.Input)));
			Assert.Equal("IN|PT|Q|ET|TON|x", Texts(Element(Program.StoredChart(pou), "TON")));
			// A signature rename changes the type text only, a variable rename never does.
			Assert.False(Refactor(pou, new RenameVariableOperation("TON", "TP"), Program.CreateNode(pou, box.Id, 0, "TON", AccessFlag.Read)));
			Assert.True(Refactor(pou, new RenameSignatureOperation("TON", "TP"), Program.CreateNode(pou, box.Id, 0, "TON", AccessFlag.Invokation)));
			// The lookup now uses TP because the type text changed.
			Assert.Equal("IN|PT|Q|ET|TP|x", Texts(Element(Program.StoredChart(pou), "TP")));
		}

		[Fact]
		public void RemoveDeletesTheOutputItFeedsAndMarksAnInputThatReadsIt()
		{
			// Input a feeds output c; input b at row 4 feeds output b.x, which writes a member of
			// b.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "a"), Out(3, 1, "c"), In(4, "b", 4), Out(5, 4, "b.x", null, 4));
			// Keeps the id of the connection into c so that its removal can be checked after the
			// reload.
			long nConnection = ((AbstractCFCElement)Element(impl, "c")).GetInputConnection(0).Id;
			Assert.True(Refactor(pou, new RemoveVariableOperation("c"), Program.FindReferences(pou, impl, "c").ToArray()));
			impl = Program.StoredChart(pou);
			Assert.DoesNotContain(impl.Items.OfType<ICFCElement>(), e => Texts(e) == "c");
			Assert.Null(impl.Find(nConnection));
			// Removing b deletes b.x, which writes into b, and turns the input that reads b into
			// the marker, leaving a, the marker and no connection.
			Assert.True(Refactor(pou, new RemoveVariableOperation("b"), Program.FindReferences(pou, impl, "b").ToArray()));
			impl = Program.StoredChart(pou);
			Assert.Equal(new[] { "_REFACTOR_", "a" }, impl.Items.OfType<ICFCElement>().Select(Texts).OrderBy(s => s, System.StringComparer.Ordinal));
			Assert.Empty(Connections(impl));
		}

		[Fact]
		public void RemoveKeepsAnOutputFedWithSideEffectsAndMarksIt()
		{
			// The output y is fed by an input whose text is a call, G(b).
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "G(b)"), Out(3, 1, "y"));
			Assert.True(Refactor(pou, new RemoveVariableOperation("y"), Program.FindReferences(pou, impl, "y").ToArray()));
			impl = Program.StoredChart(pou);
			// The output stays with the marker in place of y, and its incoming connection is kept.
			Assert.Equal(new[] { "G(b)", "_REFACTOR_" }, impl.Items.OfType<ICFCElement>().Select(Texts).OrderBy(s => s, System.StringComparer.Ordinal));
			Assert.Single(Connections(impl));
		}

		[Fact]
		public void RemoveOfABoxVariableDropsItsPinTextAndConnectionAndMarksTheInstance()
		{
			// Input start feeds IN and input T#5S at row 4 feeds PT.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "start"), In(2, "T#5S", 4), Ton(6, new[] { ("IN", 1), ("PT", 2) }, "Q", "ET"));
			Assert.True(Refactor(pou, new RemoveVariableOperation("PT"), Program.FindReferences(pou, impl, "PT").ToArray()));
			impl = Program.StoredChart(pou);
			ICFCElement box = Element(impl, "TON");
			// The PT text and pin go, together with the connection from T#5S; only start to IN is
			// left.
			Assert.Equal("IN|Q|ET|TON|t1", Texts(box));
			Assert.Single(box.Inputs.Cast<ICFCPin>());
			Assert.Single(Connections(impl));
			Assert.True(Refactor(pou, new RemoveVariableOperation("t1"), Program.FindReferences(pou, impl, "t1").ToArray()));
			// Removing the instance name replaces it with the marker and keeps the type text.
			Assert.Equal("IN|Q|ET|TON|_REFACTOR_", Texts(Element(Program.StoredChart(pou), "TON")));
		}

		/// <summary>Several texts of one element name the variable: each takes its own pin.</summary>
		[Fact]
		public void RemoveOfAVariableOnTwoPinsOfAnElementDropsEachPinWithItsText()
		{
			// The box has an input and an output both named io; input b feeds the input io, and
			// the output io feeds r at row 8.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "a"), In(2, "b", 4), Ton(6, new[] { ("IN", 1), ("io", 2) }, "Q", "io"), Out(7, 6, "r", "io", 8));
			ICFCElement box = Element(impl, "TON");
			// The ids of the pins that must survive, the input IN and the output Q, so the check
			// shows the remaining pins are not recreated.
			long[] kept = { box.Inputs[0].Id, box.Outputs[0].Id };
			Assert.True(Refactor(pou, new RemoveVariableOperation("io"), Program.FindReferences(pou, impl, "io").ToArray()));
			impl = Program.StoredChart(pou);
			box = Element(impl, "TON");
			Assert.Equal("IN|Q|TON|t1", Texts(box));
			Assert.Equal(kept, box.Inputs.Cast<ICFCItem>().Concat(box.Outputs.Cast<ICFCItem>()).Select(p => p.Id));
			// Both connections on io pins go; the only one left is the one into IN.
			Assert.Equal(((AbstractCFCElement)box).GetInputConnection(0).Id, Connections(impl).Single().Id);

			// A composer takes two inputs both named x, from a and b through connectors 3 and 4,
			// and its output POINT feeds p.
			impl = Import(out pou, In(1, "a"), In(2, "b", 4), Chart.Con(3, 1), Chart.Con(4, 2), Chart.Vendor(9, "composer", Chart.Inputs(("x", 3), ("x", 4)) + Chart.Outputs("POINT")), Out(10, 9, "p"));
			ICFCElement composer = impl.Items.OfType<CFCComposerElement>().Single();
			// One node at the composer's text offset 0 removes both pins named x.
			Assert.True(Refactor(pou, new RemoveVariableOperation("x"), Program.CreateNode(pou, composer.Id, 0, "x", AccessFlag.Read)));
			composer = Program.StoredChart(pou).Items.OfType<CFCComposerElement>().Single();
			Assert.Equal(("POINT", 0), (Texts(composer), composer.Inputs.Count));
			// The connection that remains starts at the composer's output, the one to p.
			Assert.Same(composer.Outputs[0], Connections(Program.StoredChart(pou)).Single().SourcePin);
		}

		[Fact]
		public void AddGivesTheCallAPinWithAnInputElementOnIt()
		{
			// start feeds IN, PT is open, and an input z sits far below at row 30.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "start"), Ton(6, new[] { ("IN", 1), ("PT", 0) }, "Q", "ET"), In(20, "z", 30));
			ICFCElement box = Element(impl, "TON");
			// The node points at the type text with Invokation access; index 2 puts RST after IN
			// and PT.
			Assert.True(Refactor(pou, new AddVariableOperation(new Variable("RST", null, VarFlag.Input), 2), Program.CreateNode(pou, box.Id, 0, "TON", AccessFlag.Invokation)));
			impl = Program.StoredChart(pou);
			box = Element(impl, "TON");
			Assert.Equal("IN|PT|RST|Q|ET|TON|t1", Texts(box));
			ICFCElement element = Element(impl, "_REFACTOR_");
			Assert.IsType<CFCInputElement>(element);
			// The new input element is placed at column 1, row 10.
			Assert.Equal(new Point(1, 10), element.Bounds.Location);
			// It goes before the nearest element below it.
			Assert.Equal(impl.Items.IndexOf(element.Id) + 1, impl.Items.IndexOf(Element(impl, "z").Id));
			// Input connection 2 is the one to the new RST pin, fed by the new element.
			Assert.Equal(element.Outputs[0].Id, ((AbstractCFCElement)box).GetInputConnection(2).SourcePinId);
		}

		[Fact]
		public void AddOfAnOutputGoesAfterENOAndFeedsAnOutputElement()
		{
			// The box has EN and IN as inputs and ENO and Q as outputs, all open.
			ICFCImplementationObject impl = Import(out MetaObject pou, Ton(6, new[] { ("EN", 0), ("IN", 0) }, "ENO", "Q"));
			ICFCElement box = Element(impl, "TON");
			Assert.True(Refactor(pou, new AddVariableOperation(new Variable("X", null, VarFlag.Output), 0), Program.CreateNode(pou, box.Id, 0, "TON", AccessFlag.Invokation)));
			impl = Program.StoredChart(pou);
			box = Element(impl, "TON");
			// Index 0 is counted after ENO, so X lands between ENO and Q.
			Assert.Equal("EN|IN|ENO|X|Q|TON|t1", Texts(box));
			// Output 1 is X, now feeding the marker output element.
			ICFCConnection connection = ((AbstractCFCElement)box).GetOutputConnections(1).Single();
			Assert.Same(Element(impl, "_REFACTOR_").Inputs[0], connection.DestinationPin);
		}

		[Fact]
		public void ReorderMovesPinsTextsAndAttachedElementsAndDropsRoutes()
		{
			// start at row 8 feeds IN and T#5S at row 9 feeds PT.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "start", 8), In(2, "T#5S", 9), Ton(6, new[] { ("IN", 1), ("PT", 2) }, "Q", "ET"));
			ICFCElement box = Element(impl, "TON");
			// The input pin ids before the reorder, used to check that pins move instead of being
			// recreated.
			long[] pins = box.Inputs.Cast<ICFCItem>().Select(p => p.Id).ToArray();
			// Gives each connection a route point so that dropping the routes can be seen.
			foreach (ICFCConnection connection in Connections(impl))
				((ICFCRoutingImplementationObject)impl).RoutingPaths.AddPoint(new CFCRoutingConnection { ConnectionId = connection.Id, CorrespondingPageId = -1 }, new Point(3, 8), PointFlags.None, false, false);
			// The new order swaps the two inputs and keeps the outputs.
			IVariable[] variables = { new Variable("PT", null, VarFlag.Input), new Variable("IN", null, VarFlag.Input), new Variable("Q", null, VarFlag.Output), new Variable("ET", null, VarFlag.Output) };
			Assert.True(Refactor(pou, new ReorderVariablesOperation(variables), Program.CreateNode(pou, box.Id, 0, "TON", AccessFlag.Invokation)));
			impl = Program.StoredChart(pou);
			box = Element(impl, "TON");
			Assert.Equal("PT|IN|Q|ET|TON|t1", Texts(box));
			// The pin objects move with their texts, so the id sequence is reversed.
			Assert.Equal(pins.Reverse(), box.Inputs.Cast<ICFCItem>().Select(p => p.Id));
			// The attached elements swap rows, T#5S moving to 8 and start to 9.
			Assert.Equal((8, 9), (Element(impl, "T#5S").Bounds.Y, Element(impl, "start").Bounds.Y));
			Assert.Equal(0, ((ICFCRoutingImplementationObject)impl).RoutingPaths.Count);
		}

		[Fact]
		public void ReorderKeepsENAndENOInFrontAndPutsTheirElementsOnTheirRows()
		{
			// go at row 20 feeds EN, and ENO feeds ok at row 20.
			ICFCImplementationObject impl = Import(out MetaObject pou, In(1, "go", 20), Ton(6, new[] { ("EN", 1), ("IN", 0), ("PT", 0) }, "ENO", "Q"), Out(7, 6, "ok", "ENO", 20));
			ICFCElement box = Element(impl, "TON");
			// The list leaves out EN and ENO.
			IVariable[] variables = { new Variable("PT", null, VarFlag.Input), new Variable("IN", null, VarFlag.Input), new Variable("Q", null, VarFlag.Output) };
			Assert.True(Refactor(pou, new ReorderVariablesOperation(variables), Program.CreateNode(pou, box.Id, 0, "TON", AccessFlag.Invokation)));
			impl = Program.StoredChart(pou);
			// EN and ENO stay first on their sides, ahead of the reordered pins.
			Assert.Equal("EN|PT|IN|ENO|Q|TON|t1", Texts(Element(impl, "TON")));
			// Both elements on the EN and ENO pins are moved to row 8.
			Assert.Equal((8, 8), (Element(impl, "go").Bounds.Y, Element(impl, "ok").Bounds.Y));
		}
	}
}

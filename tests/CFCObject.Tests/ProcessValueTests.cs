/*
 * Tests process values on connections, defined input values on pins, and the statements compiled
 * for a PValve value. Import wraps the parts in a POU that declares local variables, imports it,
 * and registers the declared variables so that the precompile context resolves names such as v1.
 * s_valve registers the PValve and PRaw signatures once, on the first Import. ProcessValue asks
 * the external service for the boolean process value of the connection into an element's first
 * input. The helper builds defined input value expressions, and Program.GetLanguageModel supplies
 * the generated statements.
 */
using System;
using System.Linq;
using System.Xml;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J15: process values of connections, defined input values of pins, and the compile of a negated structured value.</summary>
	public class ProcessValueTests
	{
		static readonly HostType s_bool = new HostType("BOOL", TypeClass.Bool);

		/// <summary>PValve: xOpen carries the process value, xPos does not.</summary>
		static readonly Lazy<Signature> s_valve = new Lazy<Signature>(() =>
		{
			// Both PValve members are BOOL outputs, but only xOpen carries the process-value
			// attribute. PRaw's xRaw carries the attribute but is of type PValve, not BOOL.
			Signature signature = new Signature("PValve", "FUNCTION_BLOCK", new Variable("xOpen", s_bool, VarFlag.Output, ProcessValueService.ST_ATTRIBUTE_PROCESS_VALUE), new Variable("xPos", s_bool, VarFlag.Output));
			Host.LanguageModelManager.RegisterSignature(signature);
			Host.LanguageModelManager.RegisterSignature(new Signature("PRaw", "FUNCTION_BLOCK", new Variable("xRaw", new HostType("PValve", TypeClass.Userdef), VarFlag.Output, ProcessValueService.ST_ATTRIBUTE_PROCESS_VALUE)));
			return signature;
		});

		/// <summary>
		/// Puts the output at x 9 and y nId, and uses nId as its execution order.
		/// </summary>
		static string Out(int nId, string stName, int nFrom) => Chart.Out(nId, stName, 9, nId, nId, nFrom);

		/// <summary>A box with one input, fed by nFrom, and one output.</summary>
		static string Box(int nId, string stType, string stInstance, string stCallType, string stIn, int nFrom, bool bNegated, string stOut)
		{
			string stBox = Chart.Block(nId, stType, stCallType, nId, stInstance, new[] { (stIn, nFrom) }, stOut);
			// Negation is added by rewriting the attribute of the input named stIn.
			return bNegated ? stBox.Replace($"formalParameter='{stIn}'", $"formalParameter='{stIn}' negated='true'") : stBox;
		}

		/// <summary>Imports the chart of a POU that declares the variables (name, type) and registers them as `values` does.</summary>
		static ICFCImplementationObject Import(string stName, out MetaObject pou, (string stName, string stType)[] variables, params string[] parts)
		{
			// Touching the value registers the signatures before the types in the XML are
			// resolved.
			_ = s_valve.Value;
			// BOOL is written as <BOOL/>; any other type is written as a derived type of that
			// name.
			string stXml = "<pou><interface><localVars>" + string.Concat(variables.Select(v => $"<variable name='{v.stName}'><type>{(v.stType == "BOOL" ? "<BOOL/>" : $"<derived name='{v.stType}'/>")}</type></variable>"))
				+ "</localVars></interface><body><CFC>" + string.Concat(parts) + "</CFC></body></pou>";
			ICFCImplementationObject impl = TestHost.Import(stXml, out pou, stName);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(stXml);
			Program.RegisterDeclaredVariables(doc, pou);
			return impl;
		}

		/// <summary>The boolean process value of the connection that ends at the element's first input, as the online editor asks for it; null for none.</summary>
		static string ProcessValue(ICFCImplementationObject impl, ICFCElement element)
		{
			// Exactly one connection must end at the first input.
			ICFCConnection connection = impl.Items.OfType<ICFCConnection>().Single(c => c.DestinationPinId == element.Inputs[0].Id);
			bool bValue = new ExternalProcessValueService().HasBooleanProcessValue(impl, connection, Host.LanguageModelManager.GetPrecompileContext(Program.Application.ObjectGuid), out string stExpression);
			// The expression is non-empty exactly when the service returns true, so a null result
			// means no process value.
			Assert.Equal(bValue, stExpression != "");
			return bValue ? stExpression : null;
		}

		static ICFCElement Output(ICFCImplementationObject impl, string stName) => impl.Items.OfType<CFCOutputElement>().Single(o => ((ICFCText)o.Texts[0]).Text == stName);

		[Fact]
		public void AConnectionFromAnInstanceWithAProcessValueHasItAndThePinItFeedsReadsIt()
		{
			// v1 is a PValve, so the connection from v1 to a carries v1.xOpen.
			ICFCImplementationObject impl = Import("PvJob", out _, new[] { ("v1", "PValve") }, Chart.In(1, "v1"), Chart.Con(2, 1), Out(3, "a", 2));
			Assert.Equal("v1.xOpen", ProcessValue(impl, Output(impl, "a")));
			ICFCDefinedInputValuePin pin = (ICFCDefinedInputValuePin)Output(impl, "a").Inputs[0];
			Assert.Equal("", pin.DefinedInputValue);
			// A value set in the editor follows the member's spelling, and only that.
			pin.DefinedInputValue = "XOPEN";
			Assert.Equal("xOpen", pin.DefinedInputValue);
			Assert.Equal("v1.xOpen", new CFCLanguageModelHelper().GetDefinedInputValueExpression(pin, "v1").ToString());
			// A member without the process-value attribute is kept as given.
			pin.DefinedInputValue = "xPos";
			Assert.Equal("xPos", pin.DefinedInputValue);
		}

		[Fact]
		public void OnlyAUserDefinedTypeWithABooleanProcessValueMemberGivesOne()
		{
			// TON is not a user-defined type with such a member, PRaw's marked member is not BOOL,
			// b is a plain BOOL, and u is not declared.
			ICFCImplementationObject impl = Import("PvNone", out _, new[] { ("t1", "TON"), ("r1", "PRaw"), ("b", "BOOL") },
				Chart.In(1, "t1"), Chart.Con(2, 1), Out(3, "a", 2), Chart.In(4, "r1"), Chart.Con(5, 4), Out(6, "c", 5), Chart.In(7, "b"), Chart.Con(8, 7), Out(9, "d", 8), Chart.In(10, "u"), Chart.Con(11, 10), Out(12, "e", 11));
			// new string[4] is four nulls, one for each output.
			Assert.Equal(new string[4], new[] { "a", "c", "d", "e" }.Select(s => ProcessValue(impl, Output(impl, s))));
			ICFCDefinedInputValuePin pin = (ICFCDefinedInputValuePin)Output(impl, "a").Inputs[0];
			Assert.Equal("", pin.DefinedInputValue);
			Assert.False(pin.HasDefinedInputValue);
		}

		[Fact]
		public void TheOutputOfAnInstanceOrAProgramIsNamedAsTheCompileReadsIt()
		{
			// go is undeclared. f1 is a function block instance, and Prog is a program box with no
			// instance.
			ICFCImplementationObject impl = Import("PvOut", out MetaObject pou, new (string, string)[0],
				Chart.In(1, "go"), Chart.Con(2, 1), Box(3, "Maker", "f1", "functionblock", "xIn", 2, false, "vOut"), Chart.Con(4, 3, "vOut"), Out(5, "a", 4),
				Chart.Con(9, 1), Box(6, "Prog", null, "program", "xIn", 9, false, "vOut"), Chart.Con(7, 6, "vOut"), Out(8, "c", 7));
			Variable vOut = new Variable("vOut", new HostType("PValve", TypeClass.Userdef), VarFlag.Output);
			// Registered after the import: the function block's output resolves under its instance
			// name (f1.vOut), the program's output under its type name (Prog.vOut).
			Host.LanguageModelManager.GetOrAddPrecompileContext(Program.Application.ObjectGuid).RegisterIdentifier(pou.ObjectGuid, "f1.vOut", new IdentifierInfo(new Signature("Maker", "FUNCTION_BLOCK", vOut), vOut));
			Host.LanguageModelManager.GetOrAddPrecompileContext(Program.Application.ObjectGuid).RegisterIdentifier(pou.ObjectGuid, "Prog.vOut", new IdentifierInfo(new Signature("Prog", "PROGRAM", vOut), vOut));
			Assert.Equal("f1.vOut.xOpen", ProcessValue(impl, Output(impl, "a")));
			Assert.Equal("Prog.vOut.xOpen", ProcessValue(impl, Output(impl, "c")));
		}

		[Fact]
		public void ADefinedInputValueIsTheMemberOfTheExpressionFromCompilerVersion3513()
		{
			ICFCImplementationObject impl = Import("PvDefined", out _, new (string, string)[0], Chart.In(1, "p"), Chart.Con(2, 1), Out(3, "a", 2), Chart.In(4, "q"), Chart.Con(5, 4), Out(6, "c", 5));
			ICFCDefinedInputValuePin pin = (ICFCDefinedInputValuePin)Output(impl, "a").Inputs[0];
			pin.DefinedInputValue = "X";
			CFCLanguageModelHelper helper = new CFCLanguageModelHelper();
			// With the defined value X, the expression p becomes p.X. A pin with no defined value
			// gives q unchanged. The string overload gives p.REAL1, and an empty expression gives
			// null.
			Assert.Equal("p.X", helper.GetDefinedInputValueExpression(pin, "p").ToString());
			Assert.Equal("q", helper.GetDefinedInputValueExpression((ICFCPin)Output(impl, "c").Inputs[0], "q").ToString());
			Assert.Equal("p.REAL1", helper.GetDefinedInputValueExpression("REAL1", "p").ToString());
			Assert.Null(helper.GetDefinedInputValueExpression(pin, ""));
			TestHost.WithVersion(new Version(3, 5, 12, 0), () => Assert.Equal("p", helper.GetDefinedInputValueExpression(pin, "p").ToString()));
		}

		/// <summary>
		/// The call text: the split value goes before the call and leaves no stray comma; an open
		/// input with a process value type is passed its implicit variable.
		/// </summary>
		[Fact]
		public void TheCallTextLeavesOutTheSplitValueAndPassesAnOpenInputItsImplicitVariable()
		{
			// m1's vIn is negated and fed by v1, next to xGo. m2's vIn is left open.
			ICFCImplementationObject impl = Import("PvCall", out MetaObject pou, new[] { ("v1", "PValve") }, Chart.In(1, "v1"), Chart.In(2, "go"), Chart.Con(3, 1), Chart.Con(4, 2),
				Chart.Block(5, "Motor", "functionblock", 5, "m1", new[] { ("vIn", 3), ("xGo", 4) }, "q").Replace("formalParameter='vIn'", "formalParameter='vIn' negated='true'"),
				Chart.Block(6, "Motor", "functionblock", 6, "m2", new[] { ("vIn", 0) }, "q"));
			CFCBoxElement[] boxes = impl.Items.OfType<CFCBoxElement>().OrderBy(b => b.Instance).ToArray();
			// The negated vIn is not among m1's call arguments, so the call starts with xGo.
			Assert.Contains("m1(xGo := ", boxes[0].Statements);
			Variable vIn = new Variable("vIn", new HostType("PValve", TypeClass.Userdef), VarFlag.Input);
			// Registering m2.vIn as a PValve input gives the open pin a process value type. Its
			// defined input value then makes the call pass vIn.
			Host.LanguageModelManager.GetOrAddPrecompileContext(Program.Application.ObjectGuid).RegisterIdentifier(pou.ObjectGuid, "m2.vIn", new IdentifierInfo(new Signature("Motor", "FUNCTION_BLOCK", vIn), vIn));
			((ICFCDefinedInputValuePin)boxes[1].Inputs[0]).DefinedInputValue = "xOpen";
			Assert.Contains("m2(vIn := ", boxes[1].Statements);
		}

		[Fact]
		public void ANegatedStructuredValueIsAssignedMemberByMemberWithOnlyTheProcessValueNegated()
		{
			Import("PvSplit", out MetaObject pou, new[] { ("v1", "PValve") }, Chart.In(1, "v1"), Chart.Con(2, 1), Box(3, "Motor", "m1", "functionblock", "vIn", 2, true, "q"), Chart.Con(4, 1), Box(5, "Motor", "m2", "functionblock", "vIn", 4, false, "q"));
			Program.GetLanguageModel(pou, out _, out ISequenceStatement statements);
			// m1's negated input is assigned member by member, with NOT applied only to xOpen,
			// before m1(). m2's input is not negated, so v1 is passed whole in the call. Lines
			// starting with "{assert" are filtered out.
			Assert.Equal(new[] { "m1.vIn.xOpen := NOT(v1.xOpen);", "m1.vIn.xPos := v1.xPos;", "m1();", "m2(vIn := v1);" }, Program.Lines(statements).Where(s => !s.StartsWith("{assert")));
		}
	}
}

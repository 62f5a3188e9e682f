using System;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `values FILE TYPE MEMBER`: the host knows a function block TYPE whose BOOL MEMBER carries
		/// the attribute ProcessValue, and the variables that the file declares for the chart's POU.
		/// The online editor asks each connection for its boolean process value; the editor shows
		/// each input pin with its defined input value (set in the editor; reading it takes the
		/// spelling of the process value member of the type that feeds the pin) and builds its
		/// expression from the one that the pin's connection delivers. Prints one line a connection,
		/// then one a pin that has a defined input value.
		/// </summary>
		static void Command_values(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			Host.LanguageModelManager.RegisterSignature(new Signature(args[1], "FUNCTION_BLOCK",
				new Variable(args[2], new HostType("BOOL", TypeClass.Bool), VarFlag.Output, ProcessValueService.ST_ATTRIBUTE_PROCESS_VALUE)));
			XmlDocument doc = new XmlDocument();
			doc.Load(args[0]);
			RegisterDeclaredVariables(doc, pou);
			IPreCompileContext pcc = Host.LanguageModelManager.GetPrecompileContext(Application.ObjectGuid);
			foreach (ICFCConnection connection in impl.Items.OfType<ICFCConnection>())
			{
				bool bValue = new ExternalProcessValueService().HasBooleanProcessValue(impl, connection, pcc, out string stExpression);
				Console.WriteLine(Describe(connection) + ": " + (bValue ? "process value " + stExpression : "no process value"));
			}
			foreach (ICFCElement element in impl.Items.OfType<ICFCElement>())
			{
				foreach (ICFCDefinedInputValuePin pin in element.Inputs.OfType<ICFCDefinedInputValuePin>())
				{
					string stDefinedValue = pin.DefinedInputValue;
					if (!pin.HasDefinedInputValue)
						continue;
					ICFCConnection connection = Common.GetAssociatedConnections(impl, pin).FirstOrDefault();
					Console.WriteLine(Describe(element) + ", pin " + pin.Id + ": defined input value " + stDefinedValue + ", expression "
						+ new CFCLanguageModelHelper().GetDefinedInputValueExpression(pin, connection?.GetExpression(0)));
				}
			}
		}

		/// <summary>
		/// The host's compile of the POU's declaration: each variable of the document's
		/// &lt;interface&gt; becomes an identifier of the POU, declared in its signature. The
		/// stand-in knows BOOL and user-defined types; other variables stay unknown.
		/// </summary>
		public static void RegisterDeclaredVariables(XmlDocument doc, MetaObject pou)
		{
			IVariable[] variables = doc.GetElementsByTagName("variable").OfType<XmlElement>()
				.Where(v => v.HasAttribute("name") && v["type"]?.FirstChild is XmlElement && (v["type"].FirstChild.Name == "derived" || v["type"].FirstChild.Name == "BOOL"))
				.Select(v => new Variable(v.GetAttribute("name"), v["type"].FirstChild.Name == "BOOL" ? new HostType("BOOL", TypeClass.Bool) : new HostType(((XmlElement)v["type"].FirstChild).GetAttribute("name"), TypeClass.Userdef), 0))
				.ToArray();
			Signature signature = new Signature(pou.Name, "PROGRAM", variables);
			PreCompileContext pcc = Host.LanguageModelManager.GetOrAddPrecompileContext(Application.ObjectGuid);
			pcc.RegisterSignature(pou.ObjectGuid, signature);
			foreach (IVariable variable in variables)
				pcc.RegisterIdentifier(pou.ObjectGuid, variable.OrgName, new IdentifierInfo(signature, variable));
		}
	}
}

// Stand-in for the host IDE's PLCopen XML import/export framework (PELTELOR.ElreVia.PLCopenXML).
// Here: the contracts of the body importer and exporter that the plug-in implements, the reporters
// (PLCopenXMLReporter collects warnings and errors in memory), addData entries and the factory that
// the element classes of ELREVIA.PLCopenXMLCommon hand themselves to.
using System;
using System.Collections.Generic;
using System.Xml;
using ELREVIA.PLCopenXMLCommon;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>What a tool that does not know an addData entry does with it (TC6 handleUnknown).</summary>
	public enum HandleUnknown
	{
		Preserve,
		Discard,
		Implementation
	}

	/// <summary>One named addData block.</summary>
	public interface IData
	{
		HandleUnknown HandleUnknown { get; }
		string Name { get; }
		XmlDocument Content { get; }
	}

	public interface IPLCopenXMLImportReporter
	{
		void ReportError(string stMessage);
		void ReportWarning(string stMessage);
	}

	public interface IPLCopenXMLExportReporter
	{
		void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage);
	}

	/// <summary>Writes the body of a POU's implementation into the exported file.</summary>
	public interface IPLCopenXMLBodyExporter
	{
	}

	/// <summary>Builds a POU's implementation from a body element of the imported file.</summary>
	public interface IPLCopenXMLBodyImporter
	{
	}

	/// <summary>
	/// Turns body elements into parts of an implementation: each element class calls the overload
	/// for its own type (GraphicalObjectBase.CreateImplementationPart).
	/// </summary>
	public interface IImplementationPartFactory<T>
	{
		T CreateImplementationPart(ActionBlock actionBlock);
		T CreateImplementationPart(Block block);
		T CreateImplementationPart(Comment comment);
		T CreateImplementationPart(Connector connector);
		T CreateImplementationPart(Continuation continuation);
		T CreateImplementationPart(Error error);
		T CreateImplementationPart(InOutVariable inOutVariable);
		T CreateImplementationPart(InVariable inVariable);
		T CreateImplementationPart(Jump jump);
		T CreateImplementationPart(Label label);
		T CreateImplementationPart(OutVariable outVariable);
		T CreateImplementationPart(Return ret);
		T CreateImplementationPart(VendorElement vendorElement);
	}

	/// <summary>Import and export reporter of the stand-in: keeps every message, in order.</summary>
	public class PLCopenXMLReporter : IPLCopenXMLImportReporter, IPLCopenXMLExportReporter
	{
		public List<string> Errors { get; } = new List<string>();
		public List<string> Warnings { get; } = new List<string>();

		public void ReportError(string stMessage) => Errors.Add(stMessage);
		public void ReportWarning(string stMessage) => Warnings.Add(stMessage);
		public void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage) => Warnings.Add(stMessage);
	}
}

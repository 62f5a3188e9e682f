using System;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.CFCObject.PLCopenXML;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `export FILE`: the IDE's PLCopen XML import of the chart, then its export to stdout; the
		/// reporters' messages go to stderr.
		/// </summary>
		static void Command_export(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			PLCopenXMLReporter reporter = new PLCopenXMLReporter();
			Console.WriteLine(ExportChart(impl, pou, reporter));
			Report(reporter);
		}

		/// <summary>
		/// The IDE's PLCopen XML export of a chart: the body exporter writes into the POU's
		/// &lt;body&gt; element (TC6). The writer is the legacy one, as the IDE's: the exporter
		/// writes the xhtml namespace as a plain attribute, which XmlWriter.Create refuses.
		/// </summary>
		public static string ExportChart(ICFCImplementationObject impl, MetaObject pou, PLCopenXMLReporter reporter)
		{
			PLCopenXMLBodyExporter exporter = new PLCopenXMLBodyExporter();
			if (!exporter.CanExportBody(Project.Handle, pou.ObjectGuid, impl))
				throw new InvalidOperationException(pou.Name + ": the chart cannot be exported.");
			StringWriter text = new StringWriter();
			using (XmlTextWriter writer = new XmlTextWriter(text) { Formatting = Formatting.Indented })
			{
				writer.WriteStartElement("body");
				exporter.ExportBody(writer, Project.Handle, pou.ObjectGuid, impl, reporter);
				writer.WriteEndElement();
			}
			return text.ToString();
		}
	}
}

/*
 * Connects CFC implementation objects to PLCopenXML export and import. Export writes an ST element
 * holding only an empty xhtml child, then builds a CFC from the implementation object and reporter
 * and dumps the diagram into the same writer. Import reads the page-oriented attribute of a CFC
 * element to choose the implementation type, sets its owner, and fills it by building a CFC from
 * the element.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.Core;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.CFCObject.PLCopenXML
{
  [TypeGuid("{A13E00D5-A36F-4695-8D32-3AF8DDDE0CCF}")]
  [SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "Name is correct this way.")]
  public class PLCopenXMLBodyExporter : IPLCopenXMLBodyExporter
  {
    /// <summary>
    /// Accepts only ICFCImplementationObject instances; projectHandle and objectGuid are not
    /// consulted.
    /// </summary>
    public bool CanExportBody(int projectHandle, Guid objectGuid, IImplementationObject implObj)
    {
      return (implObj is ICFCImplementationObject);
    }

    public bool ExportBody(XmlWriter writer, int projectHandle, Guid objectGuid, IImplementationObject implObj, IPLCopenXMLExportReporter reporter)
    {
      // ST body currently not supported -> make it empty
      ExportEmptySTBody(writer);

      // The cast throws InvalidCastException for any other implementation type, and the ST element
      // has already been written by then, so this relies on CanExportBody having returned true.
      CFC cfcObj = new CFC((ICFCImplementationObject)implObj, reporter);
      cfcObj.Dump(writer);

      return true;
    }

    private static void ExportEmptySTBody(XmlWriter writer)
    {
      writer.WriteStartElement("ST");

      // XHTML id and namespace
      writer.WriteStartElement("xhtml");
      writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
      writer.WriteEndElement();

      writer.WriteEndElement();
    }
  }

  [TypeGuid("{FC8D45F4-932E-4148-9C87-D0A60A9E692D}")]
  [SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "Name is correct this way.")]
  public class PLCopenXMLBodyImporter : IPLCopenXMLBodyImporter
  {
    public bool CanImportBody(XmlElement element, IObject owningObject)
    {
      return (element.Name == "CFC");
    }

    public IImplementationObject ImportBody(XmlElement element, IObject owningObject, IPLCopenXMLImportReporter reporter)
    {
      bool isPageOriented = false;
      if (element.HasAttribute("page-oriented"))
      {
        // A value TryParse rejects, such as "yes", leaves isPageOriented false, while "True" in
        // any casing gives true.
        bool.TryParse(element.GetAttribute("page-oriented"), out isPageOriented);
      }
      ICFCImplementationObject implObj;
      if (isPageOriented)
      {
        implObj = new PageOrientedCFCImplementationObject();
      }
      else
      {
        implObj = new CFCImplementationObject();
      }
      // The owner is assigned before Build runs, so it is already set while the body is filled.
      implObj.OwnerObject = owningObject;
      CFC cfcImport = new CFC(element, reporter);
      cfcImport.Build(implObj, reporter);
      return implObj;
    }
  }
}

namespace PELTELOR.ElreVia.CFCObject.PLCopenXML
{
	/// <summary>
	/// What CFCImplementationPartFactory makes of one PLCopen XML element: the chart item built for it.
	/// </summary>
	class CFCImplementationPart
	{
		internal CFCImplementationPart(ICFCItem item)
		{
			CFCItem = item;
		}

		/// <summary>
		/// The item made of the element.
		/// </summary>
		internal ICFCItem CFCItem { get; }
	}

	/// <summary>
	/// Names of the addData entries in which the charts keep their own data.
	/// </summary>
	static class Namespaces
	{
		/// <summary>
		/// The kind of a vendor element: composer, selector, connection mark, ...
		/// </summary>
		internal const string CFCElementType = "http://www.3s-software.com/plcopenxml/cfcelementtype";

		/// <summary>
		/// The page and page area an element stands on.
		/// </summary>
		internal const string CFCPageInfo = "http://www.3s-software.com/plcopenxml/cfcpageinfo";
	}
}

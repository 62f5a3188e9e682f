using System.Xml;
using PELTELOR.ElreVia.PLCopenXML;

namespace PELTELOR.ElreVia.CFCObject.PLCopenXML { 

	// The implementation of ELREVIA.PLCopenXMLCommon.Data could have implemented IData directly
	// but the IData.HandleUnknown conflicts with the HandleUnknown inherent member of Data.
	internal class LocalData : ELREVIA.PLCopenXMLCommon.Data,  IData	{ 
		/// <summary>
		/// All three values go unchanged to the base Data, which the explicit IData members read
		/// back.
		/// </summary>
		public LocalData(string stName, string handleUnknown, XmlDocument content) : base(stName, handleUnknown, content)	{			
		}
		HandleUnknown IData.HandleUnknown	{
			// Enum.Parse ignores case here, so any casing of a valid member name maps to
			// HandleUnknown; a name that matches no member makes the getter throw.
			get { return (HandleUnknown) System.Enum.Parse(typeof(HandleUnknown), base.HandleUnknown, true); }
		}
		string IData.Name
		{
			get { return base.Name;	}
		}
		XmlDocument IData.Content
		{
			get { return base.Content; }
		}
	}
}

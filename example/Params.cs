using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `params FILE ID VALUE`: the online editor prepares VALUE for the box parameter ID; after
		/// the logout from the device prints the box's prepared parameters, then writes them back
		/// and prints the parameter's value.
		/// </summary>
		static void Command_params(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			long nId = long.Parse(args[1]);
			if (!(impl.Find(nId) is ICFCParameter parameter))
				throw new ArgumentException("The chart has no parameter " + nId + "; its parameters: " + string.Join(", ", impl.Items.OfType<ICFCElement>().SelectMany(e => e.Parameters?.OfType<ICFCParameter>() ?? Enumerable.Empty<ICFCParameter>()).Select(p => p.Id + " " + p.Identifier)) + ".");
			long nBoxId = ((ICFCItem)parameter.OwningList.Owner).Id;
			ICFCPreparedParameterHandler handler = SystemInstances.OfType<ICFCPreparedParameterHandler>().Single();
			handler.GetOrAddParameter(pou.ObjectGuid).AddValue(nId, args[2], nBoxId);
			Host.OnlineManager.RaiseAfterDeviceLogout();
			Console.WriteLine("Prepared parameters of box " + nBoxId + ":");
			foreach (ICFCParameter2 prepared in ((ICFCElement4)StoredChart(pou).Find(nBoxId)).PreparedParameters?.OfType<ICFCParameter2>() ?? Enumerable.Empty<ICFCParameter2>())
				Console.WriteLine("  " + prepared.Identifier + " = " + prepared.Value + " (" + prepared.Origin + ")");
			handler.SavePreparedParameters();
			ICFCParameter saved = (ICFCParameter)StoredChart(pou).Find(nId);
			Console.WriteLine("Saved: " + saved.Identifier + " = " + saved.Value + ", pending: " + handler.ObjectsWithPendingPreparedParameters.Count());
		}

		/// <summary>The chart of the POU as the project holds it now.</summary>
		public static ICFCImplementationObject StoredChart(MetaObject pou)
		{
			return (ICFCImplementationObject)((HostPou)Host.ObjectManager.GetObjectToRead(Project.Handle, pou.ObjectGuid).Object).Implementation;
		}
	}
}

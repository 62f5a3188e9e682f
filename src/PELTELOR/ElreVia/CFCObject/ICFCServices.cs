using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.CFCObject
{
	#region Compare

	/// <summary>
	/// Compares the items of two charts for the diff engine.
	/// </summary>
	public interface ICFCItemComparer : IDiffComparer
	{
		void Initialize(ICFCImplementationObject implObjLeft, ICFCImplementationObject implObjRight);
		bool OnlyExecutionOrderChanged(ICFCElement leftElement, ICFCElement rightElement, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
	}

	/// <summary>
	/// The compare of two charts.
	/// </summary>
	public interface ICFCDiff
	{
	}

	#endregion

	#region Settings

	/// <summary>
	/// The CFC properties of a POU.
	/// </summary>
	public interface ICFCProperty
	{
		/// <summary>
		/// Whether the explicit execution order is used; null if not set.
		/// </summary>
		bool? UseExplicitExecutionOrder { get; set; }
	}

	/// <summary>
	/// The editor settings of an implementation type.
	/// </summary>
	public interface ICFCEditorConfiguration
	{
		bool HideNamespaces { get; set; }
	}

	#endregion

	#region Services

	public interface ICFCProcessValueService
	{
	}

	/// <summary>
	/// Keeps the parameter values set online until they are written back into the objects.
	/// </summary>
	public interface ICFCPreparedParameterHandler
	{
		IPendingPreparedParameters GetOrAddParameter(Guid objectGuid);
		IEnumerable<Guid> ObjectsWithPendingPreparedParameters { get; }
		void ClearParameters(Guid objectGuid);
		void SavePreparedParameters();
	}

	/// <summary>
	/// The parameter values set online for one object.
	/// </summary>
	public interface IPendingPreparedParameters
	{
		void AddValue(long nParameterId, object value, long nBoxId);
		void ClearParameter(long nParameterId);
		Dictionary<long, object> ParameterIdToValue { get; }
		Dictionary<long, long> IdToBoxId { get; }
		bool PreparedValuesPending { get; }
	}

	public interface ICFCOrderByDataFlowService
	{
	}

	public interface ICFCLanguageModelHelper
	{
	}

	public interface ICFCEventWatcher
	{
		void BeginCFCModification();
		void EndCFCModification();
	}

	public interface ICFCCheckAndRepairConnections
	{
		IEnumerable<Guid> GetObjectsWithInvalidConnections(int projectHandle);
		bool TryRepairInvalidConnections(int projectHandle, Guid objectToRepair, out int processedConnectionCount);
		bool TryRepairInvalidConnections(int projectHandle, out int processedConnectionCount);
	}

	#endregion

	#region PLCopen XML add data

	/// <summary>
	/// Gives extra addData entries to export with a chart item.
	/// </summary>
	public interface IPLCopenXMLAddDataProviderCFC
	{
		IData[] GetAddDataObjectCFCBody(string stElement, int nProjectHandle, Guid objectGuid, ICFCItem item, IPLCopenXMLExportReporter reporter);
	}

	/// <summary>
	/// Reads the addData entries imported with a chart item.
	/// </summary>
	public interface IPLCopenXMLAddDataReaderCFC
	{
		void ReadAddDataObjectCFCBody(IData[] addData, ICFCItem item, IPLCopenXMLImportReporter reporter);
	}

	#endregion
}

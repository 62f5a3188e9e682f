/*
 * Computes a data-flow ordering of a CFC implementation on a background task, working on a clone
 * so the ordering service never touches the original. Each UpdateDataFlow clears
 * OrderedImplementationObject, starts a new task and attaches the caller's continuation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PELTELOR.ElreVia.CFCObject
{
	internal class DataFlowSynchronizer
	{
		internal DataFlowSynchronizer()
		{
		}

		internal ICFCImplementationObject OrderedImplementationObject { get; set; }

		internal void UpdateDataFlow(ICFCImplementationObject impl, Action<Task<ICFCImplementationObject>> continuationAction)
		{
			if (OrderedImplementationObject != null)
			{
				OrderedImplementationObject = null;
			}

			var implClone = (ICFCImplementationObject)impl.Clone();
			implClone.OwnerObject = impl.OwnerObject;

			var service = new OrderByDataFlowService();
			var page = implClone.Items.OfType<ICFCPage>().FirstOrDefault();
			// Only the first page's id is passed when a page exists; otherwise the service gets
			// null.
			service.Initialize(implClone, page != null ? new long[] { page.Id } : null);
			TaskInProgress = Task<ICFCImplementationObject>.Factory.StartNew(() =>
			{
				return service.OrderByDataFlow();
			});
			// The continuation runs once the task ends, faulted included; nothing in this class
			// stores the result in OrderedImplementationObject.
			TaskInProgress.ContinueWith(continuationAction);
		}

		internal Task<ICFCImplementationObject> TaskInProgress { get; set; }
	}
}

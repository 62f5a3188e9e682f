using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.Objects;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `order FILE`: the editor's "order by data flow". Prints the elements in the order they run
		/// (Items order, with the execution order number of those that have one),
		/// orders the chart through OrderByDataFlowService (the first page only, if it has pages,
		/// as the editor and the watchers pass it), prints them again, and then each element within
		/// a feedback loop with the ids of that loop.
		/// </summary>
		static void Command_order(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			PrintExecutionOrder("Before:", impl);
			OrderByDataFlowService service = new OrderByDataFlowService();
			ICFCPage page = impl.Items.OfType<ICFCPage>().FirstOrDefault();
			service.Initialize(impl, page == null ? null : new long[] { page.Id });
			service.OrderByDataFlow();
			PrintExecutionOrder("After:", impl);
			Console.WriteLine("Feedback:");
			foreach (ICFCElement element in impl.Items.OfType<ICFCElement>())
			{
				if (service.IsWithinFeedback(element, out IEnumerable<long> ids))
					Console.WriteLine("  " + element.Id + " in loop " + string.Join(", ", ids.OrderBy(n => n)));
			}
		}

		static void PrintExecutionOrder(string stTitle, ICFCImplementationObject impl)
		{
			Console.WriteLine(stTitle);
			foreach (ICFCElement element in impl.Items.OfType<ICFCElement>())
			{
				int nOrder = impl.GetExecutionOrder(element);
				Console.WriteLine("  " + (nOrder < 0 ? "-" : nOrder.ToString()) + ": " + Describe(element));
			}
		}
	}
}

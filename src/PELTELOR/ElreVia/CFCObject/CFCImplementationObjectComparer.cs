/*
 * Decides whether two embedded CFC implementation objects are equal for project comparison. Two
 * nulls count as equal and exactly one null as unequal. Otherwise each side is swapped for its
 * data-flow ordered copy when one exists or can be computed, and the two are compared first by
 * item count and then by a full CFCDiff. The objects count as equal only when the diff finds no
 * additions, changes or deletions.
 */
using System;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{D64F00C5-CE7B-422B-ABCB-26B7A88514AA}")]
	public class CFCImplementationObjectComparer : IEmbeddedObjectComparer
	{
		#region IEmbeddedObjectComparer Members

		public bool AcceptsObjectType(Type embeddedObjectType)
		{
			// A null type, or one not assignable to ICFCImplementationObject, is declined.
			return embeddedObjectType != null
				&& typeof(ICFCImplementationObject).IsAssignableFrom(embeddedObjectType);
		}

		public bool CheckEquality(IEmbeddedObject leftEmbeddedObject, IEmbeddedObject rightEmbeddedObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			ICFCImplementationObject leftImpl = leftEmbeddedObject as ICFCImplementationObject;
			ICFCImplementationObject rightImpl = rightEmbeddedObject as ICFCImplementationObject;

			if (leftImpl == null && rightImpl == null)
				return true;
			else 
			if ( (leftImpl == null && rightImpl != null) ||
				(leftImpl != null && rightImpl == null) )
				return false;

			//use the OrderedImplementationObject if present; 
			var impl = leftImpl as ICFCOrderedImplementationObject;
			if (impl != null)
			{
				bool bLeftLegacy;
				// Computing the ordering changes the compared object itself; it is skipped when an
				// ordering already exists or the project uses legacy execution order, and the
				// unordered object is then compared instead.
				if(impl.OrderedImplementationObject == null && !Common.LegacyExecutionOrderIsUsed(leftEmbeddedObject.OwnerObject.MetaObject.ProjectHandle, leftEmbeddedObject.OwnerObject.MetaObject.ObjectGuid, out bLeftLegacy))
					impl.OrderByDataFlow();
				if (impl.OrderedImplementationObject != null)
					leftImpl = impl.OrderedImplementationObject;
			}

			var implRight = rightImpl as ICFCOrderedImplementationObject;
			if(implRight != null)
			{
				bool bRightLegacy;
				if ( implRight.OrderedImplementationObject == null && !Common.LegacyExecutionOrderIsUsed(rightEmbeddedObject.OwnerObject.MetaObject.ProjectHandle, rightEmbeddedObject.OwnerObject.MetaObject.ObjectGuid, out bRightLegacy))
					implRight.OrderByDataFlow();
				if (implRight.OrderedImplementationObject != null)
					rightImpl = implRight.OrderedImplementationObject;
			}

			// A differing item count returns unequal before the costlier CFCDiff is run.
			ICFCItemList leftItems = leftImpl.Items;
			ICFCItemList rightItems = rightImpl.Items;

			//perform a quick count check
			if (leftItems.Count != rightItems.Count)
				return false;

			//perform a sturctural diff
			CFCDiff diff = new CFCDiff();
			diff.Initialize(leftImpl, rightImpl, bIgnoreWhitespace, bIgnoreComments, false);
			diff.Calculate();

			if (diff.Additions == 0
				&& diff.Changes == 0
				&& diff.Deletions == 0)
				return true; //leftEmbeddedObject and rightEmbeddedObject are equal

			return false;
		}

		#endregion

	}
}

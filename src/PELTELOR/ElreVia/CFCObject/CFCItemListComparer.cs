/*
 * Compares two CFC item lists position by position through one static CFCItemComparer. Two nulls
 * are equal; one null, different list runtime types or different counts are unequal. That comparer
 * is never initialized here, so execution order is not compared.
 */
using System;

namespace PELTELOR.ElreVia.CFCObject
{
	using ProjectCompare;

	public class CFCItemListComparer
	{
		static ICFCItemComparer s_ItemsComparer = new CFCItemComparer();

		public bool Equals(ICFCItemList leftItems, ICFCItemList rightItems, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			if (leftItems == null && rightItems == null)
				return true;
			else
			if ( (leftItems == null && rightItems != null) ||
				(leftItems != null && rightItems == null) )
				return false;

			if(leftItems == null || rightItems == null)
				throw new Exception("argument not ICFCLstItem");

			if(leftItems.GetType() != rightItems.GetType())
				return false;

			if(leftItems.Count != rightItems.Count)
				return false;

			for(int i = 0; i < leftItems.Count; i++)
			{
				if(s_ItemsComparer.Equals(leftItems[i], rightItems[i], bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties) == false)
					return false;
			}

			return true;
		}
	}
}

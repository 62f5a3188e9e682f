/*
 * Provides the page-oriented CFC implementation object, whose position text also names the page
 * that owns the item at a given position.
 */
using System;
using System.Drawing.Design;
using System.Drawing.Drawing2D;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.PLCopenXml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Object encapsulating the page-oriented implementation language of Continuous Function Charts
	/// </summary>
	[TypeGuid(TypeGuid)]
	[StorageVersion("3.5.0.0")]
	public class PageOrientedCFCImplementationObject : AbstractCFCImplementationObject, ICFCSupportsPages
	{
		public const string TypeGuid = "{30124A67-851D-45EB-873A-0374FA1CFA68}";

        #region ILanguageModelContributor Members

        public override string GetPositionText(long position)
        {
			ICFCItem item;
			string strPosText = this.GetPositionTextForItem(position,out item);
			// The item returned by the base helper may be null or not an ICFCElement2; then the
			// text is returned unchanged.
			ICFCElement2 element = item as ICFCElement2;

			if(element != null)
			{
				//determine page
				if(element.OwningPage != null)
				{
					// Page numbers are one-based: IndexOf gives -1 for a page not in its list,
					// making nPageIndex 0 and skipping the suffix; index 2 gives page 3.
					int nPageIndex = element.OwningPage.OwningList.IndexOf(element.OwningPage) + 1;
					if(nPageIndex > 0)// = found
					{
						// Strings.Page is used as a format string that takes the page number.
						strPosText = string.Format("{0} ({1})",strPosText,
							string.Format(Strings.Page,nPageIndex));
					}
				}
			}
			return strPosText;
        }

		#endregion
	}
}

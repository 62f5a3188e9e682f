/*
 * Base for the CFC refactoring visitors. It holds the map from item id to cross-reference
 * collection, the implementation being edited, the modified flag read through Modified, and the
 * set of item ids already rewritten. Subclasses set _crossRefsInUse for the item they visit. They
 * check a text with CanChangeText, then call ReplaceText, which splices the new text in and
 * records the item id so later visits can skip that item.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;

using PELTELOR.ElreVia.Refactoring;

using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.ActionObject;

using PELTELOR.ElreVia.Utilities;

using System.Diagnostics;

namespace PELTELOR.ElreVia.CFCObject
{
    internal abstract class AbstractRefactoringVisitor : AbstractCFCItemVisitor
    {
        protected IDictionary<long, ICrossRefCollection> _dict;
        protected bool _bModified;
        protected ICrossRefCollection _crossRefsInUse;
        protected ICFCImplementationObject _impl;
        /// <summary>
        /// Ids of texts already rewritten; subclasses clear it when they switch to another
        /// cross-reference collection.
        /// </summary>
        protected LHashSet<long> _refactoredItems;
        protected readonly string ST_REFACTOR = "_REFACTOR_";

        public AbstractRefactoringVisitor(IDictionary<long, ICrossRefCollection> dict, ICFCImplementationObject impl)
        {
            Debug.Assert(dict != null);
            Debug.Assert(impl != null);
            _dict = dict;
            _bModified = false;
            _impl = impl;
            _refactoredItems = new LHashSet<long>();
        }

        public bool Modified
        {
            get
            {
                return _bModified;
            }
        }

        /// <summary>
        /// Returns false when the source already equals the new text, ignoring case. It also
        /// returns false when the expected text is neither a component of the source nor exactly
        /// the source. Otherwise the span at the offset must equal the expected text, ignoring
        /// case, and the length check keeps Substring from throwing. Example: source "xOld",
        /// expected "xOld", new "xNew", offset 0, length 4 gives true.
        /// </summary>
        public bool CanChangeText(string stSourceText, string stExpectedText, string stNewText, short nPositionOffset, int nLength)
        {
            if (stSourceText.Equals(stNewText, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!Common.IsComponentText(stSourceText, stExpectedText) && (!stExpectedText.Equals(stSourceText, System.StringComparison.InvariantCulture)))
            {
                return false;
            }

            return (stSourceText.Length >= nPositionOffset + nLength) && string.Equals(stSourceText.Substring(nPositionOffset, nLength), stExpectedText, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes length characters at the offset and inserts the replacement there, so the
        /// replacement may differ in length: "a+Old" with offset 2, length 3 and "Neu" becomes
        /// "a+Neu". Range errors throw from Remove, so the shown callers test the span with
        /// CanChangeText first.
        /// </summary>
        public void ReplaceText(ICFCText oldText, string stReplacement, short nPositionOffset, int length)
        {
            if (oldText == null)
            {
                throw (new System.ArgumentNullException("oldText"));
            }
            string stText = oldText.Text;
            stText = stText.Remove(nPositionOffset, length);
            stText = stText.Insert(nPositionOffset, stReplacement);
            oldText.Text = stText;

            _refactoredItems.Add(oldText.Id);
        }
    }
}

using System;
using PELTELOR.ElreVia;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>
    /// This exception should be used to signal
    /// corrupted data.  It relays information about which
    /// item is causing this and why.
    /// </summary>
    internal class CorruptedDataException : Exception
    {
        ICFCItem affectedItem;
        string stReason;
        /// <summary>
        /// The reason and item are kept in their own fields and are not passed to the base
        /// Exception, so Message does not carry them; handlers must read AffectedItem and Reason.
        /// </summary>
        internal CorruptedDataException(ICFCItem affectedItem, string stReason)
        {
            this.affectedItem = affectedItem;
            this.stReason = stReason;
        }

        public ICFCItem AffectedItem
        {
            get { return affectedItem; }
        }

        public string Reason
        {
            get { return stReason; }
        }
    }
}

/*
 * Persisted CFC property object with one optional setting, UseExplicitExecutionOrder, whose
 * serialization, duplication and null default are declared through attributes. The static TypeGuid
 * reads the class's own TypeGuid attribute by reflection, so callers get the Guid declared on the
 * class.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CFCObject
{
    [StorageVersion("3.5.15.0")]
    [TypeGuid("{97C1F2EA-5995-48B9-ABD5-A3AB983C5DEF}")]
    public class CFCProperty : GenericObject2, ICFCProperty
    {

        /// <summary>
        /// Nullable, so null, the declared storage default, stays distinct from an explicit true or
        /// false.
        /// </summary>
        [DefaultSerialization("UseExplicitExecutionOrder")]
        [StorageVersion("3.5.15.0")]
        [DefaultDuplication(DuplicationMethod.Normal)]
        [StorageDefaultValue(null)]
        public bool? UseExplicitExecutionOrder
        {
            get;
            set;
        }


        public static Guid TypeGuid
        {
            get
            {
                // Index 0 works because the class declares one TypeGuid attribute, and inherited
                // attributes are not searched.
                object[] oAttributes = typeof(CFCProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false);
                return ((TypeGuidAttribute)oAttributes[0]).Guid;
            }
        }

    }
}

/*
 * Two visitors over CFC items, both built on AbstractCFCItemVisitor. CollectItemsVisitor routes
 * each visited connection, element, parameter, pin, text and page through one predicate check and
 * keeps the matches, in the order they are added, in Result. ModificationsClearerVisitor resets
 * six modification flags, first on the item given to its constructor and then on each item it
 * visits. Its static ClearModification can also be called directly on a single item.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.CFCObject.PLCopenXML;

namespace PELTELOR.ElreVia.CFCObject
{
  internal class CollectItemsVisitor : AbstractCFCItemVisitor
  {
    /// <summary>
    /// The constructor rejects null, so DoAction calls the predicate without a check.
    /// </summary>
    private System.Predicate<ICFCItem> _predicate;
    private List<ICFCItem> _result = new List<ICFCItem>();

    internal CollectItemsVisitor(System.Predicate<ICFCItem> predicate)
    {
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      _predicate = predicate;
    }

    /// <summary>
    /// Returns the live list, not a copy, so it keeps growing if the visitor is reused, and an item
    /// visited twice appears twice.
    /// </summary>
    internal IEnumerable<ICFCItem> Result
    {
      get { return _result; }
    }

    protected override void DoAction(ICFCConnection item)
    {
      // Casting to ICFCItem makes overload resolution choose the private DoAction(ICFCItem)
      // instead of this override, which avoids recursion; the overrides below work the same way.
      DoAction(item as ICFCItem);
    }

    protected override void DoAction(ICFCElement item)
    {
      DoAction(item as ICFCItem);
    }

    protected override void DoAction(ICFCParameter item)
    {
      DoAction(item as ICFCItem);
    }

    protected override void DoAction(ICFCPin item)
    {
      DoAction(item as ICFCItem);
    }

    protected override void DoAction(ICFCText item)
    {
      DoAction(item as ICFCItem);
    }

    protected override void DoAction(ICFCPage item)
    {
      DoAction(item as ICFCItem);
    }

    private void DoAction(ICFCItem item)
    {
      if (_predicate(item))
        _result.Add(item);
    }
  }

  internal class ModificationsClearerVisitor : AbstractCFCItemVisitor
  {
    private ICFCItem _item;

    public ModificationsClearerVisitor(ICFCItem item)
    {
      _item = item;
      // The constructor clears the root item itself, so it is reset even if no traversal follows.
      ClearModification(_item as ICFCModification);
    }

    /// <summary>
    /// Walked with Accept, the visitor resets the flags of every item it reaches.
    /// </summary>
    protected override void DoAction(ICFCElement item)
    {
      ClearModification(item as ICFCModification);
    }

    protected override void DoAction(ICFCText item)
    {
      ClearModification(item as ICFCModification);
    }

    protected override void DoAction(ICFCPin item)
    {
      ClearModification(item as ICFCModification);
    }

    protected override void DoAction(ICFCConnection item)
    {
      ClearModification(item as ICFCModification);
    }

    protected override void DoAction(ICFCParameter item)
    {
      ClearModification(item as ICFCModification);
    }

    protected override void DoAction(ICFCPage item)
    {
      ClearModification(item as ICFCModification);
    }

    public static void ClearModification(ICFCModification modification)
    {
      // The callers' as-casts give null for items that do not implement ICFCModification, and
      // those items are skipped here.
      if (modification != null)
      {
        modification.Added = false;
        modification.Deleted = false;
        modification.Changed = false;
        modification.Accepted = false;
        modification.DeletedAfter = false;
        modification.DeletedBefore = false;
      }
    }
  }
}

/*
 * Supplies the input assistant with the connection-mark names used in a CFC object. GetItems reads
 * the object by project handle and GUID, and fetches its Implementation property through
 * reflection. It then walks that implementation with a CollectItemsVisitor filtered to source and
 * sink marks. Each distinct source-mark name becomes a ConnectionMarkInputAssistantItem. That item
 * reports the name as both Name and QualifiedName and registers itself for IntelliSense only when
 * no access path is given.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
    internal class ConnectionMarksInputAssistantCategory : IInputAssistantCategory
    {
        public ConnectionMarksInputAssistantCategory()
        {
            this.Name = Strings.ConnectionMarkInputAssistantCategory_Name;
        }

        public bool EnableStructuredView => false;

        public string Name { get; set; }

        public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
        {
            // The predicate admits both mark kinds; the visitor fills Result only once Accept runs
            // below.
            CollectItemsVisitor plugVisitor = new CollectItemsVisitor(delegate(ICFCItem p)
            {
                return p is CFCSourceConnectionMark || p is CFCSinkConnectionMark;
            });

            List<IInputAssistantItem> results = new List<IInputAssistantItem>();

            if (APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                try
                {
                    IMetaObject metaObj = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                    // If the Implementation property is missing, or its value is not an
                    // ICFCImplementationObject, implObject stays null and an empty array is
                    // returned.
                    System.Reflection.PropertyInfo pi = metaObj.Object.GetType().GetProperty("Implementation");
                    ICFCImplementationObject implObject = null;

                    if (pi != null)
                        implObject = pi.GetValue(metaObj.Object, null) as ICFCImplementationObject;

                    if (implObject != null)
                    {
                        implObject.Accept(plugVisitor);

                        foreach (ICFCItem item in plugVisitor.Result)
                        {
                            string stName = string.Empty;

                            // Sink marks pass the visitor but leave stName empty, so the next
                            // check skips them.
                            if (item is CFCSourceConnectionMark)
                                stName = (item as CFCSourceConnectionMark).Name;

                            // Names compare case-insensitively, so "Mark1" followed by "MARK1"
                            // yields one item, keeping the first spelling.
                            if (!string.IsNullOrEmpty(stName) && !results.Any(p => p.Name.Equals(stName, StringComparison.InvariantCultureIgnoreCase)))
                                results.Add(new ConnectionMarkInputAssistantItem(stName));
                        }
                    }
                }
                catch { }
            }

            return results.ToArray();
        }
    }

    public class ConnectionMarkInputAssistantItem : IInputAssistantItem2
    {
        public ConnectionMarkInputAssistantItem(string stName)
        {
            this.Name = stName;
            this.Selectable = true;
        }

        public string Comment
        {
            get { return String.Format(Strings.ConnectionMarkInputAssistantItem_Comment, Name); }
        }

        public string HtmlDocumentation
        {
            get { return null; }
        }

        public Icon Icon
        {
            get { return APEnvironment.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.CFCObject.Resources.ConnectionMarkSmall.ico"); }
        }

        public string Name { get; private set; }

        public string QualifiedName
        {
            get { return Name; }
        }

        public bool Selectable { get; set; }

        public string Type
        {
            get { return null; }
        }

        /// <summary>
        /// A non-empty access path means a member is being completed, so nothing is added.
        /// Otherwise the entry keyed by Name is set, replacing any item already stored under it.
        /// </summary>
        public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
        {
            if (!String.IsNullOrEmpty(stAccessPath))
                return;

            items[Name] = this;
        }

        public IInputAssistantItem[] GetItems()
        {
            return null;
        }
    }
}

/*
 * Converts a CFC diagram between PLCopen XML graphical objects and the editor's implementation
 * object, in both directions. For import, the XmlElement constructor parses each child element
 * into a graphical object keyed by its localId. Build then recreates the pages, follows execution
 * paths from terminal elements through a factory, and finally builds the remaining non-connector
 * objects. For export, the other constructor runs the nested visitor over the implementation
 * object; it reserves local ids, exports connection sources before the items that consume them,
 * and collects the results in the same object list. Dump writes the collected objects inside an
 * addData wrapper, in the order they were added.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ELREVIA.PLCopenXMLCommon;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML;
using System.Drawing;


namespace PELTELOR.ElreVia.CFCObject.PLCopenXML
{
	/// <summary>
	/// An instance is filled either from XML (then _implObj is null) or from an implementation
	/// object (then _reporter is null), and each kind is used only through the members that match
	/// its constructor.
	/// </summary>
	[SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "Its the wellknown editor name.")]
	internal class CFC : IGraphicalLanguage
	{
		#region constructors

		/// <summary>
		/// Only element children are parsed; text, whitespace and XML comment nodes are skipped.
		/// Each recognised element name becomes a graphical object built with the shared reporter,
		/// while unknown names are reported and dropped.
		/// </summary>
		internal CFC(XmlElement element, IPLCopenXMLImportReporter reporter)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			if (reporter == null)
				throw new ArgumentNullException("reporter");

			// Kept for CreatePage, which reports page attribute problems through this field
			// instead of a parameter.
			_reporter = reporter;

			foreach (XmlNode nodeChild in element.ChildNodes)
			{
				if (nodeChild.NodeType == XmlNodeType.Element)
				{
					GraphicalObjectBase gob = null;
					switch (nodeChild.Name)
					{
						// graphic elements

						case "comment":
							gob = new Comment((XmlElement)nodeChild, reporter, false);
							break;

						case "error":
							gob = new Error((XmlElement)nodeChild, reporter, false);
							break;

						case "connector":
							gob = new ELREVIA.PLCopenXMLCommon.Connector((XmlElement)nodeChild, reporter, false);
							break;

						case "continuation":
							gob = new Continuation((XmlElement)nodeChild, reporter, false);
							break;

						case "actionBlock":
							gob = new ActionBlock((XmlElement)nodeChild, reporter, false);
							break;

						case "vendorElement":
							gob = new VendorElement((XmlElement)nodeChild, reporter, false);
							break;

						case "block":
							gob = new Block((XmlElement)nodeChild, reporter, false);
							break;

						case "inVariable":
							gob = new InVariable((XmlElement)nodeChild, reporter, false);
							break;

						case "outVariable":
							gob = new OutVariable((XmlElement)nodeChild, reporter, false);
							break;

						case "inOutVariable":
							gob = new InOutVariable((XmlElement)nodeChild, reporter, false);
							break;

						case "label":
							gob = new Label((XmlElement)nodeChild, reporter, false);
							break;

						case "jump":
							gob = new Jump((XmlElement)nodeChild, reporter, false);
							break;

						case "return":
							gob = new Return((XmlElement)nodeChild, reporter, false);
							break;

						default:
							// GetAttribute gives an empty string when the unknown element has no
							// localId attribute, so the report still formats.
							reporter.ReportError(String.Format(Strings.ImportError_CFC_UnknownElement, nodeChild.Name, ((XmlElement)nodeChild).GetAttribute("localId")));
							break;
					} // switch

					if (gob != null)
					{
						// The first object with a given localId wins. A later duplicate is
						// reported and left out of both _objects and _table, so the two
						// collections stay in step.
						if (!_table.ContainsKey(gob.LocalId))
						{
							_objects.Add(gob);
							_table[gob.LocalId] = gob;
						}
						else
						{
							reporter.ReportError(String.Format(Strings.ImportError_LocalIdNotUnique, gob.LocalId));
						}
					}
				} // if nodeChild.NodeType == XmlNodeType.Element
			} // foreach nodeChild
		}


		/// <summary>
		/// Only implObj is checked here; a null reporter is rejected by the ExportVisitor
		/// constructor.
		/// </summary>
		internal CFC(ICFCImplementationObject implObj, IPLCopenXMLExportReporter reporter)
		{
			if (implObj == null)
				throw new ArgumentNullException("implObj");

			_implObj = implObj;
			ExportVisitor visitor = new ExportVisitor(this, reporter);
			// Pages are visited before anything else, so each page has a local id in the visitor's
			// page map by the time elements on it write their pageInfo data.
			if ((implObj as ICFCSupportsPages) != null && implObj.Items != null)
			{
				foreach (ICFCItem i in implObj.Items)
				{
					if (i as ICFCPage != null)
						i.Accept(visitor);
				}
			}
			// Visits all remaining items. Pages already handled above are skipped through the
			// visitor's accepted-items list.
			implObj.Accept(visitor);
		}

		#endregion

		#region private stuff

		/// <summary>
		/// Lookup by local id. An unknown id gives null instead of throwing, because TryGetValue
		/// leaves the out value at its default.
		/// </summary>
		public GraphicalObjectBase this[ulong nLocalId]
		{
			get
			{
				GraphicalObjectBase gob;
				_table.TryGetValue(nLocalId, out gob);
				return gob;
			}
		}


		/// <summary>
		/// Returns the lookup table's values, so duplicates rejected during parsing never appear
		/// here.
		/// </summary>
		public IEnumerable<GraphicalObjectBase> GetAllObjects()
		{
			return _table.Values;
		}


		/// <summary>
		/// Used only by the export visitor. It relies on GetNextLocalId having produced an id that
		/// is not yet in _table.
		/// </summary>
		private void AddObject(GraphicalObjectBase gob)
		{
			_objects.Add(gob);
			_table[gob.LocalId] = gob;
		}

		/// <summary>
		/// Probes upward from the stored candidate until it finds an id that is neither in _table
		/// nor reserved in pendingIds. The candidate is not advanced past the returned id, so the
		/// caller must reserve it before asking again. Example: with ids 0 and 1 in the table and 2
		/// pending, a candidate of 0 moves to 3 and 3 is returned; the next call returns 3 again
		/// unless it was reserved.
		/// </summary>
		private ulong GetNextLocalId(ICollection<ulong> pendingIds)
		{
			while (_table.ContainsKey(_nNextLocalIdCandidate) || pendingIds.Contains(_nNextLocalIdCandidate))
			{
				++_nNextLocalIdCandidate;
			}
			return _nNextLocalIdCandidate;
		}

		/// <summary>
		/// Casts the editor's execution order to ulong. The export methods that write an execution
		/// order add 1 to this value, so an order of 0 is written as 1.
		/// </summary>
		private ulong GetExecutionOrder(ICFCItem item)
		{
			return (ulong)_implObj.GetExecutionOrder(item);
		}

		/// <summary>
		/// Determines for the given item which item is connected to this item via a connection and returns this item.
		/// <para>Items that may be passed are ICFCPins, ICFCConnections</para>
		/// </summary>
		/// <param name="item">The item that is connected to the searched item.</param>
		private ICFCItem GetConnectedItem(ICFCItem item, out string stOutputPinText)
		{
			// For a pin, the answer is the connection whose destination is that pin, not the
			// element at its other end; the pin name text is then null.
			if (item is ICFCPin)
			{
				foreach (ICFCItem i in _implObj.Items)
				{
					ICFCConnection con = i as ICFCConnection;
					if (con != null)
					{
						if (con.DestinationPinId == item.Id)
						{
							stOutputPinText = null;
							return i;
						}
					}
				}
			}
			else if (item is ICFCConnection)
			{
				// For a connection, the answer is the element that owns the connection's source
				// pin, found by scanning the Outputs list of every element.
				foreach (ICFCItem i in _implObj.Items)
				{
					ICFCElement box = i as ICFCElement;
					if (box != null)
					{
						foreach (ICFCPin pin in box.Outputs)
						{
							if (pin.Id == ((ICFCConnection)item).SourcePinId)
							{
								if (pin.Direction == PinDirection.Output)
								{
									// Texts lists input names first and then output names, so the
									// output at position k has its name at Inputs.Count + k.
									// Example: a box with 2 inputs whose second output is the
									// source gives Texts[3].
									int nIndex = box.Outputs.IndexOf(pin);
									stOutputPinText = ((ICFCText)(box.Texts[box.Inputs.Count + nIndex])).Text;
								}
								else
								{ // pin.Direction == PinDirection.Input
									// A matched pin that is not an output takes its name from the
									// input part of Texts, at its index in Inputs.
									int nIndex = box.Inputs.IndexOf(pin);
									stOutputPinText = ((ICFCText)(box.Texts[nIndex])).Text;
								}
								return box;
							}
						}
					}
				}
			}

			// Reached when nothing matches, or when the item is neither a pin nor a connection:
			// empty text and no item. Callers treat a null item as unconnected.
			stOutputPinText = string.Empty;
			return null;
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Wraps the objects in addData, data and CFC elements. The data element names the vendor
		/// CFC payload, and handleUnknown marks its content as implementation. Objects are written
		/// in _objects order, which is parse order after import and export order after export.
		/// </summary>
		internal void Dump(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteStartElement("addData");
			writer.WriteStartElement("data");
			writer.WriteAttributeString(
				"name", "http://www.3s-software.com/plcopenxml/cfc");
				writer.WriteAttributeString("handleUnknown", "implementation");
			writer.WriteStartElement("CFC");
			// The page-oriented flag is written only when _implObj supports pages. On an instance
			// built by the parsing constructor _implObj is null, so the flag is omitted.
			if (_implObj as ICFCSupportsPages != null)
			{
				writer.WriteAttributeString("page-oriented", XmlConvert.ToString(true));
			}
			foreach (GraphicalObjectBase gob in _objects)
			{
				gob.Dump(writer);
			}
			writer.WriteEndElement(); // CFC
			writer.WriteEndElement(); // data
			writer.WriteEndElement(); // addData
		}


		/// <summary>
		/// Consumes the parsed objects in three passes over one shared list of pending local ids:
		/// pages first, then execution paths anchored at terminal elements, then any remaining
		/// non-connector objects. Each pick removes the chosen object from pending, so every loop
		/// ends once pending is empty or nothing more qualifies.
		/// </summary>
		internal void Build(ICFCImplementationObject implObj, IPLCopenXMLImportReporter reporter)
		{
			if (implObj == null)
				throw new ArgumentNullException("implObj");
			if (reporter == null)
				throw new ArgumentNullException("reporter");

			PELTELOR.ElreVia.Utilities.LList<ulong> pending = new PELTELOR.ElreVia.Utilities.LList<ulong>();
			// pending starts with every parsed local id. The factories receive this same list, so
			// whatever they remove is not offered again by the loops here.
			pending.AddRange(_table.Keys);

			// These three collections are created once and shared by every factory, so later paths
			// see the items and execution orders recorded by earlier ones.
			PELTELOR.ElreVia.Utilities.LDictionary<ulong, ICFCItem> localIdDict = new Utilities.LDictionary<ulong, ICFCItem>();
			PELTELOR.ElreVia.Utilities.LDictionary<long, ulong> idToExecutionOrder = new Utilities.LDictionary<long, ulong>();
			PELTELOR.ElreVia.Utilities.LList<ulong> sortedExecutionOrder = new PELTELOR.ElreVia.Utilities.LList<ulong>();

			// Stays null when the target has no pages, and the factories then receive that null.
			PELTELOR.ElreVia.Utilities.LDictionary<ulong, ICFCPage> pageIds = null;
			if (implObj is ICFCSupportsPages)
			{
				pageIds = new Utilities.LDictionary<ulong, ICFCPage>();
				//create pages

				VendorElement pageElement;
				// All page vendor elements are consumed here, so pageIds is complete before any
				// factory runs.
				while (pending.Count > 0)
				{
					pageElement = GetNextPage(pending);
					if (pageElement == null)
						break;
					CreatePage(pageElement, implObj, pageIds);
				}
			}

			while (pending.Count > 0)
			{
				/*
				CFC Builder Algorithm:
				1. Get the next element from "pending" that is a terminal element.
				   If no terminal element is pending, terminate with an error.
				2. Create the complete execution path (implementation part) anchored at the terminal element.
				   Do this by following all interconnected input connections.
				3. If some elements in the execution path are already build, create new elements for these elements.
				4. Go back to step 1 or terminate if no more elements are pending.
				*/

				GraphicalObjectBase terminalElement = GetNextTerminal(pending);
				// No pending object is terminal any more; what is left goes to the next loop.
				if (terminalElement == null)
					break;

				CFCImplementationPartFactory factory = new CFCImplementationPartFactory(
					this, implObj,
					pending, localIdDict, idToExecutionOrder, sortedExecutionOrder, terminalElement.LocalId, pageIds,
					reporter);
				terminalElement.CreateImplementationPart<CFCImplementationPart>(factory);
			}

			// Third pass: each object still pending that is not a connector gets its own factory
			// run, one object at a time.
			while (pending.Count > 0)
			{
				GraphicalObjectBase importableObject = GetNextImportableObject(pending);
				if (importableObject == null)
				{
					// Only connectors are left at this point. Each one is reported as not
					// imported, with its type name and local id, and the loop stops.
					for (int i = 0; i < pending.Count; ++i)
					{
						importableObject = _table[pending[i]];
						reporter.ReportError(String.Format(Strings.ImportError_CFC_ElementNotImported,
							importableObject.GetType().Name, importableObject.LocalId));
					}
					break;
				}

				CFCImplementationPartFactory factory = new CFCImplementationPartFactory(
					this, implObj,
					pending, localIdDict, idToExecutionOrder, sortedExecutionOrder, importableObject.LocalId, pageIds,
					reporter);
				importableObject.CreateImplementationPart<CFCImplementationPart>(factory);
			}
		}

		/// <summary>
		/// Builds a page from the page document in the vendor element's addData and inserts it into
		/// implObj.Items in ascending page index order. Width, height, margin width and index are
		/// each reported through _reporter when missing or malformed, and then stay 0. Name and
		/// description fall back to empty text.
		/// </summary>
		public void CreatePage(VendorElement pageElement, ICFCImplementationObject implObj, Utilities.LDictionary<ulong, ICFCPage> pageIds)
		{
			System.Diagnostics.Debug.Assert(pageElement != null);
			System.Diagnostics.Debug.Assert(pageElement.AddData != null);
			XmlDocument pageAddData = pageElement.AddData["http://www.3s-software.com/plcopenxml/cfcpage"];
			if (pageAddData != null)
			{
				XmlNode root = pageAddData.FirstChild;
				// A document whose first child is not a page element is ignored without a report.
				if (root.NodeType == XmlNodeType.Element && root.Name == "page")
				{
					int nIndex = 0;

					string stName;
					string stDescription;

					XmlElement nodeElement = (XmlElement)root;
					if (nodeElement.HasAttribute("name"))
					{
						stName = nodeElement.GetAttribute("name");
					}
					else
					{
						stName = String.Empty;
					}

					if (nodeElement.HasAttribute("description"))
					{
						stDescription = nodeElement.GetAttribute("description");
					}
					else
					{
						stDescription = String.Empty;
					}

					int nWidth = 0;
					int nHeight = 0;
					int nMarginWidth = 0;

					if (nodeElement.HasAttribute("marginwidth"))
					{
						try
						{
							// Parsed as a 64-bit integer and cast to int. A parse failure is
							// caught and leaves the 0 set above.
							nMarginWidth = (int)XmlConvert.ToInt64(nodeElement.GetAttribute("marginwidth"));
						}
						catch
						{
							_reporter.ReportError(Strings.ImportError_CFCPageMarginWidthMalformed);
						}
					}
					else
					{
						_reporter.ReportError(Strings.ImportError_CFCPageMarginWidthMissing);
					}

					if (nodeElement.HasAttribute("width"))
					{
						try
						{
							nWidth = (int)XmlConvert.ToInt64(nodeElement.GetAttribute("width"));
						}
						catch
						{
							_reporter.ReportError(Strings.ImportError_CFCPageWidthMalformed);
						}
					}
					else
					{
						_reporter.ReportError(Strings.ImportError_CFCPageWidthMissing);
					}

					if (nodeElement.HasAttribute("height"))
					{
						try
						{
							nHeight = (int)XmlConvert.ToInt64(nodeElement.GetAttribute("height"));
						}
						catch
						{
							_reporter.ReportError(Strings.ImportError_CFCPageHeightMalformed);
						}
					}
					else
					{
						_reporter.ReportError(Strings.ImportError_CFCPageHeightMissing);
					}

					if (nodeElement.HasAttribute("index"))
					{
						try
						{
							nIndex = (int)XmlConvert.ToInt64(nodeElement.GetAttribute("index"));
						}
						catch
						{
							_reporter.ReportError(Strings.ImportError_CFCPageIndexMalformed);
						}
					}
					else
					{
						_reporter.ReportError(Strings.ImportError_CFCPageIndexMissing);
					}

					ICFCPage page = new CFCPage();
					page.Name.Text = stName;
					page.Description.Text = stDescription;
					// The page rectangle always starts at the origin; only its size comes from the
					// file.
					page.Bounds = new Rectangle(Point.Empty, new Size(nWidth, nHeight));
					page.MarginWidth = nMarginWidth;

					int nInsertIndex = 0;

					// _nSortedPageIndex holds the indices of the pages inserted so far, in
					// ascending order. Its positions are used directly as positions in
					// implObj.Items, which match only while the pages are the leading entries of
					// Items. Example: with indices [0, 2], a new index 1 stops at position 1, so
					// the page goes to Items[1] and the list becomes [0, 1, 2]. An equal index
					// goes after the existing one, because the test is strict.
					int nAddIndex = -1;
					foreach (int i in _nSortedPageIndex)
					{
						if (nIndex < i)
						{
							implObj.Items.Insert(nInsertIndex, page);
							nAddIndex = nInsertIndex;
							break;
						}
						nInsertIndex++;
					}
					if (nAddIndex == -1)
					{
						// A page whose index is not below any stored index goes to the end of both
						// Items and the sorted list.
						implObj.Items.Add(page);
						_nSortedPageIndex.Add(nIndex);
					}
					else
					{
						_nSortedPageIndex.Insert(nAddIndex, nIndex);
					}

					// Keyed by the vendor element's local id, so the page can be found from the id
					// of the element that described it.
					pageIds[pageElement.LocalId] = page;
				}
			}
		}

		/// <summary>
		/// Picks the first pending object that reports itself terminal for this diagram, removes it
		/// from pending and returns it. Returns null when none is terminal.
		/// </summary>
		private GraphicalObjectBase GetNextTerminal(IList<ulong> pending)
		{
			System.Diagnostics.Debug.Assert(pending != null);
			for (int i = 0; i < pending.Count; ++i)
			{
				GraphicalObjectBase gob = _table[pending[i]];
				if (gob.IsTerminal(this))
				{
					pending.RemoveAt(i);
					return gob;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns and removes the first pending object that is not a connector. Connectors are
		/// never picked here on their own.
		/// </summary>
		private GraphicalObjectBase GetNextImportableObject(IList<ulong> pending)
		{
			System.Diagnostics.Debug.Assert(pending != null);
			for (int i = 0; i < pending.Count; ++i)
			{
				GraphicalObjectBase gob = _table[pending[i]];
				if (!(gob is ELREVIA.PLCopenXMLCommon.Connector))
				{
					pending.RemoveAt(i);
					return gob;
				}
			}
			return null;
		}

		/// <summary>
		/// Only vendor elements that carry page addData count as pages; other vendor elements stay
		/// pending for the later passes.
		/// </summary>
		private VendorElement GetNextPage(IList<ulong> pending)
		{
			System.Diagnostics.Debug.Assert(pending != null);
			for (int i = 0; i < pending.Count; ++i)
			{
				GraphicalObjectBase gob = _table[pending[i]];
				if (gob is VendorElement)
				{
					if (gob.AddData != null && gob.AddData["http://www.3s-software.com/plcopenxml/cfcpage"] != null)
					{
						pending.RemoveAt(i);
						return gob as VendorElement;
					}
				}
			}
			return null;
		}
		#endregion

		#region private class ExportVisitor
		/// <summary>
		/// Each item gets a local id reserved in _pendingObjects before its sources are visited, so
		/// an item reached again through a loop can still be referenced by id. AddObject then moves
		/// the item to _map and into the CFC's collections. _acceptedItems keeps any item from
		/// being dispatched twice.
		/// </summary>
		private class ExportVisitor : ICFCItemVisitor2
		{
			#region constructors

			public ExportVisitor(CFC cfc, IPLCopenXMLExportReporter reporter)
			{
				if (cfc == null)
					throw new ArgumentNullException("cfc");
				if (reporter == null)
					throw new ArgumentNullException("reporter");

				_cfc = cfc;
				_reporter = reporter;
			}

			#endregion

			#region private stuff
			/// <summary>
			/// Moves the item from reserved to exported. Later references read gob.LocalId from
			/// _map, and the id stays taken because it is now in the CFC's table.
			/// </summary>
			private void AddObject(ICFCItem item, GraphicalObjectBase gob)
			{
				_map[item] = gob;
				_cfc.AddObject(gob);
				_pendingObjects.Remove(item);
			}

			/// <summary>
			/// Starts from the given dictionary, or from an empty one when it is null, and lets
			/// every registered add-data provider append entries for the element kind named by
			/// stElement. Provider entries with null content are skipped, and HandleUnknown is
			/// written as its enum name.
			/// </summary>
			private AddData GetAddData(ICFCItem item, LDictionary<string, XmlDocument> addData, string stElement)
			{
				AddData data;
				if (addData == null)
					data = new AddData(new LDictionary<string, XmlDocument>());
				else
					data = new AddData(addData);

				foreach (IPLCopenXMLAddDataProviderCFC provider in APEnvironment.AddDataProviders)
				{
					IData[] providedData = provider.GetAddDataObjectCFCBody(stElement,
						_cfc._implObj.OwnerObject.MetaObject.ProjectHandle, _cfc._implObj.OwnerObject.MetaObject.ObjectGuid,
						item, _reporter);
					if (providedData != null)
					{
						foreach (IData d in providedData)
						{
							if (d.Content != null)
							{
								data.AddNewData(d.Name, Enum.GetName(typeof(HandleUnknown), d.HandleUnknown), d.Content);
							}
						}
					}
				}
				return data;
			}

			/// <summary>
			/// The outputs default to not negated and no storage modifier, which is also the result
			/// for a null pin. A set/reset value other than Set or Reset leaves the modifier at
			/// None.
			/// </summary>
			private void GetFlags(ICFCPin pin, out bool bNegated, out StorageModifier storage)
			{
				bNegated = false;
				storage = StorageModifier.None;

				if (pin == null)
					return;

				bNegated = pin.Negated;
				if (pin.HasSetReset)
				{
					if (pin.SetReset == SetReset.Set)
						storage = StorageModifier.Set;
					else if (pin.SetReset == SetReset.Reset)
						storage = StorageModifier.Reset;
				}
			}

			/// <summary>
			/// Builds the input side of one element pin. The item connected to a pin is the
			/// connection, so the result points at the connector exported for that connection, not
			/// at the element feeding it. An unconnected pin gets a point with only its position. A
			/// connection that is neither exported nor reserved yields null.
			/// </summary>
			private ConnectionPointIn CreateConnectionPointIn(ICFCElement element, ICFCPin pin)
			{
				if (pin == null)
					return null;

				string stOutputPinText;
				ICFCItem source = _cfc.GetConnectedItem(pin, out stOutputPinText);

				// The position is relative: x is 0 and y is the pin's index in Inputs, so the
				// third input gets (0, 2).
				Position pos = new Position(0, element.Inputs.IndexOf(pin));

				if (source == null)
					return new ConnectionPointIn(pos, null, null, null);

				GraphicalObjectBase gob;
				_map.TryGetValue(source, out gob);
				ulong nLocalId = 0;
				if (gob == null)
				{
					// not yet exported, assign new nLocalId
					if (!(_pendingObjects.TryGetValue(source, out nLocalId)))
						return null;
				}
				else
				{
					// previously exported
					nLocalId = gob.LocalId;
				}

				if (source is ICFCConnection)
				{
					Connection con = new Connection(null, null, null, nLocalId, null);
					Connections cons = new Connections(new List<Connection> { con });
					return new ConnectionPointIn(pos, cons, null, null);
				}
				// Any other kind of source yields no connection point.
				return null;
			}

			/// <summary>
			/// Builds the single input of an exported connector. It refers to the local id of the
			/// element that owns the connection's source pin, and carries that pin's name so the
			/// reference says which output it comes from.
			/// </summary>
			private ConnectionPointIn CreateConnectionPointIn(ICFCConnection cfccon)
			{
				if (cfccon == null)
				{
					return null;
				}


				string stOutputPinText;
				ICFCItem source = _cfc.GetConnectedItem(cfccon, out stOutputPinText);

				// A connection whose source element cannot be found gets no input at all.
				if (source == null)
					return null;

				GraphicalObjectBase gob;
				ulong nLocalId = 0;
				_map.TryGetValue(source, out gob);
				if (gob == null)
				{
					// not yet exported assign new nLocalId
					if (!(_pendingObjects.TryGetValue(source, out nLocalId)))
						return null;
				}
				else
				{
					// previously exported
					nLocalId = gob.LocalId;
				}

				if (source is ICFCElement)
				{
					Connection con = new Connection(null, null, null, nLocalId, stOutputPinText);
					Connections cons = new Connections(new List<Connection> { con });
					return new ConnectionPointIn(null, cons, null, null);
				}

				return null;
			}

			/// <summary>
			/// Falls back to the configured defaults for any width, height or margin width that is
			/// zero or negative, so an exported page has no non-positive extent.
			/// </summary>
			public static void GetPageExtents(ICFCPage page, out Size pageSize, out int nMarginWidth)
			{
				pageSize = page.Bounds.Size;
				nMarginWidth = page.MarginWidth;

				if (pageSize.Width <= 0)
				{
					pageSize.Width = OptionsHelper.DefaultCFCPageWidth;
				}
				if (pageSize.Height <= 0)
				{
					pageSize.Height = OptionsHelper.DefaultCFCPageHeight;
				}
				if (nMarginWidth <= 0)
				{
					nMarginWidth = OptionsHelper.DefaultCFCPageMarginWidth;
				}
			}
			#endregion
			#region ICFCItemVisitor2 Members

			#region Elements
			/// <summary>
			/// Writes a block. The addData holds its call type and an optional parameter table, the
			/// variable lists come from its pins, and its type and instance names come from Texts
			/// after the pin names.
			/// </summary>
			private void ExportBoxElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stCallType = string.Empty;
				// Each listed KindOfCall maps to a fixed lower-case keyword; any other value is
				// written as none.
				switch (element.KindOfCall)
				{
					case KindOfCall.Base:
						stCallType = "base";
						break;
					case KindOfCall.Function:
						stCallType = "function";
						break;
					case KindOfCall.FunctionBlock:
						stCallType = "functionblock";
						break;
					case KindOfCall.FunctionBlockAction:
						stCallType = "functionblockaction";
						break;
					case KindOfCall.LocalAction:
						stCallType = "localaction";
						break;
					case KindOfCall.LocalMethod:
						stCallType = "localmethod";
						break;
					case KindOfCall.Method:
						stCallType = "method";
						break;
					case KindOfCall.None:
						stCallType = "none";
						break;
					case KindOfCall.Operator:
						stCallType = "operator";
						break;
					case KindOfCall.Program:
						stCallType = "program";
						break;
					case KindOfCall.ProgramAction:
						stCallType = "programaction";
						break;
					default:
						stCallType = "none";
						break;
				}
				XmlDocument CallType = new XmlDocument();
				CallType.AppendChild(CallType.CreateElement("CallType"));
				CallType.DocumentElement.InnerXml = stCallType;

				dict["http://www.3s-software.com/plcopenxml/cfccalltype"] = CallType;

				// The parameter document is added only when there is at least one parameter. Each
				// param element gets all eight attributes, with null values written as empty
				// strings.
				if (element != null && element.Parameters != null && element.Parameters.Count > 0)
				{
					XmlDocument doc = new XmlDocument();
					XmlNode container = doc.AppendChild(doc.CreateElement("cfcBlockParameters"));

					foreach (ICFCParameter2 p in element.Parameters)
					{
						XmlNode nodeParam = doc.CreateElement("param");
						XmlAttribute attrib = doc.CreateAttribute("identifier");
						attrib.Value = p.Identifier ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("value");
						attrib.Value = p.Value ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("category");
						attrib.Value = p.Category ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("description");
						attrib.Value = p.Description ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("initialValue");
						attrib.Value = p.InitialValue ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("max");
						attrib.Value = p.Max ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("min");
						attrib.Value = p.Min ?? string.Empty;
						nodeParam.Attributes.Append(attrib);
						attrib = doc.CreateAttribute("unit");
						attrib.Value = p.Unit ?? string.Empty;
						nodeParam.Attributes.Append(attrib);

						container.AppendChild(nodeParam);
					}

					dict["http://www.3s-software.com/plcopenxml/cfcblockparameters"] = doc;
				}

				AddData data = GetAddData(element, dict, "block");

				LList<BoxInputVariable> inputs = new LList<BoxInputVariable>();
				LList<BoxInOutVariable> inOuts = new Utilities.LList<BoxInOutVariable>();
				if (element.Inputs != null)
				{
					// Two passes over Inputs put every plain input before every in-out in the
					// exported lists, whatever their order on the box. Default names use the index
					// in Inputs and count both kinds: pins [Input, InOut, Input] without texts
					// become In1, InOut2 and In3.
					for (int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if (pin.Direction == PinDirection.Input)
						{
							string stInputName = null;
							if (element.Texts != null && i < element.Texts.Count)
							{
								stInputName = ((ICFCText)element.Texts[i]).Text;
							}
							//check if the inputname does not exist
							if (string.IsNullOrEmpty(stInputName))
							{
								stInputName = "In" + (i + 1).ToString();
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
							ConnectionPointIn connPoint = CreateConnectionPointIn(element, pin);
							BoxInputVariable input = new BoxInputVariable(null, stInputName, bNegated,
								EdgeModifier.None, storage, false, connPoint);
							inputs.Add(input);
						}
					}
					for (int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if (pin.Direction == PinDirection.InOut)
						{
							string stInputName = null;
							if (element.Texts != null && i < element.Texts.Count)
							{
								stInputName = ((ICFCText)element.Texts[i]).Text;
							}
							//check if the inputname does not exist
							if (string.IsNullOrEmpty(stInputName))
							{
								stInputName = "InOut" + (i + 1).ToString();
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
							ConnectionPointIn connPoint = CreateConnectionPointIn(element, pin);
							// The output side of an in-out gets no position, unlike the real
							// outputs below.
							ConnectionPointOut connPointOut = new ConnectionPointOut(null, String.Empty, null, null, null, false);
							BoxInOutVariable inOut = new BoxInOutVariable(null, stInputName, bNegated,
								EdgeModifier.None, storage, false, connPoint, connPointOut);
							inOuts.Add(inOut);
						}
					}
				}

				LList<BoxOutputVariable> outputs = new LList<BoxOutputVariable>();
				if (element.Outputs != null)
				{
					for (int i = 0; i < element.Outputs.Count; i++)
					{
						string stOutputName = null;
						// Output names follow the input names in Texts; missing or empty ones
						// become Out1, Out2 and so on.
						if (element.Texts != null && element.Inputs.Count + i < element.Texts.Count)
							stOutputName = ((ICFCText)element.Texts[element.Inputs.Count + i]).Text;
						//check if the outputname does not exist
						if (string.IsNullOrEmpty(stOutputName))
						{
							stOutputName = "Out" + (i + 1).ToString();
						}

						bool bNegated;
						StorageModifier storage;
						GetFlags((ICFCPin)element.Outputs[i], out bNegated, out storage);

						// Each output point is positioned (0, i) by its index among the outputs,
						// just as inputs are positioned by their index in CreateConnectionPointIn.
						ConnectionPointOut connPoint = new ConnectionPointOut(new Position(0, i), String.Empty, null, null, null, false);
						BoxOutputVariable output = new BoxOutputVariable(null, stOutputName, bNegated,
							EdgeModifier.None, storage, false, connPoint);
						outputs.Add(output);
					}
				}
				string stTypeName = String.Empty;
				string stInstanceName = String.Empty;
				// After the input and output names, Texts can hold up to two more entries, which
				// are written as the block's type name and instance name; with fewer entries they
				// stay empty.
				// For 2 inputs and 1 output, Texts[3] and Texts[4] are used.
				if (element.Texts.Count >= element.Inputs.Count + element.Outputs.Count + 1)
					stTypeName = ((ICFCText)element.Texts[element.Inputs.Count + element.Outputs.Count]).Text;
				if (element.Texts.Count >= element.Inputs.Count + element.Outputs.Count + 2)
					stInstanceName = ((ICFCText)element.Texts[element.Inputs.Count + element.Outputs.Count + 1]).Text;

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				ELREVIA.PLCopenXMLCommon.Block block = new ELREVIA.PLCopenXMLCommon.Block(
					pos, data, null, nLocalId, 0, 0, null, nExecOrder, inputs, inOuts, outputs, stTypeName, stInstanceName);
				AddObject(element, block);
			}

			/// <summary>
			/// An input variable's name is its first text, and its flags come from its first output
			/// pin. Without an output pin it is written with no connection point and default flags.
			/// </summary>
			private void ExportInputElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stName = String.Empty;
				if (element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				bool bNegated = false;
				StorageModifier storage = StorageModifier.None;
				ConnectionPointOut connPoint = null;
				if (element.Outputs.Count > 0)
				{
					GetFlags((ICFCPin)element.Outputs[0], out bNegated, out storage);
					connPoint = new ConnectionPointOut(null, String.Empty, null, null, null, false);
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData data = GetAddData(element, dict, "inVariable");
				InVariable inVar = new InVariable(pos, data, null, nLocalId, 0, 0, null, nExecOrder, connPoint,
					stName, bNegated, EdgeModifier.None, storage);
				AddObject(element, inVar);
			}

			/// <summary>
			/// The output variable is the mirror case: its flags and incoming connection come from
			/// the first input pin, if there is one.
			/// </summary>
			private void ExportOutputElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stName = string.Empty;
				if (element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				bool bNegated = false;
				StorageModifier storage = StorageModifier.None;
				ConnectionPointIn connPoint = null;
				if (element.Inputs.Count > 0)
				{
					GetFlags((ICFCPin)element.Inputs[0], out bNegated, out storage);
					connPoint = CreateConnectionPointIn(element, (ICFCPin)element.Inputs[0]);
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData data = GetAddData(element, dict, "outVariable");
				OutVariable outVar = new OutVariable(pos, data, null, nLocalId, 0, 0, null, nExecOrder, connPoint,
					stName, bNegated, EdgeModifier.None, storage);
				AddObject(element, outVar);
			}

			/// <summary>
			/// Labels have no pins; only position, name and execution order are written.
			/// </summary>
			private void ExportLabelElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stName = string.Empty;
				if (element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData data = GetAddData(element, dict, "label");
				Label label = new Label(pos, data, null, nLocalId, 0, 0, null, nExecOrder, stName);
				AddObject(element, label);
			}

			/// <summary>
			/// A jump carries the name from its first text and the connection feeding its first
			/// input.
			/// </summary>
			private void ExportJumpElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stName = string.Empty;
				if (element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				ConnectionPointIn connPoint = null;
				if (element.Inputs.Count > 0)
				{
					connPoint = CreateConnectionPointIn(element, (ICFCPin)element.Inputs[0]);
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData data = GetAddData(element, dict, "jump");
				Jump jump = new Jump(pos, data, null, nLocalId, 0, 0, null, nExecOrder, connPoint, stName);
				AddObject(element, jump);
			}

			/// <summary>
			/// Return elements have no name; only the optional incoming connection is exported.
			/// </summary>
			private void ExportReturnElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				ConnectionPointIn connPoint = null;
				if (element.Inputs.Count > 0)
				{
					connPoint = CreateConnectionPointIn(element, (ICFCPin)element.Inputs[0]);
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				AddData data = GetAddData(element, dict, "return");
				Return ret = new Return(pos, data, null, nLocalId, 0, 0, null, nExecOrder, connPoint);
				AddObject(element, ret);
			}

			/// <summary>
			/// Comments take their content from the first text. Unlike the other element exports
			/// they carry no execution order.
			/// </summary>
			private void ExportCommentElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stContent = string.Empty;
				if (element.Texts.Count > 0)
				{
					stContent = ((ICFCText)element.Texts[0]).Text;
				}

				AddData data = GetAddData(element, dict, "comment");
				Comment comment = new Comment(pos, data, null, nLocalId, 0, 0, null, stContent);
				AddObject(element, comment);
			}

			/// <summary>
			/// Composers and selectors share the box pin handling, but are written as vendor
			/// elements whose ElementType addData says which kind they are.
			/// </summary>
			private void ExportComposerOrSelectorElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId, bool bComposer)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				LList<BoxInputVariable> inputs = new LList<BoxInputVariable>();
				LList<BoxInOutVariable> inOuts = new Utilities.LList<BoxInOutVariable>();
				if (element.Inputs != null)
				{
					for (int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if (pin.Direction == PinDirection.Input)
						{
							string stInputName = null;
							if (element.Texts != null && i < element.Texts.Count)
							{
								stInputName = ((ICFCText)element.Texts[i]).Text;
							}
							//check if the inputname does not exist
							if (string.IsNullOrEmpty(stInputName))
							{
								stInputName = "In" + (i + 1).ToString();
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
							ConnectionPointIn connPoint = CreateConnectionPointIn(element, pin);
							BoxInputVariable input = new BoxInputVariable(null, stInputName, bNegated,
								EdgeModifier.None, storage, false, connPoint);
							inputs.Add(input);
						}
					}
					for (int i = 0; i < element.Inputs.Count; i++)
					{
						ICFCPin pin = (ICFCPin)element.Inputs[i];
						if (pin.Direction == PinDirection.InOut)
						{
							string stInputName = null;
							if (element.Texts != null && i < element.Texts.Count)
							{
								stInputName = ((ICFCText)element.Texts[i]).Text;
							}
							//check if the inputname does not exist
							if (string.IsNullOrEmpty(stInputName))
							{
								stInputName = "InOut" + (i + 1).ToString();
							}

							bool bNegated;
							StorageModifier storage;
							GetFlags(pin, out bNegated, out storage);
							ConnectionPointIn connPoint = CreateConnectionPointIn(element, pin);
							ConnectionPointOut connPointOut = new ConnectionPointOut(null, String.Empty, null, null, null, false);
							BoxInOutVariable inOut = new BoxInOutVariable(null, stInputName, bNegated,
								EdgeModifier.None, storage, false, connPoint, connPointOut);
							inOuts.Add(inOut);
						}
					}
				}

				LList<BoxOutputVariable> outputs = new LList<BoxOutputVariable>();
				if (element.Outputs != null)
				{
					for (int i = 0; i < element.Outputs.Count; i++)
					{
						string stOutputName = null;
						if (element.Texts != null && element.Inputs.Count + i < element.Texts.Count)
							stOutputName = ((ICFCText)element.Texts[element.Inputs.Count + i]).Text;
						//check if the outputname does not exist
						if (string.IsNullOrEmpty(stOutputName))
						{
							stOutputName = "Out" + (i + 1).ToString();
						}

						bool bNegated;
						StorageModifier storage;
						GetFlags((ICFCPin)element.Outputs[i], out bNegated, out storage);

						ConnectionPointOut connPoint = new ConnectionPointOut(new Position(0, i), String.Empty, null, null, null, false);
						BoxOutputVariable output = new BoxOutputVariable(null, stOutputName, bNegated,
							EdgeModifier.None, storage, false, connPoint);
						outputs.Add(output);
					}
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				string stContent;
				if (bComposer)
				{
					string stContentComposer = string.Empty;
					// A composer's content is the first text after the input names, the slot that
					// an output name would use; for 3 inputs that is Texts[3].
					if (element.Texts != null && element.Texts.Count > element.Inputs.Count)
					{
						stContentComposer = ((ICFCText)element.Texts[element.Inputs.Count]).Text;
					}
					stContent = stContentComposer;

					XmlDocument ElementType = new XmlDocument();
					ElementType.AppendChild(ElementType.CreateElement("ElementType"));
					ElementType.DocumentElement.InnerXml = "composer";

					dict[Namespaces.CFCElementType] = ElementType;
				}
				else
				{
					string stContentSelector = string.Empty;
					// A selector's content is the first text, which is also the name slot of its
					// first input.
					if (element.Texts != null && element.Texts.Count > 0)
					{
						stContentSelector = ((ICFCText)element.Texts[0]).Text;
					}
					stContent = stContentSelector;

					XmlDocument ElementType = new XmlDocument();
					ElementType.AppendChild(ElementType.CreateElement("ElementType"));
					ElementType.DocumentElement.InnerXml = "selector";

					dict[Namespaces.CFCElementType] = ElementType;
				}

				AddData data = GetAddData(element, dict, "vendorElement");
				ELREVIA.PLCopenXMLCommon.VendorElement vendorElement = new ELREVIA.PLCopenXMLCommon.VendorElement(
					pos, data, stContent, nLocalId, 0, 0, null, nExecOrder, inputs, inOuts, outputs);
				AddObject(element, vendorElement);
			}

			/// <summary>
			/// A sink connection mark is exported as a vendor element with at most one output,
			/// named after the mark. From that pin only the negation is carried over; the storage
			/// modifier is written as None.
			/// </summary>
			private void ExportSinkConnectionMarkElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stName = string.Empty;
				if (element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				BoxOutputVariable output = null;
				if (element.Outputs.Count > 0)
				{
					bool bNegated = false;
					StorageModifier storage = StorageModifier.None;
					GetFlags((ICFCPin)element.Outputs[0], out bNegated, out storage);
					ConnectionPointOut connPoint =
				new ConnectionPointOut(null, String.Empty, null, null, null, false);
					output = new BoxOutputVariable(null, stName, bNegated, EdgeModifier.None, StorageModifier.None, false, connPoint);
				}

				LList<BoxInputVariable> inputs = new Utilities.LList<BoxInputVariable>();
				LList<BoxInOutVariable> inOuts = new Utilities.LList<BoxInOutVariable>();
				LList<BoxOutputVariable> outputs = new Utilities.LList<BoxOutputVariable>();
				if (output != null)
				{
					outputs.Add(output);
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				XmlDocument ElementType = new XmlDocument();
				ElementType.AppendChild(ElementType.CreateElement("ElementType"));
				ElementType.DocumentElement.InnerXml = "sinkConnectionMark";

				dict[Namespaces.CFCElementType] = ElementType;

				AddData data = GetAddData(element, dict, "vendorElement");
				ELREVIA.PLCopenXMLCommon.VendorElement vendorElement = new ELREVIA.PLCopenXMLCommon.VendorElement(
					pos, data, stName, nLocalId, 0, 0, null, nExecOrder, inputs, inOuts, outputs);
				AddObject(element, vendorElement);
			}

			/// <summary>
			/// The source mark is the mirror case: at most one input, named after the mark and
			/// connected like any element input, again with storage None.
			/// </summary>
			private void ExportSourceConnectionMarkElement(ICFCElement element, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(element.Bounds.X, element.Bounds.Y);

				string stName = string.Empty;
				if (element.Texts.Count > 0)
				{
					stName = ((ICFCText)element.Texts[0]).Text;
				}

				BoxInputVariable input = null;
				if (element.Inputs.Count > 0)
				{
					bool bNegated = false;
					StorageModifier storage = StorageModifier.None;
					GetFlags((ICFCPin)element.Inputs[0], out bNegated, out storage);
					ConnectionPointIn connPoint = CreateConnectionPointIn(element, (ICFCPin)element.Inputs[0]);
					input = new BoxInputVariable(null, stName, bNegated, EdgeModifier.None, StorageModifier.None, false, connPoint);
				}

				LList<BoxInputVariable> inputs = new Utilities.LList<BoxInputVariable>();
				LList<BoxInOutVariable> inOuts = new Utilities.LList<BoxInOutVariable>();
				LList<BoxOutputVariable> outputs = new Utilities.LList<BoxOutputVariable>();
				if (input != null)
				{
					inputs.Add(input);
				}

				ulong nExecOrder = _cfc.GetExecutionOrder(element) + 1;

				XmlDocument ElementType = new XmlDocument();
				ElementType.AppendChild(ElementType.CreateElement("ElementType"));
				ElementType.DocumentElement.InnerXml = "sourceConnectionMark";

				dict[Namespaces.CFCElementType] = ElementType;

				AddData data = GetAddData(element, dict, "vendorElement");
				ELREVIA.PLCopenXMLCommon.VendorElement vendorElement = new ELREVIA.PLCopenXMLCommon.VendorElement(
					pos, data, stName, nLocalId, 0, 0, null, nExecOrder, inputs, inOuts, outputs);
				AddObject(element, vendorElement);
			}
			#endregion
			/// <summary>
			/// Writes a page as a vendor element at (0, 0) with execution order 0 and no pins. Its
			/// size, margin, name, description and index are in the page addData document that
			/// CreatePage reads back.
			/// </summary>
			private void ExportPage(ICFCPage page, Utilities.LDictionary<string, System.Xml.XmlDocument> dict, ulong nLocalId)
			{
				Position pos = new Position(0, 0);

				Size pageSize;
				int nMarginWidth;
				GetPageExtents(page, out pageSize, out nMarginWidth);

				XmlDocument doc = new XmlDocument();
				XmlElement root = doc.CreateElement("page");
				doc.AppendChild(root);
				root.SetAttribute("name", page.Name.Text);
				root.SetAttribute("description", page.Description.Text);
				root.SetAttribute("marginwidth", nMarginWidth.ToString());
				root.SetAttribute("width", pageSize.Width.ToString());
				root.SetAttribute("height", pageSize.Height.ToString());

				// Indices count pages in visit order starting at 0; CreatePage sorts pages by this
				// value on import.
				root.SetAttribute("index", _iPage++.ToString());

				dict["http://www.3s-software.com/plcopenxml/cfcpage"] = doc;

				AddData data = GetAddData(page, dict, "vendorElement");
				ELREVIA.PLCopenXMLCommon.VendorElement vendorElement = new ELREVIA.PLCopenXMLCommon.VendorElement(
					pos, data, "page", nLocalId, 0, 0, null, 0, null, null, null);
				AddObject(page, vendorElement);
			}
			/// <summary>
			/// Visits the whole implementation object. Items already visited are skipped by the
			/// accepted-items list, whether they were reached earlier here, through another item's
			/// recursion or as pages in the CFC constructor. Each id is added before Accept, so a
			/// loop leading back to the item cannot enter it again.
			/// </summary>
			public void Visit(ICFCImplementationObject impl)
			{
				if (impl == null)
					throw new ArgumentNullException("impl");

				if (impl as ICFCSupportsPages != null)
				{
					// Elements get pageInfo data only when the object supports pages.
					_bExportPageInfo = true;
				}

				if (impl.Items != null)
				{
					foreach (ICFCItem item in impl.Items)
					{
						if (!(_acceptedItems.Contains(item.Id)))
						{
							_acceptedItems.Add(item.Id);
							item.Accept(this);
						}
					}
				}
			}

			/// <summary>
			/// Exports one element after the items that feed its inputs. The id is reserved before
			/// recursing, so a loop leading back to this element can still reference it. An element
			/// of a type not handled below keeps its reserved id and produces no object.
			/// </summary>
			public void Visit(ICFCElement item)
			{
				GraphicalObjectBase gob;
				_map.TryGetValue(item, out gob);
				if (gob != null)
				{
					// already exported
					return;
				}

				// Passing the reserved ids makes GetNextLocalId skip ids held by items whose
				// export has not finished.
				ulong nLocalId = _cfc.GetNextLocalId(_pendingObjects.Values);
				_pendingObjects.Add(item, nLocalId);

				if (item.Inputs != null)
				{
					foreach (ICFCItem pin in item.Inputs)
					{
						string stOutputPinText;
						// For a pin this returns the connection, so the recursion runs element,
						// connection, source element.
						ICFCItem source = _cfc.GetConnectedItem(pin, out stOutputPinText);
						if (source != null)
						{
							if (!(_acceptedItems.Contains(source.Id)))
							{
								_acceptedItems.Add(source.Id);
								source.Accept(this);
							}
						}
					}
				}

				LDictionary<string, XmlDocument> dict = new LDictionary<string, XmlDocument>();
				// pageInfo is written only for elements that can report their page, and only when
				// that page has already been exported; the CFC constructor ensures this by
				// visiting pages first.
				if (item as ICFCElement2 != null && _bExportPageInfo)
				{
					long pageId = ((ICFCElement2)item).OwningPageId;
					PageArea area = ((ICFCElement2)item).PageArea;

					XmlDocument doc = new XmlDocument();
					XmlElement root = doc.CreateElement("pageInfo");
					doc.AppendChild(root);

					ulong nPageLocalId;
					if (_pageIds.TryGetValue(pageId, out nPageLocalId))
					{
						root.SetAttribute("pageId", nPageLocalId.ToString());

						string stArea = string.Empty;
						// An unknown area is reported as a warning and written as an empty
						// pageArea attribute.
						switch (area)
						{
							case PageArea.Content:
								stArea = "content";
								break;
							case PageArea.ContentLeft:
								stArea = "contentLeft";
								break;
							case PageArea.ContentRight:
								stArea = "contentRight";
								break;
							case PageArea.Left:
								stArea = "leftMargin";
								break;
							case PageArea.Right:
								stArea = "rightMargin";
								break;
							default:
								_reporter.ReportWarning(_cfc._implObj.OwnerObject.MetaObject.ProjectHandle, _cfc._implObj.OwnerObject.MetaObject.ObjectGuid,
									String.Format(Strings.ExportWarning_CFC_UnknownPageArea, area.ToString()));
								break;
						}
						// The document is stored before its attribute is set. The dictionary holds
						// this same document, so the attribute still ends up in the export.
						dict[Namespaces.CFCPageInfo] = doc;
						root.SetAttribute("pageArea", stArea);
					}
				}

				// Dispatch is by concrete class, so the order of these tests matters only if one
				// of these classes derives from another.
				if (item is CFCBoxElement)
				{
					ExportBoxElement(item, dict, nLocalId);
				}
				else if (item is CFCInputElement)
				{
					ExportInputElement(item, dict, nLocalId);
				}
				else if (item is CFCOutputElement)
				{
					ExportOutputElement(item, dict, nLocalId);
				}
				else if (item is CFCLabelElement)
				{
					ExportLabelElement(item, dict, nLocalId);
				}
				else if (item is CFCJumpElement)
				{
					ExportJumpElement(item, dict, nLocalId);
				}
				else if (item is CFCReturnElement)
				{
					ExportReturnElement(item, dict, nLocalId);
				}
				else if (item is CFCCommentElement)
				{
					ExportCommentElement(item, dict, nLocalId);
				}
				else if (item is CFCComposerElement)
				{
					ExportComposerOrSelectorElement(item, dict, nLocalId, true);
				}
				else if (item is CFCSelectorElement)
				{
					ExportComposerOrSelectorElement(item, dict, nLocalId, false);
				}
				else if (item is CFCSinkConnectionMark)
				{
					ExportSinkConnectionMarkElement(item, dict, nLocalId);
				}
				else if (item is CFCSourceConnectionMark)
				{
					ExportSourceConnectionMarkElement(item, dict, nLocalId);
				}

			}

			/// <summary>
			/// Texts, pins and parameters are exported as part of their owning element, so visiting
			/// one of them alone does nothing.
			/// </summary>
			public void Visit(ICFCText item)
			{
			}

			public void Visit(ICFCPin item)
			{
			}

			public void Visit(ICFCParameter item)
			{
			}

			/// <summary>
			/// Each connection becomes its own connector object. Its source element is exported
			/// first, and then the connector is written with a single input that points at that
			/// element.
			/// </summary>
			public void Visit(ICFCConnection item)
			{
				GraphicalObjectBase gob;
				_map.TryGetValue(item, out gob);
				if (gob != null)
				{
					/* already exported */
					return;
				}

				// The id is reserved before the source is visited, for the same reason as for
				// elements.
				ulong nLocalId = _cfc.GetNextLocalId(_pendingObjects.Values);
				_pendingObjects.Add(item, nLocalId);

				if (item.SourcePin != null)
				{
					string stOutputPinText;
					ICFCItem source = _cfc.GetConnectedItem(item, out stOutputPinText);
					if (source != null)
					{
						if (!(_acceptedItems.Contains(source.Id)))
						{
							_acceptedItems.Add(source.Id);
							source.Accept(this);
						}
					}
				}

				Position pos = new Position(item.Bounds.X, item.Bounds.Y);
				ConnectionPointIn toElement = CreateConnectionPointIn(item);

				// Connectors build no element dictionary of their own, so only provider data is
				// attached.
				AddData data = GetAddData(item, null, "connector");
				ELREVIA.PLCopenXMLCommon.Connector cfcCon = new ELREVIA.PLCopenXMLCommon.Connector(pos, data, null, nLocalId,
					0, 0, null, toElement, string.Empty);
				AddObject(item, cfcCon);
			}

			/// <summary>
			/// A page reserves an id, records it in _pageIds for later pageInfo lookups and is
			/// exported at once, because it references no other items.
			/// </summary>
			public void Visit(ICFCPage item)
			{
				// already exported?
				if (!_acceptedItems.Contains(item.Id))
				{
					_acceptedItems.Add(item.Id);

					ulong nLocalId = _cfc.GetNextLocalId(_pendingObjects.Values);
					_pendingObjects.Add(item, nLocalId);
					_pageIds[item.Id] = nLocalId;
					Utilities.LDictionary<string, System.Xml.XmlDocument> dict = new Utilities.LDictionary<string, System.Xml.XmlDocument>();

					ExportPage(item, dict, nLocalId);
				}
			}

			#endregion

			#region private fields
			private readonly CFC _cfc;
			private readonly IPLCopenXMLExportReporter _reporter;
			/// <summary>
			/// Set by the visit of the implementation object; stays false for objects without
			/// pages.
			/// </summary>
			private bool _bExportPageInfo = false;
			/// <summary>
			/// Next page index to write; it grows by one for each exported page.
			/// </summary>
			private int _iPage = 0;

			/// <summary>
			/// Items whose export has finished, mapped to the graphical object written for each.
			/// </summary>
			private readonly LDictionary<ICFCItem, GraphicalObjectBase> _map = new LDictionary<ICFCItem, GraphicalObjectBase>();
			/// <summary>
			/// Items whose local id is reserved but whose object has not been added yet; AddObject
			/// removes the entry.
			/// </summary>
			private readonly LDictionary<ICFCItem, ulong> _pendingObjects = new LDictionary<ICFCItem, ulong>();
			/// <summary>
			/// Ids of items already dispatched. Each id is added before its Accept call, which
			/// stops repeated and looping visits.
			/// </summary>
			private readonly LList<long> _acceptedItems = new LList<long>();

			/// <summary>
			/// Maps an editor page id to the local id of its exported page vendor element.
			/// </summary>
			private readonly LDictionary<long, ulong> _pageIds = new LDictionary<long, ulong>();
			#endregion
		}
		#endregion

		#region private fields
		/// <summary>
		/// Starts at 0 and only moves upward as GetNextLocalId skips ids that are taken.
		/// </summary>
		private ulong _nNextLocalIdCandidate;

		/// <summary>
		/// Keeps insertion order, which Dump uses as the write order.
		/// </summary>
		private readonly LList<GraphicalObjectBase> _objects = new LList<GraphicalObjectBase>();
		/// <summary>
		/// Lookup by local id, used for the uniqueness check and by the indexer.
		/// </summary>
		private readonly LDictionary<ulong, GraphicalObjectBase> _table = new LDictionary<ulong, GraphicalObjectBase>();

		/// <summary>
		/// Set only by the export constructor; null on an instance created from XML.
		/// </summary>
		private readonly ICFCImplementationObject _implObj;
		/// <summary>
		/// Set only by the parsing constructor and used by CreatePage.
		/// </summary>
		private readonly IPLCopenXMLImportReporter _reporter;
		/// <summary>
		/// Indices of the pages created so far, kept sorted so that CreatePage can choose insertion
		/// positions.
		/// </summary>
		private readonly LList<int> _nSortedPageIndex = new LList<int>();
		#endregion
	}
}

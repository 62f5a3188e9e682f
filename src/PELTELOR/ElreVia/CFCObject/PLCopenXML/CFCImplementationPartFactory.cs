/*
 * Converts the graphical objects of a PLCopenXML CFC body into CFC items and adds them to an
 * implementation object. Supported overloads of CreateImplementationPart remove the object's local
 * id from the caller's pending list and create and register the item. Most of them also place it
 * on a page, set its bounds, build its pins and texts, and insert it into Items in execution
 * order. Incoming connections are resolved afterwards through GetOrCreateItemForConnection, which
 * turns any referenced object that has not been converted yet back into this factory, so one call
 * can convert a whole chain of upstream objects. The pending list, results map and execution-order
 * collections are owned by the caller and changed in place, so their state carries across calls.
 * Sequential-chart objects are reported as warnings and skipped, and ladder objects throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ELREVIA.PLCopenXMLCommon;
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject.PLCopenXML
{
    /// <summary>
    /// Factory passed to GraphicalObjectBase.CreateImplementationPart, which dispatches back to the
    /// matching overload below for each kind of PLCopenXML object.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "Name is correct this way.")]
	class CFCImplementationPartFactory :  IImplementationPartFactory<CFCImplementationPart>
	{
        internal readonly static Guid GUID_CFCPARAMETER = new Guid("{16471219-97CE-4580-8682-E60492A6D970}");
        internal readonly static Guid GUID_CFCRETURNTEXT = new Guid("{FFF1E223-4C07-403a-8F65-EE9035C0AD4D}");

        /// <summary>
        /// Source body, indexed by local id when a connection refers to an object that has not been
        /// converted yet.
        /// </summary>
        readonly CFC _cfc;

        readonly ICFCImplementationObject _implObj;
        /// <summary>
        /// Local ids still waiting to be converted. Each handled overload removes its own id,
        /// including the ones that ignore the object.
        /// </summary>
        readonly IList<ulong> _pending;
        /// <summary>
        /// Items already created, keyed by PLCopenXML local id. It is consulted before any
        /// conversion, so an object reached by several connections becomes only one item.
        /// </summary>
        readonly IDictionary<ulong, ICFCItem> _results;

        readonly IPLCopenXMLImportReporter _reporter;

        readonly ulong _nTerminalLocalId;

        /// <summary>
        /// Maps an item Id to its execution order. Together with _sortedExecutionOrder, it lets
        /// InsertItem find the item that a new one must go in front of.
        /// </summary>
        readonly IDictionary<long, ulong> _idToExecutionOrder;
        /// <summary>
        /// Execution orders of all inserted items with a nonzero order, kept in ascending order by
        /// InsertItem.
        /// </summary>
        readonly IList<ulong> _sortedExecutionOrder;

        /// <summary>
        /// Page id to page lookup used by PlaceOnPage. A missing id leaves the element without an
        /// owning page.
        /// </summary>
        readonly IDictionary<ulong, ICFCPage> _pageIds;

		/// <summary>
		/// Keeps references to the caller's collections rather than copies, so changes made here
		/// are visible to the caller. Any null reference argument except pageIds throws
		/// ArgumentNullException.
		/// </summary>
		internal CFCImplementationPartFactory(CFC cfc,
            ICFCImplementationObject implObj,
			IList<ulong> pending,
            IDictionary<ulong, ICFCItem> results,
            IDictionary<long, ulong> idToExecutionOrder, 
            IList<ulong> sortedExecutionOrder,
            ulong nTerminalLocalId, 
            IDictionary<ulong, ICFCPage> pageIds,
            IPLCopenXMLImportReporter reporter)
		{
            #region Argument Checking

            if (cfc == null)
                throw new ArgumentNullException("cfc");
            if (implObj == null)
                throw new ArgumentNullException("implObj");
			if (pending == null)
				throw new ArgumentNullException("pending");
            if (results == null)
                throw new ArgumentNullException("results");
			if (idToExecutionOrder == null)
				throw new ArgumentNullException("idToExecutionOrder");
			if (sortedExecutionOrder == null)
				throw new ArgumentNullException("sortedExecutionOrder");
			if (reporter == null)
				throw new ArgumentNullException("reporter");

            #endregion

            _cfc = cfc;

			_implObj = implObj;
			_pending = pending;
            _results = results;
			_idToExecutionOrder = idToExecutionOrder;
			_sortedExecutionOrder = sortedExecutionOrder;
            _nTerminalLocalId = nTerminalLocalId;
            _pageIds = pageIds;

			_reporter = reporter;
		}

        /// <summary>
        /// Registers the item in _results before the caller configures it or resolves its
        /// connections. If a recursive resolution comes back to this local id, for example through
        /// a feedback loop between two blocks, it finds this item instead of converting the object
        /// a second time.
        /// </summary>
        private T CreateItemAndRegister<T>(ulong nLocalId, Func<T> creatorFunc)
            where T : ICFCItem
        {
            T item = creatorFunc();
            _results[nLocalId] = item;
            return item;
        }

        /// <summary>
        /// Returns without work when there is no AddData or it holds no LocalData entries.
        /// Otherwise every LocalData array is handed to each registered add-data reader, which may
        /// change the item. The foreach casts each reader to IPLCopenXMLAddDataReaderCFC, so a
        /// reader of another type throws InvalidCastException.
        /// </summary>
        private void ReadAddData(AddData addData, ICFCItem item, IPLCopenXMLImportReporter reporter)
        {
            if (addData == null)
                return;

            LocalData[] addDataCFC = addData.GetAll<LocalData>((name, handleUnknown, content) => new LocalData(name, handleUnknown, content));
            if (addDataCFC == null || addDataCFC.Length == 0)
                return;

            foreach (IPLCopenXMLAddDataReaderCFC reader in APEnvironment.AddDataReaders)
                reader.ReadAddDataObjectCFCBody(addDataCFC, item, reporter);
        }

        /// <summary>
        /// The comparison is case-sensitive, unlike the EN/ENO detection in the Block overload. For
        /// example, an element with EnEno set and the parameter "En" yields false.
        /// </summary>
        private bool IsEnEno(ICFCElement element, string formalParameter)
	    {
	        return element.HasEnEno &&
                (formalParameter == "EN" || formalParameter == "ENO");
	    }

        /// <summary>
        /// Returns the first element, or default(T) for a null or empty sequence. The foreach
        /// stands in for an indexer the object model lacks.
        /// </summary>
        [SuppressMessage("Major Bug", "S1751:Loops with at most one iteration should be refactored", Justification = "This is a special case and its exactly what we want do do here!")]
	    private static T GetFirst<T>(IEnumerable<T> enumerable)
	    {
	        if (enumerable != null)
	        {
	            // ELREVIA com object model lacks indexer property
	            foreach (T item in enumerable)
	                return item;
	        }
	        return default(T);
	    }

		/// <summary>
		/// Comments get no execution order: they are put at index 0 of Items directly instead of
		/// going through InsertItem. Bounds are truncated by the int cast, so a position of 12.7
		/// becomes 12.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Comment comment)
		{
			_pending.Remove(comment.LocalId);

		    ICFCElement cfcComment = CreateItemAndRegister(comment.LocalId, () => new CFCCommentElement());
		    PlaceOnPage(cfcComment, comment);

            int x = (int) comment.Position.X;
            int y = (int) comment.Position.Y;
            int width = (int) comment.Width;
            int height = (int) comment.Height;
            cfcComment.Bounds = new Rectangle(x, y, width, height);

            // Clears whatever the new element starts with, so the comment ends up with no pins and
            // exactly one modifiable text.
            cfcComment.Inputs.Clear();
            cfcComment.Outputs.Clear();
            cfcComment.Texts.Clear();
            cfcComment.Texts.Add(CreateCFCText(true, comment.Content));

            _implObj.Items.Insert(0, cfcComment);

            ReadAddData(comment.AddData, cfcComment, _reporter);

            return new CFCImplementationPart(cfcComment);
 		}

		/// <summary>
		/// Errors have no CFC counterpart: a warning is reported, the id is marked handled and null
		/// is returned.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Error error)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_ErrorIgnored);
			_pending.Remove(error.LocalId);
			return null;
		}

		/// <summary>
		/// Builds a connection item from the connector's first input connection and attaches its
		/// source pin. No page placement is done for connectors.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Connector connector)
		{
			_pending.Remove(connector.LocalId);

		    ICFCConnection cfcConnector = CreateItemAndRegister(connector.LocalId, () => new CFCConnection());

            int x = (int) connector.Position.X;
            int y = (int) connector.Position.Y;
            int width = (int) connector.Width;
            int height = (int) connector.Height;
            cfcConnector.Bounds = new Rectangle(x, y, width, height);

            string stFormalParameter;
            Connection connection = GetFirst(connector.GetInputConnections());
            // With no input connection, a warning is reported and null is returned before the item
            // is added to Items.
            if (connection == null)
            {
                _reporter.ReportWarning(string.Format(Strings.ImportWarning_CFC_ConnectionIgnored, connector.LocalId));
                return null;
            }

            // Passes a null destination pin because the connector itself is the target. If the
            // resolved source is itself a connection, its DestinationPin is therefore set to null.
            var implementationPart = GetOrCreateItemForConnection(null, connection, out stFormalParameter);
            if (implementationPart != null)
            {
                // The source is assumed to be an element; any other item type makes this cast
                // throw InvalidCastException.
                var sourceBlock = (ICFCElement)implementationPart.CFCItem;
                // With no formal parameter the first real output is used, skipping ENO. For
                // example, with EnEno set and outputs [ENO, Q], index 1 selects Q. If the index is
                // out of range, no source pin is set.
                if (string.IsNullOrEmpty(stFormalParameter))
                {
                    // get 1st output pin
                    int nIndex = sourceBlock.EnEno ? 1 : 0;
                    if (nIndex < sourceBlock.Outputs.Count)
                        cfcConnector.SourcePin = (ICFCPin)sourceBlock.Outputs[nIndex];
                }
                else
                {
                    // Texts hold the input names first and then the output names, so text index i
                    // maps to input i or to output i - Inputs.Count. Example: 2 inputs, 1 output,
                    // texts ["IN1","IN2","OUT"], parameter "OUT" gives i = 2, which selects
                    // Outputs[0]. The loop does not stop at a match, so the last matching text
                    // wins.
                    for (int i = 0; i < sourceBlock.Inputs.Count + sourceBlock.Outputs.Count; i++)
                    {
                        if (i < sourceBlock.Texts.Count && ((ICFCText) sourceBlock.Texts[i]).Text == stFormalParameter)
                        {
                            if (i < sourceBlock.Inputs.Count)
                                cfcConnector.SourcePin = (ICFCPin) sourceBlock.Inputs[i];
                            else
                                cfcConnector.SourcePin = (ICFCPin) sourceBlock.Outputs[i - sourceBlock.Inputs.Count];
                        }
                    }
                }
            }

            // Connections go to the front of Items like comments, with no execution order.
            _implObj.Items.Insert(0, cfcConnector);

            ReadAddData(connector.AddData, cfcConnector, _reporter);

            return new CFCImplementationPart(cfcConnector);
        }

		public CFCImplementationPart CreateImplementationPart(Continuation continuation)
		{
            _reporter.ReportWarning(Strings.ImportWarning_CFC_ContinuationIgnored);
            _pending.Remove(continuation.LocalId);
			return null;
		}

		public CFCImplementationPart CreateImplementationPart(ActionBlock actionBlock)
		{
            _reporter.ReportWarning(Strings.ImportWarning_CFC_ActionBlockIgnored);
            _pending.Remove(actionBlock.LocalId);
			return null;
		}

		/// <summary>
		/// The vendor element kind comes from the inner text of the CFCElementType AddData
		/// document. Without AddData no item is created, and the returned part wraps a null item.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(VendorElement vendorElement)
		{
			_pending.Remove(vendorElement.LocalId);

            ICFCElement cfcVendorElement = null;

            if (vendorElement.AddData != null)
            {
                XmlDocument doc = vendorElement.AddData[Namespaces.CFCElementType];
                string stType = doc != null ? doc.DocumentElement.InnerText : null;
                // Only these four kind names are recognised. Any other name, including a missing
                // document, is reported and the object is dropped.
                if (stType == "composer")
                    cfcVendorElement = CreateItemAndRegister(vendorElement.LocalId, () => new CFCComposerElement());
                else if (stType == "selector")
                    cfcVendorElement = CreateItemAndRegister(vendorElement.LocalId, () => new CFCSelectorElement());
                else if (stType == "sinkConnectionMark")
                    cfcVendorElement = CreateItemAndRegister(vendorElement.LocalId, () => new CFCSinkConnectionMark());
                else if (stType == "sourceConnectionMark")
                    cfcVendorElement = CreateItemAndRegister(vendorElement.LocalId, () => new CFCSourceConnectionMark());
                else
                {
                    _reporter.ReportWarning(string.Format(Strings.ImportWarning_CFC_UnknownVendorElement, vendorElement.LocalId));
                    return null;
                }

                PlaceOnPage(cfcVendorElement, vendorElement);

                int x = (int) vendorElement.Position.X;
                int y = (int) vendorElement.Position.Y;
                int width = (int) vendorElement.Width;
                int height = (int) vendorElement.Height;
                cfcVendorElement.Bounds = new Rectangle(x, y, width, height);

                // collect variables
                LList<AbstractBoxVariable> allVariables = new LList<AbstractBoxVariable>();
                if (vendorElement.InputVariables != null)
                {
                    foreach (BoxInputVariable boxInputNew in vendorElement.InputVariables)
                    {
                        int pos = -1;
                        foreach (AbstractBoxVariable boxVariable in allVariables)
                        {
                            if (boxVariable is BoxInputVariable)
                            {
                                BoxInputVariable boxInput = boxVariable as BoxInputVariable;
                                if (boxInput.ConnectionPointIn.RelPosition == null ||
                                    boxInputNew.ConnectionPointIn.RelPosition == null ||
                                    boxInput.ConnectionPointIn.RelPosition.Y < boxInputNew.ConnectionPointIn.RelPosition.Y)
                                    continue;

                                pos = allVariables.IndexOf(boxVariable);
                                break;
                            }
                            else
                            {
                                BoxInOutVariable boxInOut = boxVariable as BoxInOutVariable;
                                if (boxInOut.ConnectionPointIn.RelPosition != null &&
                                    boxInputNew.ConnectionPointIn.RelPosition != null &&
                                    boxInOut.ConnectionPointIn.RelPosition.Y >= boxInputNew.ConnectionPointIn.RelPosition.Y)
                                {
                                    pos = allVariables.IndexOf(boxVariable);
                                    break;
                                }
                            }
                        }

                        if (pos >= 0)
                            allVariables.Insert(pos, boxInputNew);
                        else
                            allVariables.Add(boxInputNew);
                    }
                }

                // In-outs are merged into the same list with the same rules, so inputs and in-outs
                // end up interleaved by vertical position.
                if (vendorElement.InOutVariables != null)
                {
                    foreach (BoxInOutVariable boxVariable in vendorElement.InOutVariables)
                    {
                        int pos = -1;
                        foreach (AbstractBoxVariable variable in allVariables)
                        {
                            if (variable is BoxInputVariable)
                            {
                                BoxInputVariable boxInput = variable as BoxInputVariable;
                                if (boxInput.ConnectionPointIn.RelPosition == null ||
                                    boxVariable.ConnectionPointIn.RelPosition == null ||
                                    boxInput.ConnectionPointIn.RelPosition.Y < boxVariable.ConnectionPointIn.RelPosition.Y)
                                    continue;

                                pos = allVariables.IndexOf(variable);
                                break;
                            }
                            else
                            {
                                BoxInOutVariable boxInOut = variable as BoxInOutVariable;
                                if (boxInOut.ConnectionPointIn.RelPosition != null &&
                                    boxVariable.ConnectionPointIn.RelPosition != null &&
                                    boxInOut.ConnectionPointIn.RelPosition.Y >= boxVariable.ConnectionPointIn.RelPosition.Y)
                                {
                                    pos = allVariables.IndexOf(variable);
                                    break;
                                }
                            }
                        }

                        if (pos >= 0)
                            allVariables.Insert(pos, boxVariable);
                        else
                            allVariables.Add(boxVariable);
                    }
                }

                // Outputs are sorted separately by the Y of their output connection point,
                // inserting before the first existing output whose Y is at least as large. Outputs
                // with a missing position are appended.
                LList<BoxOutputVariable> allOutputVariables = new LList<BoxOutputVariable>();
                if (vendorElement.OutputVariables != null)
                {
                    foreach (BoxOutputVariable boxOut in vendorElement.OutputVariables)
                    {
                        int pos = -1;
                        foreach (BoxOutputVariable outVariable in allOutputVariables)
                        {
                            if (outVariable.ConnectionPointOut.RelPosition != null &&
                                boxOut.ConnectionPointOut.RelPosition != null &&
                                outVariable.ConnectionPointOut.RelPosition.Y >= boxOut.ConnectionPointOut.RelPosition.Y)
                            {
                                pos = allOutputVariables.IndexOf(outVariable);
                                break;
                            }
                        }

                        if (pos >= 0)
                            allOutputVariables.Insert(pos, boxOut);
                        else
                            allOutputVariables.Add(boxOut);
                    }
                }

                // Records the source connection point for each input pin index, so connections can
                // be resolved once the element is inserted. Inputs and in-outs both become Inputs
                // pins, and their texts precede the output texts, which is the layout the
                // Connector overload relies on.
                LDictionary<int, ConnectionPointIn> inputsWithConnection = new LDictionary<int, ConnectionPointIn>();
                cfcVendorElement.Texts.Clear();
                cfcVendorElement.Inputs.Clear();
                cfcVendorElement.Outputs.Clear();

                foreach (AbstractBoxVariable boxVariable in allVariables)
                {
                    if (boxVariable is BoxInputVariable)
                    {
                        BoxInputVariable boxInput = boxVariable as BoxInputVariable;
                        ICFCPin pin = CreateCFCInputPin(boxInput);
                        cfcVendorElement.Inputs.Add(pin);

                        cfcVendorElement.Texts.Add(CreateCFCText(true, boxVariable.FormalParameter));
                        inputsWithConnection.Add(cfcVendorElement.Inputs.Count - 1, boxInput.ConnectionPointIn);
                    }
                    else
                    {
                        BoxInOutVariable boxInOut = boxVariable as BoxInOutVariable;
                        ICFCPin pin = CreateCFCInOutPin(boxInOut);
                        cfcVendorElement.Inputs.Add(pin);

                        cfcVendorElement.Texts.Add(CreateCFCText(true, boxVariable.FormalParameter));
                        inputsWithConnection.Add(cfcVendorElement.Inputs.Count - 1, boxInOut.ConnectionPointIn);
                    }
                }

                foreach (BoxOutputVariable boxVariable in allOutputVariables)
                {
                    ICFCPin pin = CreateCFCOutputPin(boxVariable);
                    cfcVendorElement.Outputs.Add(pin);

                    cfcVendorElement.Texts.Add(CreateCFCText(true, boxVariable.FormalParameter));
                }

                // The element is inserted before its connections are resolved. The recursive
                // conversion of upstream objects then sees this element already in Items and in
                // the execution-order collections.
                InsertItem(cfcVendorElement, vendorElement.ExecutionOrder);

                // Resolves each input's first connection, converting the source object on demand
                // if it is not in _results yet.
                for (int i = 0; i < cfcVendorElement.Inputs.Count; i++)
                {
                    string stFormalParameter;
                    GetOrCreateItemForConnectionPointIn(cfcVendorElement.Inputs[i], inputsWithConnection[i], out stFormalParameter);
                }
            }

            ReadAddData(vendorElement.AddData, cfcVendorElement, _reporter);

            return new CFCImplementationPart(cfcVendorElement);
		}

		/// <summary>
		/// Converts a function-block style box: call kind, EN/ENO, bounds, sorted pins, texts,
		/// parameters and then its input connections.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Block block)
		{
			_pending.Remove(block.LocalId);

            ICFCElement cfcBlockElement = CreateItemAndRegister(block.LocalId, () => new CFCBoxElement());

		    PlaceOnPage(cfcBlockElement, block);

		    // Maps the exported call-type string to KindOfCall. An unrecognised value is reported
		    // as an error and treated as None.
		    string stCallType = block.CFCCallType;
            if (stCallType != null)
            {
                switch (stCallType)
                {
                    case "base":
                        cfcBlockElement.KindOfCall = KindOfCall.BaseMethodCall;
                        break;
                    case "function":
                        cfcBlockElement.KindOfCall = KindOfCall.Function;
                        break;
                    case "functionblock":
                        cfcBlockElement.KindOfCall = KindOfCall.FunctionBlock;
                        break;
                    case "functionblockaction":
                        cfcBlockElement.KindOfCall = KindOfCall.FunctionBlockAction;
                        break;
                    case "localaction":
                        cfcBlockElement.KindOfCall = KindOfCall.LocalAction;
                        break;
                    case "localmethod":
                        cfcBlockElement.KindOfCall = KindOfCall.LocalMethod;
                        break;
                    case "method":
                        cfcBlockElement.KindOfCall = KindOfCall.Method;
                        break;
                    case "none":
                        cfcBlockElement.KindOfCall = KindOfCall.None;
                        break;
                    case "operator":
                        cfcBlockElement.KindOfCall = KindOfCall.Operator;
                        break;
                    case "program":
                        cfcBlockElement.KindOfCall = KindOfCall.Program;
                        break;
                    case "programaction":
                        cfcBlockElement.KindOfCall = KindOfCall.ProgramAction;
                        break;
                    default:
                        _reporter.ReportError(string.Format(Strings.ImportError_KindOfCallMalformed, stCallType));
                        cfcBlockElement.KindOfCall = KindOfCall.None;
                        break;
                }   
            }
            else
            {
                // Without a call type, the kind is guessed from the type name. If the scanner
                // matches an identifier (a positive result), the block is a function block when it
                // has an instance name and a function otherwise. Anything else gives None.
                _reporter.ReportWarning(Strings.ImportWarning_KindOfCallMissing);

                if (block.TypeName != null)
                {
                    IToken tkIdent;
                    var scanner = APEnvironment.LanguageModelMgr.CreateScanner(block.TypeName, false, false, false, false);
                    if (scanner.Match(TokenType.Identifier, false, out tkIdent) > 0)
                    {
                        if (block.InstanceName != null)
                            cfcBlockElement.KindOfCall = KindOfCall.FunctionBlock;
                        else
                            cfcBlockElement.KindOfCall = KindOfCall.Function;
                    }
                    else
                        cfcBlockElement.KindOfCall = KindOfCall.None;
                }
                else
                    cfcBlockElement.KindOfCall = KindOfCall.None;
            }

            // EN/ENO is detected case-insensitively and only when the first input is "en" and the
            // first output is "eno".
            if (block.InputVariables != null && block.InputVariables.Count > 0 && 
                block.OutputVariables != null && block.OutputVariables.Count > 0 && 
                block.InputVariables[0].FormalParameter.ToLowerInvariant() == "en" && 
                block.OutputVariables[0].FormalParameter.ToLowerInvariant() == "eno")
            {
                cfcBlockElement.EnEno = true;
            }
            
                
            int x = (int) block.Position.X;
            int y = (int) block.Position.Y;
            int width = (int) block.Width;
            int height = (int) block.Height;
            cfcBlockElement.Bounds = new Rectangle(x, y, width, height);

		    // collect variables
			LList<AbstractBoxVariable> allVariables = new LList<AbstractBoxVariable>();
			if (block.InputVariables != null)
			{
				foreach (BoxInputVariable boxInputNew in block.InputVariables)
				{
					int pos = -1;
					foreach (AbstractBoxVariable boxVariable in allVariables)
					{
						if (boxVariable is BoxInputVariable)
						{
							BoxInputVariable boxInput = boxVariable as BoxInputVariable;
							if (boxInput.ConnectionPointIn.RelPosition == null)
								break;
							if (boxInputNew.ConnectionPointIn.RelPosition == null)
								break;
							if (boxInput.ConnectionPointIn.RelPosition.Y < boxInputNew.ConnectionPointIn.RelPosition.Y)
								continue;
							pos = allVariables.IndexOf(boxVariable);
							break;
						}
						else
						{
							BoxInOutVariable boxInOut = boxVariable as BoxInOutVariable;
							if (boxInOut.ConnectionPointIn.RelPosition == null)
								break;
							if (boxInputNew.ConnectionPointIn.RelPosition == null)
								break;
							if (boxInOut.ConnectionPointIn.RelPosition.Y >= boxInputNew.ConnectionPointIn.RelPosition.Y)
							{
								pos = allVariables.IndexOf(boxVariable);
								break;
							}
						}
					}
					if (pos >= 0)
						allVariables.Insert(pos, boxInputNew);
					else
						allVariables.Add(boxInputNew);
				}
			}
			if (block.InOutVariables != null)
			{
				foreach (BoxInOutVariable boxVariable in block.InOutVariables)
				{
					int pos = -1;
					foreach (AbstractBoxVariable variable in allVariables)
					{
						if (variable is BoxInputVariable)
						{
							BoxInputVariable boxInput = variable as BoxInputVariable;
							if (boxInput.ConnectionPointIn.RelPosition == null)
								break;
							if (boxVariable.ConnectionPointIn.RelPosition == null)
								break;
							if (boxInput.ConnectionPointIn.RelPosition.Y < boxVariable.ConnectionPointIn.RelPosition.Y)
								continue;
							pos = allVariables.IndexOf(variable);
							break;
						}
						else
						{
							BoxInOutVariable boxInOut = variable as BoxInOutVariable;
							if (boxInOut.ConnectionPointIn.RelPosition == null)
								break;
							if (boxVariable.ConnectionPointIn.RelPosition == null)
								break;
							if (boxInOut.ConnectionPointIn.RelPosition.Y >= boxVariable.ConnectionPointIn.RelPosition.Y)
							{
								pos = allVariables.IndexOf(variable);
								break;
							}
						}
					}
					if (pos >= 0)
						allVariables.Insert(pos, boxVariable);
					else
						allVariables.Add(boxVariable);
				}
			}
			// Outputs are ordered by Y; a missing position stops the scan and appends.
			LList<BoxOutputVariable> allOutputVariables = new LList<BoxOutputVariable>();
            if (block.OutputVariables != null)
            {
                foreach (BoxOutputVariable boxOut in block.OutputVariables)
                {
                    int pos = -1;
                    foreach (BoxOutputVariable outVariable in allOutputVariables)
                    {
                        if (outVariable.ConnectionPointOut.RelPosition == null)
                            break;
                        if (boxOut.ConnectionPointOut.RelPosition == null)
                            break;
                        if (outVariable.ConnectionPointOut.RelPosition.Y >= boxOut.ConnectionPointOut.RelPosition.Y)
                        {
                            pos = allOutputVariables.IndexOf(outVariable);
                            break;
                        }
                    }
                    if (pos >= 0)
                        allOutputVariables.Insert(pos, boxOut);
                    else
                        allOutputVariables.Add(boxOut);
                }
            }
			LDictionary<int, ConnectionPointIn> inputsWithConnection = new LDictionary<int, ConnectionPointIn>();
			cfcBlockElement.Texts.Clear();
			cfcBlockElement.Inputs.Clear();
			cfcBlockElement.Outputs.Clear();

		    // For operators the pin names are blank and fixed, except EN and ENO, which keep their
		    // names. For example, an ADD with EN, IN1 and IN2 gets the texts "EN", "", "". EN/ENO
		    // texts are never modifiable, for any call kind.
		    bool bSimpleOperator = (cfcBlockElement.KindOfCall == KindOfCall.Operator);
			foreach (AbstractBoxVariable boxVariable in allVariables)
			{
				if (boxVariable is BoxInputVariable)
				{
					BoxInputVariable boxInput = boxVariable as BoxInputVariable;
					ICFCPin pin = CreateCFCInputPin(boxInput);
					cfcBlockElement.Inputs.Add(pin);
					bool bEnEno = IsEnEno(cfcBlockElement, boxVariable.FormalParameter);
					string stFormalParameter = bEnEno || !bSimpleOperator ? boxVariable.FormalParameter : String.Empty;
					cfcBlockElement.Texts.Add(CreateCFCText(!bSimpleOperator && !bEnEno, stFormalParameter));
					inputsWithConnection.Add(cfcBlockElement.Inputs.Count - 1, boxInput.ConnectionPointIn);
				}
				else
				{
					BoxInOutVariable boxInOut = boxVariable as BoxInOutVariable;
					ICFCPin pin = CreateCFCInOutPin(boxInOut);
					cfcBlockElement.Inputs.Add(pin);
					// In-out pins never count as EN/ENO. Only the operator flag decides whether
					// their name is shown and editable.
					cfcBlockElement.Texts.Add(CreateCFCText(!bSimpleOperator, bSimpleOperator ? String.Empty : boxVariable.FormalParameter));
					inputsWithConnection.Add(cfcBlockElement.Inputs.Count - 1, boxInOut.ConnectionPointIn);
				}
			}

			foreach (BoxOutputVariable boxVariable in allOutputVariables)
			{
				ICFCPin pin = CreateCFCOutputPin(boxVariable);
				cfcBlockElement.Outputs.Add(pin);
				bool bEnEno = IsEnEno(cfcBlockElement, boxVariable.FormalParameter);
                string stFormalParameter = bEnEno || !bSimpleOperator ? boxVariable.FormalParameter : String.Empty;
                cfcBlockElement.Texts.Add(CreateCFCText(!bSimpleOperator && !bEnEno, stFormalParameter));
			}

			// Only call kinds that need an instance get an editable instance name. All others get
			// an empty, non-modifiable text.
			string stInstanceName;
			bool bInstanceName;
			switch (cfcBlockElement.KindOfCall)
			{
				case KindOfCall.FunctionBlock:
				case KindOfCall.FunctionBlockAction:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					bInstanceName = true;
					break;
				default:
					bInstanceName = false;
					break;
			}
			stInstanceName = bInstanceName ? (block.InstanceName ?? String.Empty) : String.Empty;
            // After the pin texts, the last two texts are always the type name and then the
            // instance name.
            cfcBlockElement.Texts.Add(CreateCFCText(true, block.TypeName != null ? block.TypeName : String.Empty));
            cfcBlockElement.Texts.Add(CreateCFCText(bInstanceName, stInstanceName));
		    if (block.AddData != null)
		    {
                // Reads the parameter list from the first LocalData whose root is
                // cfcBlockParameters and has children; the break ignores any later ones. A child
                // without an identifier is skipped, and missing attributes leave null values.
                foreach (LocalData ld in block.AddData.GetAll<LocalData>((name, handleUnknown, content) => new LocalData(name, handleUnknown, content)))
                {
                    if (ld.Content?.DocumentElement?.Name == "cfcBlockParameters" && ld.Content.DocumentElement.HasChildNodes)
                    {
                        foreach (XmlNode xn in ld.Content.DocumentElement.ChildNodes)
                        {
                            ICFCParameter2 cfcParameter = new CFCParameter();
                            if (!string.IsNullOrEmpty(xn.Attributes?["identifier"]?.Value))
                            {
                                cfcParameter.Identifier = xn.Attributes?["identifier"]?.Value;
                                cfcParameter.Value = xn.Attributes?["value"]?.Value;
                                cfcParameter.Category = xn.Attributes?["category"]?.Value;
                                cfcParameter.Description = xn.Attributes?["description"]?.Value;
                                cfcParameter.InitialValue = xn.Attributes?["initialValue"]?.Value;
                                cfcParameter.Max = xn.Attributes?["max"]?.Value;
                                cfcParameter.Min = xn.Attributes?["min"]?.Value;
                                cfcParameter.Unit = xn.Attributes?["unit"]?.Value;

                                cfcBlockElement.Parameters.Add(cfcParameter);
                            }
                        }
                        break;
                    }
                }
            }
			
			// Uses the block's execution order; zero puts the block at the front of Items.
			InsertItem(cfcBlockElement, block.ExecutionOrderId);

            for (int i = 0; i < cfcBlockElement.Inputs.Count; i++)
			{
				string stFormalParameter;
				GetOrCreateItemForConnectionPointIn(cfcBlockElement.Inputs[i], inputsWithConnection[i], out stFormalParameter);
			}

            // Generic add-data readers run last, after pins, texts and parameters exist, so they
            // can change any of them.
            ReadAddData(block.AddData, cfcBlockElement, _reporter);

            return new CFCImplementationPart(cfcBlockElement);
        }

		/// <summary>
		/// An input variable is one output pin whose text is the expression. Its AddData is given
		/// to the readers twice, first for the pin and then for the element.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(InVariable inVariable)
		{
			_pending.Remove(inVariable.LocalId);

		    ICFCElement cfcInput = CreateItemAndRegister(inVariable.LocalId, () => new CFCInputElement());

			PlaceOnPage(cfcInput, inVariable);

			int x = (int) inVariable.Position.X;
			int y = (int) inVariable.Position.Y;
			int width = (int) inVariable.Width;
			int height = (int) inVariable.Height;
            cfcInput.Bounds = new Rectangle(x, y, width, height);

			cfcInput.Inputs.Clear();
			cfcInput.Outputs.Clear();

			ICFCPin pin = CreateCFCOutputPin(inVariable.Negated);
            ReadAddData(inVariable.AddData, pin, _reporter);
            cfcInput.Outputs.Add(pin);

			cfcInput.Texts.Clear();
			cfcInput.Texts.Add(CreateCFCText(true, inVariable.Expression));

			// Has no incoming connection, so only the execution-order insertion is needed.
			InsertItem(cfcInput, inVariable.ExecutionOrderId);

            ReadAddData(inVariable.AddData, cfcInput, _reporter);

			return new CFCImplementationPart(cfcInput);
		}

		/// <summary>
		/// An output variable has one input pin that carries negation and set/reset storage, and
		/// its connection is resolved after insertion.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(OutVariable outVariable)
		{
			_pending.Remove(outVariable.LocalId);

            ICFCElement cfcOutput = CreateItemAndRegister(outVariable.LocalId, () => new CFCOutputElement());

			PlaceOnPage(cfcOutput, outVariable);

			int x = (int) outVariable.Position.X;
			int y = (int) outVariable.Position.Y;
			int width = (int) outVariable.Width;
			int height = (int) outVariable.Height;
            cfcOutput.Bounds = new Rectangle(x, y, width, height);

			cfcOutput.Inputs.Clear();
			ICFCPin pin = CreateCFCInputPinWithSetReset(outVariable.Negated, outVariable.Storage);
			cfcOutput.Inputs.Add(pin);
			cfcOutput.Outputs.Clear();
			cfcOutput.Texts.Clear();
			cfcOutput.Texts.Add(CreateCFCText(true, outVariable.Expression));

			InsertItem(cfcOutput, outVariable.ExecutionOrderId);

			string stFormalParameter;
			GetOrCreateItemForConnectionPointIn(cfcOutput.Inputs[0], outVariable.ConnectionPointIn, out stFormalParameter);

            ReadAddData(outVariable.AddData, cfcOutput, _reporter);

            return new CFCImplementationPart(cfcOutput);
		}

		public CFCImplementationPart CreateImplementationPart(InOutVariable inOutVariable)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_InOutVariableIgnored);
			_pending.Remove(inOutVariable.LocalId);
			return null;
		}

		/// <summary>
		/// Labels have no pins; only their name text and execution order matter.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Label label)
		{
			_pending.Remove(label.LocalId);

            ICFCElement cfcLabel = CreateItemAndRegister(label.LocalId, () => new CFCLabelElement());

			PlaceOnPage(cfcLabel, label);

			int x = (int) label.Position.X;
			int y = (int) label.Position.Y;
			int width = (int) label.Width;
			int height = (int) label.Height;
            cfcLabel.Bounds = new Rectangle(x, y, width, height);

			cfcLabel.Inputs.Clear();
			cfcLabel.Outputs.Clear();

			cfcLabel.Texts.Clear();
			cfcLabel.Texts.Add(CreateCFCText(true, label.Name));

			InsertItem(cfcLabel, label.ExecutionOrderId);

            ReadAddData(label.AddData, cfcLabel, _reporter);

            return new CFCImplementationPart(cfcLabel);
		}

		/// <summary>
		/// A jump has one non-negated input, whose connection is the jump condition, and its target
		/// label name as text.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Jump jump)
		{
			_pending.Remove(jump.LocalId);

            ICFCElement cfcJump = CreateItemAndRegister(jump.LocalId, () => new CFCJumpElement());

			PlaceOnPage(cfcJump, jump);

			int x = (int) jump.Position.X;
			int y = (int) jump.Position.Y;
			int width = (int) jump.Width;
			int height = (int) jump.Height;
            cfcJump.Bounds = new Rectangle(x, y, width, height);

			cfcJump.Inputs.Clear();
			ICFCPin pin = CreateCFCInputPin(false);
			cfcJump.Inputs.Add(pin);
			cfcJump.Outputs.Clear();

			cfcJump.Texts.Clear();
			cfcJump.Texts.Add(CreateCFCText(true, jump.Label));

			InsertItem(cfcJump, jump.ExecutionOrderId);

			string stFormalParameter;
			GetOrCreateItemForConnectionPointIn(cfcJump.Inputs[0], jump.ConnectionPointIn, out stFormalParameter);

            ReadAddData(jump.AddData, cfcJump, _reporter);
            return new CFCImplementationPart(cfcJump);
		}

		/// <summary>
		/// A return has one non-negated input for its condition and the fixed text "RETURN".
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Return ret)
		{
			_pending.Remove(ret.LocalId);

            ICFCElement cfcReturn = CreateItemAndRegister(ret.LocalId, () => new CFCReturnElement());

			PlaceOnPage(cfcReturn, ret);

			int x = (int) ret.Position.X;
			int y = (int) ret.Position.Y;
			int width = (int) ret.Width;
			int height = (int) ret.Height;
            cfcReturn.Bounds = new Rectangle(x, y, width, height);

			cfcReturn.Inputs.Clear();
			ICFCPin pin = CreateCFCInputPin(false);
			cfcReturn.Inputs.Add(pin);
			cfcReturn.Outputs.Clear();

			cfcReturn.Texts.Clear();
			cfcReturn.Texts.Add(CreateCFCText(true, "RETURN"));

			InsertItem(cfcReturn, ret.ExecutionOrderId);

			string stFormalParameter;
			GetOrCreateItemForConnectionPointIn(cfcReturn.Inputs[0], ret.ConnectionPointIn, out stFormalParameter);

            ReadAddData(ret.AddData, cfcReturn, _reporter);

            return new CFCImplementationPart(cfcReturn);
		}

		/// <summary>
		/// Ladder objects are not skipped like sequential-chart objects; they abort the conversion
		/// with NotSupportedException and leave their id in the pending list.
		/// </summary>
		public CFCImplementationPart CreateImplementationPart(Coil coil)
		{
			throw new NotSupportedException(string.Format(Strings.The_type_0_is_not_supported_in_CFC_, coil.GetType()));
		}

		public CFCImplementationPart CreateImplementationPart(Contact contact)
		{
			throw new NotSupportedException(string.Format(Strings.The_type_0_is_not_supported_in_CFC_, contact.GetType()));
		}

		public CFCImplementationPart CreateImplementationPart(LeftPowerRail leftPowerRail)
		{
			throw new NotSupportedException(string.Format(Strings.The_type_0_is_not_supported_in_CFC_, leftPowerRail.GetType()));
		}

		public CFCImplementationPart CreateImplementationPart(RightPowerRail rightPowerRail)
		{
			throw new NotSupportedException(string.Format(Strings.The_type_0_is_not_supported_in_CFC_, rightPowerRail.GetType()));
		}

		public CFCImplementationPart CreateImplementationPart(Step step)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_StepIgnored);
			_pending.Remove(step.LocalId);
			return null;
		}

		public CFCImplementationPart CreateImplementationPart(JumpStep jumpStep)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_JumpStepIgnored);
			_pending.Remove(jumpStep.LocalId);
			return null;
		}

		public CFCImplementationPart CreateImplementationPart(Transition transition)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_TransitionIgnored);
			_pending.Remove(transition.LocalId);
			return null;
		}

		public CFCImplementationPart CreateImplementationPart(Divergence divergence)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_DivergenceIgnored);
			_pending.Remove(divergence.LocalId);
			return null;
		}

		public CFCImplementationPart CreateImplementationPart(Convergence convergence)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_ConvergenceIgnored);
			_pending.Remove(convergence.LocalId);
			return null;
		}

		public CFCImplementationPart CreateImplementationPart(Action action)
		{
			_reporter.ReportWarning(Strings.ImportWarning_CFC_ActionIgnored);
			_pending.Remove(action.LocalId);
			return null;
		}

        /// <summary>
        /// Runs only when the implementation object supports pages and the object has AddData. The
        /// page id defaults to 0 and the area to Content. Any problem is reported and the default
        /// is kept.
        /// </summary>
        private void PlaceOnPage(ICFCElement cfcElement, GraphicalObjectBase gob)
        {
            Debug.Assert(gob != null);
            Debug.Assert(cfcElement != null);

            if (_implObj is ICFCSupportsPages && gob.AddData != null)
            {
                XmlDocument infoDocument = gob.AddData[Namespaces.CFCPageInfo];
                PageArea eArea = PageArea.Content;
                ulong nPageId = 0;

                if (infoDocument != null)
                {
                    // Only a first child that is a pageInfo element is read. If the first child is
                    // anything else, the object is silently left unplaced.
                    XmlNode xn = infoDocument.FirstChild;
                    if (xn.NodeType == XmlNodeType.Element && xn.Name == "pageInfo")
                    {
                        XmlElement xe = (XmlElement) xn;
                        if (xe.HasAttribute("pageId"))
                        {
                            try
                            {
                                // XmlConvert throws on text that is not a valid unsigned 64-bit
                                // number, including values that overflow. The catch reports this
                                // and keeps page id 0.
                                nPageId = XmlConvert.ToUInt64(xe.GetAttribute("pageId"));
                            }
                            catch
                            {
                                _reporter.ReportError(Strings.ImportError_CFCPageIdMalformed);
                            }
                        }
                        else
                            _reporter.ReportError(Strings.ImportError_CFCPageIdMissing);

                        if (xe.HasAttribute("pageArea"))
                        {
                            // Area names are compared in lower case, so "ContentLeft" and
                            // "contentleft" are treated alike.
                            string stArea = xe.GetAttribute("pageArea").ToLowerInvariant();
                            switch (stArea)
                            {
                                case "content":
                                    eArea = PageArea.Content;
                                    break;
                                case "contentleft":
                                    eArea = PageArea.ContentLeft;
                                    break;
                                case "contentright":
                                    eArea = PageArea.ContentRight;
                                    break;
                                case "leftmargin":
                                    eArea = PageArea.LeftMargin;
                                    break;
                                case "rightmargin":
                                    eArea = PageArea.RightMargin;
                                    break;
                                default:
                                    _reporter.ReportError(string.Format(Strings.ImportError_CFCPageAreaUnknown, stArea));
                                    break;
                            }
                        }
                        else
                            _reporter.ReportError(Strings.ImportError_CFCPageAreaMissing);

                        // Only elements that implement ICFCElement2 carry page data. The owning
                        // page is set only when the id is found in _pageIds.
                        if (cfcElement is ICFCElement2)
                        {
                            (cfcElement as ICFCElement2).PageArea = eArea;

                            ICFCPage owningPage;
                            if (_pageIds.TryGetValue(nPageId, out owningPage))
                                (cfcElement as ICFCElement2).OwningPage = owningPage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps Items ordered by execution order. The new item goes in front of the item holding
        /// the first recorded order that is strictly greater than its own. Example: recorded [10,
        /// 30] and new 20 gives i = 1, so the item with order 30 is found and 20 is inserted before
        /// it, and the list becomes [10, 20, 30]. Equal orders go after existing ones. With no
        /// greater order the item is appended.
        /// </summary>
        private void InsertItem(ICFCItem newItem, ulong nExecutionOrder)
        {
            // item without ExecutionOrder (e.g. comment) is always on top
            if (nExecutionOrder == 0)
            {
                _implObj.Items.Insert(0, newItem);
                return;
            }

            for (int i = 0; i < _sortedExecutionOrder.Count; i++)
            {
                if (_sortedExecutionOrder[i] > nExecutionOrder)
                {
                    // Searches for the item Id that owns that execution order. If no key matches,
                    // the outer loop moves on to the next larger order.
                    foreach (long nId in _idToExecutionOrder.Keys)
                    {
                        if (_idToExecutionOrder[nId] == _sortedExecutionOrder[i])
                        {
                            ICFCItem inFrontOf = _implObj.Find(nId);
                            int nIndex = _implObj.Items.IndexOf(inFrontOf);
                            _implObj.Items.Insert(nIndex, newItem);
                            _idToExecutionOrder.Add(newItem.Id, nExecutionOrder);
                            _sortedExecutionOrder.Insert(i, nExecutionOrder);
                            return;
                        }
                    }
                }
            }

            _implObj.Items.Add(newItem);
            _idToExecutionOrder.Add(newItem.Id, nExecutionOrder);
            _sortedExecutionOrder.Add(nExecutionOrder);
        }

        /// <summary>
        /// Only the first connection of an input is followed; any further ones are reported and
        /// ignored. stFormalParameter stays null when there is no connection.
        /// </summary>
        private void GetOrCreateItemForConnectionPointIn(ICFCItem inputPin, ConnectionPointIn connectionPointIn, out string stFormalParameter)
		{
			stFormalParameter = null;
			if (connectionPointIn != null && connectionPointIn.ConnectionsOrExpression != null)
			{
				Connections connections = connectionPointIn.ConnectionsOrExpression as Connections;
				if (connections != null)
				{
					IList<Connection> list = connections.GetInputConnections();
					if (list != null && list.Count > 0)
					{
						Connection connection = list[0];
						if (list.Count > 1)
							_reporter.ReportWarning(Strings.ImportWarning_CFC_ConnectionsIgnored);
						GetOrCreateItemForConnection((ICFCPin)inputPin, connection, out stFormalParameter);
					}
				}
				else
					Debug.Fail("Unknown ConnectionsOrExpression type.");
			}
		}

		/// <summary>
		/// Returns the item for the referenced local id, creating it through the factory if needed.
		/// An existing connection item gets inputPin as its destination. An unconverted object is
		/// converted by calling back into the matching overload, which may recurse further
		/// upstream. A reference to an object absent from the body is reported and yields null.
		/// </summary>
		private CFCImplementationPart GetOrCreateItemForConnection(ICFCPin inputPin, Connection connection, out string stFormalParameter)
		{
			stFormalParameter = connection.FormalParameter;
			ICFCItem item;
			_results.TryGetValue(connection.RefLocalId, out item);
			if (item != null)
			{
				ICFCConnection cfcConnection = item as ICFCConnection;
				if (cfcConnection != null)
					cfcConnection.DestinationPin = inputPin;
				return new CFCImplementationPart(item);
			}
			else
			{
				GraphicalObjectBase gob = _cfc[connection.RefLocalId];
				if (gob == null)
				{
					_reporter.ReportWarning(string.Format(Strings.ImportWarning_CFC_ConnectionNotExists, connection.RefLocalId));
					return null;
				}
				else
				{
					CFCImplementationPart implementationPart = gob.CreateImplementationPart(this);
					if (implementationPart != null && implementationPart.CFCItem != null && implementationPart.CFCItem is ICFCConnection)
						((ICFCConnection) implementationPart.CFCItem).DestinationPin = inputPin;
					return implementationPart;
				}
			}
		}

		/// <summary>
		/// Storage None gives a plain input pin. Set or Reset gives a set/reset pin with that mode;
		/// any other storage value leaves the pin's default mode. Negation is copied in every case.
		/// </summary>
		private ICFCPin CreateCFCInputPin(BoxInputVariable input)
		{
			ICFCPin cfcInput;
			if (input.Storage == StorageModifier.None)
				cfcInput = new CFCInputPin();
			else
			{
				ICFCPin pinWithSetReset = new CFCInputPinWithSetReset();
				if (input.Storage == StorageModifier.Set)
					pinWithSetReset.SetReset = SetReset.Set;
				else
				{
					if (input.Storage == StorageModifier.Reset)
						pinWithSetReset.SetReset = SetReset.Reset;
				}
				cfcInput = pinWithSetReset;
			}
			cfcInput.Negated = input.Negated;
            return cfcInput;
		}

		/// <summary>
		/// Plain input pin used where the PLCopenXML object has no variable data, as for jump and
		/// return conditions.
		/// </summary>
		private ICFCPin CreateCFCInputPin(bool bNegated)
		{
            ICFCPin cfcInput = new CFCInputPin();
			cfcInput.Negated = bNegated;
			return cfcInput;
		}

		private ICFCPin CreateCFCInOutPin(BoxInOutVariable inOut)
		{
            ICFCPin pin = new CFCInOutPin();
			pin.Negated = inOut.Negated;
            return pin;
		}

		private ICFCPin CreateCFCOutputPin(BoxOutputVariable output)
		{
            ICFCPin pin = new CFCOutputPin();
			pin.Negated = output.Negated;
            return pin;
		}

		private ICFCPin CreateCFCOutputPin(bool bNegated)
		{
            ICFCPin pin = new CFCOutputPin();
			pin.Negated = bNegated;
			return pin;
		}

		/// <summary>
		/// Always creates a set/reset-capable pin, even for StorageModifier.None, whose mode is
		/// then left at its default.
		/// </summary>
		private ICFCPin CreateCFCInputPinWithSetReset(bool bNegated, StorageModifier storage)
		{
			ICFCPin pinWithSetReset = new CFCInputPinWithSetReset();
			if (storage == StorageModifier.Set)
				pinWithSetReset.SetReset = SetReset.Set;
			else
			{
				if (storage == StorageModifier.Reset)
					pinWithSetReset.SetReset = SetReset.Reset;
			}
			pinWithSetReset.Negated = bNegated;
			return pinWithSetReset;
		}

        /// <summary>
        /// Modifiable decides whether the text may be edited in the CFC element; names fixed by the
        /// import, such as operator pins, are passed false.
        /// </summary>
        private ICFCText CreateCFCText(bool bModifiable, string stText)
        {
            ICFCText cfcText = new CFCText();
            cfcText.Text = stText;
            cfcText.Modifiable = bModifiable;
            return cfcText;
        }
    }
}

// Stand-in for the host IDE's PLCopen XML object model (ELREVIA.PLCopenXMLCommon), part 2 of 2.
// Here: one class a PLCopen TC6 body element. Each reads from its XmlElement what the plug-in's
// importer reads of it, writes itself with Dump(XmlWriter) under the TC6 element and attribute
// names, and hands itself to the matching IImplementationPartFactory<T> overload. The elements
// that CFC builds (block, inVariable, outVariable, label, jump, return, comment, connector,
// vendorElement) write all they were built with; the others that it reads keep their XML as read
// and write it back unchanged. The LD and SFC elements are only named by the factory's overloads:
// abstract, nothing makes them. The global class Action is the <action> element (global so that it
// wins over System.Action where both namespaces are imported).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML;

namespace ELREVIA.PLCopenXMLCommon
{
	/// <summary>
	/// A body element: attributes localId, height, width, globalId, executionOrderId; children
	/// position, the element's own parts, addData, documentation.
	/// </summary>
	public abstract class GraphicalObjectBase
	{
		private readonly string _documentation;
		private readonly string _globalId;
		protected readonly ulong _executionOrderId;

		protected GraphicalObjectBase() { }

		protected GraphicalObjectBase(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId)
		{
			Position = position;
			AddData = addData;
			_documentation = documentation;
			LocalId = localId;
			Width = width;
			Height = height;
			_globalId = globalId;
			_executionOrderId = executionOrderId;
		}

		/// <summary>Reads the common parts; a missing position reads as 0,0.</summary>
		/// <param name="bIgnoreAddData">True: the element's addData is not read.</param>
		protected GraphicalObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
		{
			// The XML constructor reads neither globalId nor documentation, so an element read
			// from XML and written again by Dump loses both. The TC6 schema gives body elements a
			// globalId attribute and a documentation child.
			LocalId = Xml.Parse(element, "localId", XmlConvert.ToUInt64);
			Width = Xml.Parse(element, "width", XmlConvert.ToDouble);
			Height = Xml.Parse(element, "height", XmlConvert.ToDouble);
			_executionOrderId = Xml.Parse(element, "executionOrderId", XmlConvert.ToUInt64);
			Position = Position.Read(element, "position") ?? new Position(0, 0);
			if (!bIgnoreAddData)
				AddData = AddData.Read(element);
		}

		public ulong LocalId { get; }
		public double Width { get; }
		public double Height { get; }
		public Position Position { get; }
		public AddData AddData { get; }

		/// <summary>Calls the factory's overload for this element's type.</summary>
		public abstract T CreateImplementationPart<T>(IImplementationPartFactory<T> factory);

		/// <summary>
		/// True for the end of a data-flow path: an element with connection points that no element of
		/// the language connects to. Elements without connection points (comment, label) are no part of a path.
		/// </summary>
		public bool IsTerminal(IGraphicalLanguage language)
		{
			return HasConnectionPoints && !language.GetAllObjects().Any(gob => gob.InputPoints.Any(point =>
				point?.ConnectionsOrExpression is Connections connections
				&& connections.GetInputConnections().Any(c => c.RefLocalId == LocalId)));
		}

		/// <summary>The connection points through which other elements feed this one.</summary>
		internal virtual IEnumerable<ConnectionPointIn> InputPoints => Enumerable.Empty<ConnectionPointIn>();

		internal virtual bool HasConnectionPoints => true;

		protected abstract string Tag { get; }

		protected virtual void DumpAttributes(XmlWriter writer)
		{
		}

		protected virtual void DumpParts(XmlWriter writer)
		{
		}

		/// <summary>Writes the element; height, width and executionOrderId only when not 0.</summary>
		public virtual void Dump(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);
			writer.WriteAttributeString("localId", XmlConvert.ToString(LocalId));
			if (Height != 0)
				writer.WriteAttributeString("height", XmlConvert.ToString(Height));
			if (Width != 0)
				writer.WriteAttributeString("width", XmlConvert.ToString(Width));
			Xml.Attribute(writer, "globalId", _globalId);
			if (_executionOrderId != 0)
				writer.WriteAttributeString("executionOrderId", XmlConvert.ToString(_executionOrderId));
			DumpAttributes(writer);
			Position?.Dump(writer, "position");
			DumpParts(writer);
			AddData?.Dump(writer);
			if (_documentation != null)
				Xml.Text(writer, "documentation", _documentation);
			writer.WriteEndElement();
		}
	}

	/// <summary>An element that CFC does not build: its XML is kept as read and written back unchanged.</summary>
	public abstract class KeptObjectBase : GraphicalObjectBase
	{
		private readonly XmlElement _source;
		private readonly List<ConnectionPointIn> _inputs = new List<ConnectionPointIn>();
		private readonly bool _bHasConnectionPoints;

		protected KeptObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			_source = element;
			foreach (XmlElement point in element.SelectNodes(".//*[local-name()='connectionPointIn']"))
				_inputs.Add(new ConnectionPointIn(point));
			_bHasConnectionPoints = element.SelectSingleNode(".//*[starts-with(local-name(), 'connectionPoint')]") != null;
		}

		internal override IEnumerable<ConnectionPointIn> InputPoints => _inputs;

		internal override bool HasConnectionPoints => _bHasConnectionPoints;

		protected override string Tag => _source.LocalName;

		public override void Dump(XmlWriter writer) => _source.WriteTo(writer);
	}

	/// <summary>Common part of &lt;block&gt; and &lt;vendorElement&gt;: inputVariables, inOutVariables, outputVariables.</summary>
	public abstract class BoxObjectBase : GraphicalObjectBase
	{
		protected BoxObjectBase(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId,
			IList<BoxInputVariable> inputs, IList<BoxInOutVariable> inOuts, IList<BoxOutputVariable> outputs)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId)
		{
			InputVariables = inputs;
			InOutVariables = inOuts;
			OutputVariables = outputs;
		}

		protected BoxObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			InputVariables = Xml.Variables(element, "inputVariables", v => new BoxInputVariable(v));
			InOutVariables = Xml.Variables(element, "inOutVariables", v => new BoxInOutVariable(v));
			OutputVariables = Xml.Variables(element, "outputVariables", v => new BoxOutputVariable(v));
		}

		public IList<BoxInputVariable> InputVariables { get; }
		public IList<BoxInOutVariable> InOutVariables { get; }
		public IList<BoxOutputVariable> OutputVariables { get; }

		internal override IEnumerable<ConnectionPointIn> InputPoints => Xml.Inputs(InputVariables).Concat(Xml.Inputs(InOutVariables));

		protected override void DumpParts(XmlWriter writer)
		{
			Xml.Variables(writer, "inputVariables", InputVariables);
			Xml.Variables(writer, "inOutVariables", InOutVariables);
			Xml.Variables(writer, "outputVariables", OutputVariables);
		}
	}

	/// <summary>&lt;block typeName instanceName executionOrderId&gt;: a call of a function, function block, operator, ...</summary>
	public class Block : BoxObjectBase
	{
		public Block(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId,
			IList<BoxInputVariable> inputs, IList<BoxInOutVariable> inOuts, IList<BoxOutputVariable> outputs, string typeName, string instanceName)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId, inputs, inOuts, outputs)
		{
			TypeName = typeName;
			InstanceName = instanceName;
		}

		public Block(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			TypeName = element.GetAttribute("typeName");
			InstanceName = Xml.Attribute(element, "instanceName");
		}

		public string TypeName { get; }

		/// <summary>Null when the block has no instanceName (an empty one is not written).</summary>
		public string InstanceName { get; }

		public ulong ExecutionOrderId => _executionOrderId;

		/// <summary>The text of the block's ".../cfccalltype" data block; null when it has none.</summary>
		public string CFCCallType => AddData?.GetAll((stName, stHandle, doc) => stName.EndsWith("/cfccalltype") ? doc : null).FirstOrDefault(doc => doc != null)?.DocumentElement?.InnerText;

		protected override string Tag => "block";

		protected override void DumpAttributes(XmlWriter writer)
		{
			writer.WriteAttributeString("typeName", TypeName ?? string.Empty);
			if (!string.IsNullOrEmpty(InstanceName))
				writer.WriteAttributeString("instanceName", InstanceName);
		}

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;vendorElement executionOrderId&gt;: alternativeText, the variable lists; what it is says its addData.</summary>
	public class VendorElement : BoxObjectBase
	{
		private readonly string _alternativeText;

		public VendorElement(Position position, AddData addData, string alternativeText, ulong localId, double width, double height, string globalId, ulong executionOrder,
			IList<BoxInputVariable> inputs, IList<BoxInOutVariable> inOuts, IList<BoxOutputVariable> outputs)
			: base(position, addData, null, localId, width, height, globalId, executionOrder, inputs, inOuts, outputs)
		{
			_alternativeText = alternativeText;
		}

		/// <summary>
		/// alternativeText is not read, so a vendorElement read from XML keeps none and Dump writes
		/// it from a null field. In TC6, alternativeText is a child of vendorElement.
		/// </summary>
		public VendorElement(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
		}

		public ulong ExecutionOrder => _executionOrderId;

		protected override string Tag => "vendorElement";

		protected override void DumpParts(XmlWriter writer)
		{
			Xml.Text(writer, "alternativeText", _alternativeText);
			base.DumpParts(writer);
		}

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;inVariable negated storage executionOrderId&gt;: connectionPointOut, expression.</summary>
	public class InVariable : GraphicalObjectBase
	{
		private readonly ConnectionPointOut _out;
		private readonly StorageModifier _storage;

		/// <summary>
		/// The edge argument is dropped, so Dump never writes an edge attribute. The TC6 schema
		/// defines edge on inVariable next to negated and storage.
		/// </summary>
		public InVariable(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId,
			ConnectionPointOut connectionPointOut, string expression, bool negated, EdgeModifier edge, StorageModifier storage)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId)
		{
			_out = connectionPointOut;
			Expression = expression;
			Negated = negated;
			_storage = storage;
		}

		/// <summary>
		/// Only expression and negated are read here, not connectionPointOut or storage, so an
		/// inVariable read from XML is written back without them. The TC6 inVariable element
		/// carries both.
		/// </summary>
		public InVariable(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			Expression = Xml.Child(element, "expression")?.InnerText ?? string.Empty;
			Negated = Xml.Flag(element, "negated");
		}

		public string Expression { get; }
		public bool Negated { get; }
		public ulong ExecutionOrderId => _executionOrderId;

		protected override string Tag => "inVariable";

		protected override void DumpAttributes(XmlWriter writer) => Xml.Modifiers(writer, Negated, _storage);

		protected override void DumpParts(XmlWriter writer)
		{
			_out?.Dump(writer);
			writer.WriteElementString("expression", Expression ?? string.Empty);
		}

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;outVariable negated storage executionOrderId&gt;: connectionPointIn, expression.</summary>
	public class OutVariable : GraphicalObjectBase
	{

		/// <summary>
		/// The edge argument is dropped, so Dump never writes an edge attribute. The TC6 schema
		/// defines edge on outVariable next to negated and storage.
		/// </summary>
		public OutVariable(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId,
			ConnectionPointIn connectionPointIn, string expression, bool negated, EdgeModifier edge, StorageModifier storage)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId)
		{
			ConnectionPointIn = connectionPointIn;
			Expression = expression;
			Negated = negated;
			Storage = storage;
		}

		public OutVariable(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			ConnectionPointIn = ConnectionPointIn.Read(element);
			Expression = Xml.Child(element, "expression")?.InnerText ?? string.Empty;
			Negated = Xml.Flag(element, "negated");
			Storage = Xml.Storage(element);
		}

		public ConnectionPointIn ConnectionPointIn { get; }
		public string Expression { get; }
		public bool Negated { get; }
		public StorageModifier Storage { get; }
		public ulong ExecutionOrderId => _executionOrderId;

		internal override IEnumerable<ConnectionPointIn> InputPoints => new[] { ConnectionPointIn };

		protected override string Tag => "outVariable";

		protected override void DumpAttributes(XmlWriter writer) => Xml.Modifiers(writer, Negated, Storage);

		protected override void DumpParts(XmlWriter writer)
		{
			ConnectionPointIn?.Dump(writer);
			writer.WriteElementString("expression", Expression ?? string.Empty);
		}

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;label label executionOrderId&gt;: a jump target.</summary>
	public class Label : GraphicalObjectBase
	{
		public Label(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId, string name)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId)
		{
			Name = name;
		}

		public Label(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			Name = element.GetAttribute("label");
		}

		public string Name { get; }
		public ulong ExecutionOrderId => _executionOrderId;

		internal override bool HasConnectionPoints => false;

		protected override string Tag => "label";

		protected override void DumpAttributes(XmlWriter writer) => writer.WriteAttributeString("label", Name ?? string.Empty);

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;jump label executionOrderId&gt;: connectionPointIn (the condition).</summary>
	public class Jump : GraphicalObjectBase
	{
		public Jump(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId,
			ConnectionPointIn connectionPointIn, string label)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId)
		{
			ConnectionPointIn = connectionPointIn;
			Label = label;
		}

		public Jump(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			ConnectionPointIn = ConnectionPointIn.Read(element);
			Label = element.GetAttribute("label");
		}

		public ConnectionPointIn ConnectionPointIn { get; }
		public string Label { get; }
		public ulong ExecutionOrderId => _executionOrderId;

		internal override IEnumerable<ConnectionPointIn> InputPoints => new[] { ConnectionPointIn };

		protected override string Tag => "jump";

		protected override void DumpAttributes(XmlWriter writer) => writer.WriteAttributeString("label", Label ?? string.Empty);

		protected override void DumpParts(XmlWriter writer) => ConnectionPointIn?.Dump(writer);

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;return executionOrderId&gt;: connectionPointIn (the condition).</summary>
	public class Return : GraphicalObjectBase
	{
		public Return(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, ulong executionOrderId,
			ConnectionPointIn connectionPointIn)
			: base(position, addData, documentation, localId, width, height, globalId, executionOrderId)
		{
			ConnectionPointIn = connectionPointIn;
		}

		public Return(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			ConnectionPointIn = ConnectionPointIn.Read(element);
		}

		public ConnectionPointIn ConnectionPointIn { get; }
		public ulong ExecutionOrderId => _executionOrderId;

		internal override IEnumerable<ConnectionPointIn> InputPoints => new[] { ConnectionPointIn };

		protected override string Tag => "return";

		protected override void DumpParts(XmlWriter writer) => ConnectionPointIn?.Dump(writer);

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;connector name&gt;: connectionPointIn; the line from the source that consumers refer to.</summary>
	public class Connector : GraphicalObjectBase
	{
		private readonly ConnectionPointIn _in;
		private readonly string _name;

		public Connector(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId,
			ConnectionPointIn connectionPointIn, string name)
			: base(position, addData, documentation, localId, width, height, globalId, 0)
		{
			_in = connectionPointIn;
			_name = name;
		}

		/// <summary>
		/// The name attribute is not read, so a connector read from XML is written back by Dump
		/// with name="". TC6 requires a name on connector.
		/// </summary>
		public Connector(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			_in = ConnectionPointIn.Read(element);
		}

		/// <summary>The connections of its connectionPointIn; null when it has none.</summary>
		public IList<Connection> GetInputConnections() => (_in?.ConnectionsOrExpression as Connections)?.GetInputConnections();

		internal override IEnumerable<ConnectionPointIn> InputPoints => new[] { _in };

		protected override string Tag => "connector";

		protected override void DumpAttributes(XmlWriter writer) => writer.WriteAttributeString("name", _name ?? string.Empty);

		protected override void DumpParts(XmlWriter writer) => _in?.Dump(writer);

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;comment&gt;: content (xhtml text).</summary>
	public class Comment : GraphicalObjectBase
	{
		public Comment(Position position, AddData addData, string documentation, ulong localId, double width, double height, string globalId, string content)
			: base(position, addData, documentation, localId, width, height, globalId, 0)
		{
			Content = content;
		}

		public Comment(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
			Content = Xml.Text(element, "content") ?? string.Empty;
		}

		public string Content { get; }

		internal override bool HasConnectionPoints => false;

		protected override string Tag => "comment";

		protected override void DumpParts(XmlWriter writer) => Xml.Text(writer, "content", Content);

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;error&gt;: like a comment, content (xhtml text).</summary>
	public class Error : Comment
	{
		public Error(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData)
			: base(element, reporter, bIgnoreAddData)
		{
		}

		protected override string Tag => "error";

		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;inOutVariable&gt;.</summary>
	public class InOutVariable : KeptObjectBase
	{
		public InOutVariable(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData) : base(element, reporter, bIgnoreAddData) { }
		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;continuation name&gt;: the named end of a connector.</summary>
	public class Continuation : KeptObjectBase
	{
		public Continuation(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData) : base(element, reporter, bIgnoreAddData) { }
		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;actionBlock&gt;.</summary>
	public class ActionBlock : KeptObjectBase
	{
		public ActionBlock(XmlElement element, IPLCopenXMLImportReporter reporter, bool bIgnoreAddData) : base(element, reporter, bIgnoreAddData) { }
		public override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory) => factory.CreateImplementationPart(this);
	}

	/// <summary>&lt;coil&gt; (LD).</summary>
	public abstract class Coil : GraphicalObjectBase { }

	/// <summary>&lt;contact&gt; (LD).</summary>
	public abstract class Contact : GraphicalObjectBase { }

	/// <summary>&lt;leftPowerRail&gt; (LD).</summary>
	public abstract class LeftPowerRail : GraphicalObjectBase { }

	/// <summary>&lt;rightPowerRail&gt; (LD).</summary>
	public abstract class RightPowerRail : GraphicalObjectBase { }

	/// <summary>&lt;step&gt; (SFC).</summary>
	public abstract class Step : GraphicalObjectBase { }

	/// <summary>&lt;jumpStep&gt; (SFC).</summary>
	public abstract class JumpStep : GraphicalObjectBase { }

	/// <summary>&lt;transition&gt; (SFC).</summary>
	public abstract class Transition : GraphicalObjectBase { }

	/// <summary>&lt;selectionDivergence&gt; or &lt;simultaneousDivergence&gt; (SFC).</summary>
	public abstract class Divergence : GraphicalObjectBase { }

	/// <summary>&lt;selectionConvergence&gt; or &lt;simultaneousConvergence&gt; (SFC).</summary>
	public abstract class Convergence : GraphicalObjectBase { }
}

/// <summary>&lt;action&gt; of an action block (SFC).</summary>
public abstract class Action : ELREVIA.PLCopenXMLCommon.GraphicalObjectBase { }

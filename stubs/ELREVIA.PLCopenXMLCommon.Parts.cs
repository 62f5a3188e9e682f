// Stand-in for the host IDE's PLCopen XML object model (ELREVIA.PLCopenXMLCommon), part 1 of 2.
// Here: the pieces the body elements are made of (position, connection points and connections,
// box variables, addData with its data blocks, storage modifiers). Each writes itself
// with its PLCopen TC6 element and attribute names; read from its XML element, it takes what the
// plug-in's importer reads of it. A missing number reads as 0; malformed XML is not reported.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ELREVIA.PLCopenXMLCommon
{
	/// <summary>The plug-in sets no edge; the constructors that take one ignore it.</summary>
	public enum EdgeModifier
	{
		None
	}

	public enum StorageModifier
	{
		None,
		Set,
		Reset
	}

	/// <summary>The body language that the elements belong to; elements look at each other through it.</summary>
	public interface IGraphicalLanguage
	{
		IEnumerable<GraphicalObjectBase> GetAllObjects();
	}

	/// <summary>A point: position, relPosition or a point of a connection line (attributes x, y).</summary>
	public class Position
	{
		public Position(double x, double y)
		{
			X = x;
			Y = y;
		}

		internal Position(XmlElement e)
			: this(Xml.Parse(e, "x", XmlConvert.ToDouble), Xml.Parse(e, "y", XmlConvert.ToDouble))
		{
		}

		public double X { get; }
		public double Y { get; }

		internal static Position Read(XmlElement parent, string stName)
		{
			XmlElement e = Xml.Child(parent, stName);
			return e == null ? null : new Position(e);
		}

		internal void Dump(XmlWriter writer, string stName)
		{
			writer.WriteStartElement(stName);
			writer.WriteAttributeString("x", XmlConvert.ToString(X));
			writer.WriteAttributeString("y", XmlConvert.ToString(Y));
			writer.WriteEndElement();
		}
	}

	/// <summary>&lt;connection refLocalId formalParameter&gt;: a link to the element (and its output) that feeds a connection point.</summary>
	public class Connection
	{
		private readonly string _globalId;
		private readonly IList<Position> _points;
		private readonly AddData _addData;

		public Connection(string globalId, IList<Position> points, AddData addData, ulong refLocalId, string formalParameter)
		{
			_globalId = globalId;
			_points = points;
			_addData = addData;
			RefLocalId = refLocalId;
			FormalParameter = formalParameter;
		}

		internal Connection(XmlElement e)
			: this(null, null, null, Xml.Parse(e, "refLocalId", XmlConvert.ToUInt64), Xml.Attribute(e, "formalParameter"))
		{
		}

		public ulong RefLocalId { get; }
		public string FormalParameter { get; }

		internal void Dump(XmlWriter writer)
		{
			writer.WriteStartElement("connection");
			Xml.Attribute(writer, "globalId", _globalId);
			writer.WriteAttributeString("refLocalId", XmlConvert.ToString(RefLocalId));
			Xml.Attribute(writer, "formalParameter", FormalParameter);
			if (_points != null)
				foreach (Position p in _points)
					p.Dump(writer, "position");
			_addData?.Dump(writer);
			writer.WriteEndElement();
		}
	}

	/// <summary>The &lt;connection&gt; elements of one connection point.</summary>
	public class Connections
	{
		private readonly IList<Connection> _list;

		public Connections(IList<Connection> list)
		{
			_list = list;
		}

		public IList<Connection> GetInputConnections() => _list;
	}

	/// <summary>&lt;connectionPointIn&gt;: relPosition, then connections or an expression, then addData.</summary>
	public class ConnectionPointIn
	{
		private readonly Connections _connections;
		private readonly string _expression;
		private readonly AddData _addData;

		public ConnectionPointIn(Position relPosition, Connections connections, string expression, AddData addData)
		{
			RelPosition = relPosition;
			_connections = connections;
			_expression = expression;
			_addData = addData;
		}

		internal ConnectionPointIn(XmlElement e)
		{
			RelPosition = Position.Read(e, "relPosition");
			List<Connection> list = Xml.Children(e, "connection", c => new Connection(c));
			if (list.Count > 0)
				_connections = new Connections(list);
			_expression = Xml.Child(e, "expression")?.InnerText;
		}

		public Position RelPosition { get; }

		/// <summary>The Connections, else the expression string, else null.</summary>
		public object ConnectionsOrExpression => (object)_connections ?? _expression;

		/// <summary>The parent's &lt;connectionPointIn&gt;; null when it has none.</summary>
		internal static ConnectionPointIn Read(XmlElement parent)
		{
			XmlElement e = Xml.Child(parent, "connectionPointIn");
			return e == null ? null : new ConnectionPointIn(e);
		}

		internal void Dump(XmlWriter writer)
		{
			writer.WriteStartElement("connectionPointIn");
			RelPosition?.Dump(writer, "relPosition");
			if (_connections != null)
				foreach (Connection c in _connections.GetInputConnections())
					c.Dump(writer);
			else if (_expression != null)
				writer.WriteElementString("expression", _expression);
			_addData?.Dump(writer);
			writer.WriteEndElement();
		}
	}

	/// <summary>&lt;connectionPointOut globalId formalParameter&gt;: relPosition, expression, addData.</summary>
	public class ConnectionPointOut
	{
		private readonly string _expression;
		private readonly string _globalId;
		private readonly AddData _addData;
		private readonly string _formalParameter;
		private readonly bool _bWriteEmptyExpression;

		/// <param name="bWriteEmptyExpression">Whether an empty expression is written as &lt;expression/&gt; (else left out).</param>
		public ConnectionPointOut(Position relPosition, string expression, string globalId, AddData addData, string formalParameter, bool bWriteEmptyExpression)
		{
			RelPosition = relPosition;
			_expression = expression;
			_globalId = globalId;
			_addData = addData;
			_formalParameter = formalParameter;
			_bWriteEmptyExpression = bWriteEmptyExpression;
		}

		public Position RelPosition { get; }

		internal static ConnectionPointOut Read(XmlElement parent)
		{
			XmlElement e = Xml.Child(parent, "connectionPointOut");
			return e == null ? null : new ConnectionPointOut(Position.Read(e, "relPosition"), null, null, null, null, false);
		}

		internal void Dump(XmlWriter writer)
		{
			writer.WriteStartElement("connectionPointOut");
			Xml.Attribute(writer, "globalId", _globalId);
			Xml.Attribute(writer, "formalParameter", _formalParameter);
			RelPosition?.Dump(writer, "relPosition");
			if (!string.IsNullOrEmpty(_expression) || (_expression != null && _bWriteEmptyExpression))
				writer.WriteElementString("expression", _expression);
			_addData?.Dump(writer);
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// &lt;variable formalParameter negated storage hidden&gt; of a block's inputVariables,
	/// inOutVariables or outputVariables, with its connection points and addData.
	/// </summary>
	public abstract class AbstractBoxVariable
	{
		private readonly AddData _addData;
		private readonly bool _bHidden;

		protected AbstractBoxVariable(AddData addData, string formalParameter, bool negated, StorageModifier storage, bool bHidden)
		{
			_addData = addData;
			FormalParameter = formalParameter;
			Negated = negated;
			Storage = storage;
			_bHidden = bHidden;
		}

		protected AbstractBoxVariable(XmlElement e)
			: this(null, e.GetAttribute("formalParameter"), Xml.Flag(e, "negated"), Xml.Storage(e), false)
		{
		}

		public string FormalParameter { get; }
		public bool Negated { get; }
		public StorageModifier Storage { get; }

		internal abstract ConnectionPointIn In { get; }

		protected abstract void DumpConnectionPoints(XmlWriter writer);

		internal void Dump(XmlWriter writer)
		{
			writer.WriteStartElement("variable");
			writer.WriteAttributeString("formalParameter", FormalParameter ?? string.Empty);
			Xml.Modifiers(writer, Negated, Storage);
			if (_bHidden)
				writer.WriteAttributeString("hidden", "true");
			DumpConnectionPoints(writer);
			_addData?.Dump(writer);
			writer.WriteEndElement();
		}
	}

	public class BoxInputVariable : AbstractBoxVariable
	{
		public BoxInputVariable(AddData addData, string formalParameter, bool negated, EdgeModifier edge, StorageModifier storage, bool bHidden, ConnectionPointIn connectionPointIn)
			: base(addData, formalParameter, negated, storage, bHidden)
		{
			ConnectionPointIn = connectionPointIn;
		}

		internal BoxInputVariable(XmlElement e) : base(e)
		{
			ConnectionPointIn = ConnectionPointIn.Read(e);
		}

		public ConnectionPointIn ConnectionPointIn { get; }

		internal override ConnectionPointIn In => ConnectionPointIn;

		protected override void DumpConnectionPoints(XmlWriter writer) => ConnectionPointIn?.Dump(writer);
	}

	public class BoxInOutVariable : AbstractBoxVariable
	{
		private readonly ConnectionPointOut _out;

		public BoxInOutVariable(AddData addData, string formalParameter, bool negated, EdgeModifier edge, StorageModifier storage, bool bHidden,
			ConnectionPointIn connectionPointIn, ConnectionPointOut connectionPointOut)
			: base(addData, formalParameter, negated, storage, bHidden)
		{
			ConnectionPointIn = connectionPointIn;
			_out = connectionPointOut;
		}

		internal BoxInOutVariable(XmlElement e) : base(e)
		{
			ConnectionPointIn = ConnectionPointIn.Read(e);
		}

		public ConnectionPointIn ConnectionPointIn { get; }

		internal override ConnectionPointIn In => ConnectionPointIn;

		protected override void DumpConnectionPoints(XmlWriter writer)
		{
			ConnectionPointIn?.Dump(writer);
			_out?.Dump(writer);
		}
	}

	public class BoxOutputVariable : AbstractBoxVariable
	{
		public BoxOutputVariable(AddData addData, string formalParameter, bool negated, EdgeModifier edge, StorageModifier storage, bool bHidden, ConnectionPointOut connectionPointOut)
			: base(addData, formalParameter, negated, storage, bHidden)
		{
			ConnectionPointOut = connectionPointOut;
		}

		internal BoxOutputVariable(XmlElement e) : base(e)
		{
			ConnectionPointOut = ConnectionPointOut.Read(e);
		}

		public ConnectionPointOut ConnectionPointOut { get; }

		internal override ConnectionPointIn In => null;

		protected override void DumpConnectionPoints(XmlWriter writer) => ConnectionPointOut?.Dump(writer);
	}

	/// <summary>&lt;data name handleUnknown&gt;: one vendor data block; Content holds its one child element.</summary>
	public class Data
	{
		public Data(string name, string handleUnknown, XmlDocument content)
		{
			Name = name;
			HandleUnknown = handleUnknown;
			Content = content;
		}

		public string Name { get; }
		public string HandleUnknown { get; }
		public XmlDocument Content { get; }
	}

	/// <summary>&lt;addData&gt;: named data blocks in the order they were added or read.</summary>
	public class AddData
	{
		private readonly List<Data> _data = new List<Data>();

		/// <summary>One data block a dictionary entry, each with handleUnknown "implementation".</summary>
		public AddData(IDictionary<string, XmlDocument> data)
		{
			foreach (KeyValuePair<string, XmlDocument> entry in data)
				AddNewData(entry.Key, "implementation", entry.Value);
		}

		private AddData(XmlElement e)
		{
			foreach (XmlElement d in Xml.Children(e, "data", d => d))
			{
				XmlDocument content = null;
				XmlElement root = d.ChildNodes.OfType<XmlElement>().FirstOrDefault();
				if (root != null)
				{
					content = new XmlDocument();
					content.AppendChild(content.ImportNode(root, true));
				}
				_data.Add(new Data(d.GetAttribute("name"), d.GetAttribute("handleUnknown"), content));
			}
		}

		/// <summary>The content of the first data block of that name; null when there is none.</summary>
		public XmlDocument this[string stName] => _data.Find(d => d.Name == stName)?.Content;

		/// <summary>One T a data block, made from its name, handleUnknown and content.</summary>
		public T[] GetAll<T>(Func<string, string, XmlDocument, T> creator) => _data.Select(d => creator(d.Name, d.HandleUnknown, d.Content)).ToArray();

		/// <summary>Adds a block; handleUnknown is kept lower-case as TC6 spells it (preserve, discard, implementation).</summary>
		public void AddNewData(string stName, string stHandleUnknown, XmlDocument content)
		{
			_data.Add(new Data(stName, stHandleUnknown.ToLowerInvariant(), content));
		}

		/// <summary>The parent's &lt;addData&gt;; null when it has none.</summary>
		internal static AddData Read(XmlElement parent)
		{
			XmlElement e = Xml.Child(parent, "addData");
			return e == null ? null : new AddData(e);
		}

		/// <summary>Writes nothing when there is no data block.</summary>
		internal void Dump(XmlWriter writer)
		{
			if (_data.Count == 0)
				return;
			writer.WriteStartElement("addData");
			foreach (Data d in _data)
			{
				writer.WriteStartElement("data");
				writer.WriteAttributeString("name", d.Name);
				writer.WriteAttributeString("handleUnknown", d.HandleUnknown);
				d.Content?.DocumentElement?.WriteTo(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>Reading and writing helpers shared by the classes of this namespace.</summary>
	internal static class Xml
	{
		internal const string XHTML = "http://www.w3.org/1999/xhtml";

		/// <summary>The first child element with that local name (any namespace), or null.</summary>
		internal static XmlElement Child(XmlElement e, string stName) => e.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == stName);

		internal static List<T> Children<T>(XmlElement e, string stName, Func<XmlElement, T> make) =>
			e.ChildNodes.OfType<XmlElement>().Where(c => c.LocalName == stName).Select(make).ToList();

		/// <summary>The attribute's value; null when it is missing.</summary>
		internal static string Attribute(XmlElement e, string stName) => e.HasAttribute(stName) ? e.GetAttribute(stName) : null;

		/// <summary>A number attribute; a missing one gives 0.</summary>
		internal static T Parse<T>(XmlElement e, string stName, Func<string, T> parse)
		{
			string s = Attribute(e, stName);
			return s == null ? default(T) : parse(s);
		}

		internal static bool Flag(XmlElement e, string stName) => Attribute(e, stName) is string s && (s == "true" || s == "1");

		internal static StorageModifier Storage(XmlElement e) =>
			Enum.TryParse(Attribute(e, "storage"), true, out StorageModifier value) ? value : StorageModifier.None;

		internal static void Attribute(XmlWriter writer, string stName, string stValue)
		{
			if (stValue != null)
				writer.WriteAttributeString(stName, stValue);
		}

		/// <summary>negated and storage, each only when it differs from the TC6 default.</summary>
		internal static void Modifiers(XmlWriter writer, bool negated, StorageModifier storage)
		{
			if (negated)
				writer.WriteAttributeString("negated", "true");
			if (storage != StorageModifier.None)
				writer.WriteAttributeString("storage", storage.ToString().ToLowerInvariant());
		}

		/// <summary>Formatted text (content, documentation, alternativeText): the text inside an xhtml element.</summary>
		internal static void Text(XmlWriter writer, string stName, string stText)
		{
			writer.WriteStartElement(stName);
			writer.WriteStartElement("xhtml", XHTML);
			writer.WriteString(stText ?? string.Empty);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>The text of the child's xhtml element (else of the child itself); null without that child.</summary>
		internal static string Text(XmlElement e, string stName)
		{
			XmlElement text = Child(e, stName);
			return text == null ? null : (Child(text, "xhtml") ?? text).InnerText;
		}

		internal static IEnumerable<ConnectionPointIn> Inputs(IEnumerable<AbstractBoxVariable> variables) =>
			variables == null ? Enumerable.Empty<ConnectionPointIn>() : variables.Select(v => v.In);

		/// <summary>&lt;inputVariables&gt; etc.: null when the list element is missing.</summary>
		internal static IList<T> Variables<T>(XmlElement e, string stList, Func<XmlElement, T> make)
		{
			XmlElement list = Child(e, stList);
			return list == null ? null : Children(list, "variable", make);
		}

		/// <summary>Writes nothing for a null list, an empty list element for an empty one.</summary>
		internal static void Variables(XmlWriter writer, string stList, IEnumerable<AbstractBoxVariable> variables)
		{
			if (variables == null)
				return;
			writer.WriteStartElement(stList);
			foreach (AbstractBoxVariable v in variables)
				v.Dump(writer);
			writer.WriteEndElement();
		}
	}
}

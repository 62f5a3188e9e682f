using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Base of the chart elements (boxes, inputs, outputs, jumps, marks, ...): pins, texts and
	/// parameters, the page the element lies on and the look-up of the connections at its pins.
	/// </summary>
	public abstract class AbstractCFCElement : AbstractCFCItem, ICFCElement2, ICFCElement4, ICFCElement7, ICFCItem6, ICanProvideStructuredLanguageModel2
	{
		#region Members

		/// <summary>
		/// The id of the page the element lies on, -1 for none. The page is resolved through the
		/// implementation object, so the id may be set before the element is inserted.
		/// </summary>
		[DefaultSerialization("OwningPageId")]
		[StorageVersion("3.5.0.0")]
		[StorageDefaultValue(-1L)]
		[DefaultDuplication(DuplicationMethod.Simple)]
		private long _nOwningPageId = -1;

		[DefaultSerialization("PageArea")]
		[StorageVersion("3.5.0.0")]
		[StorageDefaultValue(PageArea.Content)]
		[DefaultDuplication(DuplicationMethod.Simple)]
		private PageArea _pageArea = PageArea.Content;

		#endregion

		#region ICFCElement

		public abstract int MinInputPinCount { get; }
		public abstract int MaxInputPinCount { get; }
		public abstract int MinOutputPinCount { get; }
		public abstract int MaxOutputPinCount { get; }
		public abstract bool HasEnEno { get; }
		public abstract bool EnEno { get; set; }
		public abstract KindOfCall KindOfCall { get; set; }
		public abstract ICFCItemList Inputs { get; }
		public abstract ICFCItemList Outputs { get; }
		public abstract ICFCItemList Texts { get; }
		public abstract ICFCItemList Parameters { get; }
		public abstract ICFCItemList Items { get; }

		public override void Accept(ICFCItemVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(this);
		}

		#endregion

		#region ICFCElement2

		public ICFCPage OwningPage
		{
			get
			{
				ICFCImplementationObject impl = this.Object;
				if (impl == null || _nOwningPageId == -1)
					return null;
				return impl.Find(_nOwningPageId) as ICFCPage;
			}
			set { _nOwningPageId = (value != null) ? value.Id : -1; }
		}

		public long OwningPageId
		{
			get { return _nOwningPageId; }
		}

		public PageArea PageArea
		{
			get { return _pageArea; }
			set { _pageArea = value; }
		}

		#endregion

		#region ICFCElement4, ICFCItem6, ICanProvideStructuredLanguageModel2

		/// <summary>
		/// Parameter values prepared online; only boxes have them.
		/// </summary>
		public virtual ICFCItemList PreparedParameters
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// True for an instance call with at least one parameter value: such a call gets its
		/// parameters from the generated initialization method (3.5.7 and newer).
		/// </summary>
		public bool UsesParameterInitialization
		{
			get
			{
				if (Parameters == null || (KindOfCall != KindOfCall.Instance && KindOfCall != KindOfCall.InstanceAction))
					return false;
				foreach (object param in Parameters)
				{
					ICFCParameter parameter = param as ICFCParameter;
					if (parameter != null && !string.IsNullOrWhiteSpace(parameter.Value))
						return true;
				}
				return false;
			}
		}

		public virtual string ParameterInitializationDeclaration
		{
			get { return null; }
		}

		public virtual ISequenceStatement GetStructuredParameterInitializationDeclaration(ICFCLanguageModelBuilder4 builder)
		{
			return null;
		}

		#endregion

		#region Virtual element properties

		public virtual bool ContainsExtensibleInputs
		{
			get { return false; }
			set { }
		}

		public virtual bool CanForceValue
		{
			get { return false; }
		}

		public virtual bool Forced
		{
			get { return false; }
			set { }
		}

		public virtual bool CanSetFeedbackStart
		{
			get { return false; }
		}

		public virtual bool IsFeedbackStart
		{
			get { return false; }
			set { }
		}

		#endregion

		#region Connection marks routed over two editors

		public virtual bool CanRouteOver2Editors
		{
			get { return false; }
		}

		public virtual bool IsRoutedOver2Editors
		{
			get { return false; }
			set { }
		}

		public virtual Guid ConnectedSourceHostGuid
		{
			get { return Guid.Empty; }
			set { }
		}

		public virtual Guid ConnectedSinkHostGuid
		{
			get { return Guid.Empty; }
			set { }
		}

		public virtual long ConnectedSrcConnMarkId
		{
			get { return -1; }
			set { }
		}

		public virtual string RoutedConnMarkGlobalVariableName
		{
			get { return string.Empty; }
			set { }
		}

		public virtual string RoutedConnMarkGlobalVariableType
		{
			get { return string.Empty; }
			set { }
		}

		#endregion

		#region Connections

		/// <summary>
		/// The (first) connection that ends at the input with the given index, or <c>null</c>.
		/// </summary>
		public ICFCConnection GetInputConnection(int nIndex)
		{
			List<ICFCConnection> connections = FindConnections(this.Inputs, nIndex, false);
			return connections.Count > 0 ? connections[0] : null;
		}

		/// <summary>
		/// All connections that start at the output with the given index.
		/// </summary>
		public IEnumerable<ICFCConnection> GetOutputConnections(int nIndex)
		{
			return FindConnections(this.Outputs, nIndex, true);
		}

		/// <summary>
		/// Like <see cref="GetInputConnection"/>, but reports an input with more than one
		/// connection in <paramref name="exc"/> and returns <c>null</c> for it. Such an input, or
		/// one fed from a pin that does not exist, tags the object for the repair of connections.
		/// </summary>
		internal ICFCConnection GetInputConnectionChecked(int nIndex, out CorruptedDataException exc)
		{
			exc = null;
			List<ICFCConnection> connections = FindConnections(this.Inputs, nIndex, false);
			IMetaObject mo = connections.Count > 1 || connections.Exists(c => c.SourcePin == null) ? this.Object.OwnerObject?.MetaObject : null;
			if (mo != null)
			{
				CFCCheckAndRepairConnections.AddAutoRepairConnectionCandidate(mo.ProjectHandle, mo.ObjectGuid, connections.ConvertAll(c => c.Id).ToArray());
			}
			if (connections.Count > 1)
			{
				exc = new CorruptedDataException(this, Strings.ErrorMoreThanOneInputConnections);
				return null;
			}
			return connections.Count > 0 ? connections[0] : null;
		}

		/// <summary>
		/// Gets the connection at the input with the given index. Returns <c>false</c> with an
		/// error text when the input has more than one; an open input gives <c>true</c> and <c>null</c>.
		/// </summary>
		protected bool GetUniqueCFCConnection(int nIndex, out ICFCConnection connection, out string strError)
		{
			CorruptedDataException exc;
			connection = GetInputConnectionChecked(nIndex, out exc);
			strError = (exc != null) ? exc.Reason : null;
			return exc == null;
		}

		private List<ICFCConnection> FindConnections(ICFCItemList pins, int nIndex, bool bFromPin)
		{
			List<ICFCConnection> connections = new List<ICFCConnection>();
			ICFCImplementationObject impl = this.Object;
			if (impl == null || pins == null || nIndex < 0 || nIndex >= pins.Count)
				return connections;
			long nPinId = pins[nIndex].Id;
			foreach (object item in impl.Items)
			{
				ICFCConnection connection = item as ICFCConnection;
				if (connection != null && (bFromPin ? connection.SourcePinId : connection.DestinationPinId) == nPinId)
					connections.Add(connection);
			}
			return connections;
		}

		#endregion

		#region Language model helpers

		protected IExprementPosition CreateExprementPosition(ILanguageModelBuilder3 builder)
		{
			ILanguageModelBuilder5 builder5 = builder as ILanguageModelBuilder5;
			return (builder5 != null) ? builder5.CreateExprementPosition(this.Id) : null;
		}

		#endregion

		#region IInputAssistantClient

		/// <summary>
		/// The categories of the input assistant for the given text of this element.
		/// </summary>
		public abstract IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text);

		/// <summary>
		/// The categories for a type text: function blocks and other POUs, conversion operators and
		/// the keywords of the function block diagram.
		/// </summary>
		protected IInputAssistantCategory[] GetInputAssistantTypeCategories()
		{
			IPOUsInputAssistantCategory pous = APEnvironment.CreatePOUsInputAssistantCategory();
			pous.Name = Strings.Functionblocks;
			return new IInputAssistantCategory[]
			{
				pous,
				APEnvironment.CreateConversionOperatorsInputAssistantCategory(),
				APEnvironment.CreateFBDImplementationKeywordsInputAssistantCategory()
			};
		}

		#endregion
	}
}

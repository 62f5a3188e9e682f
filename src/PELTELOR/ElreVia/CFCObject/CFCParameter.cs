namespace PELTELOR.ElreVia.CFCObject
{
	#region Using Directives
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	#endregion

	/// <summary>
	/// <p> Implementation of ICFCParameter interface. </p>
	/// <p> The CFCParameter class represents a generic parameter. </p>
	/// </summary>
	/// <remarks>
	/// <u> This object is stored in the project archive as follows: </u>
	/// <contentblock>
	/// <table border="1">
	/// <tr>
	///     <td colspan="2"> <b> Object Type </b> </td>
	///     <td colspan="3"> <b> Description </b> </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> CFCParameter </td>
	///     <td colspan="3"> Base implementation of a generic parameter </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> <b> Sub-object </b> </td>
	///     <td colspan="2"> <b> Description </b> </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> ( - ) </td>
	///     <td colspan="2"> (nothing) </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> <b> Tag </b> </td>
	///     <td> <b> Type </b> </td>
	///     <td> <b> Description </b> </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> Identifier </td>
	///     <td> String </td>
	///     <td> The name of the parameter </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> Value </td>
	///     <td> String </td>
	///     <td> The value of the parameter </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> InitialValue </td>
	///     <td> String </td>
	///     <td> The initial value of the parameter </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> Type </td>
	///     <td> IType </td>
	///     <td> The type of the parameter </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> Origin </td>
	///     <td> ParameterOrigin </td>
	///     <td> The origin of the parameter </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> IsRetain </td>
	///     <td> Boolean </td>
	///     <td> True if the parameter is a retain variable, false otherwise </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> NamespaceLibrary </td>
	///     <td> String </td>
	///     <td> The name of the declaring library </td>
	/// </tr>
	/// </table>
	/// </contentblock>
	/// </remarks>
	[TypeGuid("{16471219-97CE-4580-8682-E60492A6D970}")]
	[StorageVersion("3.3.0.0")] // V3.3
	public class CFCParameter : AbstractCFCItem, ICFCParameter3, ICFCParameterWithRetain
	{
		#region Properties

		#region Implementation of ICFCParameter

		/// <summary>
		/// <p> Gets/sets the name of the parameter. </p>
		/// </summary>
		public string Identifier
		{
			get
			{
				return _stIdentifier;
			}
			// No validation is done, so null and duplicate identifiers are accepted as they are.
			set
			{
				_stIdentifier = value;
			}
		}

		/// <summary>
		/// <p> Gets/sets the value of the parameter. </p>
		/// </summary>
		public string Value
		{
			get
			{
				return _stValue;
			}
			set
			{
				_stValue = value;
			}
		}

		/// <summary>
		/// <p> Gets/sets the initial value of the parameter. </p>
		/// </summary>
		public string InitialValue
		{
			get
			{
				return _stInitialValue;
			}
			set
			{
				_stInitialValue = value;
			}
		}

		/// <summary>
		/// <p> Gets/sets the type of the parameter. </p>
		/// </summary>
		public IType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		/// <summary>
		/// <p> Gets/sets the name of the declaring library, if any. </p>
		/// </summary>
		public string NamespaceLibrary
		{
			get { return _namespaceLib; }
			set { _namespaceLib = value; }
		}

		#endregion Implementation of ICFCParameter

		#region Overrides of AbstractCFCElement

		/// <summary>
		/// <p> Triggers a notification to a ICFCItemVisitor object </p>
		/// </summary>
		/// <param name="visitor"> The ICFCItemVisitor object to notify </param>
		public override void Accept(ICFCItemVisitor visitor)
		{
			// The null check runs before dispatch, so a missing visitor fails here with the
			// parameter name.
			if (visitor == null)
			    throw new ArgumentNullException ("visitor");

			visitor.Visit(this);
		}

		/// <summary>
		/// <p> Gets the declarations of the implementation. </p>
		/// </summary>
		public override string Declarations
		{
			// A parameter produces no code. Every declaration, statement and expression member of
			// this class returns null, or false for the boolean ones.
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the declarations of the implementation.
		/// </summary>
		public override IStatement GetDeclarations (ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		/// <summary>
		/// <p> Returns a string representation of the item. </p>
		/// </summary>
		/// <param name="nOffset"> The start position of the contents </param>
		/// <param name="nLength"> The (maximum) length of the contents </param>
		/// <param name="bWord"> True when a part of a keyword is allowed at the border, false otherwise </param>
		/// <returns> The content string, null if nothing has to be exported </returns>
		/// <remarks>
		/// <u>Remark:</u><br />
		/// nLength has an in and out meaning:<br />
		/// contentlength in means he user needs x bytes <br />
		/// contentlength out means byteoverlap in and out emans he user got <br />
		/// how many additional bytes he needs.
		/// </remarks>
		public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
		{
			return null;
		}

		/// <summary>
		/// <p> Returns a string representing the contents of the index-th output. </p>
		/// </summary>
		/// <param name="nIndex"> The ordinative number of the output, zero based </param>
		/// <returns> The expression string </returns>
		public override string GetExpression(int nIndex)
		{
			return null;
		}

		/// <summary>
		/// Returns an IExpression representing the contents of the index-th output.
		/// </summary>
		public override IExpression GetExpression (ICFCLanguageModelBuilder builder, int index)
		{
			return null;
		}

		/// <summary>
		/// Returns a bool indicating whether the index-th output is an implicit variable.
		/// </summary>
		public override bool IsExpressionAnImplicitVariable (ICFCLanguageModelBuilder builder, int index)
		{
			return false;
		}

		/// <summary>
		/// <p> Gets the statements of the implementation. </p>
		/// </summary>
		public override string Statements 
		{ 
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the statements of the implementation.
		/// </summary>
		public override IStatement GetStatements (ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		/// <summary>
		/// <p> Gets the statements of the implementation without error pragmas. </p>
		/// </summary>
		public override string StatementsNoErrors 
		{ 
			get
			{
				return null;
			}
		}

		/// <summary>
		/// <p> Gets the statements of the implementation, not implicitly parenthesized. </p>
		/// </summary>
		public override string FullStatementsNotImplicit 
		{ 
			get
			{
				return null;
			}
		}

		/// <summary>
		/// <p> Gets the pragma statements of the implementation </p>
		/// </summary>
		public override string PragmaStatements
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the pragma statements of the implementation
		/// </summary>
		public override IStatement GetPragmaStatements (ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		/// <summary>
		/// <p> Gets a value indicating whether the parameter has a definite execution order. </p>
		/// </summary>
		public override bool HasExecutionOrder
		{
			// Parameters never take part in execution ordering.
			get
			{
				return false;
			}
		}
	
		/// <summary>
		/// Returns the input assistant categories of this CFCParameter.
		/// </summary>
		public override InputAssistant.IInputAssistantCategory[] InputAssistantCategories
		{
			// A new array is built on each read, so changing it does not affect later calls.
			get { return new InputAssistant.IInputAssistantCategory[] {APEnvironment.CreateVariablesInputAssistantCategory()}; }
		}

		#endregion Overrides of AbstractCFCElement

		/// <summary>
		/// Gets or sets the category of this parameter.
		/// </summary>
		public string Category
		{
			// Category, Unit, Min, Max, Description and Instance are auto-properties with no
			// serialization attribute. They are not in the archive table above.
			get; 
			set;
		}

		/// <summary>
		/// Gets or sets the unit of physical quantity of this parameter.
		/// </summary>
		public string Unit
		{
			get; 
			set;
		}

		/// <summary>
		/// Gets or sets the minimum value of this parameter.
		/// </summary>
		public string Min
		{
			// Min and Max are plain strings. Nothing here checks them against Value or
			// InitialValue.
			get; 
			set;
		}

		/// <summary>
		/// Gets or sets the maximum value of this parameter.
		/// </summary>
		public string Max
		{
			get; 
			set;
		}

		/// <summary>
		/// Gets or sets the description of this parameter.
		/// </summary>
		public string Description
		{
			get; 
			set;
		}

		/// <summary>
		/// Gets or sets the instance of this parameter.
		/// </summary>
		public string Instance
		{
			get; 
			set;
		}

		/// <summary>
		/// Gets or sets the origin of this parameter.
		/// </summary>
		public ParameterOrigin Origin
		{
			get
			{
				return _origin;
			}
			set
			{
				_origin = value;
			}
		}

		/// <summary>
		/// Gets or sets whether this parameter is retain or not.
		/// </summary>
		public bool IsRetainVariable
		{
			get
			{
				return _isRetain;
			}
			set
			{
				_isRetain = value;
			}
		}

		#endregion Properties

		#region Private Data

		/// <summary>
		/// Identifier, Value and InitialValue are duplicated deep. Type below is marked Shallow
		/// instead, so a duplicate is not given its own copy of the IType object.
		/// </summary>
		[DefaultSerialization ("Identifier")]
        [StorageVersion("3.3.0.0")] // V3.3
		[DefaultDuplication (DuplicationMethod.Deep)]
		private string _stIdentifier;

		[DefaultSerialization ("Value")]
        [StorageVersion("3.3.0.0")] // V3.3
		[DefaultDuplication (DuplicationMethod.Deep)]
		private string _stValue;

		[DefaultSerialization ("InitialValue")]
        [StorageVersion("3.3.0.0")] // V3.3
		[DefaultDuplication (DuplicationMethod.Deep)]
		private string _stInitialValue;

		[DefaultSerialization ("Type")]
        [StorageVersion("3.3.0.0")] // V3.3
		[DefaultDuplication (DuplicationMethod.Shallow)]
		private IType _type;

		[DefaultSerialization ("Origin")]
        [StorageVersion("3.5.7.0")] // V3.5 SP7
		[StorageIgnorable]
		[DefaultDuplication (DuplicationMethod.Deep)]
		private ParameterOrigin _origin;

		/// <summary>
		/// IsRetain was added at 4.2.0.0. Its declared storage default of false is the same as the
		/// field's own initial value.
		/// </summary>
		[DefaultSerialization ("IsRetain")]
		[StorageVersion("4.2.0.0")] // V4.2
		[StorageDefaultValue (false)]
		[DefaultDuplication (DuplicationMethod.Deep)]
		private bool _isRetain;

		[DefaultSerialization ("NamespaceLibrary")]
		[StorageVersion("4.5.0.0")] // V4.5
		[StorageIgnorable]
		[DefaultDuplication (DuplicationMethod.Deep)]
		private string _namespaceLib;

		#endregion
	}
}

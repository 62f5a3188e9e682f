namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// The kind of call of a box and the kind of the other elements.
	/// </summary>
	public enum KindOfCall
	{
		None,
		Operator,
		Function,
		/// <summary>
		/// Function, as the cross references name the function calls they skip.
		/// </summary>
		FunctionCall = Function,
		Instance,
		/// <summary>
		/// Instance, as the import sets it for "functionblock" and export writes it back; the box
		/// compiles it as Instance.
		/// </summary>
		FunctionBlock = Instance,
		/// <summary>
		/// Instance, as CFCConnection.GetTextAt names an instance call.
		/// </summary>
		FB = Instance,
		Program,
		/// <summary>
		/// Program, as CFCConnection.GetTextAt names a program call.
		/// </summary>
		Prg = Program,
		Action,
		InstanceAction,
		/// <summary>
		/// InstanceAction, as the import sets it for "functionblockaction" and export writes it
		/// back; the box compiles it as InstanceAction.
		/// </summary>
		FunctionBlockAction = InstanceAction,
		ProgramAction,
		Method,
		BaseMethodCall,
		/// <summary>
		/// BaseMethodCall, which the import sets for "base", as export names it to write "base".
		/// </summary>
		Base = BaseMethodCall,
		Property,
		LocalAction,
		LocalMethod,
		AssignmentKind,
		Neutral,
		FunctionVariableCall
	}

	/// <summary>
	/// The direction of a pin.
	/// </summary>
	public enum PinDirection
	{
		Input,
		/// <summary>
		/// Input, as the remove action reads it.
		/// </summary>
		In = Input,
		Output,
		/// <summary>
		/// Output, as the remove action reads it.
		/// </summary>
		Out = Output,
		InOut,
		/// <summary>
		/// InOut, as the remove action reads it: such a pin is kept in Inputs.
		/// </summary>
		VariableOutput = InOut
	}

	/// <summary>
	/// The set/reset flag of an input pin (S or R): the values of SetResetRef, as the pins cast
	/// between the two.
	/// </summary>
	public enum SetReset
	{
		None = SetResetRef.None,
		Set = SetResetRef.Set,
		Reset = SetResetRef.Reset
	}

	/// <summary>
	/// The set/reset/reference flag of an input pin (S, R, REF or non-retaining).
	/// </summary>
	public enum SetResetRef
	{
		None,
		Set,
		Reset,
		NonRetaining,
		Ref
	}

	/// <summary>
	/// How a pin with a defined input value accesses the member of the structured value.
	/// </summary>
	public enum ProcessValueAccess
	{
		Full,
		Read,
		/// <summary>
		/// Read: both report an input read as it is.
		/// </summary>
		ReadOnly = Read,
		BetweenReadAndWrite,
		/// <summary>
		/// BetweenReadAndWrite: the text path of a source mark tests both for one pin, the
		/// structured path only Value.
		/// </summary>
		Value = BetweenReadAndWrite,
		Reference
	}

	/// <summary>
	/// The area of a page an element is placed in.
	/// </summary>
	public enum PageArea
	{
		Content,
		ContentLeft,
		ContentRight,
		LeftMargin,
		/// <summary>
		/// LeftMargin, the import's value, as export reads it.
		/// </summary>
		Left = LeftMargin,
		RightMargin,
		/// <summary>
		/// RightMargin, the import's value, as export reads it.
		/// </summary>
		Right = RightMargin
	}

	/// <summary>
	/// Where the value of a box parameter comes from.
	/// </summary>
	public enum ParameterOrigin
	{
		Local,
		Prepared
	}
}

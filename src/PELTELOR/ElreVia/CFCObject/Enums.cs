// Where the code uses two names for one value, both names are declared with the same value
// (checked against how import sets a value and how export and compile read it):
// - KindOfCall.FunctionBlock = Instance and FunctionBlockAction = InstanceAction: the import sets the
//   former for "functionblock(action)", export writes them back, the box compiles the latter.
// - KindOfCall.BaseMethodCall = Base: the import sets BaseMethodCall for "base", export writes "base" for Base.
// - KindOfCall.FunctionCall = Function: cross references skip function calls by that name.
// - KindOfCall.FB = Instance, Prg = Program: CFCConnection.GetTextAt names the instance and program calls
//   so. Property, AssignmentKind (source mark), Neutral (sink mark) and FunctionVariableCall (jump,
//   label, return) are kinds of their own; Action and LocalAction differ (one switch holds both).
// - PageArea.LeftMargin = Left, RightMargin = Right: the import sets the former, export reads the latter.
// - PinDirection.In = Input, Out = Output: pins report the long names, remove reads the short ones.
//   VariableOutput = InOut: remove takes such a pin from Inputs, where the in/out pins are kept.
// - ProcessValueAccess.Value = BetweenReadAndWrite: the text path of a source mark needs both for one
//   pin, the structured path only Value. Read = ReadOnly: both report an input read as it is.
//   Full (the pin's default) and Reference differ.
// SetReset shares the values of SetResetRef.None, Set and Reset: the pins cast between the two.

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
		FunctionCall = Function,
		Instance,
		FunctionBlock = Instance,
		FB = Instance,
		Program,
		Prg = Program,
		Action,
		InstanceAction,
		FunctionBlockAction = InstanceAction,
		ProgramAction,
		Method,
		BaseMethodCall,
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
		In = Input,
		Output,
		Out = Output,
		InOut,
		VariableOutput = InOut
	}

	/// <summary>
	/// The set/reset flag of an input pin (S or R).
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
		ReadOnly = Read,
		BetweenReadAndWrite,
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
		Left = LeftMargin,
		RightMargin,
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

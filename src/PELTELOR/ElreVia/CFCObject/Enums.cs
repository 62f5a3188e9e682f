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
		None = 0,
		Operator = 1,
		Function = 2,
		FunctionCall = Function,
		Instance = 3,
		FunctionBlock = Instance,
		FB = Instance,
		Program = 4,
		Prg = Program,
		Action = 5,
		InstanceAction = 6,
		FunctionBlockAction = InstanceAction,
		ProgramAction = 7,
		Method = 8,
		BaseMethodCall = 9,
		Base = BaseMethodCall,
		Property = 10,
		LocalAction = 11,
		LocalMethod = 12,
		AssignmentKind = 13,
		Neutral = 14,
		FunctionVariableCall = 15
	}

	/// <summary>
	/// The direction of a pin.
	/// </summary>
	public enum PinDirection
	{
		Input = 0,
		In = Input,
		Output = 1,
		Out = Output,
		InOut = 2,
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
		None = 0,
		Set = 1,
		Reset = 2,
		NonRetaining = 3,
		Ref = 4
	}

	/// <summary>
	/// How a pin with a defined input value accesses the member of the structured value.
	/// </summary>
	public enum ProcessValueAccess
	{
		Full = 0,
		Read = 1,
		ReadOnly = Read,
		BetweenReadAndWrite = 2,
		Value = BetweenReadAndWrite,
		Reference = 3
	}

	/// <summary>
	/// The area of a page an element is placed in.
	/// </summary>
	public enum PageArea
	{
		Content = 0,
		ContentLeft = 1,
		ContentRight = 2,
		LeftMargin = 3,
		Left = LeftMargin,
		RightMargin = 4,
		Right = RightMargin
	}

	/// <summary>
	/// Where the value of a box parameter comes from.
	/// </summary>
	public enum ParameterOrigin
	{
		Local = 0,
		Prepared = 1
	}
}

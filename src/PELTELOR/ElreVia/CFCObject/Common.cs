namespace PELTELOR.ElreVia.CFCObject
{
	using System;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.LanguageModelUtilities;
	using PELTELOR.ElreVia.MethodObject;
	using PELTELOR.ElreVia.POUObject;
	using PELTELOR.ElreVia.ProjectLocalization;
	using PELTELOR.ElreVia.PropertyObject;
	using PELTELOR.ElreVia.Utilities;
	using System.Linq;
	using System.Diagnostics;

	/// <summary>
	/// Implements a base class for helper methods.
	/// </summary>
	public abstract class Common
	{
		#region Fields

		/// <summary>
		/// GUID for standard datatypes.
		/// </summary>
		public static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");

		/// <summary>
		/// GUID for method objects.
		/// </summary>
		public static readonly Guid GUID_METHODOBJECT = new Guid("{F8A58466-D7F6-439f-BBB8-D4600E41D099}");

		/// <summary>
		/// GUID for output element.
		/// </summary>
		public static readonly Guid GUID_CFCOUTPUTELEMENT = new Guid("{8D9E2B78-3EFE-4fe4-8160-F3A7381DDD8F}");
		
		/// <summary>
		/// GUID for box element.
		/// </summary>
		public static readonly Guid GUID_CFCBOXELEMENT = new Guid("{F5BECF35-B1F3-4274-B411-81D4B63A1516}");

		/// <summary>
		/// GUID for jump elements.
		/// </summary>
		public static readonly Guid GUID_CFCJUMPELEMENT = new Guid("{404FA8FC-32E0-49d9-B784-1152D85CE7B3}");

		/// <summary>
		/// GUID for label element.
		/// </summary>
		public static readonly Guid GUID_CFCLABELELEMENT = new Guid("{0ED44292-0B2C-49ee-B8BF-907DDCA2ABD0}");

		/// <summary>
		/// GUID for return element.
		/// </summary>
		public static readonly Guid GUID_CFCRETURNELEMENT = new Guid("{B3224749-F9D1-4135-A0DB-010F406D1105}");

		/// <summary>
		/// GUID for composer element.
		/// </summary>
		public static readonly Guid GUID_CFCCOMPOSERELEMENT = new Guid("{A4751422-6E5B-4ae2-A4E0-8FFF1ADC15A8}");

		#region Version _3_2_1_20

		/// <summary>
		/// First ELREVIA version (3.2.1.20) that supports generic programming by templates.
		/// </summary>
		public static readonly Version V3_2_1_20 = new Version(3, 2, 1, 20);

		#endregion

		#region Version _3_3_0_0

		/// <summary>
		/// First ELREVIA version (3.3.0.0) in which enumeration values in CFC must be defined between '(' and ')'.
		/// </summary>
		public static readonly Version V3_3_0_0 = new Version(3, 3, 0, 0);

		#endregion

		#region Version _3_3_1_0

		/// <summary>
		///  First ELREVIA version (3.3.1.0) in which a version 4 compiler might load.
		/// </summary>
		public static readonly Version V3_3_1_0 = new Version(3, 3, 1, 0);

		#endregion

		#region Version _3_4_1_0

		/// <summary>
		/// First ELREVIA version (3.4.1.0) in which a CFC jump element evaluation works in connection with a SFC action.
		/// </summary>
		public static readonly Version V3_4_1_0 = new Version(3, 4, 1, 0);

		#endregion

		#region Version _3_4_3_0

		/// <summary>
		/// First ELREVIA version (3.4.3.0) in which version 2015 of .net is used
		/// and the whatsnew sample project isn't complete compilable anymore.
		/// </summary>
		public static readonly Version V3_4_3_0 = new Version(3, 4, 3, 0);

		#endregion

		#region Version _3_5_1_0

		/// <summary>
		/// First ELREVIA version (3.5.1.0) that supports checking of other operators.
		/// </summary>
		public static readonly Version V3_5_1_0 = new Version(3, 5, 1, 0);

		#endregion

		#region Version _3_5_3_0

		/// <summary>
		/// First ELREVIA version (3.5.3.0) that supports GetByte(). 
		/// This function is used by the function pointer calls.
		/// </summary>
		public static readonly Version V3_5_3_0 = new Version(3, 5, 3, 0);

		#endregion

		#region Version _3_5_2_0

		/// <summary>
		/// First ELREVIA version (3.5.2.0) that supports conversion of string without '$'.
		/// </summary>
		public static readonly Version V3_5_2_0 = new Version(3, 5, 2, 0);

		#endregion

		#region Version _3_5_3_50

		/// <summary>
		/// First ELREVIA version (3.5.3.50) that supports SysMemoryCompare.
		/// </summary>
		public static readonly Version V3_5_3_50 = new Version(3, 5, 3, 50);

		#endregion

		#region Version _3_5_3_80

		/// <summary>
		/// First ELREVIA version (3.5.3.80) that supports string to enumeration conversion.
		/// </summary>
		public static readonly Version V3_5_3_80 = new Version(3, 5, 3, 80);

		#endregion

		#region Version _3_5_4_0

		/// <summary>
		/// First ELREVIA version (3.5.4.0) that supports DUT initialization
		/// </summary>
		public static readonly Version V3_5_4_0 = new Version(3, 5, 4, 0);

		#endregion

		#region Version _3_5_5_0

		/// <summary>
		/// First ELREVIA version (3.5.5.0) that supports __NEW_ARRAY and defaults for __NEW
		/// </summary>
		public static readonly Version V3_5_5_0 = new Version(3, 5, 5, 0);

		#endregion

		/// <summary>
		/// Represents the name of the method to initialize parameters. "__InitializeParameters_{0}".
		/// </summary>
		public static readonly string ST_PARAMETERMETHODNAME = "__InitializeParameters_{0}";

		/// <summary>
		/// Represents the return type of the method to initialize parameters.
		/// </summary>
		public static readonly string ST_PARAMETERMETHODRETURNTYPE = "BOOL";

		/// <summary>
		/// Represents the name of the variable that initializes parameters. "__bInitParameters_{0}".
		/// </summary>
		public static readonly string ST_PARAMETERVARIABLE = "__bInitParameters_{0}";

		/// <summary>
		/// attach this string to instance names to enforce a consistent connection mark addressing
		/// </summary>
		public static readonly string ST_ROUTED_CONNECTIONMARK_NAME = "RC";

		/// <summary>
		/// routed connection marks are always stored in "GVL_ConnectionMark"
		/// </summary>
		public static readonly string ST_ROUTED_CONNECTIONMARK_GVL = "GVL_ConnectionMark";

		/// <summary>
		/// List of CFC element guids implementing IExecutionOrder interface.
		/// </summary>
		public static readonly IList<Guid> EXECUTIONORDER_ELEMENT_GUIDS = new List<Guid> { GUID_CFCBOXELEMENT, GUID_CFCCOMPOSERELEMENT, GUID_CFCOUTPUTELEMENT, GUID_CFCJUMPELEMENT, GUID_CFCLABELELEMENT, GUID_CFCRETURNELEMENT };
		#endregion Fields

		#region Construction and destruction

		/// <summary>
		/// Prevents a default instance of the <see cref="Common"/> class from being created.
		/// </summary>
		protected Common()
		{
		}

		#endregion Construction and destruction

		/// <summary>
		/// Precompile utilities
		/// </summary>
		internal static IPreCompileUtilities7 PreCompileUtilities7
		{
			get
			{
				return s_precompileUtilities7.Value;
			}
		}

		/// <summary>
		/// Translation helper.
		/// </summary>
		internal static ILocalizationHelper TranslationHelper
		{
			get
			{
				return s_translationHelper.Value;
			}
		}

		/// <summary>
		/// Lazy Initializer for the global precompile utilities instance.
		/// </summary>
		private static readonly Lazy<IPreCompileUtilities7> s_precompileUtilities7 =
			new Lazy<IPreCompileUtilities7>(() => (IPreCompileUtilities7)APEnvironment.LanguageModelUtilities.PreCompileUtils);

		/// <summary>
		/// Initializer for the global translation helper instance.
		/// </summary>
		private static readonly Lazy<ILocalizationHelper> s_translationHelper =
			new Lazy<ILocalizationHelper>(() => APEnvironment.LocalizationManagerOrNull.Helper);

		/// <summary>
		/// Determines if the text is an expression which may have a input value.
		/// </summary>
		/// <param name="stText">The text to parse.</param>
		/// <param name="expression">The text as an expression.</param>
		/// <returns><c>True</c> if the text was parsed as an expression  otherwise <c>False</c>.</returns>
		internal static bool IsExpression(string stText, out IExpression expression)
		{
			expression = null;

			// The scanner is created with every option switched off; the parser is only used when
			// it also implements IParser2, otherwise the text counts as no expression.
			IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(stText, false, false, false, false);
			var parser = APEnvironment.LanguageModelMgr.CreateParser(scanner) as IParser2;
			if (parser != null)
			{
				// Any text reaching a parser that implements IParser2 counts as an expression,
				// even if the parsed result is null, so callers must still check the out value.
				expression = parser.ParseExpression();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the expression which shows that the input is set. If there is no special code its null.
		/// </summary>
		/// <param name="stExpression">Expression to check.</param>
		/// <param name="inputPin">Current input pin.</param>
		/// <param name="access">Behavior for 'betwenn read and write'</param>
		/// <returns>Returns the code for processing the information that the input is set. Returns null if compiler can't handle this.</returns>
		public static string GetStructureValueInput(string stExpression, ICFCPin inputPin, out ProcessValueAccess access)
		{
			IExpression expression;
			string result = null;
			access = ProcessValueAccess.ReadOnly;

			var inputValuePin = inputPin as ICFCDefinedInputValuePin;
			// All four conditions must hold; with an older compiler, a pin without a defined input
			// value, or text that does not parse, the result stays null and the access stays
			// read-only.
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0) && inputValuePin != null && inputValuePin.HasDefinedInputValue &&
				IsExpression(stExpression, out expression))
			{
				CFCLanguageModelBuilder cfcLanguageModelBuilder = new CFCLanguageModelBuilder(APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5);
				expression = cfcLanguageModelBuilder.GetStructureValueInputExpression(inputPin, expression, out access);

				if (expression != null && access == ProcessValueAccess.BetweenReadAndWrite)
				{
					// The "{p n}" prefix carries the source position of the expression ahead of
					// its text, so code built from this string can be traced back to the pin's
					// location.
					result = "{p " + expression.Position.Position.ToString() + "}" + expression.ToString();
				}
				else
				{
					// A defined input value that cannot be turned into a between-read-and-write
					// expression yields null, which differs from the null returned when the
					// conditions above do not apply only in that the access mode may have been
					// changed by the builder.
					return null;
				}
			}

			return result;
		}

		/// <summary>
		/// Checks if a POU is allowed to contains a editor.
		/// </summary>
		/// <param name="obj">POU to check.</param>
		/// <returns>True if the POU must not have a editor otherwise False.</returns>
		public static bool AvoidImprovedParameterInitialization(IObject obj)
		{
			// Methods, property accessors and functions are excluded from the improved parameter
			// initialization.
			if (typeof(IPOUMethodObject).IsAssignableFrom(obj.GetType())
				|| typeof(IPropertyAccessorObject).IsAssignableFrom(obj.GetType())
				|| IsFunction(obj))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets an IPreCompileContext.
		/// </summary>
		/// <param name="projectHandle">project handle</param>
		/// <param name="objectGuid">object guid</param>
		/// <returns>pre compile context</returns>
		internal static IPreCompileContext GetPrecompileContext(int projectHandle, Guid objectGuid)
		{
			Guid applicationGuid = GetApplicationGuid(projectHandle, objectGuid);

			return APEnvironment.LanguageModelMgr.GetPrecompileContext(applicationGuid);
		}

		/// <summary>
		/// Gets guid of the application assigned to the serialized object
		/// </summary>
		/// <param name="projectHandle">project handle</param>
		/// <param name="objectGuid">serialized object</param>
		/// <returns>application guid</returns>
		internal static Guid GetApplicationGuid(int projectHandle, Guid objectGuid)
		{
			Guid result = Guid.Empty;
			Guid parentGuid = objectGuid;

			//// Find the application plug-in that is the root (literally) to the object.
			while (parentGuid != Guid.Empty)
			{
				IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, parentGuid);
				Debug.Assert(mos != null);

				if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					result = parentGuid;
					break;
				}

				parentGuid = mos.ParentObjectGuid;
			}

			return result;
		}

		/// <summary>
		/// Determines if the obj is a function.
		/// </summary>
		/// <param name="obj">Object to check if it is a function.</param>
		/// <returns><c>True</c> if the object is a function.</returns>
		private static bool IsFunction(IObject obj)
		{
			Debug.Assert(obj != null);

			IPOUObject pou = obj as IPOUObject;
			if (pou == null)
			{
				return false;
			}

			string declaration = pou.Interface.GetDeclarationSnippet();
			if (declaration != null)
			{
				IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(declaration, false, false, false, false);
				Debug.Assert(scanner != null);

				// 1. get the first operator token in declaration
				IToken token;
				Operator firstOps = Operator.Unknown;
				// Only the first operator token of the declaration decides; a declaration starting
				// with FUNCTION makes the POU a function, while FUNCTION_BLOCK or PROGRAM is a
				// different operator.
				while (scanner.GetNext(out token) != TokenType.EndOfStream)
				{
					if (token.Type == TokenType.Operator)
					{
						firstOps = scanner.GetOperator(token);
						break;
					}
				}

				if (firstOps == Operator.Function)
				{
					return true;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Gets the device and the application guid for a given object guid.
		/// </summary>
		/// <param name="projectHandle">the project handle</param>
		/// <param name="objectGuid">the guid of the object</param>
		/// <param name="deviceGuid">the guid of the device - empty guid if the object is assigned to no device</param>
		/// <param name="applicationGuid">the guid of the application - it shouldn't be empty</param>
		internal static void GetDeviceApplicationGuids(int projectHandle, Guid objectGuid, out Guid deviceGuid, out Guid applicationGuid)
		{
			applicationGuid = Guid.Empty;
			deviceGuid = Guid.Empty;

			Guid parentGuid = objectGuid;

			while (parentGuid != Guid.Empty)
			{
				IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, parentGuid);
				Debug.Assert(mos != null);

				// The application is recorded but the walk goes on, because the device above it is
				// wanted too; the last application met before the device is kept.
				if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					applicationGuid = parentGuid;
				}

				if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
				{
					deviceGuid = parentGuid;

					//// the application plug-in must be positioned in a device object also the application plug-in must be found before the device plug-in if there is a device
					break;
				}

				parentGuid = mos.ParentObjectGuid;
			}
		}

		/// <summary>
		/// Creates or returns the name of an implicit variable starting with owner name and String "IMP_VAR" .
		/// The owner may be an action or the whole cfc program.
		/// </summary>
		/// <param name="owner">is the Owner object</param>
		/// <param name="lImpVar">is the implicit variable number</param>
		/// <param name="bDecl">set to true to get the unique declared variable</param>
		/// <returns>the full name of the implicit variable IMP_VAR</returns>
		public static string GetImplicitVariable(IObject owner, long lImpVar, bool bDecl)
		{
			//// there might be a compile version compliance issue regarding the variables naming (ostensibly)
			string qualifier = null;
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 11, 0))
			{
				qualifier = owner.MetaObject.Name;
			}
			else
			{
				qualifier = GetActionName(owner);
			}

			if (qualifier != null)
			{
				qualifier += "__";
			}
			else
			{
				qualifier = string.Empty; 
			}

			//// the implicit variable name must never have been used directly
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 3, 0, 0))
			{
				return string.Format("{0}ImpVar__{1}", qualifier, lImpVar);
			}
			else
			{
				//// otherwise keywords are used for variables declared in the program
				if (bDecl)
				{
					return string.Format("{0}ImpVar_{1}", qualifier, lImpVar);
				}

				// Older compilers need the implicit markers around a use of the name so it is
				// accepted as an implicit variable; the declaration itself is returned without
				// them.
				return string.Format("{{implicit on}}{0}ImpVar_{1}{{implicit off}}", qualifier, lImpVar);
			}
		}

		/// <summary>
		/// Checks if an operator will generate short circuit code.
		/// </summary>
		/// <param name="op">The operator to check.</param>
		/// <returns>True if its a short circuit operator otherwise false.</returns>
		public static bool IsShortCircuitOperator(OperatorInfo op)
		{
			if (op == null)
			{
				return false;
			}

			// Only AND_THEN and OR_ELSE, spelled in upper case, count as short circuit operators.
			if (op.Name == "AND_THEN" || op.Name == "OR_ELSE")
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Helper function for obtaining the name of an action of the programm
		/// </summary>
		/// <param name="owner">owner of the action</param>
		/// <returns>the name of the action.</returns>
		public static string GetActionName(IObject owner)
		{
			var bIsAction = typeof(IActionObject).IsAssignableFrom(owner.GetType());
			return bIsAction ? owner.MetaObject.Name : null;
		}

		/// <summary>
		/// Returns the connection attached to the given pin.
		/// </summary>
		/// <param name="implObj">The CFC implementation object to search in.</param>
		/// <param name="pin">The pin.</param>
		/// <returns>The connection attached otherwise null.</returns>
		internal static IList<ICFCConnection> GetAssociatedConnections(ICFCImplementationObject implObj, ICFCPin pin)
		{
			if (implObj == null)
			{
				throw new ArgumentNullException("implObj");
			}

			LList<ICFCConnection> result = new LList<ICFCConnection>();

			foreach (ICFCItem item in implObj.Items)
			{
				if (item as ICFCConnection != null)
				{
					// The pin is not null-checked; a null pin throws as soon as the list contains
					// a connection.
					if (((ICFCConnection)item).SourcePinId == pin.Id || ((ICFCConnection)item).DestinationPinId == pin.Id)
					{
						result.Add((ICFCConnection)item);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns all connections attached to the element (attached to the pins of the element).
		/// </summary>
		/// <param name="implObj">The CFC implementation object to search in.</param>
		/// <param name="element">The element.</param>
		/// <returns>The connections. Empty list if no connections were found.</returns>
		internal static IList<ICFCConnection> GetAssociatedConnections(ICFCImplementationObject implObj, ICFCElement element)
		{
			if (implObj == null)
			{
				throw new ArgumentNullException("implObj");
			}

			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			LList<ICFCConnection> result = new LList<ICFCConnection>();

			// for all connections
			foreach (ICFCConnection con in implObj.Items.OfType<ICFCConnection>())
			{
				if (con != null)
				{
					// if the source end of the connection is on one of the pins of the element 
					if ((con.SourcePin != null && con.SourcePin.OwningList == element.Outputs) ||
						(con.SourcePin != null && con.SourcePin.OwningList == element.Inputs) ||
						(con.DestinationPin != null && con.DestinationPin.OwningList == element.Outputs) ||
						(con.DestinationPin != null && con.DestinationPin.OwningList == element.Inputs))
					{
						result.Add(con);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns whether the text is one of the output and input texts of the element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="text">The text.</param>
		/// <returns>True or false.</returns>
		internal static bool IsInputOrOutputText(ICFCElement element, ICFCText text)
		{
			if (element == null)
			{
				return false;
			}

			// Input texts come first in the element's text list, followed by output texts; both
			// loops together cover indices 0 to Inputs.Count + Outputs.Count - 1.
			for (int i = 0; i < element.Inputs.Count; i++)
			{
				if (element.Texts[i] == text)
				{
					return true;
				}
			}

			for (int i = element.Inputs.Count; i < element.Inputs.Count + element.Outputs.Count; i++)
			{
				if (element.Texts[i] == text)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// checks if a text might be a device/app tree reference
		/// </summary>
		/// <param name="srcText">the text on the connection mark.</param>
		/// <param name="stOldName">the text to change.</param>
		/// <returns>true if this is a device/application tree reference</returns>
		public static bool IsComponentText(string srcText, string stOldName)
		{
			if (srcText == null)
			{
				return false;
			}

			// Tree references are dotted paths, so texts without a dot are rejected before
			// searching.
			if (!srcText.Contains("."))
			{
				return false;
			}

			int nNamePos = srcText.IndexOf(stOldName, StringComparison.OrdinalIgnoreCase);

			// A match right after a dot, as in "Dev.App", marks the name as a trailing part of a
			// tree path; only the first occurrence is checked.
			bool bOpening = nNamePos > 0 && srcText.Substring(nNamePos - 1, 1) == ".";
			// A match followed by a dot counts only if at least one more character follows that
			// dot, so a text ending in "name." is not taken as a reference.
			bool bClosing = nNamePos >= 0 && nNamePos + stOldName.Length + 1 < srcText.Length && srcText.Substring(nNamePos + stOldName.Length, 1) == ".";

			return bOpening || bClosing;
		}

		/// <summary>
		/// Determines if the given text is at the deferred position
		/// </summary>
		/// <param name="text">The text to check</param>
		/// <returns>true, if the text is at the deferred position; false otherwise</returns>
		internal static bool IsInstanceText(ICFCText text)
		{
			CFCBoxElement element = text?.OwningList?.Owner as CFCBoxElement;
			if (element != null)
			{
				// The instance text sits one slot past the type text, that is after all input and
				// output texts plus the type text; for a box with 2 inputs and 1 output it is
				// Texts[4].
				if (element.Texts[element.Inputs.Count + element.Outputs.Count + 1] == text)
				{
					return true;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Determines if the given text is at the type position
		/// </summary>
		/// <param name="text">The text to check</param>
		/// <returns>true, if the text is at the type position; false otherwise</returns>
		internal static bool IsTypeText(ICFCText text)
		{
			if (text == null)
			{
				return false;
			}

			if (text.OwningList != null && text.OwningList.Owner != null)
			{
				ICFCElement element = text.OwningList.Owner as ICFCElement;
				if (element != null)
				{
					// Text layout per element: boxes keep input texts, then output texts, then the
					// type text, so with 2 inputs and 1 output the type text is Texts[3];
					// composers put it right after the input texts; selectors keep it first.
					if (element is CFCBoxElement && element.Texts[element.Inputs.Count + element.Outputs.Count] == text)
					{
						return true;
					}

					if (element is CFCComposerElement && element.Texts[element.Inputs.Count] == text)
					{
						return true;
					}

					if (element is CFCSelectorElement && element.Texts[0] == text)
					{
						return true;
					}

					return false;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Determines if the given text is an input or output text
		/// </summary>
		/// <param name="text">The text to check</param>
		/// <returns>true, if the text is an input or output text; false otherwise</returns>
		internal static bool IsInputOrOutputText(ICFCText text)
		{
			if (text == null)
			{
				return false;
			}

			if (text.OwningList != null && text.OwningList.Owner != null)
			{
				ICFCElement element = text.OwningList.Owner as ICFCElement;
				if (element != null)
				{
					int nidx = element.Texts.IndexOf(text);
					if (element is CFCBoxElement && nidx > -1 && nidx < element.Inputs.Count + element.Outputs.Count)
					{
						return true;
					}

					if (element is CFCComposerElement && nidx > -1 && nidx < element.Inputs.Count)
					{
						return true;
					}

					// For selectors the type text is at index 0, so every later text counts as an
					// input or output text.
					if (element is CFCSelectorElement && nidx > 0)
					{
						return true;
					}

					// Single-text elements keep their only text at index 0.
					if (nidx == 0 && (element is CFCInputElement || element is CFCOutputElement ||
						element is CFCSinkConnectionMark || element is CFCSourceConnectionMark ||
						element is CFCJumpElement || element is CFCReturnElement || element is CFCLabelElement))
					{
						return true;
					}

					return false;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// compares the name of the variable: can differ from the name in the text due to case sensitivity
		/// </summary>
		/// <param name="stName">the name written into the text of a component variable</param>
		/// <param name="variable">the variable to be checked</param>
		/// <returns>true if the name is the same, false otherwise</returns>
		public static bool IsMatchingVariable(string stName, IVariable variable)
		{
			string originalName = string.Empty;
			if (APEnvironment.LocalizationManagerOrNull == null ||
				!APEnvironment.LocalizationManagerOrNull.TryGetLocalization(variable.OrgName, out originalName))
			{
				originalName = variable.OrgName;
			}

			// The name is compared without case against the localized original name when one
			// exists, otherwise against the variable's original name.
			return string.Equals(stName, originalName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Check whether legacy execution order is used based on the serialized data.
		/// </summary>
		/// <param name="nProjectHandle">The project handle.</param>
		/// <param name="objectGuid">The object guid.</param>
		/// <param name="bExplicitly">Use explicit execution order.</param>
		/// <returns>True if legacy execution order is used otherwise false.</returns>
		public static bool LegacyExecutionOrderIsUsed(int nProjectHandle, Guid objectGuid, out bool bExplicitly)
		{
			bExplicitly = false;

			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0) &&
				APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
			{
				IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
				Debug.Assert(mos != null, "mos is null.");

				ICFCProperty cfcProperties = mos.GetProperty(CFCProperty.TypeGuid) as ICFCProperty;
				if (cfcProperties != null)
				{
					// A stored value, whichever it is, wins and is reported as explicit.
					if (cfcProperties.UseExplicitExecutionOrder != null)
					{
						bExplicitly = true;
						return cfcProperties.UseExplicitExecutionOrder.Value;
					}
				}

				return true;
			}

			return true;
		}

		/// <summary>
		/// Compares the execution orders of the items of the both implementation objects.
		/// The execution order is compared only, if the implementation objects have the some count.
		/// </summary>
		/// <param name="orderedImplementationObject">The resultant/ordered implementation object.</param>
		/// <param name="originalImplementationObject">The original implementation object.</param>
		/// <returns>True if the execution orders are equal else otherwise.</returns>
		internal static bool ExecutionOrdersAreEqual(ICFCImplementationObject orderedImplementationObject, ICFCImplementationObject originalImplementationObject)
		{
			if (originalImplementationObject == null || orderedImplementationObject == null)
			{
				return false;
			}

			//// the execution orders will not been stored, if both objects doesn't have the some count of items for that the execution order is serialized
			if (originalImplementationObject.Items.OfType<ICFCItem4>().Count(p => p.HasExecutionOrder) !=
				orderedImplementationObject.Items.OfType<ICFCItem4>().Count(p => p.HasExecutionOrder))
			{
				return false;
			}

			foreach (AbstractCFCElement orgItem in originalImplementationObject.Items.OfType<AbstractCFCElement>())
			{
				int nOrgOrder = originalImplementationObject.GetExecutionOrder(orgItem);
				// Every original element must exist under the same id in the ordered object and
				// hold the same order number; extra elements only in the ordered object are not
				// checked here.
				ICFCItem item = orderedImplementationObject.Find(orgItem.Id);
				if (item == null)
				{
					return false;
				}

				if (nOrgOrder != orderedImplementationObject.GetExecutionOrder(item))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Retrieves the ICFCText belonging to the given pin.
		/// </summary>
		/// <param name="pin">The pin whose according ICFCText is searched</param>
		/// <returns>The ICFCText that belongs to the given pin. <c>Null</c> if nothing was found.</returns>
		internal static ICFCText GetTextForPin(ICFCPin pin)
		{
			// The cast throws if the pin's owner is not a chart element; a pin without an owning
			// list yields null.
			ICFCElement element = (ICFCElement)pin.OwningList?.Owner;
			if (element == null)
			{
				return null;
			}

			if (element is CFCBoxElement || element is CFCSelectorElement || element is CFCComposerElement)
			{
				ICFCText text = null;
				if (element.Inputs.IndexOf(pin) >= 0)
				{
					text = element.Texts[element.Inputs.IndexOf(pin)] as ICFCText;
				}
				else if (element.Outputs.IndexOf(pin) >= 0)
				{
					// Output texts follow all input texts, so the output at position 1 on a box
					// with 3 inputs maps to Texts[4].
					text = element.Texts[element.Inputs.Count + element.Outputs.IndexOf(pin)] as ICFCText;
				}

				return text;
			}
			else if (element is CFCInputElement || element is CFCOutputElement)
			{
				// Input and output elements carry a single text that belongs to their one pin.
				return (ICFCText)element.Texts[0];
			}

			return null;
		}

		/// <summary>
		/// Creates the umbrella name for the special generated global variables of a routed connection.
		/// </summary>
		/// <param name="stSourceEditor">Editor of the origin element of the routed connection.</param>
		/// <param name="stSinkEditor">Editor of the target element of the routed connection.</param>
		/// <param name="stNewText">The original variable name.</param>
		/// <returns>The new routed connection mark name.</returns>
		internal static string CreateRoutedConnectionMarkName(string stSourceEditor, string stSinkEditor, string stNewText)
		{
			// Dashes are replaced by underscores in every part so the name stays a valid
			// identifier; "A-1", "B" and "x" give "From_A_1_to_B_var_x".
			return "From_" + stSourceEditor.Replace('-', '_') + "_to_" + stSinkEditor.Replace('-', '_') + "_var_" + stNewText.Replace('-', '_');
		}

		/// <summary>
		/// Returns all elements on the page with the specific typeguid.
		/// </summary>
		/// <param name="implObj">The implementation object which contains the elements.</param>
		/// <param name="page">The page the elements should lying on.</param>
		/// <param name="searchGuid">The type guid of the elements</param>
		/// <returns>Returnsn all elements on the page with the specific type guid.</returns>
		internal static IEnumerable<ICFCElement> GetPageElements(ICFCImplementationObject implObj, ICFCPage page, Guid searchGuid)
		{
			// Elements are selected by the page they lie on and by exact type guid; items that do
			// not implement ICFCElement2 are never returned.
			var visitor = new CollectItemsVisitor(item => item as ICFCElement2 != null &&
										((ICFCElement2)item).OwningPage == page && TypeGuidAttribute.FromObject(item).Guid == searchGuid);
			implObj.Accept(visitor);
			foreach (ICFCItem item in visitor.Result)
			{
				yield return (ICFCElement)item;
			}
		}

		/// <summary>
		/// Returns all elements on the page.
		/// </summary>
		/// <param name="implObj">The implementation object which contains the elements.</param>
		/// <param name="page">The page the elements should lying on.</param>
		/// <returns>Returnsn all elements on the page.</returns>
		internal static IEnumerable<ICFCElement> GetPageElements(ICFCImplementationObject implObj, ICFCPage page)
		{
			var visitor = new CollectItemsVisitor(item => item as ICFCElement2 != null && ((ICFCElement2)item).OwningPage == page);
			implObj.Accept(visitor);
			foreach (ICFCItem item in visitor.Result)
			{
				yield return (ICFCElement)item;
			}
		}

		/// <summary>
		/// Gets the connected input item of an element's inputs.
		/// </summary>
		/// <param name="implObj">The implementation object to search in.</param>
		/// <param name="element">The element to get the input element at.</param>
		/// <param name="index">The index of the element's input pin.</param>
		/// <returns>The input element connected with the specified element's input. Null if no input element was found.</returns>
		internal static ICFCItem4 GetConnectedInputItem(ICFCImplementationObject implObj, ICFCElement element, int index)
		{
			if (implObj == null)
			{
				throw new ArgumentNullException("implObj");
			}

			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			ICFCItem4 result = null;

			if (index < element.Inputs.Count)
			{
				ICFCPin inputPin = element.Inputs[index] as ICFCPin;
				if (inputPin != null)
				{
					result = GetConnectedInputItem(implObj, inputPin);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the connected input item of an element's input pin.
		/// </summary>
		/// <param name="implObj">The implementation object to search in.</param>
		/// <param name="pin">The element's input pin.</param>
		/// <returns>The input element the element's input pin is connected to. Null if no input pin was found.</returns>
		internal static ICFCItem4 GetConnectedInputItem(ICFCImplementationObject implObj, ICFCPin pin)
		{
			if (implObj == null)
			{
				throw new ArgumentNullException("implObj");
			}

			if (pin == null)
			{
				throw new ArgumentNullException("pin");
			}

			ICFCItem4 result = null;
			var connections = GetAssociatedConnections(implObj, pin);

			// Only an input with exactly one connection yields a source; none or several give
			// null.
			if (connections != null && connections.Count == 1)
			{
				if (connections[0].SourcePin != null)
				{
					result = connections[0].SourcePin.OwningList.Owner as ICFCItem4;
				}
				else
				{
					// Without a resolved source pin the pin is looked up by id; a missing id
					// throws here instead of returning null.
					result = implObj.Find(connections[0].SourcePinId).OwningList.Owner as ICFCItem4;
				}
			}

			return result;
		}

		/// <summary>
		/// checks a certain paramter list, if one of the variables in it is retained
		/// </summary>
		/// <param name="meta"> meta object serving as context (actions within a program might have other objects as their parent</param>
		/// <param name="ParameterListToCheck"> list of parameters to check</param>
		/// <returns>true - at least one of the parameters is retained; false - no parameter is retained</returns>
		internal static bool ParamListContainRetains(IMetaObject meta, ICFCItemList ParameterListToCheck)
		{
			if (meta == null)
			{
				return false;
			}

			if (ParameterListToCheck == null || ParameterListToCheck.Count < 1)
			{
				return false;
			}

			Guid ownerGuid = meta.ObjectGuid;
			IPreCompileContext pcc = Common.GetPrecompileContext(meta.ProjectHandle, ownerGuid);

			var cfcParams = from p in ParameterListToCheck.OfType<ICFCParameter2>()
							where IsRetainParameter(pcc, ownerGuid, p)
							select p;

			// The first retained parameter that supports the retain flag is marked and ends the
			// search; further retained parameters keep their flag unchanged.
			if (cfcParams.Any())
			{
				foreach (ICFCParameter2 param in cfcParams)
				{
					ICFCParameterWithRetain p = param as ICFCParameterWithRetain;
					if (p != null)
					{
						p.IsRetainVariable = true;
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// check, if the given parameter is a VAR_EXTERNAL RETAIN variable
		/// </summary>
		/// <param name="pcc">the pre compile context</param>
		/// <param name="ownerGuid">owner guid</param>
		/// <param name="param">the parameter, retained-state to check</param>
		/// <returns>true, if the given parameter is a VAR_EXTERNAL RETAIN variable</returns>
		internal static bool IsRetainParameter(IPreCompileContext pcc, Guid ownerGuid, ICFCParameter2 param)
		{
			CFCBoxElement box = param.OwningList.Owner as CFCBoxElement;
			if (box == null)
			{
				return false;
			}

			// The variable is looked up as instance name plus parameter, for example "Box1.xIn"; a
			// null precompile context simply yields no retain.
			var infoArray = pcc?.GetIdentifierInfo(ownerGuid, box.Name + "." + param.Identifier);
			if (infoArray != null && infoArray.Any())
			{
				var variable = infoArray[0].Variable;
				if (variable != null && variable.HasFlag(VarFlag.Retain))
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Class MyExprementPosition.
	/// Auxiliary class for structure initialization.
	/// </summary>
	internal class MyExprementPosition : IExprementPosition
	{
		/// <summary>
		/// Position
		/// </summary>
		public long Position { get; set; }

		/// <summary>
		/// Position offset
		/// </summary>
		public short PositionOffset { get; set; }
	}
}

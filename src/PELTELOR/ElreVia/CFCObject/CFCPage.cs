using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Compilation;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.IOMapping;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// CFC-Blatt
	/// </summary>
	[TypeGuid("{CCD3E0F5-8AE3-4237-8D37-0CF1C2D18184}")]
	[StorageVersion("3.5.0.0")]
	public class CFCPage : AbstractCFCItem, ICFCPage
	{
	    /// <summary>
	    /// Owned list with Name in slot 0 and Description in slot 1. Both getters index it
	    /// directly.
	    /// </summary>
	    ICFCItemList _texts;
				
		[DefaultSerialization("MarginWidth")]
		[StorageVersion("3.5.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		int _marginWidth;

		#region Construction & destruction

		public CFCPage()
		{
			_texts = new CFCItemList();
			_texts.Owner = this;

			// Order matters here. On the empty list the Name setter adds at index 0, and the
			// Description setter then sees Count 1 and appends at index 1.
			Name = new CFCText();
			Description = new CFCText();
		}
		#endregion

		#region ICFCExpression-Implementierung

		public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
		{
			return null;
		}
		#endregion

		#region ICFCStatement-Implementierung

		public override string Declarations
		{
			get
			{
				return null;
			}
		}

		public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override string Statements
		{
			get
			{
				return null;
			}
		}

		public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override string StatementsNoErrors
		{
			get
			{
				return null;
			}
		}

		public override string FullStatementsNotImplicit
		{
			get
			{
				return null;
			}
		}

		public override string PragmaStatements
		{
			get 
			{
				return null;
			}
		}

		public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}
		#endregion

		#region ICFCExpression-Implementierung

		public override string GetExpression(int nIndex)
		{
			return null;
		}

		public override bool HasExecutionOrder
		{
			get { return false; }
		}
		
		public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			return null;
		}

		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			return false;
		}
		#endregion

		#region ICFCImplementationItem-Implementierung

		public override void Accept(ICFCItemVisitor visitor)
		{
			if (visitor == null) 
				throw new ArgumentNullException("visitor");

			// The visitor is cast to ICFCItemVisitor2 before Visit is called with this page, so
			// any other visitor type is rejected here with ArgumentException.
			if (!(visitor is ICFCItemVisitor2))
				throw new ArgumentException("You need an ICFCItemVisitor2 in order to visit ICFCPage instances.");

			((ICFCItemVisitor2)visitor).Visit(this);
		}
		#endregion

		#region InputAssistant-Implementierung

		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get 
			{
				// Blätter haben keine eigene Assistent-Kategorie 
				return null;
			}
		}
		#endregion

		[DefaultSerialization("Name")]
		[StorageVersion("3.5.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public ICFCText Name
		{
			get { return (ICFCText)_texts[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (_texts.Count == 0)
					_texts.Add(value);
				else
					_texts[0] = value;
			}
		}

		[DefaultSerialization("Description")]
		[StorageVersion("3.5.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public ICFCText Description
		{
			get { return (ICFCText)_texts[1]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// If Description is set on an empty list, a blank CFCText is first added as a
				// placeholder for Name so the description lands at index 1. With one entry the
				// description is appended; otherwise slot 1 is replaced.
				if (_texts.Count == 0)
				{
					_texts.Add(new CFCText());
					_texts.Add(value);
				}
				else if (_texts.Count == 1)
				{
					_texts.Add(value);
				}
				else
					_texts[1] = value;
			}
		}

		public int MarginWidth
		{
			get { return _marginWidth; }
			set
			{
				// The change event fires only on a real change and carries the old and new value.
				// Setting 10 over 5 reports 5 and 10; setting 5 again raises nothing.
				if (value != _marginWidth)
				{
				    int oldValue = _marginWidth;
					_marginWidth = value;
                    OnItemChanged(new CFCItemChangedEventArgs(this, "MarginWidth", oldValue, value));
				}
			}
		}
	}
}

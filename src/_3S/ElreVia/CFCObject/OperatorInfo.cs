using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Resources;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Order;

using _3S.ElreVia.InputAssistant;
using _3S.ElreVia.Utilities;

namespace _3S.ElreVia.CFCObject
{
	/// <summary>
	/// Hilfsklasse für die Inputassisten
	/// </summary>
	public class OperatorInfo
	{
		private string _stName;
		private bool _bInfix;
		private int _nMinInputPinCount;
		private int _nMaxInputPinCount;

		public OperatorInfo(string stName, bool bInfix, int nMinInputPinCount, int nMaxInputPinCount) 
		{
			_stName = stName;
			_bInfix = bInfix;
			_nMinInputPinCount = nMinInputPinCount;
			_nMaxInputPinCount = nMaxInputPinCount;
		}

		/// <summary>
		/// Name des Operators
		/// </summary>
		public string Name 
		{
			get { return _stName; }
		}

		public bool Infix
		{
			get { return _bInfix; }
		}

		/// <summary>
		/// Minimale Anzahl Eingänge des Operator-Boxes
		/// </summary>
		public int MinInputPinCount
		{
			get { return _nMinInputPinCount; }
		}

		/// <summary>
		/// Maximale Anzahl Eingänge des Operator-Boxes
		/// </summary>
		public int MaxInputPinCount
		{
			get { return _nMaxInputPinCount; }
		}
	}
}

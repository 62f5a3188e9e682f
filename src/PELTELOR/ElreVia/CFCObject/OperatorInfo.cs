using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Resources;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Order;

using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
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

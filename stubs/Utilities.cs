// Stand-in for the host IDE's utility library (PELTELOR.ElreVia.Utilities): the L-collections
// (BCL collections whose Clone deep-copies ICloneable items, so GenericObject2 can clone them),
// LStringBuilder, AddRange for any IList, word boundaries in texts, and a multicast delegate that
// holds its targets weakly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Utilities
{
	public class LList<T> : List<T>, ICloneable
	{
		/// <summary>A new list with a deep copy of each item.</summary>
		public object Clone()
		{
			LList<T> clone = new LList<T>();
			clone.AddRange(this.Select(GenericObject2.DeepCopy));
			return clone;
		}
	}

	public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ICloneable
	{
		public LDictionary()
		{
		}

		public LDictionary(int nCapacity)
			: base(nCapacity)
		{
		}

		LDictionary(int nCapacity, IEqualityComparer<TKey> comparer)
			: base(nCapacity, comparer)
		{
		}

		/// <summary>A new dictionary with a deep copy of each key and value.</summary>
		public object Clone()
		{
			LDictionary<TKey, TValue> clone = new LDictionary<TKey, TValue>(this.Count, this.Comparer);
			foreach (KeyValuePair<TKey, TValue> pair in this)
				clone.Add(GenericObject2.DeepCopy(pair.Key), GenericObject2.DeepCopy(pair.Value));
			return clone;
		}
	}

	public class LHashSet<T> : HashSet<T>, ICloneable
	{
		public LHashSet()
		{
		}

		LHashSet(IEqualityComparer<T> comparer)
			: base(comparer)
		{
		}

		/// <summary>A new set with a deep copy of each item.</summary>
		public object Clone()
		{
			LHashSet<T> clone = new LHashSet<T>(this.Comparer);
			clone.UnionWith(this.Select(GenericObject2.DeepCopy));
			return clone;
		}
	}

	/// <summary>A StringBuilder (which is sealed) behind the host's builder type.</summary>
	public class LStringBuilder
	{
		readonly StringBuilder _sb;

		public LStringBuilder()
			: this(string.Empty)
		{
		}

		public LStringBuilder(string st)
		{
			_sb = new StringBuilder(st);
		}

		public LStringBuilder Append(string st)
		{
			_sb.Append(st);
			return this;
		}

		public LStringBuilder AppendFormat(string stFormat, params object[] args)
		{
			_sb.AppendFormat(stFormat, args);
			return this;
		}

		public LStringBuilder AppendLine(string st)
		{
			_sb.AppendLine(st);
			return this;
		}

		public override string ToString()
		{
			return _sb.ToString();
		}
	}

	public static class CollectionUtilities
	{
		/// <summary>Appends each of items to list.</summary>
		public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
		{
			foreach (T item in items)
				list.Add(item);
		}
	}

	public static class TextUtilities
	{
		/// <summary>
		/// The start of the word that touches nOffset: "abc def" at 5 gives 4. Word characters are
		/// those isWordChar accepts; null means letters, digits and '_'.
		/// </summary>
		public static int FindWordStart(string stText, int nOffset, Func<char, bool> isWordChar)
		{
			isWordChar ??= IsIdentifierChar;
			while (nOffset > 0 && isWordChar(stText[nOffset - 1]))
				nOffset--;
			return nOffset;
		}

		/// <summary>The end (exclusive) of the word that touches nOffset: "abc def" at 5 gives 7.</summary>
		public static int FindWordEnd(string stText, int nOffset, Func<char, bool> isWordChar)
		{
			isWordChar ??= IsIdentifierChar;
			while (nOffset < stText.Length && isWordChar(stText[nOffset]))
				nOffset++;
			return nOffset;
		}

		static bool IsIdentifierChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}
	}

	/// <summary>
	/// An immutable list of handlers whose targets are held weakly, so a subscription does not keep
	/// its subscriber alive; handlers of collected targets are dropped. CombineUnique and Remove
	/// return a new instance, or null when no handler is left.
	/// </summary>
	public sealed class WeakMulticastDelegate
	{
		readonly (WeakReference Target, MethodInfo Method)[] _handlers;

		WeakMulticastDelegate((WeakReference, MethodInfo)[] handlers)
		{
			_handlers = handlers;
		}

		/// <summary>Adds the handlers of value that d does not hold yet.</summary>
		public static WeakMulticastDelegate CombineUnique(WeakMulticastDelegate d, Delegate value)
		{
			var handlers = Live(d).ToList();
			foreach (var h in Split(value))
			{
				if (!handlers.Any(x => Same(x, h)))
					handlers.Add(h);
			}
			return Make(handlers);
		}

		public static WeakMulticastDelegate Remove(WeakMulticastDelegate d, Delegate value)
		{
			var removed = Split(value).ToList();
			return Make(Live(d).Where(x => !removed.Any(h => Same(x, h))));
		}

		/// <summary>Calls each live handler with args.</summary>
		public void Invoke(object[] args)
		{
			foreach (var h in _handlers)
			{
				object target = h.Target.Target;
				if (target != null)
					h.Method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
		}

		static IEnumerable<(WeakReference Target, MethodInfo Method)> Live(WeakMulticastDelegate d)
		{
			return d == null ? Enumerable.Empty<(WeakReference, MethodInfo)>() : d._handlers.Where(h => h.Target.IsAlive);
		}

		static IEnumerable<(WeakReference Target, MethodInfo Method)> Split(Delegate value)
		{
			return value.GetInvocationList().Select(x => (new WeakReference(x.Target), x.Method));
		}

		static bool Same((WeakReference Target, MethodInfo Method) a, (WeakReference Target, MethodInfo Method) b)
		{
			return a.Method == b.Method && a.Target.Target == b.Target.Target;
		}

		static WeakMulticastDelegate Make(IEnumerable<(WeakReference, MethodInfo)> handlers)
		{
			var array = handlers.ToArray();
			return array.Length == 0 ? null : new WeakMulticastDelegate(array);
		}
	}
}

// Stand-in for the host IDE's option storage (PELTELOR.ElreVia.Core.Options): a tree of keys with
// named values per root, in memory.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Options
{
	public enum OptionRoot
	{
		USER
	}

	public interface IOptionKey
	{
		/// <summary>The value stored under stName, or null.</summary>
		object this[string stName] { get; set; }

		/// <summary>The sub key stName; made if it does not exist.</summary>
		IOptionKey CreateSubKey(string stName);

		/// <summary>Whether a value of the given type is stored under stName.</summary>
		bool HasValue(string stName, Type type);
	}

	public interface IOptionStorage
	{
		IOptionKey GetRootKey(OptionRoot root);
	}

	public class OptionKey : IOptionKey
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		readonly Dictionary<string, OptionKey> _subKeys = new Dictionary<string, OptionKey>();

		public object this[string stName]
		{
			get { return _values.TryGetValue(stName, out object value) ? value : null; }
			set { _values[stName] = value; }
		}

		public IOptionKey CreateSubKey(string stName)
		{
			if (!_subKeys.TryGetValue(stName, out OptionKey key))
				_subKeys.Add(stName, key = new OptionKey());
			return key;
		}

		public bool HasValue(string stName, Type type)
		{
			return type.IsInstanceOfType(this[stName]);
		}
	}

	public class OptionStorage : IOptionStorage
	{
		readonly Dictionary<OptionRoot, OptionKey> _roots = new Dictionary<OptionRoot, OptionKey>();

		public IOptionKey GetRootKey(OptionRoot root)
		{
			if (!_roots.TryGetValue(root, out OptionKey key))
				_roots.Add(root, key = new OptionKey());
			return key;
		}
	}
}

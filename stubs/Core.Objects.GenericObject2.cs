// Stand-in for the host IDE's generic persistent object (PELTELOR.ElreVia.Core.Objects): the base
// of the plug-in's stored classes. Clone follows the [DefaultDuplication] of each field and
// property through the class hierarchy; GetSerializableValue reads a [DefaultSerialization] member.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PELTELOR.ElreVia.Core.Objects
{
	public abstract class GenericObject2 : ICloneable
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Func<object, object> s_memberwiseClone = (Func<object, object>)Delegate.CreateDelegate(typeof(Func<object, object>), typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));

		/// <summary>
		/// A new instance of the same type from its parameterless constructor; then each member with
		/// [DefaultDuplication], base class first, gets the original's value: Deep/Clone/Duplicate a
		/// deep copy (ICloneable values and the items of L-collections are cloned), Copy/Normal/
		/// Simple/Shallow a copied value (an object other than a string is copied member by member,
		/// its own members are shared), Reference the same reference. A member without the
		/// attribute keeps what the constructor gave it: such members are owners, caches, event
		/// handlers and the containers behind duplicated properties, and sharing them would tie
		/// the clone to the original. Set through a property, a value passes the property's setter.
		/// </summary>
		public virtual object Clone()
		{
			object clone = Activator.CreateInstance(this.GetType(), Flags | BindingFlags.CreateInstance | BindingFlags.DoNotWrapExceptions, null, null, null);
			foreach (MemberInfo member in Members(this.GetType()))
			{
				DefaultDuplicationAttribute dup = member.GetCustomAttribute<DefaultDuplicationAttribute>(false);
				if (dup != null)
				{
					object value = GetValue(member, this);
					// Deep, Clone and Duplicate are the first three values of DuplicationMethod
					SetValue(member, clone, dup.Method <= DuplicationMethod.Duplicate ? DeepCopy(value)
						: dup.Method == DuplicationMethod.Reference || value == null || value is string || value.GetType().IsValueType ? value
						: s_memberwiseClone(value));
				}
			}
			return clone;
		}

		/// <summary>The value stored under the archive name stValueName.</summary>
		public virtual object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
		{
			MemberInfo member = Members(this.GetType()).FirstOrDefault(m => m.GetCustomAttribute<DefaultSerializationAttribute>(false)?.Name == stValueName);
			if (member == null)
				throw new ArgumentException("No member is stored as " + stValueName, nameof(stValueName));
			return GetValue(member, this);
		}

		/// <summary>A clone of an ICloneable value (strings are kept), otherwise the value itself.</summary>
		internal static T DeepCopy<T>(T value)
		{
			return value is ICloneable c && !(value is string) ? (T)c.Clone() : value;
		}

		static IEnumerable<MemberInfo> Members(Type type)
		{
			Stack<Type> chain = new Stack<Type>();
			for (; type != typeof(GenericObject2); type = type.BaseType)
				chain.Push(type);
			return chain.SelectMany(t => t.GetFields(Flags).Cast<MemberInfo>().Concat(t.GetProperties(Flags).Where(p => p.GetIndexParameters().Length == 0)));
		}

		static object GetValue(MemberInfo member, object o)
		{
			return member is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)member).GetValue(o, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		static void SetValue(MemberInfo member, object o, object value)
		{
			PropertyInfo p = member as PropertyInfo;
			if (p?.SetMethod != null)
				p.SetValue(o, value, BindingFlags.DoNotWrapExceptions, null, null, null);
			else // a field, or a get-only auto property through its backing field
				(member as FieldInfo ?? p.DeclaringType.GetField("<" + p.Name + ">k__BackingField", Flags)).SetValue(o, value);
		}
	}
}

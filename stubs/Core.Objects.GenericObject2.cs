// Stand-in for the host IDE's generic persistent object (PELTELOR.ElreVia.Core.Objects): the base
// of the plug-in's stored classes. Clone follows the [DefaultDuplication] of each field and
// property through the class hierarchy. The stand-in writes no archives, so it is never asked
// for the values to store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PELTELOR.ElreVia.Core.Objects
{
	public abstract class GenericObject2 : ICloneable
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// A new instance of the same type from its parameterless constructor; then each member with
		/// [DefaultDuplication], base class first, gets the original's value: Deep/Clone/Duplicate a
		/// deep copy (ICloneable values and the items of L-collections are cloned), the others the
		/// value itself. A member without the attribute keeps what the constructor gave it: such
		/// members are owners, caches, event handlers and the containers behind duplicated
		/// properties, and sharing them would tie the clone to the original. Set through a
		/// property, a value passes the property's setter.
		/// </summary>
		public virtual object Clone()
		{
			object clone = Activator.CreateInstance(this.GetType(), Flags | BindingFlags.CreateInstance | BindingFlags.DoNotWrapExceptions, null, null, null);
			foreach (MemberInfo member in Members(this.GetType()))
			{
				DefaultDuplicationAttribute dup = member.GetCustomAttribute<DefaultDuplicationAttribute>(false);
				if (dup != null)
				{
					object value = member is FieldInfo f ? f.GetValue(this) : ((PropertyInfo)member).GetValue(this, BindingFlags.DoNotWrapExceptions, null, null, null);
					// Deep, Clone and Duplicate are the first three values of DuplicationMethod
					if (dup.Method <= DuplicationMethod.Duplicate)
						value = DeepCopy(value);
					if (member is FieldInfo field)
						field.SetValue(clone, value);
					else
						((PropertyInfo)member).SetValue(clone, value, BindingFlags.DoNotWrapExceptions, null, null, null);
				}
			}
			return clone;
		}

		/// <summary>Asked by the host's archive writer only, which the stand-in does not have.</summary>
		public virtual object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
		{
			throw new NotSupportedException();
		}

		/// <summary>A clone of an ICloneable value, otherwise the value itself.</summary>
		internal static T DeepCopy<T>(T value)
		{
			return value is ICloneable c ? (T)c.Clone() : value;
		}

		static IEnumerable<MemberInfo> Members(Type type)
		{
			Stack<Type> chain = new Stack<Type>();
			for (; type != typeof(GenericObject2); type = type.BaseType)
				chain.Push(type);
			return chain.SelectMany(t => t.GetFields(Flags).Cast<MemberInfo>().Concat(t.GetProperties(Flags)));
		}
	}
}

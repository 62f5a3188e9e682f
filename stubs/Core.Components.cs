// Stand-in for the host IDE's component framework (PELTELOR.ElreVia.Core.Components): the class
// attributes that register plug-in types (type GUID, system interface, storage version) and the
// start-up callback of system instances. TypeGuidAttribute reads the GUID of an object for real.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
	/// <summary>The persistent identity of a type; each type declares its own (not inherited).</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class TypeGuidAttribute : Attribute
	{
		public TypeGuidAttribute(string stGuid)
		{
			this.Guid = new Guid(stGuid);
		}

		public Guid Guid { get; }

		/// <summary>The attribute declared on the object's own type, or null if it has none.</summary>
		public static TypeGuidAttribute FromObject(object o)
		{
			return (TypeGuidAttribute)GetCustomAttribute(o.GetType(), typeof(TypeGuidAttribute), false);
		}
	}

	/// <summary>Marks a class the host creates once as a system instance.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class SystemInterfaceAttribute : Attribute
	{
		public SystemInterfaceAttribute(string stName)
		{
		}
	}

	/// <summary>The version of the storage format that introduced a type or member.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class StorageVersionAttribute : Attribute
	{
		public StorageVersionAttribute(string stVersion)
		{
		}
	}

	/// <summary>A system instance the host calls once, after it created all of them.</summary>
	public interface ISystemInstanceRequiresInitialization
	{
		void OnAllSystemInstancesAvailable();
	}
}

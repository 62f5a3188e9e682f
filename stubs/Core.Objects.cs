// Stand-in for the host IDE's object model (PELTELOR.ElreVia.Core.Objects): the contracts of
// projects, objects, meta objects and the object manager, the storage attributes the plug-in
// marks its members with, the duplication attribute that GenericObject2.Clone follows, and the
// archive interfaces the plug-in names. The working classes are in Core.Objects.GenericObject2.cs
// and Core.Objects.ObjectManager.cs.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
	/// <summary>How GenericObject2.Clone copies a member.</summary>
	public enum DuplicationMethod
	{
		/// <summary>Deep, Clone, Duplicate: the clone gets a deep copy (ICloneable values are cloned).</summary>
		Deep,
		Clone,
		Duplicate,
		/// <summary>Copy, Normal, Simple, Shallow: the clone gets the value itself.</summary>
		Copy,
		Normal,
		Simple,
		Shallow,
		/// <summary>The clone shares the same reference.</summary>
		Reference
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class DefaultDuplicationAttribute : Attribute
	{
		public DefaultDuplicationAttribute(DuplicationMethod method)
		{
			this.Method = method;
		}

		public DuplicationMethod Method { get; }
	}

	/// <summary>The name of a member in the archive.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class DefaultSerializationAttribute : Attribute
	{
		public DefaultSerializationAttribute(string stName)
		{
		}
	}

	/// <summary>The value a member has when the archive does not hold it.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class StorageDefaultValueAttribute : Attribute
	{
		public StorageDefaultValueAttribute(object value)
		{
		}
	}

	/// <summary>The member may be missing in the archive.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class StorageIgnorableAttribute : Attribute
	{
	}

	public interface IArchiveWriter
	{
	}

	public interface IArchiveReporter
	{
	}

	public interface IArchiveVersionInfo
	{
		/// <summary>The storage version the archive is written for.</summary>
		Version GetTargetVersion(object o);
	}

	public interface IProject
	{
		int Handle { get; }
	}

	public delegate void PrimaryProjectSwitchedEventHandler(IProject oldProject, IProject newProject);

	public interface IUniqueIdGenerator
	{
		long GetNext(bool bPersistent);
	}

	/// <summary>An object of the project tree (POU, application, ...).</summary>
	public interface IObject
	{
		IEmbeddedObject[] EmbeddedObjects { get; }

		IMetaObject MetaObject { get; }

		IUniqueIdGenerator UniqueIdGenerator { get; }
	}

	/// <summary>A part of an object, such as its implementation.</summary>
	public interface IEmbeddedObject
	{
		IObject OwnerObject { get; set; }
	}

	/// <summary>What is known of an object without loading it.</summary>
	public interface IMetaObjectStub
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		Guid ParentObjectGuid { get; }

		Guid[] SubObjectGuids { get; }

		string Name { get; }

		Type ObjectType { get; }

		Type[] EmbeddedObjectTypes { get; }

		object GetProperty(Guid typeGuid);
	}

	/// <summary>A loaded object, for reading or for modification.</summary>
	public interface IMetaObject
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		string Name { get; }

		IObject Object { get; }

		bool IsToModify { get; }

		object GetProperty(Guid typeGuid);

		/// <summary>Adds or replaces the property of the property's type GUID.</summary>
		void AddProperty(object property);
	}

	public class ObjectModifiedEventArgs : EventArgs
	{
		public ObjectModifiedEventArgs(int nProjectHandle, Guid objectGuid)
		{
			this.ProjectHandle = nProjectHandle;
			this.ObjectGuid = objectGuid;
		}

		public int ProjectHandle { get; }

		public Guid ObjectGuid { get; }
	}

	/// <summary>A request to modify an object; a handler may refuse it with Cancel.</summary>
	public class ObjectCancelEventArgs : EventArgs
	{
		public ObjectCancelEventArgs(int nProjectHandle, Guid objectGuid)
		{
			this.ProjectHandle = nProjectHandle;
			this.ObjectGuid = objectGuid;
		}

		public int ProjectHandle { get; }

		public Guid ObjectGuid { get; }

		/// <summary>The reason given to Cancel, or null.</summary>
		public Exception CancelReason { get; private set; }

		public void Cancel(Exception reason)
		{
			this.CancelReason = reason;
		}
	}

	public interface IObjectManager8
	{
		event EventHandler<ObjectCancelEventArgs> ObjectModificationRequested;

		event EventHandler<ObjectModifiedEventArgs> ObjectModified;

		Guid[] GetAllObjects(int nProjectHandle);

		bool ExistsObject(int nProjectHandle, Guid objectGuid);

		IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);

		IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);

		IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);

		void SetObject(IMetaObject mo, bool bSuccess, object oCookie = null);
	}
}

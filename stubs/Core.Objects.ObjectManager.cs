// Stand-in for the host IDE's project store (PELTELOR.ElreVia.Core.Objects): projects by handle,
// objects by GUID with parent and children, meta objects with properties, reading, modifying on
// a copy and storing back, and the modification events. All in memory. The host's own calls
// (CreateProject, AddObject) are plain public members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
	public class Project : IProject
	{
		internal readonly Dictionary<Guid, MetaObject> Objects = new Dictionary<Guid, MetaObject>();

		internal Project(int nHandle)
		{
			this.Handle = nHandle;
		}

		public int Handle { get; }
	}

	/// <summary>Hands out 1, 2, 3, ...</summary>
	public class UniqueIdGenerator : IUniqueIdGenerator
	{
		long _nLast;

		public long GetNext(bool bPersistent)
		{
			return Interlocked.Increment(ref _nLast);
		}
	}

	/// <summary>
	/// Base of the stand-in's project objects. A clone (made for modification) shares the id
	/// generator; subclasses clone their embedded objects.
	/// </summary>
	public class HostObject : IObject, ICloneable
	{
		public IMetaObject MetaObject { get; internal set; }

		public IUniqueIdGenerator UniqueIdGenerator { get; } = new UniqueIdGenerator();

		public virtual IEmbeddedObject[] EmbeddedObjects => Array.Empty<IEmbeddedObject>();

		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	/// <summary>Meta object and stub in one: the stored state of an object, or a copy to modify.</summary>
	public class MetaObject : IMetaObject, IMetaObjectStub
	{
		readonly Dictionary<Guid, object> _properties = new Dictionary<Guid, object>();
		internal readonly List<Guid> Children;

		internal MetaObject(int nProjectHandle, Guid objectGuid, Guid parentGuid, string stName, HostObject obj, List<Guid> children)
		{
			this.ProjectHandle = nProjectHandle;
			this.ObjectGuid = objectGuid;
			this.ParentObjectGuid = parentGuid;
			this.Name = stName;
			this.Object = obj;
			this.Children = children;
			obj.MetaObject = this;
		}

		public int ProjectHandle { get; }

		public Guid ObjectGuid { get; }

		public Guid ParentObjectGuid { get; }

		public Guid[] SubObjectGuids => this.Children.ToArray();

		public string Name { get; }

		public IObject Object { get; }

		public bool IsToModify { get; internal set; }

		public Type ObjectType => this.Object.GetType();

		public Type[] EmbeddedObjectTypes => this.Object.EmbeddedObjects.Select(e => e.GetType()).ToArray();

		public object GetProperty(Guid typeGuid)
		{
			return _properties.TryGetValue(typeGuid, out object property) ? property : null;
		}

		public void AddProperty(object property)
		{
			_properties[TypeGuidAttribute.FromObject(property).Guid] = property;
		}

		/// <summary>A copy to modify: a clone of the object and of each property.</summary>
		internal MetaObject CopyToModify()
		{
			MetaObject copy = new MetaObject(this.ProjectHandle, this.ObjectGuid, this.ParentObjectGuid, this.Name, (HostObject)((HostObject)this.Object).Clone(), this.Children);
			foreach (KeyValuePair<Guid, object> pair in _properties)
				copy._properties.Add(pair.Key, GenericObject2.DeepCopy(pair.Value));
			copy.IsToModify = true;
			return copy;
		}
	}

	public class ObjectManager : IObjectManager8
	{
		readonly Dictionary<int, Project> _projects = new Dictionary<int, Project>();

		public event EventHandler<ObjectCancelEventArgs> ObjectModificationRequested;

		public event EventHandler<ObjectModifiedEventArgs> ObjectModified;

		public Project CreateProject()
		{
			Project project = new Project(_projects.Count + 1);
			_projects.Add(project.Handle, project);
			return project;
		}

		/// <summary>Adds obj as a child of parentGuid (Guid.Empty: top level) and returns its meta object.</summary>
		public MetaObject AddObject(int nProjectHandle, Guid parentGuid, string stName, HostObject obj)
		{
			Project project = _projects[nProjectHandle];
			MetaObject mo = new MetaObject(nProjectHandle, Guid.NewGuid(), parentGuid, stName, obj, new List<Guid>());
			if (parentGuid != Guid.Empty)
				project.Objects[parentGuid].Children.Add(mo.ObjectGuid);
			project.Objects.Add(mo.ObjectGuid, mo);
			return mo;
		}

		public Guid[] GetAllObjects(int nProjectHandle)
		{
			return _projects[nProjectHandle].Objects.Keys.ToArray();
		}

		public bool ExistsObject(int nProjectHandle, Guid objectGuid)
		{
			return this.Find(nProjectHandle, objectGuid) != null;
		}

		public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
		{
			return this.Find(nProjectHandle, objectGuid);
		}

		public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
		{
			return this.Find(nProjectHandle, objectGuid);
		}

		/// <summary>
		/// Raises ObjectModificationRequested (a handler's Cancel reason is thrown) and returns a
		/// copy to modify; SetObject stores it back.
		/// </summary>
		public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
		{
			MetaObject mo = this.Find(nProjectHandle, objectGuid);
			if (mo == null)
				return null;
			ObjectCancelEventArgs e = new ObjectCancelEventArgs(nProjectHandle, objectGuid);
			this.ObjectModificationRequested?.Invoke(this, e);
			if (e.CancelReason != null)
				throw e.CancelReason;
			return mo.CopyToModify();
		}

		/// <summary>
		/// Ends a modification: with bSuccess the copy becomes the stored object and ObjectModified
		/// is raised, without it the copy is dropped. A meta object not open for modification is
		/// left alone.
		/// </summary>
		public void SetObject(IMetaObject mo, bool bSuccess, object oCookie = null)
		{
			if (!(mo is MetaObject copy) || !copy.IsToModify)
				return;
			copy.IsToModify = false;
			if (bSuccess)
			{
				_projects[copy.ProjectHandle].Objects[copy.ObjectGuid] = copy;
				this.ObjectModified?.Invoke(this, new ObjectModifiedEventArgs(copy.ProjectHandle, copy.ObjectGuid));
			}
		}

		MetaObject Find(int nProjectHandle, Guid objectGuid)
		{
			return _projects[nProjectHandle].Objects.TryGetValue(objectGuid, out MetaObject mo) ? mo : null;
		}
	}
}

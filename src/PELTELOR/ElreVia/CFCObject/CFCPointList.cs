/*
 * Holds an ordered, editable list of points in one inner list, with list-style access, lookup by
 * coordinates and a few query helpers. Insert rejects null, and the indexer setter and Add both
 * route through it, so neither can store a null entry. Lookups by point (IndexOf, Contains,
 * Remove) compare only X and Y, so two points with equal coordinates count as the same entry
 * whatever their other state. Removal by index asserts in debug builds that the slot is non-null,
 * and Clear repeats that removal from the end.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{584EFFBC-813E-443A-BF78-AD9C8D49DB41}")]
    [StorageVersion("3.5.3.0")]
    public class CFCPointList: GenericObject2, ICFCPointList
    {
        #region ICFCPointList Members

        public ICFCPoint this[int nIndex]
        {
            get {
                return _innerList[nIndex];
            }
            // Setting an entry is done as an insert followed by a remove of the old entry, so it
            // goes through the same null check as Insert before anything is removed.
            set
            {
                // The insert shifts the old entry up to nIndex + 1, which is why the removal uses
                // that index.
                this.Insert(nIndex, value);
                this.RemoveAt(nIndex + 1);
            }
        }
        /// <summary>
        /// Removal by position; Remove, Clear and the indexer setter all end here, so each of them
        /// runs the debug assertion below.
        /// </summary>
        public void RemoveAt(int nIndex)
        {
            System.Diagnostics.Debug.Assert(this[nIndex] != null);
            _innerList.RemoveAt(nIndex);
        }

        public void Insert(int nIndex, ICFCPoint point)
        {
            if (point == null)
            {
                throw new ArgumentNullException("point");
            }
            _innerList.Insert(nIndex, point);
        }

        public int Count
        {
            get { return _innerList.Count; }
        }

        public void Remove(ICFCPoint point)
        {
            int nIndex = this.IndexOf(point);
            if (nIndex >= 0)
            {
                this.RemoveAt(nIndex);
            }
        }
        public bool Contains(ICFCPoint point)
        {
           return this.IndexOf(point) >= 0;
        }
        public void Clear()
        {
            // Walks backward so each removal leaves the indices still to visit unchanged; an empty
            // list skips the loop entirely.
            for (int i = this._innerList.Count - 1; i >= 0; i--)
            {
                this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Linear search that returns the index of the first point whose X and Y both match, or -1.
        /// For points (1,2),(3,4),(3,4), IndexOf(3, 4) gives 1.
        /// </summary>
        public int IndexOf(int x, int y)
        {
            for (int i = 0; i < this._innerList.Count; i++)
			{
                if(this[i].X == x && this[i].Y == y)
                {
                    return i;
                }
			}
            return -1;
        }

        /// <summary>
        /// Identity and flags play no part: any stored point with the same X and Y matches, and
        /// Contains and Remove inherit this behaviour.
        /// </summary>
        public int IndexOf(ICFCPoint point)
        {
            if (point == null)
            {
                throw new ArgumentNullException("point");
            }
            return this.IndexOf(point.X, point.Y);
        }

        public bool Any(Func<ICFCPoint, bool> predicate)
        {
            return _innerList.Any(predicate);
        }

        public ICFCPoint First(Func<ICFCPoint, bool> predicate)
        {
            return _innerList.First(predicate);
        }

        public ICFCPoint FirstOrDefault(Func<ICFCPoint, bool> predicate)
        {
            return _innerList.FirstOrDefault(predicate);
        }

        public ICFCPoint Last()
        {
            // An empty list yields null rather than an exception.
            if(this.Count == 0)
            {
                return null;
            }
            return this._innerList[this.Count-1];
        }

        public ICFCPoint[] ToArray()
        {
            return _innerList.ToArray();
        }

        public IEnumerable<ICFCPoint> Where(Func<ICFCPoint, bool> predicate)
        {
            return _innerList.Where(predicate);
        }

        public int RemoveAll(Predicate<ICFCPoint> match)
        {
            return this._innerList.RemoveAll(match);
        }

        #endregion

        #region ICollection<ICFCPoint> Members

        /// <summary>
        /// Appends by inserting at Count, so the null check in Insert applies here as well.
        /// </summary>
        public void Add(ICFCPoint point)
        {
            this.Insert(this.Count, point);
        }

        public void CopyTo(ICFCPoint[] array, int arrayIndex)
        {
            ((ICollection)_innerList).CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Unlike the public Remove, which matches by coordinates, this interface version hands the
        /// item to the inner list's own Remove and returns its result.
        /// </summary>
        bool System.Collections.Generic.ICollection<ICFCPoint>.Remove(ICFCPoint item)
        {
            return _innerList.Remove(item);
        }

        #endregion

        #region IEnumerable<ICFCPoint> Members

        System.Collections.Generic.IEnumerator<ICFCPoint> System.Collections.Generic.IEnumerable<ICFCPoint>.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        #endregion

        #region IGenericObject Members

        /// <summary>
        /// The single backing store: entries keep the order in which they were inserted, and every
        /// index used by the members above refers to it.
        /// </summary>
        [DefaultSerialization("InnerList")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.5.3.0")]
        protected LList<ICFCPoint> _innerList = new LList<ICFCPoint>();
        #endregion
    }
}

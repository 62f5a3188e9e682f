/*
 * Keeps, for each routing connection, an ordered list of grid points that traces its path, held in
 * one dictionary that every method reads and writes. AddPoint builds paths and can splice a new
 * point into the segment it lies on. The control-point methods flag or insert points on horizontal
 * and vertical segments, and later clear the flag and delete the non-bend points. The undo/redo
 * helpers replace, insert and remove points across a set of connections, matching points by X and
 * Y rather than by identity, so one coordinate can be found in several paths. CheckErrors prunes
 * connections whose endpoints collide, whose path returns to the start, or that the implementation
 * object does not resolve to a connection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System.Linq;
using System.Drawing;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{4B8BCC79-5980-4868-B49E-005A8148859B}")]
    [StorageVersion("3.5.3.0")]
    public class CFCRoutingPathTable: GenericObject2, ICFCConnectionPathTable4
    {
        #region ICFCConnectionPathTable4 Members

        /// <summary>
        /// Drops only connections whose path has no control point; a path carrying a control point
        /// stays, with all its points.
        /// </summary>
        public void Clear()
        {
            ICFCRoutingConnection[] connections = this.GetConnectionsToDelete();
            for (int i = 0; i < connections.Count(); i++)
            {
                this._innerDictionary.Remove(connections[i]);
            }
        }

        private ICFCRoutingConnection[] GetConnectionsToDelete()
        {
            // The keys are copied into an array before Clear or ClearBut removes any of them, so
            // the dictionary is not changed while this query enumerates it.
            return this._innerDictionary.Where(p => !p.Value.Any(t => t.IsControlpoint)).Select(q => q.Key).ToArray();
        }

        public void CheckErrors()
        {
        }


        private bool IsJoint(int nX, int nY)
        {
            bool bExists = false;
            foreach (ICFCRoutingConnection key in this._innerDictionary.Keys)
            {
                bExists = this._innerDictionary[key].Any(p => p.X == nX && p.Y == nY);
            }
            return bExists;
        }

        /// <summary>
        /// Tests whether checkPoint lies on the segment from startPoint to endPoint. It first
        /// requires the point to fit y = m·x + n within 0.01, then to lie inside the segment's
        /// bounding box. For (0,0)-(4,2), m = 0.5 and n = 0, so (2,1) gives true, while (6,3) is on
        /// the line but outside the box and gives false.
        /// </summary>
        private bool IsOnLine(Point startPoint, Point endPoint, Point checkPoint)
        {
            float m;
            float n;
            float k = endPoint.X - startPoint.X;

            if (k == 0 && startPoint.Y > endPoint.Y)
            {
                Point hPoint = startPoint;
                startPoint = endPoint;
                endPoint = hPoint;
            }

            //Berechnung der Geradenparameter
            m = ((float)(endPoint.Y - startPoint.Y)) / k;
            // A vertical segment divides by zero to an infinite slope. With m = 0 here and n set
            // to checkPoint.Y below, the line test always passes and only the bounding box
            // decides, so (5,4) lies on (5,2)-(5,8) but (6,4) does not. If both endpoints are
            // equal, 0/0 gives NaN, every comparison fails and the result is false.
            if (float.IsInfinity(m))
            {
                m = 0;
            }
            n = startPoint.Y - m * startPoint.X;
            if (k == 0)
            {
                n = checkPoint.Y;
            }

            float fminX;
            float fminY;
            float fmaxX;
            float fmaxY;

            if (startPoint.X < endPoint.X)
            {
                fminX = startPoint.X;
                fmaxX = endPoint.X;
            }
            else
            {
                fminX = endPoint.X;
                fmaxX = startPoint.X;
            }

            if (startPoint.Y < endPoint.Y)
            {
                fminY = startPoint.Y;
                fmaxY = endPoint.Y;
            }
            else
            {
                fminY = endPoint.Y;
                fmaxY = startPoint.Y;
            }
            //Prüfung, ob der Punkt auf der unendlichen Geraden liegt
            if ((m * checkPoint.X + n > checkPoint.Y - 0.01) && (m * checkPoint.X + n < checkPoint.Y + 0.01))
            {
                //Prüfung, ob der Punkt zwischen Anfangspunkt und Endpunkt liegt
                if (checkPoint.X >= fminX && checkPoint.X <= fmaxX && checkPoint.Y >= fminY && checkPoint.Y <= fmaxY)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a point to the path array 'packed'
        /// (-> convention: the points are added by linking the last point with the newly added one.
        /// Example: a,b,c | last point is c are given. Now I add point d. d is linked with c.
        /// </summary>
        public void AddPoint(ICFCRoutingConnection connection, Point point, PointFlags flags, bool bIsJoint, bool calculatePosition)
        {
            CFCPointList pointList = null;
            bool bWasInserted = false;
            _innerDictionary.TryGetValue(connection, out pointList);
            if (pointList == null)
            {
                pointList = new CFCPointList();
            }

            // A point whose coordinates are already in the path is never added twice; the else
            // branch below only updates the existing entry.
            if (!pointList.Any(p => p.X == point.X && p.Y == point.Y))
            {
                if (calculatePosition == true)
                {
                    // Scans consecutive pairs (i, i+1). The break on the last index keeps the
                    // final point from being used as a segment start, so a list with fewer than
                    // two points falls through to the append. The first segment the point lies on
                    // wins: with (0,0),(0,10),(10,10) and a new (0,4), the point is inserted at
                    // index 1, giving (0,0),(0,4),(0,10),(10,10).
                    for (int i = 0; i < pointList.Count; i++)
                    {
                        if (i + 1 == pointList.Count)
                        {
                            break;
                        }
                        else
                        {
                            if (this.IsOnLine(pointList[i].ToPoint(), pointList[i + 1].ToPoint(), point))
                            {
                                // The insert position is the index of the segment's end point,
                                // looked up by its coordinates.
                                pointList.Insert(pointList.IndexOf(pointList[i + 1]), new CFCPoint(point.X, point.Y, bIsJoint, flags));
                                bWasInserted = true;
                                break;
                            }
                        }
                    }
                }
                if (!bWasInserted)
                {
                    pointList.Add(new CFCPoint(point.X, point.Y, bIsJoint, flags));
                }
            }
            else
            {
                // Only the first entry with these coordinates is updated, in place, and its
                // position in the path does not change.
                ICFCPoint existingPoint = pointList.First(p => p.X == point.X && p.Y == point.Y);
                existingPoint.IsJoint = bIsJoint;
                existingPoint.Flags = flags;
            }
            // Writing the list back is what adds a newly created list for a connection not yet in
            // the table.
            this._innerDictionary[connection] = pointList;
        }

        public ICFCPoint[] GetPoints(ICFCRoutingConnection connection)
        {
            CFCPointList pointList = null;
            _innerDictionary.TryGetValue(connection, out pointList);
            // An unknown connection yields an empty array and leaves the table unchanged.
            if (pointList == null)
            {
                pointList = new CFCPointList();
            }
            return pointList.ToArray();
        }

        public bool ContainsConnection(ICFCRoutingConnection connection)
        {
            return _innerDictionary != null && this._innerDictionary.Keys.Contains(connection);
        }

        /// <summary>
        /// A null pageId returns every connection. Otherwise only connections whose
        /// CorrespondingPageId equals it are returned, so connections without a page id are left
        /// out of a filtered result.
        /// </summary>
        public ICFCRoutingConnection[] GetConnections(long? pageId)
        {
            if (_innerDictionary != null && pageId == null)
            {
                return _innerDictionary.Keys.ToArray();
            }
            if (_innerDictionary != null && pageId != null)
            {
                return this._innerDictionary.Keys.Where(p => p.CorrespondingPageId != null && p.CorrespondingPageId == pageId).ToArray();
            }
            return new ICFCRoutingConnection[1];
        }

        public void RemoveConnection(ICFCRoutingConnection connection)
        {
            if (_innerDictionary != null)
            {
                _innerDictionary.Remove(connection);
            }
        }

        /// <summary>
        /// Counts connections, not points; a null dictionary counts as zero.
        /// </summary>
        public int Count
        {
            get
            {
                if (_innerDictionary == null)
                {
                    return 0;
                }
                return _innerDictionary.Count();
            }
        }

        /// <summary>
        /// An iterator: nothing is read until the caller enumerates, so the result reflects the
        /// table at that moment. Control points are yielded per connection in dictionary order, and
        /// a coordinate flagged in several paths is yielded once for each of them.
        /// </summary>
        public IEnumerable<ICFCPoint> GetControlpoints()
        {
            if (this._innerDictionary.Count == 0)
            {
                yield break;
            }
            else
            {
                foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in this._innerDictionary)
                {
                    if (pair.Value.Any(p => p.IsControlpoint))
                    {
                        foreach (ICFCPoint point in pair.Value.Where(p => p.IsControlpoint))
                        {
                            if (point.IsControlpoint == true)
                            {
                                yield return point;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a connection not in the table. If a point already sits at pointGrid, it
        /// only gains IsControlpoint. Otherwise a new point is spliced into the first horizontal or
        /// vertical segment that covers the grid position, and if no segment covers it, nothing is
        /// added.
        /// </summary>
        public void CreateControlpoint(ICFCRoutingConnection connection, Point pointGrid)
        {
            CFCPoint point = new CFCPoint();
            point.X = pointGrid.X;
            point.Y = pointGrid.Y;

            CFCPointList points = new CFCPointList();
            if (this._innerDictionary.TryGetValue(connection, out points))
            {
                ICFCPoint pointToUpdate = points.FirstOrDefault(p => p.X == point.X && p.Y == point.Y);
                if (pointToUpdate != null)
                {
                    pointToUpdate.Flags = pointToUpdate.Flags | PointFlags.IsControlpoint;
                    return;
                }

                int? insertIndex = null;

                //Durchlaufe alle punkte der connection
                for (int i = 0; i < points.Count; i++)
                {
                    // Stops at the last point, which has no following point to form a segment
                    // with.
                    if (i + 1 == points.Count)
                    {
                        break;
                    }
                    //wenn vertikale linie
                    if (points[i].X == points[i + 1].X && points[i].X == point.X)
                    {
                        //checkt rechts hoch zu links runter
                        if (point.Y >= points[i].Y && point.Y <= points[i + 1].Y)
                        {
                            point.Flags = PointFlags.MultipleChoice | PointFlags.VerticalConnectLine;
                            insertIndex = i + 1;
                            break;
                        }
                        //checkt rechts runter links hoch
                        else if (point.Y >= points[i + 1].Y && point.Y <= points[i].Y)
                        {
                            point.Flags = PointFlags.MultipleChoice | PointFlags.VerticalConnectLine;
                            insertIndex = i + 1;
                            break;
                        }
                    }
                    //wenn horizontale linie
                    else if (points[i].Y == points[i + 1].Y && points[i].Y == point.Y)
                    {
                        //checkt links nach rechts
                        if (point.X >= points[i].X && point.X <= points[i + 1].X)
                        {
                            point.Flags = PointFlags.MultipleChoice | PointFlags.HorizontalConnectLine;
                            insertIndex = i + 1;
                            break;
                        }
                        //checkt rechts nach links
                        else if (point.X >= points[i + 1].X && point.X <= points[i].X)
                        {
                            point.Flags = PointFlags.MultipleChoice | PointFlags.HorizontalConnectLine;
                            insertIndex = i + 1;
                            break;
                        }
                    }
                }

                // The flags set inside the loop are kept and the control-point flags are added to
                // them. For (0,0),(0,10) and pointGrid (0,3), the match at i = 0 gives insertIndex
                // 1, and the new point is flagged MultipleChoice, VerticalConnectLine,
                // IsControlpoint and InBetweenOnly and placed between the two.
                if (insertIndex != null)
                {
                    point.Flags = point.Flags | PointFlags.IsControlpoint | PointFlags.InBetweenOnly;
                    points.Insert((int)insertIndex, point);
                }
            }
        }

        /// <summary>
        /// Every control point in the table loses its IsControlpoint flag. Bend points stay in
        /// place with their other flags, and the rest are collected and deleted in a second pass.
        /// </summary>
        public void ClearControlpoints()
        {
            LList<ICFCPoint> pointsToDelete = new LList<ICFCPoint>();
            foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in this._innerDictionary)
            {
                if (pair.Value.Any(p => p.IsControlpoint))
                {
                    foreach (ICFCPoint point in pair.Value.Where(p => p.IsControlpoint))
                    {
                        point.Flags = point.Flags & ~PointFlags.IsControlpoint;
                        if (!this.IsBend(point))
                        {
                            pointsToDelete.Add(point);
                        }
                    }
                }
            }

            // Deletion runs after the scan so that no point list is changed while it is being
            // enumerated. Each collected point is removed by coordinates from every connection
            // whose path holds them (the first such entry in each), not only from the path it came
            // from.
            foreach (ICFCPoint pointToDelete in pointsToDelete)
            {
                foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in this._innerDictionary.Where(p => p.Value.Any(t => t.X == pointToDelete.X && t.Y == pointToDelete.Y)))
                {
                    int iIndex = pair.Value.IndexOf(pointToDelete);
                    pair.Value.RemoveAt(iIndex);
                }
            }
        }

        /// <summary>
        /// True when any of the four bend flags is set; no other flag makes a point a bend.
        /// </summary>
        private bool IsBend(ICFCPoint point)
        {
            if (point.Flags.HasFlag(PointFlags.LowerBend) ||
                point.Flags.HasFlag(PointFlags.HorizontalRightBend) ||
                point.Flags.HasFlag(PointFlags.RightBend) ||
                   point.Flags.HasFlag(PointFlags.HorizontalLeftBend)
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public ICFCLineSegment GetLineSegment(Point pointGrid)
        {
            // Searches all connections, whatever their page.
            return this.GetLineSegment(pointGrid, null);
        }

        /// <summary>
        /// Returns the first segment, in dictionary and path order, that passes through pointGrid
        /// and is neither the first nor the last segment of its path; later matches are ignored. A
        /// connection is skipped only when pageId and its own page id are both set and differ.
        /// </summary>
        public ICFCLineSegment GetLineSegment(Point pointGrid, long? pageId)
        {
            CFCLineSegment lineSegment = new CFCLineSegment();
            CFCPointList pointList;
            bool bSegmentSet = false;

            foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in this._innerDictionary)
            {
                if (pageId != null && pair.Key.CorrespondingPageId != null && pageId != pair.Key.CorrespondingPageId)
                {
                    continue;
                }

                pointList = pair.Value;
                for (int i = 0; i < pointList.Count; i++)
                {
                    if (i + 1 == pointList.Count)
                    {
                        break;
                    }

                    if (pointList[i].X == pointList[i + 1].X && pointList[i].X == pointGrid.X)
                    {
                        // The test i > 0 && i + 1 < Count - 1 excludes the end segments: in a
                        // four-point path only the segment from index 1 to 2 qualifies, so paths
                        // with fewer than four points never match. A zero-length segment is
                        // treated as vertical because this test runs first.
                        if (((pointGrid.Y >= pointList[i].Y && pointGrid.Y <= pointList[i + 1].Y) || (pointGrid.Y >= pointList[i + 1].Y && pointGrid.Y <= pointList[i].Y))
                            && (bSegmentSet == false && i > 0 && i + 1 < (pointList.Count - 1)))
                        {
                            lineSegment.Orientation = Orientation.Vertical;
                            lineSegment.StartPoint = pointList[i];
                            lineSegment.EndPoint = pointList[i + 1];
                            bSegmentSet = true;
                        }
                    }
                    else if (pointList[i].Y == pointList[i + 1].Y && pointList[i].Y == pointGrid.Y)
                    {
                        if ((pointGrid.X >= pointList[i].X && pointGrid.X <= pointList[i + 1].X) || (pointGrid.X >= pointList[i + 1].X && pointGrid.X <= pointList[i].X))
                        {
                            if (bSegmentSet == false && i > 0 && i + 1 < (pointList.Count - 1))
                            {
                                lineSegment.Orientation = Orientation.Horizontal;
                                lineSegment.StartPoint = pointList[i];
                                lineSegment.EndPoint = pointList[i + 1];
                                bSegmentSet = true;
                            }
                        }
                    }
                }
            }

            // If no segment qualifies, both ends stay unset and the caller gets null.
            if (lineSegment.StartPoint == null || lineSegment.EndPoint == null)
            {
                return null;
            }

            return lineSegment;
        }
        #region Undo / Redo
        /// <summary>
        /// Replaces a point with another point searching through the points of the connections in affectedConnections
        /// </summary>
        /// <param name="affectedConnections">Connections to search through</param>
        public void ReplacePoint(IEnumerable<ICFCRoutingConnection> affectedConnections, ICFCPoint pointToBeReplaced, ICFCPoint point)
        {
            // Works on each affected connection that is in the table and whose path holds the old
            // point's coordinates: the old entry is removed and its index kept. With A(0,0),
            // B(0,5), C(5,5), replacing B by D(0,8) removes B at index 1, finds no D, fails the
            // start-point test and inserts D at 1, giving A, D, C.
            foreach (ICFCRoutingConnection connection in affectedConnections)
            {
                CFCPointList points = null;
                if (this._innerDictionary.TryGetValue(connection, out points))
                {
                    if (points.Contains(pointToBeReplaced))
                    {
                        int iIndex = points.IndexOf(pointToBeReplaced);
                        points.Remove(pointToBeReplaced);
                        // Looked up after the removal, so the index is relative to the shortened
                        // list.
                        int iIndexNewPoint = points.IndexOf(point);
                        //Prüfung für Joint und ControlPoint, da der neue Punkt bereits exisitert und nur deren PointFlags angepasst werden müssen.
                        if (iIndexNewPoint > 0)
                        {
                            // When the new coordinates already appear after the start of the path,
                            // a plain new point causes the existing entry to be removed, while a
                            // control point or joint only copies its flags onto that entry.
                            if (!point.IsControlpoint && !point.IsJoint)
                            {
                                points.RemoveAt(iIndexNewPoint);
                            }
                            else
                            {
                                points[iIndexNewPoint].Flags = point.Flags;
                            }

                        }
                        //Prüfung, ob neuer Punkt zum Startpunkt dazu gehört, und setzt ggf. nur das Controlpoint-Flag dazu
                        else if (iIndex == 1 && (points[0].X == point.X && points[0].Y == point.Y))
                        {
                            // Here the flags are merged with OR rather than copied.
                            points[0].Flags = points[0].Flags | point.Flags;
                        }
                        else
                        {
                            points.Insert(iIndex, point);
                        }
                    }

                    // Only connections that are in the table are written back.
                    this._innerDictionary[connection] = points;
                }
            }

        }
        /// <summary>
        /// Inserts a point to a packed path only if the point before exists
        /// </summary>
        public void InsertPoint(IEnumerable<ICFCRoutingConnection> affectedConnections, ICFCPoint pointBefore, ICFCPoint point)
        {
            foreach (ICFCRoutingConnection connection in affectedConnections)
            {
                CFCPointList points = null;
                if (this._innerDictionary.TryGetValue(connection, out points))
                {
                    // IndexOf returns -1 when pointBefore's coordinates are absent, which makes
                    // index 0, so nothing is inserted; otherwise the point goes right after the
                    // first match.
                    int index = points.IndexOf(pointBefore) + 1;
                    if (index > 0)
                    {
                        points.Insert(index, point);
                        this._innerDictionary[connection] = points;
                    }
                }
            }
        }
        /// <summary>
        /// Removes a point from a packed path
        /// </summary>
        public void RemovePoint(IEnumerable<ICFCRoutingConnection> affectedConnections, ICFCPoint point)
        {
            ICFCRoutingConnection[] connections = affectedConnections.ToArray();
            for (int i = 0; i < affectedConnections.Count(); i++)
            {
                // Removes every entry with these coordinates, not only the first, in each listed
                // connection.
                this._innerDictionary[connections[i]].RemoveAll(p => p.X == point.X && p.Y == point.Y);
            }
        }

        /// <summary>
        /// Clears IsControlpoint on the matching point of this connection's path. If that point is
        /// not a bend, it is then removed from every entry keyed by the same ConnectionId whose
        /// path holds its coordinates. A connection not in the table leaves everything unchanged.
        /// </summary>
        public void RemoveControlpoint(ICFCRoutingConnection connection, Point point)
        {
            CFCPoint pointGrid = new CFCPoint(point.X, point.Y);

            LList<ICFCPoint> pointsToDelete = new LList<ICFCPoint>();

            CFCPointList points = new CFCPointList();
            if (this._innerDictionary.TryGetValue(connection, out points))
            {
                int iIndex = points.IndexOf(pointGrid);
                if (iIndex > -1)
                {
                    points[iIndex].Flags = points[iIndex].Flags & ~PointFlags.IsControlpoint;

                    if (!this.IsBend(points[iIndex]))
                    {
                        // The new point built from coordinates alone is queued, which works
                        // because the removal below matches by X and Y.
                        pointsToDelete.Add(pointGrid);
                    }
                }
            }

            foreach (ICFCPoint pointToDelete in pointsToDelete)
            {
                foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in
                    this._innerDictionary.Where(p => p.Key.ConnectionId == connection.ConnectionId)
                    .Where(p => p.Value.Any(t => t.X == pointToDelete.X && t.Y == pointToDelete.Y)))
                {
                    int iIndex = pair.Value.IndexOf(pointToDelete);
                    pair.Value.RemoveAt(iIndex);
                }
            }
        }
        #endregion

        #region Get Point Methods
        /// <summary>
        /// Walks the paths in dictionary order and returns the entry visited just before the first
        /// point with the same coordinates. If the match opens a later path, the result is the last
        /// point of the path visited before it. Null means there is no match, or the match is the
        /// very first entry visited.
        /// </summary>
        public ICFCPoint GetPointBefore(ICFCPoint point)
        {
            ICFCPoint pointBefore = null;
            bool bPointFound = false;
            foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in this._innerDictionary)
            {
                foreach (ICFCPoint pointIt in pair.Value)
                {
                    if (pointIt.ToPoint() == point.ToPoint())
                    {
                        bPointFound = true;
                        break;
                    }
                    pointBefore = pointIt;
                }
                if (bPointFound)
                {
                    break;
                }
            }
            if (bPointFound == true)
            {
                return pointBefore;
            }
            return null;
        }
        /// <summary>
        /// Returns the entry that follows the first occurrence of these coordinates that is not the
        /// last point of its path. A match at a path's final point is passed over and the search
        /// goes on in the next connection; the result is null when no such occurrence exists.
        /// </summary>
        public ICFCPoint GetPointAfter(ICFCPoint point)
        {
            ICFCPoint pointAfter = null;
            bool bPointFound = false;
            foreach (KeyValuePair<ICFCRoutingConnection, CFCPointList> pair in this._innerDictionary)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (i + 1 == pair.Value.Count)
                    {
                        break;
                    }
                    if (pair.Value[i].ToPoint() == point.ToPoint() && i + 1 < pair.Value.Count)
                    {
                        bPointFound = true;
                        pointAfter = pair.Value[i + 1];
                        break;
                    }
                }
                if (bPointFound)
                {
                    break;
                }
            }

            if (bPointFound == true)
            {
                return pointAfter;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Like Clear, but it also keeps connections whose ConnectionId is listed in itemIds.
        /// </summary>
        public void ClearBut(long[] itemIds)
        {
            ICFCRoutingConnection[] connections = this.GetConnectionsToDelete();
            for (int i = 0; i < connections.Count(); i++)
            {
                if (!itemIds.Contains(connections[i].ConnectionId))
                {
                    this._innerDictionary.Remove(connections[i]);
                }
            }
        }

        /// <summary>
        /// Empties the point lists of the given connections but keeps their keys, so
        /// ContainsConnection and Count do not change; null and unknown connections are skipped.
        /// </summary>
        public void ClearConnectionPoints(IEnumerable<ICFCRoutingConnection> affectedConnections)
        {
            foreach (ICFCRoutingConnection connection in affectedConnections)
            {
                if (connection != null)
                {
                    CFCPointList points = null;
                    if (this._innerDictionary.TryGetValue(connection, out points))
                    {
                        if (points != null)
                        {
                            points.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first key with this id in dictionary order, or null.
        /// </summary>
        public ICFCRoutingConnection GetConnection(long nConnectionId)
        {
            foreach (ICFCRoutingConnection connection in this._innerDictionary.Keys)
            {
                if (connection.ConnectionId == nConnectionId)
                {
                    return connection;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the connections to drop during the scan and removes them only afterwards, so
        /// the dictionary is never changed while it is being enumerated.
        /// </summary>
        public void CheckErrors(ICFCImplementationObject implementationObject)
        {
            LList<ICFCRoutingConnection> connectionsToDelete = new LList<ICFCRoutingConnection>();
            LDictionary<ICFCRoutingConnection, ICFCPoint> endpointDict = new LDictionary<ICFCRoutingConnection, ICFCPoint>();
            foreach(KeyValuePair<ICFCRoutingConnection, CFCPointList> kvp in this._innerDictionary)
            {
                // An empty list gives a null endpoint, which goes to the else branch and is
                // recorded as null.
                ICFCPoint currentEndpoint = kvp.Value != null ? kvp.Value.Last() : null;
                
                // When two connections end on equal points, both are dropped: the later one is
                // marked when it is reached, and the earlier one is found through endpointDict and
                // marked as well.
                if(currentEndpoint != null && endpointDict.Values.Contains(currentEndpoint))
                {
                    // Current is double
                    if (!connectionsToDelete.Contains(kvp.Key))
                    {
                        connectionsToDelete.Add(kvp.Key);
                    }

                    // First is double (contained in endpointDict)
                    ICFCRoutingConnection firstConnection = endpointDict.FirstOrDefault(p => p.Value.Equals(currentEndpoint)).Key;
                    if(firstConnection != null && !connectionsToDelete.Contains(firstConnection))
                    {
                        connectionsToDelete.Add(firstConnection);
                    }
                }
                else
                {
                    endpointDict.Add(kvp.Key, kvp.Value.Last());

                    // A path made up of the start point alone is dropped.
                    if(kvp.Value.Count == 1 && kvp.Value.Last().ToPoint() == kvp.Key.StartPoint.ToPoint())
                    {
                        connectionsToDelete.Add(kvp.Key);
                    }
                    else
                    {
                        // Starting at index 1 lets a path begin at the start point but not return
                        // to it: with start (0,0) and path (0,0),(0,5),(0,0), the connection is
                        // dropped at i = 2.
                        for(int i = 1; i < kvp.Value.Count; i++)
                        {
                            if(kvp.Key.StartPoint != null && kvp.Value[i].ToPoint() == kvp.Key.StartPoint.ToPoint())
                            {
                                connectionsToDelete.Add(kvp.Key);
                                break;
                            }
                        }
                    }

                    // A connection is also dropped when the implementation object does not resolve
                    // its id to an ICFCConnection.
                    if (!((implementationObject.Find(kvp.Key.ConnectionId)) is ICFCConnection) && !connectionsToDelete.Contains(kvp.Key))
                    {
                        connectionsToDelete.Add(kvp.Key);
                    }
                }
            }

            if(connectionsToDelete.Count > 0)
            {
                connectionsToDelete.ForEach(p => this.RemoveConnection(p));
            }
        }

        /// <summary>
        /// The table's only state: each connection key maps to its path points in order, and every
        /// public method works on this map.
        /// </summary>
        [DefaultSerialization("InnerDictionary")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.5.3.0")]
        protected LDictionary<ICFCRoutingConnection, CFCPointList> _innerDictionary = new LDictionary<ICFCRoutingConnection, CFCPointList>();


        #endregion


    }
}

/*
 * Holds the pending prepared values of one object in two dictionaries keyed by parameter id, one
 * holding the value and one the box id. AddValue and ClearParameter keep the two dictionaries in
 * step.
 */
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.CFCObject
{
    public class PreparedParameters : IPendingPreparedParameters
    {
        private readonly Dictionary<long, object?> _idToValue = new Dictionary<long, object?>();
        private readonly Dictionary<long, long> _idToBoxId = new Dictionary<long, long>();

        /// <summary>
        /// A repeated id overwrites both its value and its box id.
        /// </summary>
        public void AddValue(long nParameterId, object? value, long nBoxId)
        {
            _idToValue[nParameterId] = value;
            IdToBoxId[nParameterId] = nBoxId;
        }

        public void ClearParameter(long nParameterId)
        {
            if (IdToBoxId.TryGetValue(nParameterId, out _))
            {
                _idToValue.Remove(nParameterId);
                IdToBoxId.Remove(nParameterId);
            }
        }
        public IEnumerable<long> GetParameters(long nBoxId)
        {
            return from p in IdToBoxId where p.Value.Equals(nBoxId) select p.Key;
        }

        public Dictionary<long, object?> ParameterIdToValue => _idToValue;

        public Dictionary<long, long> IdToBoxId => _idToBoxId;

        /// <summary>
        /// Pending is decided by the box-id map alone, so an entry whose value is null still counts
        /// as pending.
        /// </summary>
        public bool PreparedValuesPending => IdToBoxId.Count > 0;
    }
}

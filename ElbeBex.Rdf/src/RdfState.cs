/*
 * Value object describing a device's connection, operating state, work mode, switch state and
 * self-control state, with equality and hashing over all five fields. A new instance starts
 * Disconnected, with the other four fields Unknown.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfState: IEquatable<RdfState>
    {

        public RdfState()
        {
            ConnectionState = RdfConnectionState.Disconnected;
            State = RdfStateEnum.Unknown;
            WorkMode = RdfWorkModeEnum.Unknown;
            SwitchState = RdfSwitchState.Unknown;
            SelfControlState = RdfSelfControlState.Unknown;
        }

        public RdfState(RdfConnectionState connectionState, RdfStateEnum state, RdfSwitchState switchState, RdfWorkModeEnum workMode, RdfSelfControlState selfControlState)
        {
            ConnectionState = connectionState;
            State = state;
            SwitchState = switchState;
            WorkMode = workMode;
            SelfControlState = selfControlState;
        }

        public RdfConnectionState ConnectionState { get; private set; }

        public RdfStateEnum State { get; private set; }

        /// <summary>
        /// Unlike the other fields, WorkMode can be set from outside; because it takes part in
        /// Equals and GetHashCode, changing it while the object sits in a hash-based collection
        /// changes its hash.
        /// </summary>
        public RdfWorkModeEnum WorkMode { get; set; }

        public RdfSwitchState SwitchState { get; private set; }

        public RdfSelfControlState SelfControlState { get; private set; }

        public bool Equals(RdfState other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return ConnectionState == other.ConnectionState && State == other.State && WorkMode == other.WorkMode && SwitchState == other.SwitchState && SelfControlState == other.SelfControlState;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison means an instance of a derived type never equals an RdfState,
            // even when all fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((RdfState) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds the five enum values with multiply-by-397 and XOR; unchecked lets the
                // product wrap instead of throwing.
                var hashCode = (int) ConnectionState;
                hashCode = (hashCode*397) ^ (int) State;
                hashCode = (hashCode*397) ^ (int) WorkMode;
                hashCode = (hashCode*397) ^ (int) SwitchState;
                hashCode = (hashCode*397) ^ (int) SelfControlState;
                return hashCode;
            }
        }

        public static bool operator ==(RdfState left, RdfState right)
        {
            // object.Equals returns true for two nulls, false for one null, and otherwise calls
            // the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(RdfState left, RdfState right)
        {
            return !Equals(left, right);
        }
    }
}

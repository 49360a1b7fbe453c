/*
 * Pairs one TSCDescriptor with the updates received for it: a list of field updates and a list of
 * double values. Both lists can be replaced through their setters. Two series are equal only when
 * they hold the very same descriptor object, and hashing uses that descriptor's Id.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    /// <summary>
    /// Corresponds to a single Series from the TSM.
    /// 
    /// Contains the TSCDescriptor and a list of
    /// ticks with update times and actual values.
    /// </summary>
    internal class TSCSeries : IEquatable<TSCSeries>
    {
        TSCDescriptor descriptor;
        List<BaseFieldUpdate> vals;
        List<double> doubleVals;

        internal TSCSeries(TSCDescriptor descriptor)
        {
            this.descriptor = descriptor;
            vals = new List<BaseFieldUpdate>();
            doubleVals = new List<double>();
        }

        internal TSCDescriptor Descriptor
        {
            get
            {
                return descriptor;
            }
        }

        /// <summary>
        /// The setter swaps the whole list, so callers holding the old list no longer see later
        /// changes.
        /// </summary>
        internal List<BaseFieldUpdate> Vals
        {
            get
            {
                return vals;
            }
            set
            {
                vals = value;
            }
        }

        internal List<double> DoubleVals
        {
            get
            {
                return doubleVals;
            }
            set
            {
                doubleVals = value;
            }
        }

        /// <summary>
        /// Series that are equal share one descriptor and so share its Id, which keeps hashing
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return descriptor.Id;
        }
        public bool Equals(TSCSeries other)
        {
            if (other == null)
            {
                return false;
            }
            // Uses reference identity, so two separate descriptors with identical contents still
            // count as different series.
            return object.ReferenceEquals(descriptor, other.descriptor);
        }
    }
}

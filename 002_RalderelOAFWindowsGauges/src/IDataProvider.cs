using System;
using System.Collections.Generic;

namespace Ralderel.OAF
{
    /// <summary>
    /// Source of live values, handed in by the caller; Chart2DLine polls it.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Returns up to count values that come after latest, from the first value when latest is
        /// null.
        /// </summary>
        IEnumerable<DataValue> Take(DataValue latest, Int32 count);
    }

    /// <summary>
    /// One value of a data provider; Chart2DLine reads strings of the form "Branch,X,Y".
    /// </summary>
    public class DataValue
    {
        public DataValue(Object value)
        {
            Value = value;
        }

        public Object Value { get; }
    }
}

using System;
using System.Collections.Generic;


namespace FlexBench.Primitives
{
    /// <summary>
    /// Byte FIFO of a device session. Bytes handed out by GetFast stay queued until RemoveFast
    /// drops them, and are not handed out twice in between.
    /// </summary>
    public class ByteQueue
    {
        #region Fields
        private readonly List<Byte> _bytes = new List<Byte>();
        // Bytes at the head already handed out since the last removal.
        private Int32 _taken;
        #endregion

        #region Properties
        /// <summary>
        /// Count of queued bytes.
        /// </summary>
        public Int32 Count => _bytes.Count;
        #endregion

        #region Methods
        /// <summary>
        /// Appends bytes at the tail.
        /// </summary>
        public void AddFast(Byte[] data)
        {
            _bytes.AddRange(data);
        }
        /// <summary>
        /// Gets up to count of the queued bytes that follow those already taken; with take set they
        /// count as taken, so the next call goes on after them.
        /// </summary>
        public Byte[] GetFast(Int32 count, Boolean take)
        {
            Int32 size = Math.Max(0, Math.Min(count, _bytes.Count - _taken));
            Byte[] data = _bytes.GetRange(_taken, size).ToArray();
            if(take)
            {
                _taken += size;
            }
            return data;
        }
        /// <summary>
        /// Drops up to count bytes from the head and returns how many went; what was taken and not
        /// dropped is handed out again.
        /// </summary>
        public Int32 RemoveFast(Int32 count)
        {
            Int32 size = Math.Max(0, Math.Min(count, _bytes.Count));
            _bytes.RemoveRange(0, size);
            _taken = 0;
            return size;
        }
        /// <summary>
        /// Drops every queued byte.
        /// </summary>
        public void RemoveAllFast()
        {
            RemoveFast(_bytes.Count);
        }
        #endregion
    }
}

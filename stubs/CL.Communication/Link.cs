// Stand-in for the maker's CL communication library, which can't be had: the link
// abstraction that TALVITOR.Protocols' channels are built on, with only the members they call.
namespace CL.Communication.Link
{
    public enum Direction
    {
        In,
        Out,
        BiDirectional
    }

    /// <summary>
    /// A byte pipe to a device: fixed-size buffers in and out.
    /// </summary>
    public abstract class Link
    {
        public abstract Direction LinkDirection { get; }
        public abstract bool IsOpen { get; }
        public abstract int BufferInSize { get; }
        public abstract int BufferOutSize { get; }

        public abstract void Open();
        public abstract void Close();
        public abstract void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Returns the number of bytes read, 0 when nothing is pending.
        /// </summary>
        public abstract int Read(byte[] buffer, int offset, int count);
    }
}

namespace System.Buffers
{
    /// <summary>
    /// Represents the memory pinning mechanism internally used by the <see cref="System.Memory{T}"/> and <see cref="System.Span{T}"/>.
    /// </summary>
    /// <remarks>
    /// Implement this interface if the memory backed by a buffer represents pinned blocks.
    /// </remarks>
    internal interface IPinnable
    {
        /// <summary>
        /// Returns a <see cref="MemoryHandle"/> that represents a pinned index.
        /// </summary>
        /// <param name="elementIndex">The index at which element will remain pinned until the <see cref="MemoryHandle"/> has been disposed.</param>
        /// <remarks>
        /// It is up to to the implementer of this interface to define the behavior when elements are pinned multiple times.
        /// </remarks>
        MemoryHandle Pin(int elementIndex);

        /// <summary>
        /// Let's the buffer know that its memory is no longer being used.
        /// </summary>
        void Unpin();
    }
}

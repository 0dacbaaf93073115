using System;

namespace System.Buffers
{
    /// <summary>
    /// Represents an owned <see cref="System.Memory{T}"/> whose lifetime may be tracked by determining whether or not it is still referenced.
    /// </summary>
    /// <typeparam name="T">Specifies the element type of the memory.</typeparam>
    /// <remarks>
    /// When the owner is referenced, it is the owner's responsibility to remove itself out of any data structures still
    /// maintaining a reference and then call <see cref="Dispose"/> to signal that it has relinquished its claim. If the
    /// owner is dropped without disposing, the default behavior is that the memory will not be returned to the pool
    /// and will be garbage collected instead.
    /// </remarks>
    internal interface IMemoryOwner<T> : IDisposable
    {
        /// <summary>
        /// Returns a <see cref="System.Memory{T}"/> representing the memory owned by this instance.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">This instance has been disposed</exception>
        Memory<T> Memory { get; }
    }
}

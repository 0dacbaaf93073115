namespace System.Buffers
{
    /// <devdoc><para>Describes the <see cref='T:System.Buffers.OperationStatus'/> result type.</para></devdoc>
    internal enum OperationStatus
    {
        /// <summary> Normal result/data fulfilled. </summary>
        Done = 0,

        /// <summary> Not sufficient memory to store the results. </summary>
        DestinationTooSmall = 1,

        /// <summary> A valid prefix was found, but there needs to be more data to fulfill the request. </summary>
        NeedMoreData = 2,

        /// <summary> Encountered invalid data. </summary>
        InvalidData = 3,
    }
}

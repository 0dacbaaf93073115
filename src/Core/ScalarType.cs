/*
 * Lists element types for numeric data, with Undefined as the zero default.
 */
using System;

namespace RalsaNo.ViMo.Core
{
    /// <summary>
    /// 标量类型
    /// </summary>
    internal enum ScalarType
    {
        Undefined = 0,
        Uint8,
        Int8,
        Uint16,
        Int16,
        Int32,
        Float32,
        Float64,
    }
}

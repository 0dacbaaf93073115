/*
 * Bit flags choosing which per-region measurements a segmentation result carries; each member owns
 * a single distinct bit, so members combine with bitwise OR.
 */
using System;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// 分割区域信息标志
    /// </summary>
    [Flags]
    public enum SegRegionInfoFlag : UInt32
    {
        /// <summary>
        /// None has no bits set, so testing any member against it yields false.
        /// </summary>
        None           = 0,
        Area           = 0x00000001,
        LongSide       = 0x00000002,
        ShortSide      = 0x00000004,
        BoundingRect   = 0x00000008,
        MinAreaRect    = 0x00000010,
        OuterContour   = 0x00000020,
        InnerContours  = 0x00000040,
        GrayMean       = 0x00000080,
        GrayVariance   = 0x00000100,
        GrayRange      = 0x00000200,
        MeanScore      = 0x00000400,
    }
}

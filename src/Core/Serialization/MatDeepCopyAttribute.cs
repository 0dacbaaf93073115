/*
 * Declares a marker attribute that carries no data or settings.
 */
using System;

namespace RalsaNo.ViMo.Core.Serialization
{
    internal class MatDeepCopyAttribute: Attribute
    {
        public MatDeepCopyAttribute()
        {
        }
    }
}

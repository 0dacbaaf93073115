/*
 * Attribute carrying one name string, set by the constructor and read-only afterwards.
 */
using System;

namespace RalsaNo.ViMo.Core.Serialization
{
    internal class ValuePropertyNameAttribute : Attribute
    {
        public ValuePropertyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

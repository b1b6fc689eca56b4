// Stand-in for Xamarin.Android: Java.Util.UUID.
using System;

namespace Java.Util
{
    public class UUID
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        /// <summary>
        /// Malformed text throws FormatException here, not Java's IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => value.ToString();
    }
}

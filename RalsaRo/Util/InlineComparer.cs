/*
 * Compares values by a key taken from the supplied delegate, so sets and dictionaries can dedupe
 * on one property.
 */
using System;
using System.Collections.Generic;

namespace RalsaRo.Util
{
    public class InlineComparer<T> : EqualityComparer<T>
    {
        public InlineComparer(Func<T, object> equalityComparer)
        {
            PropertyExtractor = equalityComparer;
        }

        public override bool Equals(T first, T second)
        {
            // The extracted keys' own Equals and GetHashCode decide; a null key throws
            // NullReferenceException.
            return PropertyExtractor(first).Equals(PropertyExtractor(second));
        }

        public override int GetHashCode(T value)
        {
            return PropertyExtractor(value).GetHashCode();
        }

        private readonly Func<T, object> PropertyExtractor;
    }
}

/*
 * Adapts values between .NET properties and Flex clients. ReduceType narrows nullable, float and
 * date types into plain forms, putting sentinels (empty string, 0, NaN, epoch milliseconds) in
 * place of null. ExpandValue turns only the numeric sentinels back into null; empty strings and
 * epoch values pass through unchanged.
 */
using RalsaRo.Xml;
using System;

namespace RalsaRo.Xml
{
    public class FlexCompatibleSerializer : Serializer
    {
        public override object ExpandValue(Type propertyType, object value)
        {
            // A real 0 stored in an int? also comes back as null, because 0 is its null sentinel.
            if (propertyType == typeof(Int32?) && object.Equals(value, 0))    //int?  
                return null;
            if (propertyType == typeof(UInt32?) && object.Equals(value, 0u))  //uint/unsigned int?
                return null;

            // Both float and double NaN are tested because the boxed value may be either type;
            // object.Equals matches NaN since NaN.Equals(NaN) is true.
            if (propertyType == typeof(float?) && (object.Equals(value, Single.NaN) || object.Equals(value, double.NaN)))
                return null;   //NaN is treated as null
            if (propertyType == typeof(double?) && (object.Equals(value, Single.NaN) || object.Equals(value, Double.NaN)))
                return null;

            return value;
        }

        public override void ReduceType(ref Type propertyType, ref object value)
        {
            //convert the data for Flex compatibility
            /*
            string =>                                null becomes ""
            int? -> int                              null becomes "0"
            float?,double? -> double                 null becomes NaN
            float -> double

            DateTime? -> long (since 1970 in ms), value=0
            DateTime -> long (since 1970 in ms)
            */
            if (propertyType == typeof(String))
            {
                value = value == null ? "" : value;
                return;
            }

            if (propertyType == typeof(Int32?))
            {
                propertyType = typeof(int);
                // A null int? becomes the string "0", while propertyType now reads int.
                value = value == null ? "0" : value;
                return;
            }

            if (propertyType == typeof(float?) || propertyType == typeof(double?))
            {
                propertyType = typeof(double);
                value = value == null ? double.NaN : Convert.ToDouble(value);
                return;
            }

            if (propertyType == typeof(float))
            {
                propertyType = typeof(double);
                if (value != null)
                    value = (double)(float)value;
                return;
            }

            if (propertyType == typeof(DateTime?) || propertyType == typeof(DateTime))
            {
                propertyType = typeof(long);
                if (value == null)
                {
                    value = 0L;
                    return;
                }
                // DateTime subtraction ignores Kind, so a local time is counted as if it were UTC;
                // 1970-01-02 00:00 gives 86400000.
                value = (long)((DateTime)value).Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                return;
            }
            if (propertyType == typeof(DateTimeOffset?) || propertyType == typeof(DateTimeOffset))
            {
                propertyType = typeof(long);
                if (value == null)
                {
                    value = 0L;
                    return;
                }
                // DateTimeOffset subtraction compares UTC instants, so the value's own offset is
                // taken into account.
                value = (long)((DateTimeOffset)value).Subtract(new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromHours(0))).TotalMilliseconds;
                return;
            }
        }
    }
}

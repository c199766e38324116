/*
 * Joins an array's elements with a given separator for the array converters, giving an empty
 * string for null or empty input.
 */
using System;

namespace EBooking
{

    public abstract class ArrayToStringConverter
    {
        public string Convert( object value, string separator )
        {
            // The value must be null or an object array; a string[] also passes through array
            // covariance, but an int[] throws InvalidCastException.
            var arr = ( Object[] )value;
            var result = string.Empty;
            if ( arr != null && arr.Length > 0 )
            {
                result = string.Join( separator, arr );
            }
            return result;
        }
    }

}

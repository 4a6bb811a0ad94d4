/*
 * Provides argument checks that throw a plain Exception, and helpers that trace an exception along
 * with the method that threw it.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace MinoTia.Utilities
{
    public class Guard
    {
        /// <summary>
        /// Non-string objects are checked only for null; a string also fails when it is empty.
        /// </summary>
        public static void IsNullOrEmpty(object obj, string message)
        {
            if(obj == null
                || (obj is string && String.IsNullOrEmpty((string)obj))
                )
                throw new Exception(message);
        }

        public static void Write(Exception ex)
        {
            Trace.Write("Exception : [" + ex.TargetSite + "] " + ex.Message);
        }
        
        public static void WriteLine(Exception ex)
        {
            Trace.WriteLine("Exception : [" + ex.TargetSite + "] " + ex.Message);
        }

        /// <summary>
        /// Throws unless obj's run-time type can be assigned to type; a null obj throws a
        /// NullReferenceException from GetType.
        /// </summary>
        public static void IsNotType(object obj, Type type)
        {
            if (!type.IsAssignableFrom(obj.GetType()))
                throw new Exception("Bad type conversion");
        }
    }
}

/*
 * Assignment helpers that store a new value only when it differs from the current one and report
 * whether it changed, plus a list pool per element type whose lists are cleared when released.
 */
using System;
using System.CodeDom.Compiler;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace TMPro
{
    internal static class SetPropertyUtility
    {
        /// <summary>
        /// Sets a Color struct property field and returns true if the new value was different than the previous value.
        /// </summary>
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            // Compares the four channels with exact float equality.
            if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetEquatableStruct<T>(ref T currentValue, T newValue) where T : System.IEquatable<T>
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        /// <summary>
        /// With no IEquatable constraint, this calls object.Equals, which boxes the struct
        /// argument.
        /// </summary>
        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            // Two nulls count as unchanged; a null current value with a non-null new value is
            // assigned and returns true.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }
    }
    
    internal static class TMP_ListPool<T>
    {
        // Object pool to avoid allocations.
        private static readonly TMP_ObjectPool<List<T>> s_ListPool = new TMP_ObjectPool<List<T>>(null, l => l.Clear());

        public static List<T> Get()
        {
            return s_ListPool.Get();
        }

        public static void Release(List<T> toRelease)
        {
            s_ListPool.Release(toRelease);
        }
    }
}

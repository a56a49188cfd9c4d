/*
 * Extension methods that read a typed value from a non-generic IDictionary by key, returning
 * defaultValue when the key is null or empty (with a logged warning), missing, or holds null. The
 * value readers convert the stored entry through ToString() and the target type's TryParse, so a
 * boxed number and a numeric string both work. C# picks the TryGetValueJ overload from the type of
 * defaultValue.
 */
using UnityEngine;
using System.Collections;

namespace Torteza {
    public static class JsonAccessor {
        /// <summary>
        /// Parsing goes through text, so a stored 3.5 fails int.TryParse and returns defaultValue
        /// instead of truncating, while a stored "7" or boxed 7 both give 7.
        /// </summary>
        public static int TryGetValueJ(this IDictionary obj, string key, int defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }

            int result;
            if (obj.Contains(key) && obj[key] != null && int.TryParse(obj[key].ToString(), out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Named apart from the TryGetValueJ overloads: a literal default like 0 passed to
        /// TryGetValueJ binds to the int version, while this method takes a long default.
        /// </summary>
        public static long TryGetValueLong(this IDictionary obj, string key, long defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }

            long result;
            if (obj.Contains(key) && obj[key] != null && long.TryParse(obj[key].ToString(), out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static float TryGetValueJ(this IDictionary obj, string key, float defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }
            
            float result;
            if (obj.Contains(key) && obj[key] != null && float.TryParse(obj[key].ToString(), out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static double TryGetValueJ(this IDictionary obj, string key, double defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }
            
            double result;
            if (obj.Contains(key) && obj[key] != null && double.TryParse(obj[key].ToString(), out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Any non-null entry is returned as its ToString() text, so a boxed number comes back as
        /// its formatted digits rather than defaultValue.
        /// </summary>
        public static string TryGetValueJ(this IDictionary obj, string key, string defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }

            if (obj.Contains(key) && obj[key] != null)
            {
                return obj[key].ToString();
            }
            return defaultValue;
        }

        public static bool TryGetValueJ(this IDictionary obj, string key, bool defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }

            bool result;

            // bool.TryParse accepts only "True" or "False" in any letter case, with surrounding
            // whitespace allowed, so a stored 1 or "yes" returns defaultValue.
            if (obj.Contains(key) && obj[key] != null && bool.TryParse(obj[key].ToString(), out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Unlike the other readers, a present key's text goes straight to Enum.Parse, which throws
        /// ArgumentException on text that is neither a member name nor a number, rather than
        /// returning defaultValue.
        /// </summary>
        public static T TryGetEnumJ<T>(this IDictionary obj, string key, T defaultValue)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                AppDebug.Log.Warning("[Json] Parse Key Null! - " + obj);
                return defaultValue;
            }

            if (obj.Contains(key))
            {
                return (T)System.Enum.Parse(typeof(T), obj[key].ToString());     
            }
            return defaultValue;
        }
    }
}

using System;
using System.Collections.Generic;

namespace InstallerLogic
{
    /// <summary>
    /// Простые методы для работы с объектами
    /// </summary>
    public static class Ext
    {
        /// <summary>
        /// Для словаря с объектом
        /// </summary>
        /// <typeparam name="T">Тип значения</typeparam>
        /// <param name="dct">Словарь</param>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение</param>
        public static void set<T>(this IDictionary<string, object> dct, string key, T value)
        {
            // Adds or overwrites the key.
            dct[key] = value;
        }
        /// <summary>
        /// Для словаря с объектом
        /// </summary>
        /// <typeparam name="T">Тип значения</typeparam>
        /// <param name="dct">Словарь</param>
        /// <param name="key">Ключ</param>
        /// <param name="defVal">Значение по умолчанию</param>
        /// <returns>Значение</returns>
        public static T get<T>(this IDictionary<string, object> dct, string key, T defVal = default(T))
        {
            object value;
            try
            {
                if (dct.TryGetValue(key, out value))
                {
                    // A value that already is a T is returned as it is; otherwise Convert.ChangeType
                    // turns stored types into T, e.g. a stored long into int; a missing key, null
                    // value, failed cast or overflow gives defVal.
                    if (value is T)
                        return (T)value;
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch
            {
            }

            return defVal;
        }
    }
}

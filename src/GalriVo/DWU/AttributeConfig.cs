/*
 * Represents a named attribute with a list of loosely typed parameters and reads them back as a
 * requested type. Parameters may arrive as any objects. InitParameter converts each one on demand:
 * an exact runtime type match is cast directly, and otherwise the value goes through its string
 * form and is parsed as string, int, float, bool or JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalriVo.DWU
{
    public class AttributeConfig {
        /// <summary>
        /// Constants equal to positions 0 through 4 of the parameters list.
        /// </summary>
        public const int PARAMETER_0 = 0, PARAMETER_1 = 1, PARAMETER_2 = 2, PARAMETER_3 = 3, PARAMETER_4 = 4;
        public string name;
        public List<object> parameters;

        public AttributeConfig() 
        {
            name = string.Empty;
            parameters = new List<object>();
        }

        public AttributeConfig(string name, params object[] parameters) 
        {
            this.name = name;
            // A null params array becomes an empty list, so InitParameter can read Count without a
            // null check.
            if (parameters == null) {
                this.parameters = new List<object>();
            }
            else {
                // The list constructor copies the array, so later changes to the caller's array do
                // not reach this attribute.
                this.parameters = new List<object>(parameters);
            }
        }

        /// <summary>
        /// Leaves paramValue untouched when the index is out of range, the entry is null or
        /// conversion fails, so callers should preset a default.
        /// </summary>
        public void InitParameter<T>(int paramIndex, ref T paramValue)
        {
            if (paramIndex < parameters.Count && parameters[paramIndex] != null)
            {
                // Exact type match is cast directly.
                if (typeof(T) == parameters[paramIndex].GetType())
                {
                    paramValue = (T)parameters[paramIndex];
                }
                else
                {
                    // Every non-matching type is converted from ToString; for example, a boxed
                    // long 5 asked for as int becomes "5" and then parses to 5.
                    string strValue = parameters[paramIndex].ToString();
                    if (typeof(T) == typeof(string))
                    {
                        paramValue = (T)Convert.ChangeType(strValue, typeof(T));
                    }
                    else
                    if (typeof(T) == typeof(int))
                    {
                        int tryParseInt;
                        // A string such as "5.5" fails int parsing, so paramValue keeps its preset
                        // default.
                        if (int.TryParse(parameters[paramIndex].ToString(), out tryParseInt))
                        {
                            paramValue = (T)Convert.ChangeType(tryParseInt, typeof(T));
                        }
                    }
                    else
                    if (typeof(T) == typeof(float))
                    {
                        float tryParseFloat;
                        if (float.TryParse(parameters[paramIndex].ToString(), out tryParseFloat))
                        {
                            paramValue = (T)Convert.ChangeType(tryParseFloat, typeof(T));
                        }
                    }
                    else
                    if (typeof(T) == typeof(bool))
                    {
                        // Unlike the other branches, this one always assigns: "True" or "TRUE"
                        // give true, and any other text, including "1", gives false.
                        paramValue = (T)Convert.ChangeType(strValue.ToLower() == "true" ? true : false, typeof(T));
                    }
                    else
                    {
                        try
                        {
                            // Other target types are parsed as JSON text; a parse failure is
                            // swallowed, so the preset default survives.
                            paramValue = JsonConvert.DeserializeObject<T>(strValue);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}

/*
 * Parses a filter string into FilterField rules. Rules are separated by '|', and each holds four
 * '~'-separated parts: name, comparison, value and value type, with the value text converted
 * according to the fourth part.
 */
using System;
using System.Collections.Generic;

namespace CALVADOR.FrameWork.Query
{
    /// <summary>
    /// 过滤条件工厂类  
    /// </summary>
    public class FilterFactory
    {
        /// <summary>
        /// Create
        /// </summary>
        /// <param name="searchFilter">过滤实体的字符串</param>
        /// <returns></returns>
        public static List<FilterField> Create(string searchFilter)
        {
            List<FilterField> dataFilterRules = new List<FilterField>();
            // Null or empty input gives an empty list, for which CommandFunc returns a null
            // predicate.
            if (string.IsNullOrEmpty(searchFilter))
                return dataFilterRules;

            //searchFilter 对应  propertyName~propertyType~propertyValue~valueType|propertyName~propertyType~propertyValue~valueType
            string[] filters = searchFilter.Split('|');
            if (filters.Length > 0)
            {
                foreach (string filter in filters)
                {
                    string[] filterRule = filter.Split('~');
                    // Rules with any other number of parts are skipped, so a value that contains
                    // '~' or '|' cannot be expressed.
                    if (filterRule.Length != 4)
                        continue;

                    if (filterRule.Length > 0)
                    {
                        FilterField rule = new FilterField();
                        rule.propertyName = filterRule[0];
                        rule.propertyType = filterRule[1];
                        // The type goes first and the value second: "Age~greater~18~int" yields
                        // name Age, comparison greater and the boxed int 18, with qureyType left
                        // null.
                        rule.propertyValue = GetValue(filterRule[3],filterRule[2]);

                        dataFilterRules.Add(rule);
                    }
                }
            }

            return dataFilterRules;
        }

        private static object GetValue(string type, string value)
        {
            object obj = null;
            // Type names match case-sensitively. A failed parse stores the type's default, such as
            // 0, DateTime.MinValue or false, instead of rejecting the rule, and unknown types keep
            // the raw string.
            switch (type)
            {
                case "int":
                    int parseValue;
                    int.TryParse(value, out parseValue);
                    obj = parseValue;
                    break;
                case "string":
                    obj = value;
                    break;
                case "datetime":
                    DateTime parseDateValue;
                    DateTime.TryParse(value, out parseDateValue);
                    obj = parseDateValue;
                    break;
                case "bool":
                    bool parseBoolValue;
                    bool.TryParse(value, out parseBoolValue);
                    obj = parseBoolValue;
                    break;
                default:
                    obj = value;
                    break;
            }
            return obj;
        }
    }
}

/*
 * Formats objects and dictionaries as text for display or export. PrintProperties walks an
 * object's public instance properties through reflection and prints each value with AppendValue,
 * which recurses into collections. PrintDictionaries prints numbered blocks of key/value lines
 * through AppendSimpleValue. ConvertToCsv turns a list of dictionaries into comma-separated rows
 * under one merged header.
 */
using Grasshopper.Kernel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrireMex.Tunnel_Shield
{
    /// <summary>
    /// 所有属性信息打印
    /// </summary>
    public class PrintAll
    {
        /// <summary>
        /// 反射遍历对象的所有公共属性，并将名称和值格式化为字符串
        /// </summary>
        public string PrintProperties(object obj)
        {
            StringBuilder sb = new StringBuilder();
            // Static and non-public properties are left out.
            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (System.Reflection.PropertyInfo property in properties)
            {
                // A getter that throws, such as an indexer read without arguments, affects only
                // that property's line. Because the name is appended after the read, that error
                // line appears without the property name.
                try
                {
                    object value = property.GetValue(obj);

                    sb.Append($"{property.Name}: ");

                    AppendValue(value, sb);
                }
                catch (Exception ex)
                {
                    sb.AppendLine($"无法读取 ({ex.Message})");
                }
            }

            return sb.ToString();
        }

        private void AppendValue(object value, StringBuilder sb, int depth = 0)
        {
            // Strings are tested before IEnumerable so they print whole rather than character by
            // character. A null value fails both tests and falls to the last branch, which prints
            // "null".
            if (value is string || value?.GetType().IsPrimitive == true)
            {
                sb.AppendLine($"{value ?? "null"}");
            }
            else if (value is IEnumerable enumerable)
            {
                // Nested items indent two spaces per level: a list [1, 2] at depth 0 prints "[", "
                // => 1", "  => 2" and "]" on separate lines.
                string indent = new string(' ', depth * 2);
                sb.AppendLine("[");
                bool hasItems = false;

                foreach (object item in enumerable)
                {
                    hasItems = true;
                    sb.Append($"{indent}  => ");
                    AppendValue(item, sb, depth + 1);
                }

                // An empty collection prints "[" followed by "  空集合 ]", without the depth indent.
                sb.AppendLine(hasItems ? $"{indent}]" : "  空集合 ]");
            }
            else
            {
                sb.AppendLine($"{value ?? "null"}");
            }
        }

        /// <summary>
        /// 将包含键值对的字典列表格式化为可读的字符串，每个字典以标题分隔
        /// </summary>
        public string PrintDictionaries(List<Dictionary<string, object>> dictionaries)
        {
            if (dictionaries == null || dictionaries.Count == 0)
                return "无字典数据可打印";

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < dictionaries.Count; i++)
            {
                // Blocks are numbered from 1, and a null dictionary keeps its number and prints
                // "[null]".
                sb.AppendLine($"=== 布板数据 {i + 1} ===");

                Dictionary<string, object> dict = dictionaries[i];
                if (dict == null)
                {
                    sb.AppendLine("  [null]");
                    continue;
                }

                foreach (KeyValuePair<string, object> kvp in dict)
                {
                    sb.Append($"  {kvp.Key}: ");
                    AppendSimpleValue(kvp.Value, sb);
                }

                // A blank line goes only between blocks, not after the last one.
                if (i < dictionaries.Count - 1)
                    sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Example: 3.14159 prints "3.14", 2.0 prints "2", and strings are quoted. Types other than
        /// string, double and int, such as bool or float, print a placeholder.
        /// </summary>
        private static void AppendSimpleValue(object value, StringBuilder sb)
        {
            if (value == null)
            {
                sb.AppendLine("null");
                return;
            }

            switch (value)
            {
                case string s:
                    sb.AppendLine($"\"{s}\"");
                    break;
                case double d:
                    sb.AppendLine(d.ToString("0.##"));
                    break;
                case int i:
                    sb.AppendLine(i.ToString());
                    break;
                default:
                    sb.AppendLine("[不支持的数据类型]");
                    break;
            }
        }

        /// <summary>
        /// 将字典四分数据转换成csv格式
        /// </summary>
        public string ConvertToCsv(List<Dictionary<string, object>> dictList)
        {
            // 空输入检查
            if (dictList == null || dictList.Count == 0)
                return string.Empty;

            // 收集所有唯一表头（允许字典键不一致）
            var headers = dictList.Where(d => d != null)
                                 .SelectMany(d => d.Keys)
                                 .Distinct()
                                 .ToList();

            // 如果没有有效表头，返回空
            if (headers.Count == 0)
                return string.Empty;

            // Headers are the union of keys across the non-null dictionaries, and null
            // dictionaries also produce no row.
            StringBuilder sb = new StringBuilder();

            // 添加表头行
            sb.AppendLine(string.Join(",", headers));

            // 添加数据行
            foreach (var dict in dictList.Where(d => d != null))
            {
                // Missing keys and null values both become empty cells; a value containing a
                // comma, quote or line break is quoted, with its quotes doubled.
                var values = headers.Select(key =>
                    dict.ContainsKey(key) ? dict[key]?.ToString() ?? "" : "")
                    .Select(v => v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? $"\"{v.Replace("\"", "\"\"")}\"" : v);
                sb.AppendLine(string.Join(",", values));
            }

            // Trimming drops the final line break, along with any trailing whitespace in the last
            // cell.
            return sb.ToString().TrimEnd();
        }
    }
}

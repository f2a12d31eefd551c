/*
 * String helpers for the import and export tools: formatting cell values, splitting camel case
 * into words, strict culture-invariant number parsing, and merging, comparing and copying string
 * dictionaries. ToDataTable relies on the key-set check to reject property dictionaries with
 * different keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NextDesignerMathematics.Converters;

namespace NextDesignerImportExport
{
    public static class TextTools
    {
        /// <summary>
        /// A null input is not a double, so it reaches input.ToString() and throws
        /// NullReferenceException.
        /// </summary>
        public static string ToStringOrStringReport(this object input)
        {
            if (!(input is double doubleInput))
            {
                return input.ToString();
            }
            return doubleInput.ToStringReport();
        }

        public static string ToWordsFromCamelCase(this string camelCaseText)
        {
            // Puts a space before a capital that follows a lowercase letter, or that ends a run of
            // capitals and starts a word, then capitalises the first character. "wallHeight" gives
            // "Wall Height" and "XMLFileName" gives "XML File Name"; digits never start a word.
            string name = Regex.Replace(camelCaseText, "((?<=[A-Z])([A-Z])(?=[a-z]))|((?<=[a-z]+)([A-Z]))", " $0", RegexOptions.Compiled).Trim();
            return name.Length > 0 ? char.ToUpper(name.First()) + name.Substring(1) : name;
        }

        public static string CreateWithRemovedWhitespaces(string textToClean)
        {
            return new string(textToClean.Where(x => !char.IsWhiteSpace(x)).ToArray());
        }

        public static double TryGetDouble(this string text)
        {
            // With the invariant culture and NumberStyles.Number, a comma is a group separator, so
            // "1,5" would parse as 15.
            if (text.Contains(","))
            {
                throw new ArgumentException("Couldn't parse properly a number with a comma: " + text);
            }
            // NumberStyles.Number allows a sign, a decimal point and surrounding spaces but no
            // exponent, so "1e-3" only parses on the second try, with NumberStyles.Float.
            if (double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out double result1))
            {
                return result1;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result2))
            {
                return result2;
            }
            throw new ArgumentException("Couldn't parse properly this part to double: " + text);
        }

        public static int TryGetInt(this string text)
        {
            if (text.Contains(",")
                || text.Contains("."))
            {
                throw new ArgumentException("Couldn't parse properly a number with a comma or a dot: " + text);
            }

            // Overflowing input such as "3000000000" fails TryParse and reaches the exception
            // below.
            if (int.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out int result))
            {
                return result;
            }
            throw new ArgumentException("Couldn't parse properly this part to int: " + text);
        }

        /// <summary>
        /// Entries are copied in list order, so a key found in several dictionaries keeps the last
        /// value; an empty list gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> Merge(this List<Dictionary<string, string>> dictionaries)
        {
            var result = new Dictionary<string, string>();
            foreach (Dictionary<string, string> dictionary in dictionaries)
            {
                foreach (var keyValuePair in dictionary)
                {
                    result[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Equal counts, plus every key of a found in b with an equal value, mean both hold the
        /// same entries. Values are compared by ordinal string Equals, which throws if a holds a
        /// null value.
        /// </summary>
        public static bool CheckEquality(this Dictionary<string, string> a, Dictionary<string, string> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var keyValuePairA in a)
            {
                if (!b.TryGetValue(keyValuePairA.Key, out string valueB))
                {
                    return false;
                }

                if (!keyValuePairA.Value.Equals(valueB))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool CheckKeysEquality(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var keyValuePairA in a)
            {
                if (!b.TryGetValue(keyValuePairA.Key, out string valueB))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checking each dictionary against the first is enough, because key-set equality is
        /// transitive. A single dictionary returns true.
        /// </summary>
        public static bool CheckKeysEquality(List<Dictionary<string, string>> dictionaries)
        {
            if (dictionaries.Count < 1)
            {
                throw new ArgumentException("Cannot check keys equality for empty list of dictionaries");
            }

            var first = dictionaries[0];

            for (int i = 1; i < dictionaries.Count; i++)
            {
                if (!CheckKeysEquality(first, dictionaries[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A shallow copy that uses the default string comparer; the key and value strings are
        /// shared.
        /// </summary>
        public static Dictionary<string, string> Clone(this Dictionary<string, string> dictionary)
        {
            var newDict = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> keyValuePair in dictionary)
            {
                newDict.Add(keyValuePair.Key, keyValuePair.Value);
            }

            return newDict;
        }
    }
}

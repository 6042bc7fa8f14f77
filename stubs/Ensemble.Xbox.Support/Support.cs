// Stand-in for the Ensemble.Xbox.Support library (not served anywhere): the small types that the
// Valraria client uses beside ServerRequest and OAuth1, written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace Ensemble.Xbox.Support
{
    public delegate void ResultHandler<T>(T result);

    public delegate void ErrorHandler(string errMsg, Exception error);

    public enum RequestMethod { GET, POST, PUT, DELETE }

    /// <summary>
    /// The support library's own exception; its message is the reason it was created with.
    /// </summary>
    public class ApplicationException : Exception
    {
        public ApplicationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An ordered list of name/value pairs for query strings, forms and JSON bodies. Add appends,
    /// so a name can be given twice; the indexer reads and replaces the first pair of a name.
    /// </summary>
    public class NamedValues : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> pairs = new List<KeyValuePair<string, object>>();

        public int Count { get { return pairs.Count; } }

        public object this[string name]
        {
            get
            {
                int i = pairs.FindIndex(pair => pair.Key == name);
                return (i < 0) ? null : pairs[i].Value;
            }
            set
            {
                int i = pairs.FindIndex(pair => pair.Key == name);
                if (i < 0)
                {
                    Add(name, value);
                }
                else
                {
                    pairs[i] = new KeyValuePair<string, object>(name, value);
                }
            }
        }

        public void Add(string name, object value)
        {
            pairs.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// Returns the pairs as name=value joined by '&amp;', names and values percent-encoded.
        /// </summary>
        public string ToQueryString()
        {
            return string.Join("&", pairs.Select(pair => Encode(pair.Key) + "=" + Encode(ValueText(pair.Value))).ToArray());
        }

        /// <summary>
        /// Reads a form-encoded or query text into pairs, decoding names and values.
        /// </summary>
        public static NamedValues Parse(string text)
        {
            NamedValues values = new NamedValues();
            foreach (string part in text.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split(new[] { '=' }, 2);
                values.Add(Decode(pair[0]), Decode(pair[1]));
            }
            return values;
        }

        internal static string ValueText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// RFC 3986 percent-encoding of UTF-8: only letters, digits and -._~ stay as they are.
        /// </summary>
        internal static string Encode(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? string.Empty))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        internal static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The app-wide destination of failures that no caller handles: they are written to the trace
    /// under the "Error" category.
    /// </summary>
    public static class GlobalErrorHandler
    {
        public static void HandleError(string errMsg, Exception error)
        {
            Trace.WriteLine(errMsg ?? DescribeError(error), "Error");
        }

        public static string DescribeError(Exception error)
        {
            return (error == null) ? "unknown error" : error.GetType().Name + ": " + error.Message;
        }
    }

    public static class Verifier
    {
        /// <summary>
        /// Throws an ApplicationException with the message when the condition does not hold.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new ApplicationException(message);
            }
        }
    }

    public static class StringUtils
    {
        private static readonly string[,] Replacements =
        {
            { "\u2018", "'" }, { "\u2019", "'" }, { "\u201C", "\"" }, { "\u201D", "\"" },
            { "\u2013", "-" }, { "\u2014", "-" }, { "\u2026", "..." }, { "\u00A0", " " }
        };

        /// <summary>
        /// Replaces typographic characters that the console's fonts lack with plain ones; null
        /// stays null.
        /// </summary>
        public static string FixMissingChars(string s)
        {
            if (s == null)
            {
                return null;
            }
            for (int i = 0; i < Replacements.GetLength(0); i++)
            {
                s = s.Replace(Replacements[i, 0], Replacements[i, 1]);
            }
            return s;
        }

        /// <summary>
        /// Case-insensitive; a null string contains nothing.
        /// </summary>
        public static bool Contains(string s, string part)
        {
            return (s != null) && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public interface ISizedItem
    {
        Size Size { get; }
    }

    public static class SizeExtensions
    {
        /// <summary>
        /// Returns the item, among those that pass the filter, whose width and height differ least
        /// from the desired size (the sum of both differences; the first item wins a tie), or the
        /// default when there is none.
        /// </summary>
        public static T GetClosestSizedItem<T>(Size desiredSize, IEnumerable<T> items, Func<T, bool> filter = null) where T : ISizedItem
        {
            T closest = default(T);
            double closestDistance = double.MaxValue;
            foreach (T item in items ?? Enumerable.Empty<T>())
            {
                if (item == null || (filter != null && !filter(item)))
                {
                    continue;
                }
                double distance = Math.Abs(item.Size.Width - desiredSize.Width) + Math.Abs(item.Size.Height - desiredSize.Height);
                if (distance < closestDistance)
                {
                    closest = item;
                    closestDistance = distance;
                }
            }
            return closest;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MelriLor.Core
{
    /// <summary>
    /// Plain JSON over generic containers. Reading gives Dictionary&lt;string, object&gt; for objects,
    /// List&lt;object&gt; for arrays, long for whole numbers, double for other numbers, string, bool
    /// and null. Writing takes the same shapes (any IDictionary, any IEnumerable) and writes any
    /// other value, enums included, as its ToString text.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Returns null for null or malformed text.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            Parser parser = new Parser(json);
            object result;
            if (!parser.TryParseValue(out result))
            {
                return null;
            }
            parser.SkipWhitespace();
            return parser.AtEnd ? result : null;
        }

        /// <summary>
        /// applyFormatting indents the output. Characters outside ASCII are written as \u escapes
        /// unless disableCharacterReEncoding is set. Returns null when the value cannot be written.
        /// </summary>
        public static string Serialize(object obj, bool applyFormatting = false, bool disableCharacterReEncoding = false)
        {
            try
            {
                Serializer serializer = new Serializer(applyFormatting, disableCharacterReEncoding);
                serializer.WriteValue(obj, 0);
                return serializer.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private sealed class Parser
        {
            private readonly string m_json;
            private int m_position;

            public Parser(string json)
            {
                m_json = json;
            }

            public bool AtEnd
            {
                get { return m_position >= m_json.Length; }
            }

            public void SkipWhitespace()
            {
                while (m_position < m_json.Length && char.IsWhiteSpace(m_json[m_position]))
                {
                    m_position++;
                }
            }

            public bool TryParseValue(out object value)
            {
                value = null;
                SkipWhitespace();
                if (AtEnd)
                {
                    return false;
                }

                char c = m_json[m_position];
                switch (c)
                {
                    case '{':
                        return TryParseObject(out value);
                    case '[':
                        return TryParseArray(out value);
                    case '"':
                        string text;
                        bool parsed = TryParseString(out text);
                        value = text;
                        return parsed;
                    case 't':
                        value = true;
                        return TryParseWord("true");
                    case 'f':
                        value = false;
                        return TryParseWord("false");
                    case 'n':
                        return TryParseWord("null");
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return TryParseNumber(out value);
                        }
                        return false;
                }
            }

            private bool TryParseObject(out object value)
            {
                value = null;
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                m_position++;
                SkipWhitespace();
                if (!AtEnd && m_json[m_position] == '}')
                {
                    m_position++;
                    value = dictionary;
                    return true;
                }

                while (true)
                {
                    SkipWhitespace();
                    string key;
                    if (AtEnd || m_json[m_position] != '"' || !TryParseString(out key))
                    {
                        return false;
                    }
                    SkipWhitespace();
                    if (AtEnd || m_json[m_position] != ':')
                    {
                        return false;
                    }
                    m_position++;

                    object item;
                    if (!TryParseValue(out item))
                    {
                        return false;
                    }
                    dictionary[key] = item;

                    SkipWhitespace();
                    if (AtEnd)
                    {
                        return false;
                    }
                    char c = m_json[m_position++];
                    if (c == '}')
                    {
                        value = dictionary;
                        return true;
                    }
                    if (c != ',')
                    {
                        return false;
                    }
                }
            }

            private bool TryParseArray(out object value)
            {
                value = null;
                List<object> list = new List<object>();
                m_position++;
                SkipWhitespace();
                if (!AtEnd && m_json[m_position] == ']')
                {
                    m_position++;
                    value = list;
                    return true;
                }

                while (true)
                {
                    object item;
                    if (!TryParseValue(out item))
                    {
                        return false;
                    }
                    list.Add(item);

                    SkipWhitespace();
                    if (AtEnd)
                    {
                        return false;
                    }
                    char c = m_json[m_position++];
                    if (c == ']')
                    {
                        value = list;
                        return true;
                    }
                    if (c != ',')
                    {
                        return false;
                    }
                }
            }

            private bool TryParseString(out string value)
            {
                value = null;
                StringBuilder builder = new StringBuilder();
                m_position++;
                while (m_position < m_json.Length)
                {
                    char c = m_json[m_position++];
                    if (c == '"')
                    {
                        value = builder.ToString();
                        return true;
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }

                    if (AtEnd)
                    {
                        return false;
                    }
                    char escaped = m_json[m_position++];
                    switch (escaped)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            builder.Append(escaped);
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'u':
                            int code;
                            if (m_position + 4 > m_json.Length
                                || !int.TryParse(m_json.Substring(m_position, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                return false;
                            }
                            builder.Append((char)code);
                            m_position += 4;
                            break;
                        default:
                            return false;
                    }
                }
                return false;
            }

            private bool TryParseNumber(out object value)
            {
                value = null;
                int start = m_position;
                bool isWhole = true;
                while (m_position < m_json.Length)
                {
                    char c = m_json[m_position];
                    if (c == '.' || c == 'e' || c == 'E' || c == '+')
                    {
                        isWhole = false;
                    }
                    else if (c != '-' && (c < '0' || c > '9'))
                    {
                        break;
                    }
                    m_position++;
                }

                string text = m_json.Substring(start, m_position - start);
                long whole;
                if (isWhole && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
                {
                    value = whole;
                    return true;
                }
                double number;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    value = number;
                    return true;
                }
                return false;
            }

            private bool TryParseWord(string word)
            {
                if (string.CompareOrdinal(m_json, m_position, word, 0, word.Length) != 0)
                {
                    return false;
                }
                m_position += word.Length;
                return true;
            }
        }

        private sealed class Serializer
        {
            private readonly StringBuilder m_builder = new StringBuilder();
            private readonly bool m_indent;
            private readonly bool m_keepCharacters;

            public Serializer(bool indent, bool keepCharacters)
            {
                m_indent = indent;
                m_keepCharacters = keepCharacters;
            }

            public override string ToString()
            {
                return m_builder.ToString();
            }

            public void WriteValue(object value, int depth)
            {
                if (value == null)
                {
                    m_builder.Append("null");
                }
                else if (value is string || value is char)
                {
                    WriteString(value.ToString());
                }
                else if (value is bool)
                {
                    m_builder.Append((bool)value ? "true" : "false");
                }
                else if (value is double || value is float || value is decimal)
                {
                    double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (double.IsNaN(number) || double.IsInfinity(number))
                    {
                        throw new ArgumentException("JSON has no value for " + number);
                    }
                    m_builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
                }
                else if (value is int || value is long || value is short || value is sbyte || value is byte || value is uint || value is ushort || value is ulong)
                {
                    m_builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else if (value is IDictionary)
                {
                    WriteObject((IDictionary)value, depth);
                }
                else if (value is IEnumerable)
                {
                    WriteArray((IEnumerable)value, depth);
                }
                else
                {
                    WriteString(value.ToString());
                }
            }

            private void WriteObject(IDictionary dictionary, int depth)
            {
                m_builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                    {
                        m_builder.Append(',');
                    }
                    first = false;
                    NewLine(depth + 1);
                    WriteString(entry.Key.ToString());
                    m_builder.Append(m_indent ? ": " : ":");
                    WriteValue(entry.Value, depth + 1);
                }
                if (!first)
                {
                    NewLine(depth);
                }
                m_builder.Append('}');
            }

            private void WriteArray(IEnumerable items, int depth)
            {
                m_builder.Append('[');
                bool first = true;
                foreach (object item in items)
                {
                    if (!first)
                    {
                        m_builder.Append(',');
                    }
                    first = false;
                    NewLine(depth + 1);
                    WriteValue(item, depth + 1);
                }
                if (!first)
                {
                    NewLine(depth);
                }
                m_builder.Append(']');
            }

            private void NewLine(int depth)
            {
                if (m_indent)
                {
                    m_builder.Append('\n');
                    m_builder.Append(' ', depth * 2);
                }
            }

            private void WriteString(string text)
            {
                m_builder.Append('"');
                foreach (char c in text)
                {
                    switch (c)
                    {
                        case '"':
                            m_builder.Append("\\\"");
                            break;
                        case '\\':
                            m_builder.Append("\\\\");
                            break;
                        case '\b':
                            m_builder.Append("\\b");
                            break;
                        case '\f':
                            m_builder.Append("\\f");
                            break;
                        case '\n':
                            m_builder.Append("\\n");
                            break;
                        case '\r':
                            m_builder.Append("\\r");
                            break;
                        case '\t':
                            m_builder.Append("\\t");
                            break;
                        default:
                            if (c < ' ' || (c > '~' && !m_keepCharacters))
                            {
                                m_builder.Append("\\u");
                                m_builder.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                m_builder.Append(c);
                            }
                            break;
                    }
                }
                m_builder.Append('"');
            }
        }
    }
}

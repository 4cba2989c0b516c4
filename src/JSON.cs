using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace JSON
{
    /// <summary>
    /// Writes and reads the program's files as JSON objects. Values are strings, ints, doubles,
    /// bools and nested objects; lists are kept as objects with a "Length" key, so there are no
    /// arrays and no null.
    /// </summary>
    public static class JSON
    {
        public static void addString(Dictionary<string, object> dict, string key, string value)
        {
            dict[key] = value;
        }

        public static void addInt(Dictionary<string, object> dict, string key, int value)
        {
            dict[key] = value;
        }

        public static void addDouble(Dictionary<string, object> dict, string key, double value)
        {
            dict[key] = value;
        }

        public static void addBool(Dictionary<string, object> dict, string key, bool value)
        {
            dict[key] = value;
        }

        public static void addJson(Dictionary<string, object> dict, string key)
        {
            dict[key] = new Dictionary<string, object>();
        }

        public static void Save(Dictionary<string, object> dict, string path)
        {
            StringBuilder builder = new StringBuilder();
            writeValue(builder, dict);
            File.WriteAllText(path, builder.ToString());
        }

        public static Dictionary<string, object> getData(string content)
        {
            int position = 0;
            return readObject(content, ref position);
        }

        private static void writeValue(StringBuilder builder, object value)
        {
            if (value is string)
            {
                writeString(builder, (string)value);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is Dictionary<string, object>)
            {
                builder.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    writeString(builder, pair.Key);
                    builder.Append(':');
                    writeValue(builder, pair.Value);
                }
                builder.Append('}');
            }
            else if (value is double)
            {
                // "R" keeps every digit, and the invariant culture keeps the decimal point.
                builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static void writeString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }

        private static Dictionary<string, object> readObject(string content, ref int position)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            expect(content, ref position, '{');
            skipWhitespace(content, ref position);
            if (content[position] == '}')
            {
                position++;
                return dict;
            }
            while (true)
            {
                string key = readString(content, ref position);
                expect(content, ref position, ':');
                dict[key] = readValue(content, ref position);
                skipWhitespace(content, ref position);
                if (content[position] != ',')
                {
                    expect(content, ref position, '}');
                    return dict;
                }
                position++;
            }
        }

        private static object readValue(string content, ref int position)
        {
            skipWhitespace(content, ref position);
            char c = content[position];
            if (c == '{')
                return readObject(content, ref position);
            if (c == '"')
                return readString(content, ref position);
            if (string.CompareOrdinal(content, position, "true", 0, 4) == 0)
            {
                position += 4;
                return true;
            }
            if (string.CompareOrdinal(content, position, "false", 0, 5) == 0)
            {
                position += 5;
                return false;
            }

            int start = position;
            while (position < content.Length && "+-0123456789.eE".IndexOf(content[position]) >= 0)
                position++;
            if (position == start)
                throw new FormatException("Unexpected '" + c + "' at " + start);
            string number = content.Substring(start, position - start);
            int whole;
            // Whole numbers come back as int, because the callers put them into int members.
            if (int.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
                return whole;
            return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string readString(string content, ref int position)
        {
            expect(content, ref position, '"');
            StringBuilder builder = new StringBuilder();
            while (content[position] != '"')
            {
                char c = content[position++];
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                c = content[position++];
                switch (c)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u':
                        builder.Append((char)int.Parse(content.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        position += 4;
                        break;
                    default: builder.Append(c); break;
                }
            }
            position++;
            return builder.ToString();
        }

        private static void expect(string content, ref int position, char c)
        {
            skipWhitespace(content, ref position);
            if (content[position] != c)
                throw new FormatException("Expected '" + c + "' at " + position);
            position++;
        }

        private static void skipWhitespace(string content, ref int position)
        {
            while (char.IsWhiteSpace(content[position]))
                position++;
        }
    }
}

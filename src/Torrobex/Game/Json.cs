/*
 * Turns JSON text into plain .NET objects and back. Deserialize runs a recursive-descent Parser
 * with one pos cursor: ParseValue peeks the next non-space character and dispatches to the object,
 * array, string, literal or number reader, and these call ParseValue again for nested values.
 * Serialize walks an object graph through Write, which picks the output form by runtime type, and
 * WriteString escapes every string and key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Torrobex.Game {
/// <summary>
/// MiniJSON-style reader/writer. Objects come back as Dictionary&lt;string, object&gt;, arrays as
/// List&lt;object&gt;, whole numbers as boxed int (long when too big), others as double.
/// </summary>
public static class Json
{
    public static object Deserialize(string json)
    {
        if (json == null)
            return null;
        // After one value, only whitespace may remain. For "1 2" the parser stops at position 1
        // and skips to 2, and the mismatch with length 3 throws.
        Parser p = new Parser(json);
        object o = p.ParseValue();
        p.SkipWhite();
        if (p.pos != json.Length)
            throw new FormatException("Json: trailing characters at " + p.pos);
        return o;
    }

    public static string Serialize(object obj)
    {
        StringBuilder sb = new StringBuilder();
        Write(sb, obj);
        return sb.ToString();
    }

    class Parser
    {
        readonly string s;
        /// <summary>
        /// Shared cursor into s. Every reader leaves it just past what it consumed, and Deserialize
        /// reads it for the trailing check.
        /// </summary>
        public int pos;

        public Parser(string s) { this.s = s; }

        public void SkipWhite()
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        char Next()
        {
            SkipWhite();
            if (pos >= s.Length)
                throw new FormatException("Json: unexpected end");
            return s[pos];
        }

        void Expect(string word)
        {
            // Ordinal comparison of the whole literal at pos, so "nul" or "nulL" is rejected;
            // ParseValue only checked the first letter.
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
                throw new FormatException("Json: bad token at " + pos);
            pos += word.Length;
        }

        public object ParseValue()
        {
            char c = Next();
            switch (c)
            {
                case '{': return ParseObject();
                case '[': return ParseArray();
                case '"': return ParseString();
                case 't': Expect("true"); return true;
                case 'f': Expect("false"); return false;
                case 'n': Expect("null"); return null;
                // Anything else is tried as a number. A character outside the number set leaves an
                // empty run, which throws there.
                default: return ParseNumber();
            }
        }

        Dictionary<string, object> ParseObject()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            pos++;
            if (Next() == '}') { pos++; return d; }
            while (true)
            {
                if (Next() != '"')
                    throw new FormatException("Json: key expected at " + pos);
                string key = ParseString();
                if (Next() != ':')
                    throw new FormatException("Json: ':' expected at " + pos);
                pos++;
                // A repeated key keeps its last value, since the indexer overwrites.
                d[key] = ParseValue();
                char c = Next();
                // The delimiter is consumed before it is checked, so the error position subtracts
                // one to point at the offending character.
                pos++;
                if (c == '}') return d;
                if (c != ',')
                    throw new FormatException("Json: ',' expected at " + (pos - 1));
            }
        }

        List<object> ParseArray()
        {
            List<object> l = new List<object>();
            pos++;
            // Handles "[]" and "[ ]". Without it, the loop would try to parse ']' as a value and
            // fail in ParseNumber.
            if (Next() == ']') { pos++; return l; }
            while (true)
            {
                l.Add(ParseValue());
                char c = Next();
                pos++;
                if (c == ']') return l;
                if (c != ',')
                    throw new FormatException("Json: ',' expected at " + (pos - 1));
            }
        }

        string ParseString()
        {
            StringBuilder sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= s.Length)
                    throw new FormatException("Json: unterminated string");
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[pos++];
                switch (e)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    // Other escapes yield the escaped character itself, which covers \", \\ and
                    // \/.
                    default: sb.Append(e); break;
                }
            }
        }

        object ParseNumber()
        {
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
            string num = s.Substring(start, pos - start);
            if (num.Length == 0)
                throw new FormatException("Json: unexpected character at " + start);
            // With no '.', 'e' or 'E' the number is an integer. "42" gives int 42, "3000000000"
            // exceeds the int range and stays long, and "1e3" gives double 1000.
            if (num.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0)
            {
                long l = long.Parse(num, CultureInfo.InvariantCulture);
                if (l >= int.MinValue && l <= int.MaxValue)
                    return (int)l;
                return l;
            }
            return double.Parse(num, CultureInfo.InvariantCulture);
        }
    }

    static void Write(StringBuilder sb, object o)
    {
        if (o == null) { sb.Append("null"); return; }
        if (o is string) { WriteString(sb, (string)o); return; }
        if (o is bool) { sb.Append((bool)o ? "true" : "false"); return; }
        if (o is IDictionary)
        {
            IDictionary d = (IDictionary)o;
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry e in d)
            {
                if (!first) sb.Append(',');
                first = false;
                // Keys go through ToString, so an int key 5 is written as "5" and comes back as a
                // string key.
                WriteString(sb, e.Key.ToString());
                sb.Append(':');
                Write(sb, e.Value);
            }
            sb.Append('}');
            return;
        }
        if (o is IList)
        {
            sb.Append('[');
            bool first = true;
            foreach (object v in (IList)o)
            {
                if (!first) sb.Append(',');
                first = false;
                Write(sb, v);
            }
            sb.Append(']');
            return;
        }
        // Enums are caught before the integer checks and written as their names, so Gems becomes
        // "Gems" and reads back as a string, not a number.
        if (o is Enum) { WriteString(sb, o.ToString()); return; }
        if (o is char) { WriteString(sb, o.ToString()); return; }
        // The "R" format round-trips, so parsing the text gives back the same value. The invariant
        // culture keeps '.' as the decimal point.
        if (o is float) { sb.Append(((float)o).ToString("R", CultureInfo.InvariantCulture)); return; }
        if (o is double) { sb.Append(((double)o).ToString("R", CultureInfo.InvariantCulture)); return; }
        if (o is int || o is long || o is short || o is byte || o is sbyte || o is uint || o is ulong ||
            o is ushort || o is decimal)
        {
            sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
            return;
        }
        WriteString(sb, o.ToString());
    }

    static void WriteString(StringBuilder sb, string str)
    {
        sb.Append('"');
        foreach (char c in str)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else
                        sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
}

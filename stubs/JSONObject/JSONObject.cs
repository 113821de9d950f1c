// Stands in for the JSONObject library (v1, Defective Studios / Matt Schoen), which the app uses
// for its cache records, the server's answers and the page bindings. Only the members that the
// app calls are here; they parse and print JSON for real. Strings are unescaped when parsed and
// escaped again when printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public string str;
    public float n;
    public bool b;

    /// <summary>
    /// These lists are private in this stub, whereas the library exposes list and keys as public
    /// fields that callers can read and change directly.
    /// </summary>
    private List<JSONObject> list;
    private List<string> keys;

    public JSONObject()
    {
    }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY || t == Type.OBJECT)
        {
            list = new List<JSONObject>();
        }
        if (t == Type.OBJECT)
        {
            keys = new List<string>();
        }
    }

    public JSONObject(bool b)
    {
        type = Type.BOOL;
        this.b = b;
    }

    public JSONObject(float f)
    {
        type = Type.NUMBER;
        n = f;
    }

    /// <summary>
    /// Parses the text; every caller asks for no depth limit (maxDepth -2, storeExcessLevels false).
    /// In strict mode the text must be an object or an array. Text that
    /// isn't JSON gives a NULL object.
    /// </summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        // maxDepth and storeExcessLevels are ignored here, so the whole text is parsed however
        // deeply it nests; in the library they limit how deep nested values are parsed.
        if (str == null)
        {
            return;
        }
        string text = str.Trim(' ', '\r', '\n', '\t', '\uFEFF');
        if (strict && (text.Length == 0 || (text[0] != '{' && text[0] != '[')))
        {
            UnityEngine.Debug.LogWarning("Improper (strict) JSON formatting. First character must be [ or {");
            return;
        }
        Parser parser = new Parser(text);
        JSONObject parsed;
        if (parser.TryParseDocument(out parsed))
        {
            CopyFrom(parsed);
        }
    }

    public static JSONObject nullJO
    {
        get { return new JSONObject(Type.NULL); }
    }

    public static JSONObject CreateStringObject(string val)
    {
        JSONObject obj = new JSONObject(Type.STRING);
        obj.str = val;
        return obj;
    }

    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsObject { get { return type == Type.OBJECT; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public bool IsBool { get { return type == Type.BOOL; } }

    /// <summary>The number of elements or fields; -1 for a value that is not a container.</summary>
    public int Count
    {
        get { return list == null ? -1 : list.Count; }
    }

    public JSONObject this[int index]
    {
        get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
    }

    /// <summary>The value of the first field with this name, or null.</summary>
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT || keys == null)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    /// <summary>Appends an element; a value that is not an array becomes an empty array first.</summary>
    public void Add(JSONObject obj)
    {
        if (obj == null)
        {
            return;
        }
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            list = new List<JSONObject>();
            keys = null;
        }
        list.Add(obj);
    }

    public void Add(string str)
    {
        Add(CreateStringObject(str));
    }

    /// <summary>Appends a field; a value that is not an object becomes an object first (an array's
    /// elements keep their places under the keys "0", "1", ...).</summary>
    public void AddField(string name, JSONObject obj)
    {
        if (obj == null)
        {
            return;
        }
        if (type != Type.OBJECT)
        {
            keys = new List<string>();
            if (type == Type.ARRAY)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    keys.Add(i.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                list = new List<JSONObject>();
            }
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj);
    }

    public void AddField(string name, string val)
    {
        AddField(name, CreateStringObject(val));
    }

    public void AddField(string name, bool val)
    {
        AddField(name, new JSONObject(val));
    }

    public string Print(bool pretty = false)
    {
        StringBuilder builder = new StringBuilder();
        Print(builder, pretty, 0);
        return builder.ToString();
    }

    public override string ToString()
    {
        return Print();
    }

    private void CopyFrom(JSONObject other)
    {
        type = other.type;
        str = other.str;
        n = other.n;
        b = other.b;
        list = other.list;
        keys = other.keys;
    }

    private void Print(StringBuilder builder, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING:
                AppendQuoted(builder, str);
                break;
            case Type.NUMBER:
                if (float.IsPositiveInfinity(n))
                {
                    builder.Append("\"INFINITY\"");
                }
                else if (float.IsNegativeInfinity(n))
                {
                    builder.Append("\"NEGINFINITY\"");
                }
                else if (float.IsNaN(n))
                {
                    builder.Append("\"NaN\"");
                }
                else
                {
                    builder.Append(n.ToString("R", CultureInfo.InvariantCulture));
                }
                break;
            case Type.BOOL:
                builder.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObject = type == Type.OBJECT;
                builder.Append(isObject ? '{' : '[');
                int count = list == null ? 0 : list.Count;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append(',');
                    }
                    if (pretty)
                    {
                        builder.Append('\n').Append('\t', depth + 1);
                    }
                    if (isObject)
                    {
                        AppendQuoted(builder, keys[i]);
                        builder.Append(':');
                        if (pretty)
                        {
                            builder.Append(' ');
                        }
                    }
                    list[i].Print(builder, pretty, depth + 1);
                }
                if (pretty && count > 0)
                {
                    builder.Append('\n').Append('\t', depth);
                }
                builder.Append(isObject ? '}' : ']');
                break;
            default:
                builder.Append("null");
                break;
        }
    }

    // A JSON string literal; the Coherent UI stand-in prints its calls into the page with it too.
    internal static void AppendQuoted(StringBuilder builder, string text)
    {
        builder.Append('"');
        if (text != null)
        {
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
        }
        builder.Append('"');
    }

    private sealed class Parser
    {
        private readonly string text;
        private int pos;

        public Parser(string text)
        {
            this.text = text;
        }

        public bool TryParseDocument(out JSONObject result)
        {
            result = null;
            try
            {
                result = ParseValue();
                SkipWhitespace();
                return pos == text.Length;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private JSONObject ParseValue()
        {
            SkipWhitespace();
            if (pos >= text.Length)
            {
                throw new FormatException("Unexpected end of JSON text.");
            }
            char c = text[pos];
            switch (c)
            {
                case '{':
                    return ParseObject();
                case '[':
                    return ParseArray();
                case '"':
                    return CreateStringObject(ParseString());
                case 't':
                    Expect("true");
                    return new JSONObject(true);
                case 'f':
                    Expect("false");
                    return new JSONObject(false);
                case 'n':
                    Expect("null");
                    return new JSONObject(Type.NULL);
                default:
                    return new JSONObject(ParseNumber());
            }
        }

        private JSONObject ParseObject()
        {
            JSONObject obj = new JSONObject(Type.OBJECT);
            pos++;
            SkipWhitespace();
            if (Peek() == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                SkipWhitespace();
                if (Peek() != '"')
                {
                    throw new FormatException("Expected a field name.");
                }
                string name = ParseString();
                SkipWhitespace();
                if (Peek() != ':')
                {
                    throw new FormatException("Expected ':'.");
                }
                pos++;
                JSONObject value = ParseValue();
                obj.keys.Add(name);
                obj.list.Add(value);
                SkipWhitespace();
                char c = Peek();
                pos++;
                if (c == '}')
                {
                    return obj;
                }
                if (c != ',')
                {
                    throw new FormatException("Expected ',' or '}'.");
                }
            }
        }

        private JSONObject ParseArray()
        {
            JSONObject arr = new JSONObject(Type.ARRAY);
            pos++;
            SkipWhitespace();
            if (Peek() == ']')
            {
                pos++;
                return arr;
            }
            while (true)
            {
                JSONObject value = ParseValue();
                arr.list.Add(value);
                SkipWhitespace();
                char c = Peek();
                pos++;
                if (c == ']')
                {
                    return arr;
                }
                if (c != ',')
                {
                    throw new FormatException("Expected ',' or ']'.");
                }
            }
        }

        private string ParseString()
        {
            pos++;
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                if (pos >= text.Length)
                {
                    throw new FormatException("Unterminated string.");
                }
                char c = text[pos++];
                if (c == '"')
                {
                    return builder.ToString();
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (pos >= text.Length)
                {
                    throw new FormatException("Unterminated escape.");
                }
                char e = text[pos++];
                switch (e)
                {
                    case '"': builder.Append('"'); break;
                    case '\\': builder.Append('\\'); break;
                    case '/': builder.Append('/'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > text.Length
                            || !int.TryParse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            throw new FormatException("Bad \\u escape.");
                        }
                        builder.Append((char)code);
                        pos += 4;
                        break;
                    default:
                        throw new FormatException("Bad escape.");
                }
            }
        }

        private float ParseNumber()
        {
            int start = pos;
            while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            float value;
            if (pos == start
                || !float.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Bad number.");
            }
            return value;
        }

        private void Expect(string word)
        {
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
            {
                throw new FormatException("Expected " + word + ".");
            }
            pos += word.Length;
        }

        private char Peek()
        {
            if (pos >= text.Length)
            {
                throw new FormatException("Unexpected end of JSON text.");
            }
            return text[pos];
        }

        private void SkipWhitespace()
        {
            while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == '\uFEFF'))
            {
                pos++;
            }
        }
    }
}

// Part of the stand-in for Coherent UI Mobile (the HTML UI renderer): the page's side, which a person
// (or a test) plays here, as no HTML or script runs. Each call that the app makes into the page is one
// line on standard output: its name, then its arguments in JSON form. Each line on standard input is
// one call from the page: its name, then its arguments separated by spaces, with double quotes around
// one that holds spaces. A view that is ready for bindings takes the calls in order, one frame at a time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using Coherent.UI.Mobile.Binding;

namespace Coherent.UI.Mobile
{
    public static class PageHost
    {
        private static readonly ConcurrentQueue<string> pageCalls = new ConcurrentQueue<string>();
        private static readonly object gate = new object();
        private static Thread reader;
        private static volatile bool inputEnded;

        // Standard input has ended and every call read from it has been handed to a view.
        public static bool InputEnded
        {
            get { return inputEnded && pageCalls.IsEmpty; }
        }

        // One call from the page, in the form of a line of standard input.
        public static void CallFromPage(string line)
        {
            pageCalls.Enqueue(line);
        }

        internal static void StartReadingStandardInput()
        {
            lock (gate)
            {
                if (reader != null)
                {
                    return;
                }
                reader = new Thread(ReadStandardInput);
                reader.IsBackground = true;
                reader.Name = "Coherent UI page input";
                reader.Start();
            }
        }

        private static void ReadStandardInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                pageCalls.Enqueue(line);
            }
            inputEnded = true;
        }

        internal static bool TryTakeCall(out string line)
        {
            return pageCalls.TryDequeue(out line);
        }

        internal static void PrintCall(string name, object[] args)
        {
            StringBuilder text = new StringBuilder(name);
            if (args != null)
            {
                foreach (object arg in args)
                {
                    text.Append(' ');
                    AppendJson(text, arg);
                }
            }
            Console.Out.WriteLine(text.ToString());
        }

        internal static void PrintAnswer(string name, object result)
        {
            StringBuilder text = new StringBuilder(name).Append(" answered ");
            AppendJson(text, result);
            Console.Out.WriteLine(text.ToString());
        }

        internal static void PrintNotRegistered(string name)
        {
            Console.Out.WriteLine("No event or call is registered under the name '" + name + "'.");
        }

        internal static void PrintBadArguments(string name, string problem)
        {
            Console.Out.WriteLine("The call '" + name + "' was not made: " + problem);
        }

        // Words separated by spaces; double quotes hold a word with spaces (\" and \\ inside them).
        internal static List<string> SplitCall(string line)
        {
            List<string> words = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                StringBuilder word = new StringBuilder();
                if (line[i] == '"')
                {
                    i++;
                    while (i < line.Length && line[i] != '"')
                    {
                        if (line[i] == '\\' && i + 1 < line.Length)
                        {
                            i++;
                        }
                        word.Append(line[i]);
                        i++;
                    }
                    i++;
                }
                else
                {
                    while (i < line.Length && !char.IsWhiteSpace(line[i]))
                    {
                        word.Append(line[i]);
                        i++;
                    }
                }
                words.Add(word.ToString());
            }
            return words;
        }

        // The page's words as the handler's parameters; a params array takes the words left over.
        internal static object[] ConvertArguments(ParameterInfo[] parameters, List<string> words)
        {
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo parameter = parameters[i];
                if (i == parameters.Length - 1 && parameter.IsDefined(typeof(ParamArrayAttribute), false))
                {
                    Type element = parameter.ParameterType.GetElementType();
                    int count = Math.Max(0, words.Count - i);
                    Array rest = Array.CreateInstance(element, count);
                    for (int j = 0; j < count; j++)
                    {
                        rest.SetValue(ConvertWord(words[i + j], element), j);
                    }
                    values[i] = rest;
                    return values;
                }
                if (i < words.Count)
                {
                    values[i] = ConvertWord(words[i], parameter.ParameterType);
                }
                else if (parameter.HasDefaultValue)
                {
                    values[i] = parameter.DefaultValue;
                }
                else
                {
                    throw new ArgumentException("it takes " + parameters.Length + " argument(s), " + words.Count + " given.");
                }
            }
            if (words.Count > parameters.Length)
            {
                throw new ArgumentException("it takes " + parameters.Length + " argument(s), " + words.Count + " given.");
            }
            return values;
        }

        private static object ConvertWord(string word, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return word;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, word, true);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(word);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("a page call can't give a " + type.Name + ".");
        }

        // A value as the page would see it: strings, numbers, true/false, null, arrays, and the
        // objects of [CoherentType] types with the members that their binding flags expose.
        private static void AppendJson(StringBuilder text, object value)
        {
            if (value == null)
            {
                text.Append("null");
            }
            else if (value is string || value is char)
            {
                JSONObject.AppendQuoted(text, value.ToString());
            }
            else if (value is bool)
            {
                text.Append((bool)value ? "true" : "false");
            }
            else if (value is Enum)
            {
                text.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
            {
                text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IEnumerable)
            {
                text.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        text.Append(',');
                    }
                    first = false;
                    AppendJson(text, item);
                }
                text.Append(']');
            }
            else if (value.GetType().IsDefined(typeof(CoherentTypeAttribute), false))
            {
                AppendObject(text, value);
            }
            else
            {
                JSONObject.AppendQuoted(text, value.ToString());
            }
        }

        private static void AppendObject(StringBuilder text, object value)
        {
            Type type = value.GetType();
            bool all = type.GetCustomAttribute<CoherentTypeAttribute>().Flags == PropertyBindingFlags.All;
            text.Append('{');
            bool first = true;
            foreach (MemberInfo member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                FieldInfo field = member as FieldInfo;
                PropertyInfo property = member as PropertyInfo;
                if (field == null && (property == null || !property.CanRead || property.GetIndexParameters().Length > 0))
                {
                    continue;
                }
                CoherentPropertyAttribute named = member.GetCustomAttribute<CoherentPropertyAttribute>();
                if (named == null && !all)
                {
                    continue;
                }
                if (!first)
                {
                    text.Append(',');
                }
                first = false;
                JSONObject.AppendQuoted(text, named != null ? named.Name : member.Name);
                text.Append(':');
                AppendJson(text, field != null ? field.GetValue(value) : property.GetValue(value));
            }
            text.Append('}');
        }
    }
}

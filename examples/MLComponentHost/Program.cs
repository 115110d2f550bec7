/*
 * A command-line host that loads MLComponent.dll from the exe's folder, picks the one exported
 * type whose ProgId attribute matches, creates it and hooks every event to a printer. Run then
 * handles each argument in order. A Name(args) token calls a method, except Sleep, which only
 * pauses. Name=Value sets a property, and a bare Name prints one. Convert turns text into
 * arguments and Show prints results. An exception from one token is printed and the next token
 * still runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MLComponentHost
{
    /// <summary>
    /// What a COM script host does with MLComponent: create the class by its ProgId (found here by
    /// the [ProgId] attribute in MLComponent.dll beside the exe, since Mono has no COM registry), set
    /// properties, call methods, print return values, exception numbers and the six events.
    /// usage: mono MLComponentHost.exe Setting=LAN:127.0.0.1,9100 "OpenPort(0)" "Output()" "ClosePort()"
    ///   Name=Value      set a property (enums by name or number)
    ///   Name            print a property
    ///   Method(a,b,...) call a method; "quoted" arguments may hold commas; \x1B-style escapes;
    ///                   byte[] arguments are the escaped text's bytes, string[] arguments split on |;
    ///                   ref arguments are printed after the call
    ///   Sleep(ms)       wait (as WScript.Sleep), e.g. for events after OpenPort(1)
    /// </summary>
    public static class Program
    {
        const string ProgId = "MLComponent.MLComponent";

        public static int Main(string[] args)
        {
            var asm = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MLComponent.dll"));
            // SingleOrDefault throws if two exported types carry the ProgId; if none does, the
            // TypeLoadException below is thrown.
            var type = asm.GetExportedTypes().SingleOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == ProgId)
                ?? throw new TypeLoadException("No class with ProgId " + ProgId + " in " + asm.Location);
            object obj = Activator.CreateInstance(type);

            // The connection point: one sink per event, printing its arguments.
            foreach (var ev in type.GetEvents())
            {
                // The handler types differ per event, so for each event this builds and compiles a
                // lambda of that event's exact delegate type. The lambda boxes its parameters into
                // an object array and passes them, with the event name, to OnEvent.
                var ps = ev.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                var call = Expression.Call(typeof(Program).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Static), Expression.Constant(ev.Name),
                    Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
                ev.AddEventHandler(obj, Expression.Lambda(ev.EventHandlerType, call, ps).Compile());
            }

            foreach (string sToken in args)
            {
                try
                {
                    Run(type, obj, sToken);
                }
                catch (Exception ex)
                {
                    // Reflection wraps an exception thrown inside the called member in
                    // TargetInvocationException, so the inner one is the component's own.
                    var e = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    var number = e.GetType().GetProperty("Number");
                    Console.WriteLine("{0}: {1}{2} HResult=0x{3:X8} {4}", sToken, e.GetType().Name,
                        number != null ? " Number=" + number.GetValue(e) : "", e.HResult, e.Message);
                }
            }
            return 0;
        }

        static void OnEvent(string sName, object[] args)
        {
            Console.WriteLine("event {0}({1})", sName, string.Join(", ", args.Select(Show)));
        }

        static void Run(Type type, object obj, string sToken)
        {
            // Singleline lets the argument text span newlines. The greedy (.*) runs to the last
            // closing parenthesis, so "F(g(1))" calls F with "g(1)".
            var call = Regex.Match(sToken, @"^(\w+)\((.*)\)$", RegexOptions.Singleline);
            // This is checked only after the call pattern fails, so "Set(a=b)" is a call, not a
            // property set.
            int nSet = sToken.IndexOf('=');
            if (call.Success && call.Groups[1].Value == "Sleep")
            {
                Thread.Sleep(int.Parse(call.Groups[2].Value));
            }
            else if (call.Success)
            {
                // GetMethod by name alone throws AmbiguousMatchException when the method is
                // overloaded.
                var method = type.GetMethod(call.Groups[1].Value) ?? throw new MissingMethodException(type.Name, call.Groups[1].Value);
                var ps = method.GetParameters();
                var texts = SplitArguments(call.Groups[2].Value);
                // A missing trailing argument takes the parameter's default value, or null, which
                // Invoke turns into a zeroed value for a value type. Extra argument texts are
                // ignored.
                var values = ps.Select((p, i) => i < texts.Count ? Convert(texts[i], p.ParameterType)
                    : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                object result = method.Invoke(obj, values);
                // Invoke writes ref and out results back into the values array, so the ref
                // parameters are read from it after the call.
                var refs = ps.Where(p => p.ParameterType.IsByRef).Select(p => " " + p.Name + "=" + Show(values[p.Position]));
                Console.WriteLine("{0} = {1}{2}", sToken, method.ReturnType == typeof(void) ? "" : Show(result), string.Concat(refs));
            }
            else if (nSet > 0)
            {
                // Because nSet must be above 0, a token starting with "=" falls through to the
                // property read and fails there as a missing member.
                var property = type.GetProperty(sToken.Substring(0, nSet)) ?? throw new MissingMemberException(type.Name, sToken.Substring(0, nSet));
                property.SetValue(obj, Convert(sToken.Substring(nSet + 1), property.PropertyType));
            }
            else
            {
                var property = type.GetProperty(sToken) ?? throw new MissingMemberException(type.Name, sToken);
                Console.WriteLine("{0} = {1}", sToken, Show(property.GetValue(obj)));
            }
        }

        /// <summary>
        /// Splits on commas outside double quotes and drops the quote marks. For example, a,"b,c",d
        /// gives [a, b,c, d] and "a," gives [a, ""], while empty text gives an empty list, so every
        /// parameter falls back to its default.
        /// </summary>
        static List<string> SplitArguments(string sText)
        {
            var list = new List<string>();
            var item = new StringBuilder();
            bool bQuoted = false;
            foreach (char c in sText)
            {
                if (c == '"')
                {
                    bQuoted = !bQuoted;
                }
                else if (c == ',' && !bQuoted)
                {
                    list.Add(item.ToString());
                    item.Clear();
                }
                else
                {
                    item.Append(c);
                }
            }
            if (sText.Length > 0)
            {
                list.Add(item.ToString());
            }
            return list;
        }

        static object Convert(string sText, Type t)
        {
            // A ref parameter's type arrives as T&, so its element type decides the conversion.
            if (t.IsByRef)
            {
                t = t.GetElementType();
            }
            // Regex.Unescape turns escapes such as \x1B and \n into characters, so a literal
            // backslash must be written as \\.
            string s = Regex.Unescape(sText);
            if (t == typeof(string) || t == typeof(object))
            {
                return s;
            }
            if (t == typeof(byte[]))
            {
                // ISO-8859-1 maps each char up to U+00FF to the byte of the same value, so "\x1B@"
                // gives 1B-40.
                return Encoding.GetEncoding(28591).GetBytes(s);
            }
            if (t == typeof(string[]))
            {
                return s.Split('|');
            }
            if (t.IsEnum)
            {
                // Case is ignored, and a number string such as "1" is accepted even if no member
                // has that value.
                return Enum.Parse(t, s, true);
            }
            // Invariant culture makes "1.5" parse the same on every locale; a type with no
            // conversion throws InvalidCastException.
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static string Show(object value)
        {
            // The order of the cases matters, because string and byte[] are both IEnumerable and
            // must be matched before the list case.
            switch (value)
            {
                case null:
                    return "null";
                case byte[] bytes:
                    return BitConverter.ToString(bytes);
                case string s:
                    // Control characters become \xNN, so ESC shows as \x1B and the output can be
                    // pasted back as an argument.
                    return Regex.Replace(s, @"[\x00-\x1F]", m => "\\x" + ((int)m.Value[0]).ToString("X2"));
                case System.Collections.IEnumerable list:
                    // Elements are joined with | just as string[] arguments are split, for example
                    // [a|b].
                    return "[" + string.Join("|", list.Cast<object>().Select(Show)) + "]";
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}

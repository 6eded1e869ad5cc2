using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Host
{
    /// <summary>
    /// The host example: loads one part as the installer does and drives it from standard input.
    /// Usage: mono Host.exe &lt;assembly.dll&gt; &lt;Namespace.Type&gt;, then one command a line:
    /// "set NAME=VALUE" (suite property), "string ID=TEXT" (string table), "call Method [arg …]",
    /// "mkdir PATH" (a folder the installer lays).
    /// </summary>
    public sealed class Program
    {
        private readonly Type m_type;
        private readonly TextWriter m_output;
        private object m_instance;

        public SuiteExtension Extension { get; } = new SuiteExtension();

        public Program(Type type, TextWriter output)
        {
            m_type = type;
            m_output = output;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Host.exe <assembly.dll> <Namespace.Type>  (commands on standard input)");
                return 2;
            }
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            var program = new Program(assembly.GetType(args[1], true), Console.Out);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                program.Execute(line);
            }
            return 0;
        }

        /// <summary>Runs one command line.</summary>
        public void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            string[] parts = line.Split(new[] { ' ' }, 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "set":
                    Extension.Properties[NameOf(rest)] = ValueOf(rest);
                    break;
                case "string":
                    Extension.Strings[NameOf(rest)] = ValueOf(rest);
                    break;
                case "mkdir":
                    // The installer lays a folder of the install (run from the current folder).
                    Directory.CreateDirectory(rest);
                    break;
                case "call":
                    Call(Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                        .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList());
                    break;
                default:
                    m_output.WriteLine($"unknown command: {parts[0]}");
                    break;
            }
        }

        private void Call(List<string> words)
        {
            string name = words[0];
            List<string> args = words.Skip(1).ToList();
            int logStart = Extension.Log.Count, setStart = Extension.PropertiesSet.Count;
            try
            {
                MethodInfo method = m_type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                    .Where(m => m.Name == name)
                    .OrderBy(m => Math.Abs(m.GetParameters().Count(p => !IsExtension(p.ParameterType)) - args.Count))
                    .FirstOrDefault() ?? throw new MissingMethodException(m_type.FullName, name);
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = Bind(parameters, args);
                if (!method.IsStatic && m_instance == null)
                {
                    m_instance = Activator.CreateInstance(m_type);
                }
                object result = method.Invoke(method.IsStatic ? null : m_instance, values);
                if (result is Task task)
                {
                    task.GetAwaiter().GetResult();
                    result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                }
                Report(logStart, setStart);
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef)
                    {
                        m_output.WriteLine($"ref {parameters[i].Name}={values[i]}");
                    }
                }
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                {
                    m_output.WriteLine($"return {Show(result)}");
                }
            }
            catch (Exception ex)
            {
                Report(logStart, setStart);
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                m_output.WriteLine($"exception {inner.GetType().FullName}: {inner.Message}");
            }
        }

        /// <summary>
        /// The extension object for object and ISuiteExtension parameters; the arguments, in
        /// order, for the others; a class-typed parameter is created and its properties are set
        /// from the NAME=VALUE arguments that name them.
        /// </summary>
        private object[] Bind(ParameterInfo[] parameters, List<string> args)
        {
            var values = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (IsExtension(type))
                {
                    values[i] = Extension.ComObject;
                }
                else if (type.IsClass && type != typeof(string))
                {
                    object value = Activator.CreateInstance(type);
                    for (; next < args.Count && args[next].Contains("=") && type.GetProperty(NameOf(args[next])) != null; next++)
                    {
                        PropertyInfo property = type.GetProperty(NameOf(args[next]));
                        property.SetValue(value, Convert(ValueOf(args[next]), property.PropertyType));
                    }
                    values[i] = value;
                }
                else if (next < args.Count)
                {
                    values[i] = Convert(args[next++], type);
                }
                else
                {
                    values[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            return values;
        }

        private void Report(int logStart, int setStart)
        {
            foreach (string line in Extension.Log.Skip(logStart))
            {
                m_output.WriteLine($"log {line}");
            }
            foreach (KeyValuePair<string, string> set in Extension.PropertiesSet.Skip(setStart))
            {
                m_output.WriteLine($"property {set.Key}={set.Value}");
            }
        }

        private static bool IsExtension(Type type)
        {
            return type == typeof(object) || type.Name == "ISuiteExtension";
        }

        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || text == null)
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Show(object value)
        {
            return value is System.Collections.IEnumerable list && !(value is string)
                ? string.Join(", ", list.Cast<object>())
                : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string NameOf(string assignment)
        {
            int equals = assignment.IndexOf('=');
            return equals < 0 ? assignment : assignment.Substring(0, equals);
        }

        private static string ValueOf(string assignment)
        {
            int equals = assignment.IndexOf('=');
            return equals < 0 ? string.Empty : assignment.Substring(equals + 1);
        }
    }
}

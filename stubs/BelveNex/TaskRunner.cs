// Stand-in for the BelveNex task engine: runs a task file's steps through the plug-ins found
// beside this program, printing their logs, datasets and variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Runtime
{
    public class TaskRunner
    {
        private readonly TextWriter output;
        private readonly List<Type> runtimes = new List<Type>();

        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, DataSet> Datasets { get; } = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);
        public bool Aborting { get; set; }
        internal AmRuntime Plugin { get; private set; }

        /// <summary>Loads the plug-in assemblies (BelveNex.Plugins.*.dll) that lie beside this program.</summary>
        public TaskRunner(TextWriter output)
        {
            this.output = output;
            string folder = Path.GetDirectoryName(typeof(TaskRunner).Assembly.Location);
            foreach (string file in Directory.GetFiles(folder, "BelveNex.Plugins.*.dll"))
            {
                Type[] types = Assembly.LoadFrom(file).GetTypes();
                runtimes.AddRange(types.Where(t => !t.IsAbstract && t.GetCustomAttribute<ActivityRuntimeAttribute>() != null));
                Type pluginType = types.FirstOrDefault(t => typeof(AmRuntime).IsAssignableFrom(t) && t.GetCustomAttribute<PluginAttribute>() != null);
                if (pluginType != null)
                {
                    Plugin = (AmRuntime)Activator.CreateInstance(pluginType);
                    Type definition = pluginType.GetCustomAttribute<PluginAttribute>().DefinedBy;
                    Write("Loaded plug-in: " + (definition.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? definition.Name));
                }
            }
        }

        /// <summary>Runs every step in order; a failed step is printed and ends the task with 1.</summary>
        public int Run(XElement task)
        {
            int number = 0;
            foreach (XElement step in task.Elements())
            {
                number++;
                try
                {
                    RunStep(step);
                }
                catch (Exception ex)
                {
                    Exception error = ex is TargetInvocationException ? ex.InnerException : ex;
                    string code = (error as ActivityException)?.Code?.ToString() ?? error.GetType().Name;
                    Write($"Step {number} ({step.Name} {(string)step.Attribute("ACTIVITY")}) failed: [{code}] {error.Message}");
                    return 1;
                }
            }
            return 0;
        }

        private void RunStep(XElement step)
        {
            string element = step.Name.LocalName.ToUpperInvariant();
            if (element == "AMVARIABLE")
            {
                UpdateVariable((string)step.Attribute("NAME"), (string)step.Attribute("VALUE"));
                return;
            }
            string activity = Normalize((string)step.Attribute("ACTIVITY") ?? "");
            Type runtimeType = runtimes.FirstOrDefault(t =>
            {
                Type executes = t.GetCustomAttribute<ActivityRuntimeAttribute>().Executes;
                return "AM" + executes.Namespace.Split('.').Last().ToUpperInvariant() == element
                    && Normalize(executes.Name.Substring(0, executes.Name.Length - "Activity".Length)) == activity;
            });
            if (runtimeType == null)
            {
                throw new InvalidOperationException($"No plug-in runs {element} activity '{activity}'.");
            }
            Type activityType = runtimeType.GetCustomAttribute<ActivityRuntimeAttribute>().Executes;
            while (!activityType.IsGenericType) activityType = activityType.BaseType;
            object binder = Fill(Activator.CreateInstance(activityType.GetGenericArguments()[0]), step);

            Write($"{element} {(string)step.Attribute("ACTIVITY")}");
            var runtime = (ActivityRuntime)Activator.CreateInstance(runtimeType);
            runtime.Task = this;
            runtime.ExecuteStep(new ExecuteArgs { Binder = binder, SessionName = (string)step.Attribute("SESSION") });
        }

        /// <summary>Sets each attribute on the property of that name, and each child element on the
        /// list whose item type or the object property that bears its name.</summary>
        private object Fill(object target, XElement element)
        {
            Type type = target.GetType();
            if (target is Binder binder) binder.Expander = Expand;
            foreach (XAttribute attribute in element.Attributes().Where(a => a.Name.LocalName.ToUpperInvariant() != "ACTIVITY"))
            {
                bool session = attribute.Name.LocalName.ToUpperInvariant() == "SESSION";
                PropertyInfo property = Property(type, session ? "SessionName" : attribute.Name.LocalName);
                if (property == null && session) continue;
                if (property == null) throw new InvalidOperationException($"{type.Name} has no setting '{attribute.Name}'.");
                property.SetValue(target, Convert(attribute.Value, property.PropertyType));
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                PropertyInfo list = type.GetProperties().FirstOrDefault(p => typeof(IList).IsAssignableFrom(p.PropertyType)
                    && p.PropertyType.IsGenericType && string.Equals(p.PropertyType.GetGenericArguments()[0].Name, name, StringComparison.OrdinalIgnoreCase));
                if (list != null)
                {
                    if (list.GetValue(target) == null) list.SetValue(target, Activator.CreateInstance(list.PropertyType));
                    ((IList)list.GetValue(target)).Add(Fill(Activator.CreateInstance(list.PropertyType.GetGenericArguments()[0]), child));
                    continue;
                }
                PropertyInfo property = Property(type, name);
                if (property == null) throw new InvalidOperationException($"{type.Name} has no part '{name}'.");
                property.SetValue(target, Fill(Activator.CreateInstance(property.PropertyType), child));
            }
            return target;
        }

        private static PropertyInfo Property(Type type, string name) =>
            type.GetProperties().FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        private static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Normalize(string name) => name.Replace("_", "").ToLowerInvariant();

        /// <summary>Replaces %name% with the task variable's value, %dataset.column% with that column
        /// of the dataset's first row; %% stands for %.</summary>
        internal string Expand(string text) => text == null ? null : Regex.Replace(text, "%([^%]*)%", m =>
            m.Groups[1].Value.Length == 0 ? "%" : Variables.TryGetValue(m.Groups[1].Value, out string value) ? value : Cell(m.Groups[1].Value) ?? m.Value);

        private string Cell(string name)
        {
            string[] parts = name.Split('.');
            if (parts.Length != 2 || !Datasets.TryGetValue(parts[0], out DataSet data) || data == null || data.Rows.Count == 0) return null;
            int column = Array.FindIndex(data.Columns, c => string.Equals(c, parts[1], StringComparison.OrdinalIgnoreCase));
            return column < 0 ? null : data.Rows[0][column]?.ToString();
        }

        internal void Write(string line) => output.WriteLine(line);

        internal void UpdateVariable(string name, string value)
        {
            Variables[name] = value;
            Write($"Variable {name} = {value}");
        }

        internal void CreateDataset(string name, DataSet dataSet)
        {
            Datasets[name ?? ""] = dataSet;
            if (dataSet == null) return;
            Write($"Dataset {name} ({dataSet.Rows.Count} rows): {string.Join(" | ", dataSet.Columns)}");
            foreach (object[] row in dataSet.Rows) Write("  " + string.Join(" | ", row));
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: BelveNex.exe <task.xml>");
                return 2;
            }
            var runner = new TaskRunner(Console.Out);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; runner.Aborting = true; };
            return runner.Run(XElement.Load(args[0]));
        }
    }
}

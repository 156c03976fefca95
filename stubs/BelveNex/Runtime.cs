// Stand-in for the BelveNex task engine's plug-in runtime: the base classes and attributes a
// plug-in builds on, holding only what the Amazon plug-in calls.
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Runtime
{
    /// <summary>Base of every step runtime; the runner hands it the task it runs in.</summary>
    public abstract class ActivityRuntime
    {
        internal TaskRunner Task;

        public int Progress { get; set; }

        public bool IsTaskAborting => Task != null && Task.Aborting;

        public void PumpMessages() { }

        protected internal abstract void ExecuteStep(ExecuteArgs args);

        protected void Log(string format, params object[] args)
        {
            Task.Write(args.Length == 0 ? format : string.Format(format, args));
        }

        protected void CreateDataset(string name, Types.DataSet dataSet) => Task.CreateDataset(name, dataSet);

        protected void UpdateVariable(string name, string value) => Task.UpdateVariable(name, value);

        protected string ExpandBelveNexString(string text) => Task.Expand(text);

        protected void AddSession(string name, object session, bool shared) => Task.Plugin.Sessions[name ?? ""] = session;

        protected object GetSession(string name)
        {
            object session;
            if (!Task.Plugin.Sessions.TryGetValue(name ?? "", out session))
            {
                throw new InvalidOperationException($"There is no session named '{name}'.");
            }
            return session;
        }

        protected void RemoveSession(string name) => Task.Plugin.Sessions.Remove(name ?? "");

        protected string GetSessionName(AmlParam p) => p.GetString("SESSION", string.Empty);
    }

    public class RuntimeEventArgs : EventArgs
    {
        public object Binder { get; set; }
        public string SessionName { get; set; }
    }

    public class ExecuteArgs : RuntimeEventArgs { }

    /// <summary>Names the activity a runtime class executes.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    /// <summary>Names the class that defines a plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }

    /// <summary>A plug-in's runtime, created once for a task; its sessions live here.</summary>
    public abstract class AmRuntime
    {
        internal readonly Dictionary<string, object> Sessions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A failed step, with the plug-in's error code and the formatted message.</summary>
    public class ActivityException : Exception
    {
        public Enum Code { get; }

        public ActivityException(Enum code, string format, params object[] args)
            : base(args.Length == 0 ? format : string.Format(format, args))
        {
            Code = code;
        }
    }

    /// <summary>Raised when the user stops the task.</summary>
    public class AmAbortException : Exception
    {
        public AmAbortException() : base("The task was aborted.") { }
    }

    public static class ProgressValue
    {
        public const int RESULTCREATED = 90;
    }

    /// <summary>Base of an activity, naming the binder that holds its settings.</summary>
    public abstract class Activity<TBinder> where TBinder : Binder, new() { }

    /// <summary>Base of the binders that hold a step's settings as the task wrote them.</summary>
    public abstract class Binder
    {
        internal Func<string, string> Expander;

        protected string Expand(string text) => Expander == null || text == null ? text : Expander(text);

        protected int ExpandInt(string text)
        {
            string value = Expand(text);
            return string.IsNullOrWhiteSpace(value) ? 0 : int.Parse(value.Trim());
        }
    }
}

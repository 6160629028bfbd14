// Stand-in for the host framework's utilities: INI files, enumerator wrappers, event invoker,
// performance timer, automation apartment invoker and flag, and the framework's resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    public interface IIniFile
    {
        string Path { get; set; }
        IList<torneTec.PlatformManagement.Foundation.Utils.Section> Sections { get; }
    }
}

namespace torneTec.PlatformManagement.Foundation.Utils
{
    public class Section
    {
        public Section(string name) { Name = name; Properties = new List<KeyValuePair<string, string>>(); }
        public string Name { get; private set; }
        public IList<KeyValuePair<string, string>> Properties { get; private set; }
        public void AddProperty(KeyValuePair<string, string> property) { Properties.Add(property); }

        public string this[string key]
        {
            get { return Properties.Where(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault(); }
        }
    }

    public class IniFile : IIniFile
    {
        public IniFile(string path) { Path = path; Sections = new List<Section>(); }
        public string Path { get; set; }
        public IList<Section> Sections { get; private set; }
        public void AddSection(Section section) { Sections.Add(section); }

        /// <summary>Reads "[section]" and "key=value" lines; ';' starts a comment line.</summary>
        public static IniFile Read(string path)
        {
            IniFile file = new IniFile(path);
            Section current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Section(line.Substring(1, line.Length - 2).Trim());
                    file.AddSection(current);
                }
                else if (current != null && line.Contains("="))
                {
                    int split = line.IndexOf('=');
                    current.AddProperty(new KeyValuePair<string, string>(line.Substring(0, split).Trim(), line.Substring(split + 1).Trim()));
                }
            }
            return file;
        }
    }

    public static class IniFileWriter
    {
        public static void Write(IIniFile file, bool append)
        {
            StringBuilder text = new StringBuilder();
            foreach (Section section in file.Sections)
            {
                text.AppendLine("[" + section.Name + "]");
                foreach (KeyValuePair<string, string> property in section.Properties)
                {
                    text.AppendLine(property.Key + "=" + property.Value);
                }
                text.AppendLine();
            }
            if (append)
            {
                File.AppendAllText(file.Path, text.ToString());
            }
            else
            {
                File.WriteAllText(file.Path, text.ToString());
            }
        }
    }

    public static class DynamicDelegateInvoker
    {
        /// <summary>Calls each handler on its own; an exception of TException goes to onError.</summary>
        public static void InvokeEvent<TArgs, TException>(EventHandler<TArgs> handler, object sender, TArgs args, Action<TException> onError)
            where TArgs : EventArgs where TException : Exception
        {
            foreach (EventHandler<TArgs> single in handler.GetInvocationList())
            {
                try
                {
                    single(sender, args);
                }
                catch (TException ex)
                {
                    onError(ex);
                }
            }
        }
    }
}

namespace torneTec.Common.Foundation.Misc
{
    public class PerformanceTimerHelper
    {
        private readonly Dictionary<string, Stopwatch> timers = new Dictionary<string, Stopwatch>();

        public void StartPerformanceTimer(string name) { timers[name] = Stopwatch.StartNew(); }

        public void StopPerformanceTimer(string name)
        {
            Stopwatch watch;
            if (timers.TryGetValue(name, out watch))
            {
                Trace.WriteLine(string.Format("[Performance] {0}: {1} ms", name, watch.ElapsedMilliseconds));
            }
        }
    }
}

namespace torneTec.PlatformManagement.Foundation
{
    /// <summary>Hands a typed enumerator out as a plain IEnumerator, as automation clients take it.</summary>
    public class GenericEnumeratorWrapper : IEnumerator
    {
        private readonly IEnumerator inner;
        public GenericEnumeratorWrapper(IEnumerator inner) { this.inner = inner; }
        public object Current { get { return inner.Current; } }
        public bool MoveNext() { return inner.MoveNext(); }
        public void Reset() { inner.Reset(); }
    }
}

namespace torneTec.Common.Types.Automation
{
    public class GenericEnumeratorWrapper : torneTec.PlatformManagement.Foundation.GenericEnumeratorWrapper
    {
        public GenericEnumeratorWrapper(IEnumerator inner) : base(inner) { }
    }
}

namespace torneTec.Common.Automation
{
    /// <summary>Runs automation calls on the thread (apartment) that made the invoker.</summary>
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();
        public delegate TResult STACallWrapper<TResult, T1>(T1 arg1);
        public delegate TResult STACallWrapper<TResult, T1, T2>(T1 arg1, T2 arg2);
        public delegate void STACallWrapperVoid<T1>(T1 arg1);

        private readonly Thread thread = Thread.CurrentThread;
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public bool InvokeRequired { get { return Thread.CurrentThread != thread; } }

        private T Run<T>(Func<T> call)
        {
            if (context == null)
            {
                throw new InvalidOperationException("The apartment thread has no message loop to run the call on.");
            }
            T result = default(T);
            Exception error = null;
            context.Send(state => { try { result = call(); } catch (Exception ex) { error = ex; } }, null);
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        public T Call<T>(STACallWrapper<T> call) { return Run(() => call()); }
        public TResult Call<TResult, T1>(STACallWrapper<TResult, T1> call, T1 arg1) { return Run(() => call(arg1)); }
        public TResult Call<TResult, T1, T2>(STACallWrapper<TResult, T1, T2> call, T1 arg1, T2 arg2) { return Run(() => call(arg1, arg2)); }
        public object Call<T1>(STACallWrapperVoid<T1> call, T1 arg1) { return Run<object>(() => { call(arg1); return null; }); }
    }

    /// <summary>Marks the current thread as inside an automation call while it lives.</summary>
    public sealed class AutomationFlag : IDisposable
    {
        [ThreadStatic]
        private static int depth;
        private readonly bool set;

        public AutomationFlag(bool set)
        {
            this.set = set;
            if (set)
            {
                depth++;
            }
        }

        public static bool IsAutomationCall { get { return depth > 0; } }

        public void Dispose()
        {
            if (set)
            {
                depth--;
            }
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Properties
{
    /// <summary>The framework's resources: texts and the support-info definitions (SupportInfo.xml).</summary>
    public static class Resources
    {
        public static string IDS_EXCEPT_PROP_ARGUMENT_OUT_OF_RANGE { get { return "The index is out of range."; } }

        public static string SupportInfoFile
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("SupportInfo.xml"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}

// Stand-in for Mono.Android's Android.Content: Context, Intent and broadcast receivers, delivered in process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public class Context
    {
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                // Android keeps a copy of the filter: actions added after registration do not count.
                Receivers.Add((receiver, new IntentFilter(filter)));
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                Receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Receivers)
            {
                targets = Receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            }
            foreach (var receiver in targets)
            {
                // Receivers run at once on the sender's thread, before SendBroadcast returns;
                // Android delivers broadcasts asynchronously.
                receiver.OnReceive(this, intent);
            }
        }

        public Java.IO.File GetExternalFilesDir(string type)
        {
            // The folder is not created here, unlike Android's GetExternalFilesDir, which creates
            // it when needed.
            var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "files", type ?? string.Empty);
            return new Java.IO.File(path);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(IntentFilter other)
        {
            Actions.AddRange(other.Actions);
        }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }
    }

    public class Intent
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        /// <summary>The activity class this intent starts.</summary>
        public Type Component { get; }

        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, double value) { _extras[name] = value; return this; }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public double GetDoubleExtra(string name, double defaultValue) => _extras.TryGetValue(name, out var v) && v is double d ? d : defaultValue;
    }
}

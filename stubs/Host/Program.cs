// The stand-in phone: starts the app's launcher activity as Android would, shows the top page as text after each
// command (see Screen.cs), and reads one command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Stubs;
using Xamarin.Forms;

namespace Host
{
    internal static class Program
    {
        // Android keeps the started activities; so does the Host.
        private static readonly List<Activity> Activities = new List<Activity>();
        private static string _failure;
        private static string _lastScreen;
        private static long _seen;

        private static int Main()
        {
            // Android gives every app its files folder; .NET finds MyDocuments only while $HOME/Documents exists.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents"));
            Android.App.Application.Context = new Android.App.Application();
            // The device's own services run before any app starts.
            DataWedge.Start(Android.App.Application.Context);
            var launcher = Assembly.Load("MelvaRix").GetTypes()
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Console.WriteLine("Nothing to start: no activity with MainLauncher = true");
                return 0;
            }
            // Starting an activity is queued on the UI thread, as on Android; all app work runs there.
            Activity.ActivityStarting += intent => Forms.UiThread.Post(_ => Start(intent.Component), null);
            Forms.UiThread.Post(_ => Start(launcher), null);
            Forms.WaitIdle();
            if (Xamarin.Forms.Application.Current?.MainPage == null)
            {
                Console.WriteLine("Nothing to start: " + (_failure ?? "no page was shown"));
                return 0;
            }

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Show(true);
            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out var line, 250))
                {
                    if (line.Trim() == "quit")
                    {
                        break;
                    }
                    try
                    {
                        Forms.UiThread.Send(_ => Run(line.Trim()), null);
                    }
                    catch (Exception e)
                    {
                        HostLink.Print("Error: " + e);
                    }
                    Show(true);
                }
                else if (Forms.Posted != _seen)
                {
                    // Work that finished later (a delay, a database call) may have changed the screen.
                    Show(false);
                }
            }
            return 0;
        }

        private static void Start(Type type)
        {
            try
            {
                var activity = (Activity)Activator.CreateInstance(type);
                Activities.Add(activity);
                activity.PerformCreate(null);
            }
            catch (Exception e)
            {
                _failure = $"{type.Name} failed: {e.Message}";
                HostLink.Print($"{type.Name} failed: {e}");
            }
        }

        /// <summary>Prints the screen once the UI thread is idle; unless asked to, only when it changed.</summary>
        private static void Show(bool always)
        {
            Forms.WaitIdle();
            string screen = null;
            Forms.UiThread.Send(_ => screen = Screen.Render(), null);
            _seen = Forms.Posted;
            if (always || screen != _lastScreen)
            {
                _lastScreen = screen;
                Console.Write(screen + "--- ready" + Environment.NewLine);
            }
        }

        private static void Run(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length > 0 ? words[0] : "";
            var rest = line.Length > command.Length ? line.Substring(command.Length).Trim() : "";
            var arg = words.Length > 2 ? words[2] : "";
            switch (command)
            {
                case "tap":
                    Screen.Tap(rest);
                    break;
                case "type":
                    // A search bar searches when the user presses its search key after typing.
                    With<InputView>(words, v => { v.Text = arg; (v as SearchBar)?.OnSearchButtonPressed(); });
                    break;
                case "pick":
                    // A date picker takes the date (yyyy-MM-dd) its dialog would give.
                    if (Screen.Find(words.Length > 1 ? words[1] : "") is DatePicker date && DateTime.TryParse(arg, out var day))
                    {
                        if (date.IsEnabled)
                        {
                            // The date dialog holds the focus while it shows and gives it up once a date is set.
                            Screen.Focus(date, true);
                            date.Date = day;
                            Screen.Focus(date, false);
                        }
                        else
                        {
                            HostLink.Print("Disabled " + words[1]);
                        }
                        break;
                    }
                    With<Picker>(words, p =>
                    {
                        var index = int.TryParse(arg, out var n) ? n : p.Items.IndexOf(arg);
                        if (index < 0 || index >= p.Items.Count)
                        {
                            HostLink.Print($"No item {arg} in {words[1]}");
                            return;
                        }
                        p.SelectedIndex = index;
                    });
                    break;
                case "check":
                    Screen.Check(words[1], arg == "on");
                    break;
                case "row":
                    Screen.Row(words[1], int.Parse(arg));
                    break;
                case "tab":
                    Screen.Tab(rest);
                    break;
                case "back":
                    Screen.Back();
                    break;
                case "answer":
                    if (!HostLink.Answer(rest))
                    {
                        HostLink.Print("No question to answer");
                    }
                    break;
                case "rfid":
                    HostLink.FeedRfid(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "barcode":
                    HostLink.FeedBarcode(rest);
                    break;
                case "trigger":
                    HostLink.FeedTrigger(rest == "on");
                    break;
                case "camera":
                    HostLink.FeedCamera(rest);
                    break;
                default:
                    HostLink.Print("Unknown command: " + line);
                    break;
            }
        }

        private static void With<T>(string[] words, Action<T> action) where T : Element
        {
            var name = words.Length > 1 ? words[1] : "";
            if (Screen.Find(name) is T element)
            {
                action(element);
            }
            else
            {
                HostLink.Print("No element " + name);
            }
        }
    }
}

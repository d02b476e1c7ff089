// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: a headless platform with its own UI thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly UiContext Ui = new UiContext();

        /// <summary>The UI thread: Post queues work on it, Send runs work on it and waits.</summary>
        public static SynchronizationContext UiThread => Ui;

        /// <summary>How many times work was posted to the UI thread so far (Send does not count).</summary>
        public static long Posted => Interlocked.Read(ref Ui.Posted);

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        /// <summary>Returns once the UI thread has run all it was given and nothing new came for 100 ms.</summary>
        public static void WaitIdle()
        {
            long before;
            do
            {
                before = Posted;
                Ui.Send(_ => { }, null);
                Thread.Sleep(100);
            }
            while (Posted != before);
        }

        private sealed class UiContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            private readonly Thread _thread;
            public long Posted;

            public UiContext()
            {
                _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                _thread.Start();
            }

            public bool IsCurrent => Thread.CurrentThread == _thread;

            private void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        HostLink.Print("Error on the UI thread: " + e);
                    }
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref Posted);
                _queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                {
                    d(state);
                    return;
                }
                ExceptionDispatchInfo error = null;
                using var done = new ManualResetEventSlim();
                _queue.Add(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private sealed class HeadlessPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Ui.IsCurrent;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Ui.Post(_ => action(), null);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 14;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            /// <summary>
            /// On Android, Xamarin.Forms looks up the platform's named colors, but here every name
            /// gives Color.Default.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// Xamarin.Forms on Android returns the app's isolated storage, but this stub throws.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the headless platform.");

            /// <summary>
            /// This stub prints the URI instead of opening it in another app.
            /// </summary>
            public void OpenUriAction(Uri uri) => HostLink.Print("Open: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Ui.Post(async _ =>
                {
                    do
                    {
                        await Task.Delay(interval);
                    }
                    while (callback());
                }, null);
            }

            public void QuitApplication() => Environment.Exit(0);

            /// <summary>
            /// On Android the native view is measured, but here every view measures as zero by
            /// zero.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        private sealed class HeadlessTicker : Ticker
        {
            private bool _enabled;

            protected override void EnableTimer()
            {
                _enabled = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (_enabled)
                    {
                        SendSignals();
                    }
                    return _enabled;
                });
            }

            protected override void DisableTimer()
            {
                _enabled = false;
            }
        }

        private sealed class HeadlessDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// On Android, Xamarin.Forms reads the screen size and scaling from the display, but
            /// here they are fixed at 1080 by 1920 and scale 1.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(1080, 1920);

            public override double ScalingFactor => 1;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// The Android provider fills this dictionary with the system text styles, but here it
            /// stays empty.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}

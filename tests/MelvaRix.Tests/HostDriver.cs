// Drives the built Host (the stand-in phone) as a user would: commands in, screen text out.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace MelvaRix.Tests
{
    public sealed class HostDriver : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();
        private int _mark;

        /// <summary>Starts the Host with HOME at <paramref name="home"/>, or at a fresh temp folder.</summary>
        public HostDriver(string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("melvarix-").FullName;
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Home
            };
            start.Environment["HOME"] = Home;
            _process = new Process { StartInfo = start };
            _process.OutputDataReceived += (sender, e) => Append(e.Data);
            _process.ErrorDataReceived += (sender, e) => Append(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>The folder the Host keeps its database and preferences under; pass it to a new driver to restart on the same data.</summary>
        public string Home { get; }

        /// <summary>All the Host printed so far.</summary>
        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        public void Send(string command)
        {
            lock (_output)
            {
                _mark = _output.Length;
            }
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
        }

        /// <summary>The output since the last Send, once it contains <paramref name="text"/>.</summary>
        public string WaitFor(string text, int seconds = 60)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (_output)
            {
                while (true)
                {
                    var since = _output.ToString(_mark, _output.Length - _mark);
                    if (since.Contains(text))
                    {
                        return since;
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || (_process.HasExited && !Monitor.Wait(_output, 200)))
                    {
                        throw new TimeoutException($"No \"{text}\" within {seconds} s. Output since the last command:\n{since}");
                    }
                    Monitor.Wait(_output, left);
                }
            }
        }

        private void Append(string line)
        {
            if (line == null)
            {
                return;
            }
            lock (_output)
            {
                _output.AppendLine(line);
                Monitor.PulseAll(_output);
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill(true);
            }
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}

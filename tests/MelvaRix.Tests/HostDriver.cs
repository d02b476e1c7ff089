// Drives the built Host (the stand-in phone) as a user would: commands in, screen text out.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using MelvaRix.Models.Tables;
using SQLite;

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

        public string Database => Path.Combine(Home, "Documents", "Talrarex_tr_renvodor.sqlite");

        /// <summary>A started app whose first-run defaults are seeded, logged in with an account made for the test.</summary>
        public static HostDriver LoggedIn(string user = "tester", string password = "Secret-123")
        {
            var host = new HostDriver();
            host.WaitFor("=== Login");
            host.AddAccount(user, password);
            host.Do($"type EntUser {user}");
            host.Do($"type EntPass {password}");
            host.Send("tap Login");
            host.WaitFor("=== Home");
            return host;
        }

        /// <summary>Once the first-run defaults are seeded, adds an account with a BCrypt hash of the password.</summary>
        public void AddAccount(string user, string password)
        {
            Seeded();
            using var db = new SQLiteConnection(Database);
            db.Insert(new TblUserAccount { PersonnelID = 1, Username = user, Password = BCrypt.Net.BCrypt.HashPassword(password) });
        }

        /// <summary>Waits until the first-run defaults are in the database (the app seeds them in the background).</summary>
        public void Seeded()
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    using var db = new SQLiteConnection(Database);
                    if (db.ExecuteScalar<int>(@"SELECT (SELECT COUNT(*) > 0 FROM TblLocation) + (SELECT COUNT(*) > 0 FROM TblBranch) + (SELECT COUNT(*) > 0 FROM TblBranchArea)
                        + (SELECT COUNT(*) > 0 FROM TblPersonnel) + (SELECT COUNT(*) > 0 FROM TblAssetType) + (SELECT COUNT(*) > 0 FROM TblAssetCondition) + (SELECT COUNT(*) > 0 FROM TblSupplier)") == 7)
                    {
                        return;
                    }
                }
                catch (SQLiteException)
                {
                }
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException("The first-run defaults were not seeded");
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>Sends a command and returns the screen it leads to.</summary>
        public string Do(string command, string expect = "--- ready")
        {
            Send(command);
            return WaitFor(expect);
        }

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

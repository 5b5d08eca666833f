/*
 * Runs the built LogWatcher.exe under mono as a separate process in a new temporary folder, so
 * tests can drive it from outside. Start builds the config from the repository's src/App.config,
 * copies the exe and every file from the stubs folder next to it, then launches the process and
 * collects stdout and stderr lines into one shared list. WaitFor blocks on that list until a
 * matching line appears. Append and Chat write log input, Enter sends a line to stdin, and Dispose
 * ends the process and deletes the folder. Start must come before WaitFor, Enter and HasExited,
 * since they use the process it creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace LogWatcher.Tests
{
    /// <summary>
    /// 新しいフォルダーに置いた LogWatcher.exe と、テストが書く LogWatcher.exe.config で、利用者と同じように mono で起動する。
    /// </summary>
    sealed class LogWatcherRun : IDisposable
    {
        /// <summary>
        /// Repository root, found once for the whole test run from the test binaries' folder.
        /// </summary>
        private static readonly string Root = FindRoot();
        private readonly List<string> output = new List<string>();
        private Process process;

        /// <summary>
        /// Each instance gets its own folder, so runs do not share a config, copied files or logs.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "logwatcher-" + Guid.NewGuid().ToString("N"));
        public string LogFolder => Path.Combine(Folder, "logs");

        public LogWatcherRun()
        {
            Directory.CreateDirectory(LogFolder);
        }

        /// <summary>
        /// 設定 ("名前=値") を App.config に上書きして書き出し、起動する。TargetPath と FileFetchCycleMS は既定でテスト用の値になる。
        /// </summary>
        public void Start(string args, params string[] settings)
        {
            var config = XDocument.Load(Path.Combine(Root, "src", "App.config"));
            var values = new Dictionary<string, string>();
            // Defaults come first and caller settings after, so a caller's TargetPath or
            // FileFetchCycleMS replaces the default. Splitting at the first '=' keeps any later
            // '=' in the value, so "A=b=c" sets A to "b=c".
            foreach (var pair in new[] { "TargetPath=" + LogFolder, "FileFetchCycleMS=200" }.Concat(settings).Select(s => s.Split('=', 2)))
            {
                values[pair[0]] = pair[1];
            }
            // Only settings that already exist in App.config are changed; a name with no matching
            // setting element is ignored.
            foreach (var setting in config.Descendants("setting"))
            {
                if (values.TryGetValue((string)setting.Attribute("name"), out var value))
                {
                    setting.Element("value").Value = value;
                }
            }
            config.Save(Path.Combine(Folder, "LogWatcher.exe.config"));
            File.Copy(Path.Combine(Root, "src", "bin", "Release", "net48", "LogWatcher.exe"), Path.Combine(Folder, "LogWatcher.exe"));
            foreach (var stub in Directory.GetFiles(Path.Combine(Root, "stubs")))
            {
                File.Copy(stub, Path.Combine(Folder, Path.GetFileName(stub)));
            }

            // Input is redirected so Enter can answer the program's wait for a key, and output is
            // read as UTF-8 to match the LANG set below.
            var info = new ProcessStartInfo("mono", "LogWatcher.exe " + args)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.Environment["LANG"] = "C.UTF-8";
            process = new Process { StartInfo = info };
            // Both streams feed the same list in arrival order, so WaitFor finds lines from either
            // one.
            process.OutputDataReceived += (s, e) => Collect(e.Data);
            process.ErrorDataReceived += (s, e) => Collect(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Runs on the reader threads. A null line marks the end of a stream and is dropped, and
        /// PulseAll wakes every WaitFor blocked on the list.
        /// </summary>
        private void Collect(string line)
        {
            if (line == null) return;
            lock (output)
            {
                output.Add(line);
                System.Threading.Monitor.PulseAll(output);
            }
        }

        /// <summary>
        /// text を含む行が出るまで待ち、その行を返す。出なければ、それまでの出力を添えて失敗する。
        /// </summary>
        public string WaitFor(string text, int seconds = 10)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            lock (output)
            {
                while (true)
                {
                    // Searches every line so far, not only new ones. A line printed before the
                    // call therefore matches at once, and two calls with the same text return the
                    // same line.
                    var line = output.FirstOrDefault(l => l.Contains(text));
                    if (line != null) return line;
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) Assert.Fail($"'{text}' not printed in {seconds} s:\n{Output}");
                    // Wait releases the lock while sleeping and wakes on a new line or when the
                    // time left runs out, and then the loop checks again.
                    System.Threading.Monitor.Wait(output, left);
                }
            }
        }

        public string Output
        {
            get { lock (output) return string.Join("\n", output); }
        }

        public bool HasExited => process.HasExited;

        /// <summary>Enter を送り、終わるのを待つ。</summary>
        public bool Enter(int milliseconds = 5000)
        {
            // An empty line is enough. The result tells whether the process exited within the
            // limit.
            process.StandardInput.WriteLine();
            process.StandardInput.Flush();
            return process.WaitForExit(milliseconds);
        }

        /// <summary>ログフォルダーのファイルに行を CRLF 付きで書き足す (新しいファイルなら BOM から)。</summary>
        public string Append(string file, Encoding encoding, params string[] lines)
        {
            var path = Path.Combine(LogFolder, file);
            using (var writer = new StreamWriter(path, true, encoding))
            {
                writer.Write(string.Concat(lines.Select(l => l + "\r\n")));
            }
            return path;
        }

        /// <summary>チャットログの一行: 時刻、番号、種別、ID、名前、本文をタブで区切る。</summary>
        public static string Chat(string kind, string name, string text) => $"12:00:00\t1\t{kind}\t1001\t{name}\t{text}";

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                // First tries the normal Enter shutdown, where the IOException covers a stdin pipe
                // that is already closed. Kill(true) also ends child processes.
                try { Enter(); } catch (IOException) { }
                if (!process.HasExited) process.Kill(true);
            }
            Directory.Delete(Folder, true);
        }

        private static string FindRoot()
        {
            // Walks up from the test output folder until a parent holds src/LogWatcher.csproj.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "LogWatcher.csproj"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}

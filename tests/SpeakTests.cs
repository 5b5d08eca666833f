/*
 * End-to-end tests of how LogWatcher reads lines appended to a chat log and passes them to a
 * speech command. Each test writes a log first, starts the program and lets the first read finish,
 * then appends lines and waits for what the program and the stub commands print. As the expected
 * lines show, a stub prints its name followed by each argument in brackets.
 */
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace LogWatcher.Tests
{
    public class SpeakTests
    {
        /// <summary>起動し、最初の読み込みが終わるのを待つ (FileFetchCycleMS より少し長く)。</summary>
        private static void StartAndSettle(LogWatcherRun run, string args, params string[] settings)
        {
            run.Start(args, settings);
            run.WaitFor("[INFO-00]");
            // This is two of the 200 ms default fetch cycles, so lines appended after it count as
            // new.
            Thread.Sleep(400);
        }

        [Theory]
        [InlineData(1200)]
        [InlineData(65001)]
        public void SpeaksEachNewGroupLineInTheLogsCodePage(int codePage)
        {
            // 1200 is UTF-16 little-endian and 65001 is UTF-8. The log is written in the same code
            // page the program is told to read.
            var encoding = Encoding.GetEncoding(codePage);
            using (var run = new LogWatcherRun())
            {
                // Written before start, so Bob's line is old and must not be spoken. The PUBLIC
                // line added after start is new but is not GROUP, so Carol is skipped too.
                run.Append("Chat1.txt", encoding, LogWatcherRun.Chat("GROUP", "Bob", "まえから"));
                StartAndSettle(run, "", "CodePage=" + codePage);
                run.Append("Chat1.txt", encoding, LogWatcherRun.Chat("PUBLIC", "Carol", "みんな"), LogWatcherRun.Chat("GROUP", "Alice", "こんにちは"));
                run.WaitFor("[SPEAK] 0 Alice こんにちは");
                run.WaitFor("sapitalk [-t] [0] [Alice こんにちは]");
                Assert.DoesNotContain("Carol", run.Output);
                Assert.DoesNotContain("Bob", run.Output);
            }
        }

        [Fact]
        public void PicksTheVoiceByTheSpeakerPatterns()
        {
            using (var run = new LogWatcherRun())
            {
                // A placeholder line, so the file exists and belongs to the first read.
                run.Append("Chat1.txt", Encoding.Unicode, "x");
                StartAndSettle(run, "", "TtsCommand=voxsay", "ProductID=prodx", "ChangeSpeakerPattern1=Alice", "ChangeSpeakerPattern2=Al|Bob",
                    "SpeakerIndex=5", "SpeakerParameter=-speed 1.0");
                run.Append("Chat1.txt", Encoding.Unicode, LogWatcherRun.Chat("GROUP", "Alice", "こんにちは"),
                    LogWatcherRun.Chat("GROUP", "Bob", "おはよう"), LogWatcherRun.Chat("GROUP", "Carol", "こんばんは"));
                // Alice matches pattern 1 and gets index 1 even though "Al" in pattern 2 also
                // matches her, so pattern 1 is tried first. Bob matches only pattern 2. Carol
                // matches neither and falls back to SpeakerIndex 5 with SpeakerParameter. This
                // test does not set the speed and intonation expected for the two patterns.
                run.WaitFor("voxsay [-prod] [prodx] [-index] [1] [-speed] [1.2] [-intonation] [1.33] [-t] [Alice こんにちは]");
                run.WaitFor("voxsay [-prod] [prodx] [-index] [2] [-speed] [0.9] [-intonation] [0.0] [-t] [Bob おはよう]");
                run.WaitFor("voxsay [-prod] [prodx] [-index] [5] [-speed] [1.0] [-t] [Carol こんばんは]");
            }
        }

        [Fact]
        public void PassesTheTextAsOneArgumentUnchanged()
        {
            // Quotes, a backslash before a quote and a trailing backslash check that the text
            // reaches the command as one argument with no character changed.
            const string text = @"彼は ""やあ"" と a\""b C:\temp\";
            using (var run = new LogWatcherRun())
            {
                run.Append("Chat1.txt", Encoding.Unicode, "x");
                // Both patterns are set empty, and the expected output shows the plain, non-chat
                // line spoken whole.
                StartAndSettle(run, "", "FilterPattern=", "SearchPattarn=");
                run.Append("Chat1.txt", Encoding.Unicode, text);
                Assert.Equal($"sapitalk [-t] [0] [{text}]", run.WaitFor("sapitalk"));
            }
        }

        [Fact]
        public void AnUnknownTtsCommandOnlyPrintsEachLine()
        {
            using (var run = new LogWatcherRun())
            {
                run.Append("Chat1.txt", Encoding.Unicode, "x");
                StartAndSettle(run, "", "TtsCommand=saytool");
                // A runnable copy named saytool is put in place, so the check below fails if the
                // program ever runs the unknown command.
                File.Copy(Path.Combine(run.Folder, "sapitalk"), Path.Combine(run.Folder, "saytool"));
                run.Append("Chat1.txt", Encoding.Unicode, LogWatcherRun.Chat("GROUP", "Alice", "こんにちは"), LogWatcherRun.Chat("GROUP", "Bob", "おはよう"));
                run.WaitFor("[SPEAK] 0 Alice こんにちは");
                run.WaitFor("[SPEAK] 0 Bob おはよう");
                Assert.DoesNotContain("saytool", run.Output);
            }
        }

        [Fact]
        public void FollowsANewLogAndThenAnOlderOneWrittenTo()
        {
            using (var run = new LogWatcherRun())
            {
                var older = run.Append("Chat0.txt", Encoding.Unicode, "x");
                // Made an hour older, so Chat1 is the newest file when the program starts.
                File.SetLastWriteTime(older, System.DateTime.Now.AddHours(-1));
                run.Append("Chat1.txt", Encoding.Unicode, "x");
                StartAndSettle(run, "");
                // A newer file appearing makes the program switch to it (INFO-01). A later write
                // to the older Chat0 makes it switch back (INFO-02).
                run.Append("Chat2.txt", Encoding.Unicode, LogWatcherRun.Chat("GROUP", "Alice", "はじめまして"));
                Assert.EndsWith("→ Chat2.txt", run.WaitFor("[INFO-01]"));
                run.WaitFor("sapitalk [-t] [0] [Alice はじめまして]");
                run.Append("Chat0.txt", Encoding.Unicode, LogWatcherRun.Chat("GROUP", "Bob", "もどったよ"));
                Assert.EndsWith("→ Chat0.txt", run.WaitFor("[INFO-02]"));
                run.WaitFor("sapitalk [-t] [0] [Bob もどったよ]");
            }
        }

        [Theory]
        [InlineData("dp", true)]
        [InlineData("", false)]
        public void DebugModePrintsEventsReplacementsAndQueuedLines(string args, bool shown)
        {
            using (var run = new LogWatcherRun())
            {
                run.Append("Chat1.txt", Encoding.Unicode, "x");
                StartAndSettle(run, args);
                run.Append("Chat1.txt", Encoding.Unicode, LogWatcherRun.Chat("GROUP", "Alice", "こんにちは"));
                run.WaitFor("sapitalk [-t] [0] [Alice こんにちは]");
                // Gives any debug lines printed after the speech time to arrive before the checks
                // for their presence or absence.
                Thread.Sleep(500);
                foreach (var line in new[] { "[EVENT] 更新イベント → ", "Replace:Before [", "Replace:After  [Alice こんにちは]", "Queued: 0  Alice こんにちは" })
                {
                    // With "dp" every line must appear, and without arguments none may.
                    Assert.True(shown == run.Output.Contains(line), line + "\n" + run.Output);
                }
            }
        }
    }
}

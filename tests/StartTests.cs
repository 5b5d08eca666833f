/*
 * Tests of how LogWatcher picks a file at start, reports when there is nothing to follow, and
 * shuts down on Enter.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace LogWatcher.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("Chat*.txt", "Chat1.txt")]
        [InlineData("Chat2.txt", "Chat2.txt")]
        public void FollowsTheNewestMatchingFileOrTheNamedOne(string targetFile, string followed)
        {
            using (var run = new LogWatcherRun())
            {
                // Chat2 is made an hour older than Chat1. The wildcard therefore follows the
                // newest file, Chat1, while the exact name still follows Chat2.
                var older = run.Append("Chat2.txt", Encoding.Unicode, "old");
                File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));
                run.Append("Chat1.txt", Encoding.Unicode, "new");
                run.Start("", "TargetFile=" + targetFile);
                Assert.EndsWith("→ " + followed, run.WaitFor("[INFO-00]"));
            }
        }

        [Theory]
        [InlineData("missing", "[ERROR] 指定のフォルダ {0} もしくはファイル Chat*.txt は存在しないよ！")]
        [InlineData("logs", "[ERROR] 指定のパターン Chat*.txt に合致するファイルは見当たらないよ！")]
        public void WithNothingToFollowPrintsTheErrorAndWaitsForEnter(string folder, string error)
        {
            using (var run = new LogWatcherRun())
            {
                // "missing" does not exist, which gives the folder error. "logs" is the log folder
                // and holds only Other.txt, which gives the no-match error.
                var path = Path.Combine(run.Folder, folder);
                run.Append("Other.txt", Encoding.Unicode, "x");
                run.Start("", "TargetPath=" + path);
                run.WaitFor(string.Format(error, path));
                // After the error the program must still be running and waiting for Enter, and it
                // must not start following.
                System.Threading.Thread.Sleep(500);
                Assert.False(run.HasExited);
                Assert.True(run.Enter());
                Assert.DoesNotContain("[INFO-00]", run.Output);
            }
        }

        [Fact]
        public void EnterEndsTheProgramAfterCleanUp()
        {
            using (var run = new LogWatcherRun())
            {
                run.Append("Chat1.txt", Encoding.Unicode, "x");
                run.Start("");
                run.WaitFor("[INFO-00]");
                // Enter must end the program within the default 5 s, after it prints both clean-up
                // messages.
                Assert.True(run.Enter());
                Assert.Contains("[INFO-99] クリーンアップ中", run.Output);
                Assert.Contains("[INFO-99] キュークリア中", run.Output);
            }
        }
    }
}

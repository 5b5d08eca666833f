/*
 * Speaks lines appended to a text log through an external command. Main picks the file to follow,
 * either TargetPath plus TargetFile as an exact name or else the newest file matching TargetFile
 * as a pattern, then starts BackGroundTalker and a BackGroundFetch task. The fetch task polls the
 * file, filters and rewrites each new line, and enqueues it into messQueue, which BackGroundTalker
 * drains one message at a time. FileSystemWatcher handlers switch to another matching file by
 * cancelling the current fetch token and starting a fresh fetch from position zero, sharing
 * currentFileInfo and readJobCancel with Main. Enter or Ctrl+C runs CleanUp, which empties the
 * queue.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LogWatcher
{
    class Program
    {
        /// <summary>
        /// The file being followed. The Changed handler compares its FullName with each event path
        /// to decide whether to switch, and Main and both watcher handlers assign it.
        /// </summary>
        private static FileInfo currentFileInfo = null;
        /// <summary>
        /// Hand-off from the fetch tasks to BackGroundTalker, which run on different threads; the
        /// concurrent queue lets them enqueue and dequeue without extra locking.
        /// </summary>
        private static ConcurrentQueue<QueueData> messQueue = new ConcurrentQueue<QueueData>();
        /// <summary>
        /// Source for the running fetch task's token. Each file switch cancels it and replaces it,
        /// so the old fetch stops while the new one keeps its own token.
        /// </summary>
        private static CancellationTokenSource readJobCancel;
        private static CancellationToken readJobCancelToken;
        /// <summary>
        /// Set only when the first argument is "dp"; it enables the extra event, replace and queue
        /// logging.
        /// </summary>
        private static bool debug = false;

        static void Main(string[] args)
        {
            // Stays empty unless a branch below finds a file; each branch that finds none returns
            // before the path is used.
            string srcPath = "";
            int searchWaitCount;

            //デバッグモードか？
            if (args.Length > 0 && args[0] == "dp")
            {
                debug = true;
            }

            //プロセス終了時のクリーンアップを指定する
            Console.CancelKeyPress += CleanUp;

            //読み上げプロセスの準備をする
            Process ps = new Process();
            // The command is resolved against the working directory. BackGroundTalker reuses this
            // one Process object for every spoken line.
            ps.StartInfo.FileName = Path.Combine(".", Properties.Settings.Default.TtsCommand);
            ps.StartInfo.UseShellExecute = false;
            ps.StartInfo.CreateNoWindow = true;

            //読み上げプロセスを実行する
            Task.Run(() => { BackGroundTalker(ps); } );

            //監視ファイルを決定する
            if (File.Exists(Path.Combine(Properties.Settings.Default.TargetPath,Properties.Settings.Default.TargetFile)))
            {
                srcPath = Path.Combine(Properties.Settings.Default.TargetPath,Properties.Settings.Default.TargetFile);
            }
            else if (Directory.Exists(Properties.Settings.Default.TargetPath))
            {
                var dir = new DirectoryInfo(Properties.Settings.Default.TargetPath);
                try
                {
                    // The newest match by LastWriteTime wins: with the default Chat*.txt, if
                    // Chat1.txt was written before Chat2.txt, Chat2.txt is followed. With no
                    // match, FirstOrDefault returns null and .FullName throws into the catch
                    // below.
                    srcPath = dir.GetFiles(Properties.Settings.Default.TargetFile).OrderByDescending(f => f.LastWriteTime).FirstOrDefault().FullName;
                }
                catch (Exception)
                {
                    LogPrint("ERROR", $"指定のパターン {Properties.Settings.Default.TargetFile} に合致するファイルは見当たらないよ！");
                    // Waits for Enter so the error stays visible before Main returns.
                    Console.ReadLine();
                    return;
                }
            }
            else
            {
                LogPrint("ERROR", $"指定のフォルダ {Properties.Settings.Default.TargetPath} もしくはファイル {Properties.Settings.Default.TargetFile} は存在しないよ！");
                Console.ReadLine();
                return;
            }
            //対象ファイルが更新し終わるタイミングを掴むために、MetaDataを一定回数読みトライする。
            searchWaitCount = 10;
            // Makes up to ten attempts, 1 ms apart; the first success sets the counter to zero and
            // ends the loop.
            while (searchWaitCount > 0)
            {
                try
                {
                    currentFileInfo = new FileInfo(srcPath);
                    currentFileInfo.Refresh();
                    LogPrint("INFO-00", $"こちらから追加テキストを読み上げるよ！ → {currentFileInfo.Name}");
                    searchWaitCount = 0;
                }
                catch (Exception ex)
                {
                    LogPrint("INFO-90", $"{ex.Message}");
                    searchWaitCount--;
                    Thread.Sleep(1);
                    // After the tenth failure it gives up rather than starting without a file.
                    if (searchWaitCount == 0)
                    {
                        LogPrint("ERROR", $"{srcPath} の情報がとれないよ！" );
                        Console.ReadLine();
                        return;
                    }
                }
            }
            //初回ファイルの読み込み
            readJobCancel = new CancellationTokenSource();
            readJobCancelToken = readJobCancel.Token;
            // Starts one byte before the current end rather than at it, so only text appended
            // after startup is read; Math.Max keeps an empty file at position zero.
            // The task gets its file and token as locals, because an event may switch the fields
            // before it runs.
            FileInfo firstFileInfo = currentFileInfo;
            CancellationToken firstToken = readJobCancelToken;
            // Passing the token to Task.Run as well means that a fetch cancelled before it is
            // scheduled never starts.
            Task.Run(() => { BackGroundFetch(firstFileInfo, Math.Max(0L, firstFileInfo.Length-1), firstToken); }, readJobCancel.Token);
            //ファイル更新監視の仕組みを作る
            FileSystemWatcher watcher = new FileSystemWatcher();
            // GetFullPath makes event paths absolute, so e.FullPath can be compared with
            // FileInfo.FullName in the Changed handler.
            watcher.Path = Path.GetFullPath(Properties.Settings.Default.TargetPath);
            // The same TargetFile value is the filter, so a wildcard pattern makes every matching
            // file in the folder raise events, not just the followed one.
            watcher.Filter = Properties.Settings.Default.TargetFile;
            watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime);
            // 2048*4 = 8192 bytes of buffer for pending change notifications.
            watcher.InternalBufferSize = 2048*4;
            watcher.IncludeSubdirectories = false;
            // Without a synchronizing object, handlers run on thread-pool threads, not on Main's
            // thread.
            watcher.SynchronizingObject = null;

            //更新イベントだと発報しすぎて、CPUを専有してしまう。
            //作成イベントだと、対象ファイルが色々なプロセスに狙われて、
            //なかなか読み込み処理をしなかったりする。
            //またCreated以降は何度も確認しないといけなかったりする。

            watcher.Created += (source, e) =>
            {
                // Each new matching file becomes the followed file and is read from position zero,
                // so its whole content is spoken.
                if (debug) LogPrint("EVENT", $"新規作成イベント → {e.FullPath}, {e.ChangeType}");
                //対象ファイルが更新し終わるタイミングを掴むために、MetaDataを一定回数読みトライする。
                int waitCount = 10;
                Thread.Sleep(1);
                while (waitCount > 0)
                {
                    try
                    {
                        // Asks the old fetch to stop. It ends at its next loop-top check, so a
                        // read already in progress can finish first.
                        readJobCancel.Cancel(true);
                        currentFileInfo = new FileInfo(e.FullPath);
                        currentFileInfo.Refresh();
                        // A fresh source for each file, so cancelling the old one never affects
                        // the new task.
                        readJobCancel = new CancellationTokenSource();
                        readJobCancelToken = readJobCancel.Token;
                        FileInfo newFileInfo = currentFileInfo;
                        CancellationToken newToken = readJobCancelToken;
                        Task.Run(() => { BackGroundFetch(newFileInfo, 0, newToken); }, readJobCancel.Token);
                        LogPrint("INFO-01", $"こちらから追加テキストを読み上げるよ！ → {currentFileInfo.Name}");
                        waitCount = 0;
                    }
                    catch (Exception ex) 
                    {
                        if (debug) LogPrint("INFO-82", $"{ex.Message}");
                        waitCount--;
                        Thread.Sleep(1);
                    }
                }
            };
            // Switches only when a matching file other than the followed one changes. Changes to
            // the followed file need nothing here, because its fetch task finds the appended text
            // on its next poll.
            watcher.Changed += (source, e) =>
            {
                if (debug) LogPrint("EVENT", $"更新イベント → {e.FullPath}, {e.ChangeType}");
                //対象ファイルが更新し終わるタイミングを掴むために、MetaDataを一定回数読みトライする。
                FileInfo finfo;
                int waitCount = 10;
                Thread.Sleep(1);
                try
                {
                    while (waitCount > 0)
                    {
                        finfo = new FileInfo(e.FullPath);
                        finfo.Refresh();
                        if (currentFileInfo.FullName != e.FullPath)
                        {
                            readJobCancel.Cancel(true);
                            readJobCancel = new CancellationTokenSource();
                            readJobCancelToken = readJobCancel.Token;
                            CancellationToken newToken = readJobCancelToken;
                            // The new file is read from position zero, as in the Created handler.
                            Task.Run(() => { BackGroundFetch(finfo, 0, newToken); }, readJobCancel.Token);
                            currentFileInfo = finfo;
                            LogPrint("INFO-02", $"こちらから追加テキストを読み上げるよ！ → {finfo.Name}");
                            waitCount = 0;
                        }
                        waitCount--;
                        Thread.Sleep(1);
                    }
                }
                catch (Exception ex) 
                {
                    // Any exception ends this handler run; the next Changed event tries again.
                    if (debug) LogPrint("INFO-84", $"{ex.Message}");
                    waitCount--;
                    Thread.Sleep(1);
                }
            };
            // No events are raised before this, so a file created during startup is picked up only
            // by a later event.
            watcher.EnableRaisingEvents = true;

            // Main blocks here. Enter leads to CleanUp, and the pool-thread tasks end with the
            // process.
            Console.ReadLine();
            CleanUp(null, null);
        }

        /// <summary>
        /// バックグラウンドチェック処理
        /// </summary>
        /// <param name="finfo">対象ファイルのfinfo</param>
        /// <param name="pos">対象ファイル読み始め位置</param>
        private static void BackGroundFetch(FileInfo finfo,long pos,CancellationToken ct)
        {
            // Polls the file every FileFetchCycleMS milliseconds. Each cycle opens it with
            // FileShare.ReadWrite so the writer can keep appending, seeks to filepos, reads lines
            // to the end and keeps fs.Position as the next start. Each line gets speaker settings
            // from GetSpeakerParams, is dropped if it fails FilterPattern, is rewritten by
            // SearchPattarn, and is enqueued if any text is left.
            long filepos = pos;
            while (true)
            {
                // This check sits outside the try, so the cancellation exception ends the task
                // instead of being logged and retried.
                ct.ThrowIfCancellationRequested();
                try
                {
                    using (FileStream fs = new FileStream(finfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // A file truncated or rewritten shorter is read again from its start.
                        if (filepos > fs.Length) filepos = 0;
                        fs.Position = filepos;
                        // CodePage selects the encoding by number; filepos counts bytes, not
                        // characters.
                        using (StreamReader sr = new StreamReader(fs, Encoding.GetEncoding(Properties.Settings.Default.CodePage)))
                        {
                            int speakerIndex = Properties.Settings.Default.SpeakerIndex;
                            string speakerOptions = Properties.Settings.Default.SpeakerParameter;
                            string line = "";
                            while (!sr.EndOfStream)
                            {
                                // A last line without a trailing newline is returned too, so a
                                // line still being written can be read in part.
                                line = sr.ReadLine();

                                //フィルターを使う
                                (speakerIndex, speakerOptions) = GetSpeakerParams(line);
                                if (Properties.Settings.Default.FilterPattern!="")
                                {
                                    // With the default FilterPattern, only lines of six
                                    // tab-separated fields whose third field is GROUP pass.
                                    if (!Regex.IsMatch(line, Properties.Settings.Default.FilterPattern))
                                    {
                                        // An empty string marks the line as dropped; every check
                                        // below skips it.
                                        line = "";
                                    }
                                }
                                //加工を使う
                                if (Properties.Settings.Default.SearchPattarn != "")
                                {
                                    if (line != "")
                                    {
                                        if (Properties.Settings.Default.SearchPattarn != "")
                                        {
                                            if (debug) LogPrint("INFO-85", $"Replace:Before [{line}]");
                                            // When the pattern does not match, the line comes back
                                            // unchanged. With the default patterns, $2 is the
                                            // fifth tab-separated field.
                                            line = Regex.Replace(line, Properties.Settings.Default.SearchPattarn, Properties.Settings.Default.ReplacePattarn);
                                            if (debug) LogPrint("INFO-85", $"Replace:After  [{line}]");
                                        }
                                    }
                                }
                                // The first read starts at Length-1, so on a file ending in a
                                // newline it reads just that newline, which gives an empty line
                                // that is discarded here.
                                if (line != "")
                                {
                                    if (debug) LogPrint("INFO-86", $"Queued: {speakerIndex} {speakerOptions} {line}");
                                    messQueue.Enqueue(new QueueData { Text = line, SpeakerIndex = speakerIndex, Options = speakerOptions });
                                }
                            }
                            filepos = fs.Position;
                        }
                    }
                }
                catch(Exception  ex)
                {
                    // Open or read failures, such as the file being briefly missing, are printed,
                    // and the loop tries again next cycle.
                    Console.WriteLine("[INFO-85]{0}", ex.Message);
                }
                finfo.Refresh();
                // With the default 2000 ms, new text waits up to about two seconds before it is
                // read.
                Thread.Sleep(Properties.Settings.Default.FileFetchCycleMS);
            }
        }

        /// <summary>
        /// 特定文字でキャラクターを切り替える
        /// </summary>
        private static (int, string) GetSpeakerParams(string JudgeLine)
        {
            // Pattern 1 is tried before pattern 2, so a line matching both gets
            // ChangeSpeakerIndex1 and its parameters. An empty pattern disables that rule, and a
            // line matching neither gets SpeakerIndex and SpeakerParameter. With the shown
            // defaults both patterns are empty, so every line gets the default speaker.
            int speakerIndex;
            string speakerOption;
            if (Properties.Settings.Default.ChangeSpeakerPattern1 != "" && Regex.IsMatch(JudgeLine, Properties.Settings.Default.ChangeSpeakerPattern1))
            {
                speakerIndex = Properties.Settings.Default.ChangeSpeakerIndex1;
                speakerOption = Properties.Settings.Default.ChangeSpekaerParameter1;
            }
            else if (Properties.Settings.Default.ChangeSpeakerPattern2 != "" && Regex.IsMatch(JudgeLine, Properties.Settings.Default.ChangeSpeakerPattern2))
            {
                speakerIndex = Properties.Settings.Default.ChangeSpeakerIndex2;
                speakerOption = Properties.Settings.Default.ChangeSpekaerParameter2;
            }
            else
            {
                speakerIndex = Properties.Settings.Default.SpeakerIndex;
                speakerOption = Properties.Settings.Default.SpeakerParameter;
            }
            return (speakerIndex, speakerOption);
        }

        /// <summary>
        /// ログを表示する
        /// </summary>
        /// <param name="method">情報の分類</param>
        /// <param name="text">表示したい情報内容</param>
        private static void LogPrint(string method,string text)
        {
            Console.WriteLine("{0} [{1}] {2}",DateTime.Now,method,text);
        }

        /// <summary>
        /// 喋り部分の処理。
        /// </summary>
        private static void BackGroundTalker(Process ps)
        {
            // The only reader of messQueue. For each message it builds the arguments for
            // TtsCommand, starts the shared Process and waits for it to exit, so lines are spoken
            // one after another in queue order. When the queue is empty it checks again every 10
            // ms.
            QueueData messData = null;
            while (true)
            {

                while (messQueue.Count > 0)
                {
                    if (messQueue.TryDequeue(out messData))
                    {
                        LogPrint("SPEAK",$"{messData.SpeakerIndex} {messData.Text}");
                        // Only the two named commands get arguments. Any other TtsCommand leaves
                        // Arguments empty, so the message is logged and dequeued but nothing runs.
                        if (Properties.Settings.Default.TtsCommand == "voxsay")
                        {
                            // Options is inserted unquoted so it can carry several switches, such
                            // as -speed 1.2 -intonation 1.33; only the text is quoted.
                            ps.StartInfo.Arguments = $"-prod {Properties.Settings.Default.ProductID} -index {messData.SpeakerIndex} {messData.Options} -t {QuoteArgument(messData.Text)}";
                        }
                        else if (Properties.Settings.Default.TtsCommand == "sapitalk")
                        {
                            ps.StartInfo.Arguments = $"-t {messData.SpeakerIndex} {messData.Options} {QuoteArgument(messData.Text)}";
                        }
                        else
                        {
                            ps.StartInfo.Arguments = "";
                        }
                        if (ps.StartInfo.Arguments!="")
                        {
                            ps.Start();
                            // Waiting here keeps one speech process at a time and lets the same
                            // object be started again for the next message.
                            ps.WaitForExit();
                        }
                    }
                }
                Thread.Sleep(10);
            }

        }

        /// <summary>
        /// コマンドライン引数として安全に引用符で囲む
        /// </summary>
        /// <param name="text">引数にしたい文字列</param>
        private static string QuoteArgument(string text)
        {
            // Escapes the text for standard Windows command-line parsing: backslashes before a
            // quote are doubled and the quote becomes \", and trailing backslashes are doubled so
            // they do not escape the closing quote. For example, a\"b becomes "a\\\"b", x\ becomes
            // "x\\", and null becomes "".
            string escaped = Regex.Replace(text ?? "", @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }


        /// <summary>
        /// 読み上げるキューを全部削除する
        /// </summary>
        private static void QueueClear()
        {
            // Discards messages until TryDequeue fails, printing one dot per dropped message; a
            // message already taken by BackGroundTalker is still spoken.
            LogPrint("INFO-99","キュークリア中");
            while (true)
            {
                QueueData messData = null;
                if (!messQueue.TryDequeue(out messData))
                {
                    break;
                }
                Console.Write(".");
            }
            Console.WriteLine("");
        }


        /// <summary>
        /// クリーンアップ処理
        /// </summary>
        private static void CleanUp(object sender,ConsoleCancelEventArgs e)
        {
            // Serves as both the Ctrl+C handler and Main's normal exit path, which passes nulls.
            // Because e.Cancel stays false, Ctrl+C still ends the process after this.
            LogPrint("INFO-99", "クリーンアップ中");
            QueueClear();
        }
    }
}

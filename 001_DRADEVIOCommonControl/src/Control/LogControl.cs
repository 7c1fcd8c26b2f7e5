/*
 * Appends lines stamped with the time and thread to numbered text files in a per-month folder
 * under the given log folder, and moves to the next number once the newest file reaches the size
 * limit. Output picks the most recently written LogFile_ file through SortbyWriteTime, writes one
 * Shift_JIS line, then calls delLogFolder to remove old month folders. Everything is static and no
 * state is kept between calls; exceptions inside Output's try block are swallowed, so a failed
 * write loses the line without telling the caller.
 */
using System;
using System.Text;
using System.IO;
using DRADEVIO.CommonControl.Access;

namespace DRADEVIO.CommonControl.Control
{
    public class LogControl
    {
        // ログファイル名の接頭辞
        private const string LOG_FILE_NAME = "LogFile_";
        // 1ファイル当たりのサイズ(MB)
        private const int LOG_MAX_SIZE = 50;
        // ログフォルダは何ヶ月前から取り除くのか
        private const int LOG_DELETE = 3;

        #region Output
        /// <summary>
        /// ログファイル出力
        /// </summary>
        /// <param name="folderPath">ログファイル格納フォルダ</param>
        /// <param name="outputMsg">出力メッセージ</param>
        public static void Output(string folderPath, string outputMsg)
        {
            // The stamp is the current culture's default date format at second precision plus
            // milliseconds without zero padding, so 5 ms shows as ".5" and 50 ms as ".50".
            DateTime timeMil = DateTime.Now;

            // The whole part and the milliseconds come from the same instant.
            string stTime = timeMil.ToString() + "." + timeMil.Millisecond.ToString();
            string stThread = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();

            // 格納日付のフォルダ
            string dateString = Path.Combine(folderPath, DateTime.Now.ToString("yyMM"));

            try
            {
                // 格納日付のフォルダなければ作る
                if (Directory.Exists(dateString) == false)
                {
                    Directory.CreateDirectory(dateString);
                }
                // ログファイル取得(存在しなければファイル名:LogFile_1.txt)
                string[] fileNames = Directory.GetFiles(
                    dateString, LOG_FILE_NAME + "*.txt", SearchOption.TopDirectoryOnly);

                string logFile;
                // With no matching file the series starts at LogFile_1.txt; otherwise writing
                // continues in the file with the newest write time.
                if (fileNames.GetLength(0) == 0)
                {
                    logFile = Path.Combine(dateString, "LogFile_1.txt");
                }
                else
                {
                    logFile = Path.Combine(dateString, fileNames[SortbyWriteTime(fileNames)]);
                }

                // ログ出力ファイルチェック
                if (File.Exists(logFile))
                {
                    FileInfo fi = new FileInfo(logFile);
                    // ファイルサイズを比較する
                    long fileSize = fi.Length;
                    // The limit is 50 × 1024 × 1024 = 52,428,800 bytes. A file at or above it is
                    // left as it is and the next number is used, e.g. LogFile_3.txt moves on to
                    // LogFile_4.txt; a suffix that is not a number throws and the line is lost.
                    if (fileSize >= LOG_MAX_SIZE * 1024 * 1024)
                    {
                        // サイズが50MByte以上の場合はファイル名の数値を１つ上げる
                        int fileNo = int.Parse(
                            Path.GetFileNameWithoutExtension(logFile).Substring(
                            LOG_FILE_NAME.Length)) + 1;
                        logFile = Path.Combine(dateString, LOG_FILE_NAME + string.Format("{0}.txt", fileNo));
                    }
                }

                // ログ書出し
                string message = string.Format("{0}: [{1,4}]{2}", stTime, stThread, outputMsg);
                // Each line holds the time, a colon, the managed thread id right-aligned in four
                // columns and then the message, e.g. "[   7]" for thread 7; FileMode.Append
                // creates the file when it does not exist yet.
                using (FileStream fs = File.Open(logFile, FileMode.Append, FileAccess.Write))
                using (StreamWriter w = new StreamWriter(fs, Encoding.GetEncoding("Shift_JIS")))
                {
                    w.WriteLine(message);
                }

                // LogFileのあるフォルダの内、格納日付3ヶ月前以上を削除する
                delLogFolder(folderPath);
            }
            catch (Exception)
            {
            }

        }
        #endregion

        #region 計算関数

        /// <summary>
        /// 更新日が一番新しいファイルを割り出す
        /// </summary>
        /// <param name="files">ソートしたいファイル</param>
        /// <returns>更新日が一番新しいファイルのインデックス(存在しなければ先頭のインデックス)</returns>
        private static int SortbyWriteTime(string[] files)
        {
            int count = 0;
            int index = 0;
            // Files last written before this baseline are never picked, which leaves index 0;
            // because of >=, the later of two files with equal times wins.
            DateTime targetTime = DateTime.Parse("2000/1/1");
            try
            {
                foreach (string str in files)
                {
                    // Directory.GetLastWriteTime also accepts file paths; an exception stops the
                    // scan, and the best index found so far is returned.
                    if (Directory.GetLastWriteTime(str) >= targetTime)
                    {
                        index = count;
                        targetTime = Directory.GetLastWriteTime(str);
                    }
                    count++;
                }
            }
            catch (Exception)
            {
            }

            return index;
        }

        /// <summary>
        /// 予定数ヶ月以上前のLogFileを削除する
        /// </summary>
        /// <param name="folderPath">格納日付の親フォルダ(ex.c:\Serial\operation)</param>
        private static void delLogFolder(string folderPath)
        {
            string[] dirs = Directory.GetDirectories(folderPath);
            // The cut-off is the yyMM of three months ago, read as a number. Folders at or below
            // it are deleted with all their contents, so the current month and the two before it
            // remain, and the numeric order still holds across a change of year.
            int limitfolder = int.Parse(DateTime.Now.AddMonths(-LOG_DELETE).ToString("yyMM"));

            try
            {
                foreach (string dir in dirs)
                {
                    DirectoryInfo di = new DirectoryInfo(dir);
                    // A subfolder whose name is not a number throws, and the catch ends the loop,
                    // so the folders after it are not checked on this call.
                    if (int.Parse(di.Name) <= limitfolder)
                    {
                        Directory.Delete(dir, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}

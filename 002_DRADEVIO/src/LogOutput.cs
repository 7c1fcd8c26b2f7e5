/*
 * Appends timestamped, tab-separated lines to up to three text files: one for activity, one for
 * errors and one for debug output. The paths come from the three-path constructor or from the
 * properties. Each write method takes the static lock for its category, opens the file through the
 * matching Get…StreamWriter helper, writes one line and closes the file again, so no handle stays
 * open between calls. Activity writes run whenever a path is set, while error and debug writes
 * also need the output flag. A category whose path is empty stays silent.
 */
using System;
using System.IO;

namespace DRADEVIO
{
    /// <summary>
    /// One instance holds one set of paths, but every instance shares the static locks below, so
    /// several instances can write to the same files without their lines interleaving.
    /// </summary>
    public class LogOutput
    {
        /// ログファイル定義(共通) SOL-0504 ProcessHttpUploadRequest 
        private static readonly object m_LockObjectOutPut = new object();
        /// <summary>
        /// These are static, so all instances take turns on each category even when their paths
        /// differ. Each category has its own object, so an error write need not wait for a debug
        /// write in progress.
        /// </summary>
        private static readonly object m_LockObjectDebug = new object();
        private static readonly object m_LockObjectError = new object();

        /// <summary>
        /// Each path starts empty, which the helpers treat as "no file", so nothing reaches disk
        /// until a path is given. The helpers read Length, so a path set to null throws instead.
        /// </summary>
        private string m_debugLog = "";
        private string m_activityLog = "";
        private string m_errorLog = "";
        /// <summary>
        /// This flag gates only the debug and error writers; the activity overloads never read it.
        /// </summary>
        private bool m_outPutLog;

        /// アクティビティーログ
        public string ActivityLogFile
        {
            get { return m_activityLog; }
            // Takes effect on the next write, because every write opens the file afresh from the
            // current path.
            set { m_activityLog = value; }
        }
        /// エラーログ
        public string ErrorLogFile
        {
            get { return m_errorLog; }
            set { m_errorLog = value; }
        }
        /// デバッグログ
        public string DebugLogFile
        {
            get { return m_debugLog; }
            set { m_debugLog = value; }
        }
        #region コンストラクタ
        /// <summary>
        /// Leaves all three paths empty, so the properties must be set before anything is written.
        /// With false, debug and error writes are skipped whatever their paths.
        /// </summary>
        public LogOutput(bool isOutPut)
        {
            m_outPutLog = isOutPut;  // ログ出力フラグを記憶する
        }
        /// SOL-0736 コンストラクタ追加
        public LogOutput(string actLogName, string errLogName, string dbgLogName)
        {
            // The error and debug files are named here, so their output is on.
            m_outPutLog = true;
            // An empty string here turns that category off, because its helper then returns null.
            m_activityLog = actLogName;
            m_errorLog = errLogName;
            m_debugLog = dbgLogName;
        }
        #endregion
        /// <summary>
        /// アクティビティ ログファイルに出力する。
        /// </summary>
        /// <param name="logoutput">出力内容。</param>
        public void WriteLogOutput(string logoutput)
        {
            //ターゲットファイルのストリーム オブジェクトを作成
            System.IO.StreamWriter sw = null;

            //１スレッドのみ実行
            lock (m_LockObjectOutPut)
            {
                // Nothing is caught, so an exception from opening or writing the file (for example
                // a missing folder, or a file another process holds) reaches the caller. The lock
                // is still released when the exception leaves the block.
                try
                {
                    //ファイルのストリーム オブジェクト作成
                    sw = GetLogOutPutStreamWriter();
                    //書き込みを開始
                    if (sw != null)
                    {
                        // Fills the code and user columns with the placeholders "000" and
                        // "NO_UID", so the line keeps the same four columns as the other
                        // overloads: time, code, user, text. The timestamp is formatted by the
                        // current culture.
                        sw.WriteLine(DateTime.Now
                            + "\t" + "000" + "\t" + "NO_UID" + "\t" + logoutput);
                        sw.Flush();
                        //ファイルを閉じます
                        sw.Close();
                    }
                }
                finally
                {
                    // 13.7.11 Lock インターロック障害対策
                    //lock中は強制終了された時には処理の完了を保証できない
                    //他のスレッドも流れないので強制終了を防ぐこと
                }
            }
        }

        /// <summary>
        /// アクティビティ ログファイルに出力する。
        /// </summary>
        /// <param name="logoutput">出力内容。</param>
        /// SOL-0504 ProcessHttpUploadRequest 
        public void WriteLogOutput(string uid, string msgCode, string logoutput)
        {
            //ターゲットファイルのストリーム オブジェクトを作成
            System.IO.StreamWriter sw = null;

            //１スレッドのみ実行
            lock (m_LockObjectOutPut)
            {
                // Same open-write-close sequence as the other activity overloads; only the column
                // values differ.
                try
                {
                    //ファイルのストリーム オブジェクト作成
                    sw = GetLogOutPutStreamWriter();
                    //書き込みを開始
                    if (sw != null)
                    {
                        // The code goes into the second column and the user id into the third, the
                        // reverse of the parameter order. With uid "u1", msgCode "E01" and text
                        // "x", the line ends in "\tE01\tu1\tx".
                        sw.WriteLine(DateTime.Now + "\t" + msgCode + "\t" + uid + "\t" + logoutput);
                        sw.Flush();
                        //ファイルを閉じます
                        sw.Close();
                    }
                }
                finally
                {
                    // 13.7.11 Lock インターロック障害対策
                    //lock中は強制終了された時には処理の完了を保証できない
                    //他のスレッドも流れないので強制終了を防ぐこと
                }
            }
        }

        /// <summary>
        /// アクティビティ ログファイルに出力する。
        /// </summary>
        /// <param name="uid">ユーザーID。</param>
        /// <param name="logoutput">出力内容。</param>
        public void WriteLogOutput(string uid, string logoutput)
        {
            //ターゲットファイルのストリーム オブジェクトを作成
            System.IO.StreamWriter sw = null;

            //１スレッドのみ実行
            lock (m_LockObjectOutPut)
            {
                try
                {
                    //ファイルのストリーム オブジェクト作成
                    sw = GetLogOutPutStreamWriter();
                    //書き込みを開始
                    if (sw != null)
                    {
                        // Same layout as the three-argument overload, with the code fixed to
                        // "000".
                        sw.WriteLine(DateTime.Now + "\t" + "000" + "\t" + uid + "\t" + logoutput);
                        sw.Flush();
                        //ファイルを閉じます
                        sw.Close();
                    }
                }
                finally
                {
                    // 13.7.11 Lock インターロック障害対策
                    //lock中は強制終了された時には処理の完了を保証できない
                    //他のスレッドも流れないので強制終了を防ぐこと
                }
            }
        }

        /// <summary>
        /// アクティビティ ログファイルに出力する。
        /// </summary>
        /// <param name="uid">ユーザーID。</param>
        /// <param name="streamOutput">出力内容。</param>
        public void WriteLogOutput(string uid, byte[] streamOutput)
        {
            //ターゲットファイルのストリーム オブジェクトを作成
            System.IO.StreamWriter sw = null;

            //１スレッドのみ実行
            lock (m_LockObjectOutPut)
            {
                try
                {
                    //ファイルのストリーム オブジェクト作成
                    sw = GetLogOutPutStreamWriter();
                    //書き込みを開始
                    if (sw != null)
                    {
                        // The bytes are decoded with the platform's default encoding before
                        // writing, so they show as readable text only as far as they match that
                        // encoding. A null array makes GetString throw.
                        sw.WriteLine(DateTime.Now + "\t" + "000" + "\t" + uid + "\t" + System.Text.Encoding.Default.GetString(streamOutput));
                        sw.Flush();
                        //ファイルを閉じます
                        sw.Close();
                    }
                }
                finally
                {
                    // 13.7.11 Lock インターロック障害対策
                    //lock中は強制終了された時には処理の完了を保証できない
                    //他のスレッドも流れないので強制終了を防ぐこと
                }
            }
        }

        /// <summary>
        /// デバッグ ログファイルに出力する。
        /// </summary>
        /// <param name="output">出力内容。</param>
        public void WriteDebugOutput(string output)
        {
            // The flag is checked before the lock is taken, so a logger with output off never
            // waits on other threads.
            if (m_outPutLog)
            {
                //ターゲットファイルのストリーム オブジェクトを作成
                System.IO.StreamWriter sw = null;

                //１スレッドのみ実行
                lock (m_LockObjectDebug)
                {
                    try
                    {
                        //ファイルのストリーム オブジェクト作成
                        sw = GetDebugStreamWriter();
                        //書き込みを開始
                        if (sw != null)
                        {
                            // Debug lines carry only the timestamp and the text, with no code or
                            // user columns.
                            sw.WriteLine(DateTime.Now + "\t" + output);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    finally
                    {
                        // 13.7.11 Lock インターロック障害対策
                        //lock中は強制終了された時には処理の完了を保証できない
                        //他のスレッドも流れないので強制終了を防ぐこと
                    }
                }
            }
        }

        /// <summary>
        /// エラー ログファイルに出力する。
        /// </summary>
        /// <param name="uid">ユーザーID。</param>
        /// <param name="logoutput">出力内容。</param>
        public void WriteErrorOutput(string uid, string logoutput)
        {
            // As with debug output, nothing happens when the flag is off, even when an error path
            // is set.
            if (m_outPutLog)
            {
                //ターゲットファイルのストリーム オブジェクトを作成
                System.IO.StreamWriter sw = null;

                //１スレッドのみ実行
                lock (m_LockObjectError)
                {
                    try
                    {
                        sw = GetErrorStreamWriter();
                        //書き込みを開始
                        if (sw != null)
                        {
                            // Error lines use the same four columns as activity lines, with the
                            // code fixed to "000".
                            sw.WriteLine(DateTime.Now + "\t" + "000" + "\t" + uid + "\t" + logoutput);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    finally
                    {
                        // 13.7.11 Lock インターロック障害対策
                        //lock中は強制終了された時には処理の完了を保証できない
                        //他のスレッドも流れないので強制終了を防ぐこと
                    }
                }
            }
        }

        /// <summary>
        /// エラー ログファイルに出力する。
        /// </summary>
        /// <param name="uid">ユーザーID。</param>
        /// <param name="logoutput">出力内容。</param>
        /// SOL-0504 ProcessHttpUploadRequest 
        public void WriteErrorOutput(string uid, string msgCode, string logoutput)
        {
            if (m_outPutLog)
            {
                //ターゲットファイルのストリーム オブジェクトを作成
                System.IO.StreamWriter sw = null;

                //１スレッドのみ実行
                lock (m_LockObjectError)
                {
                    try
                    {
                        sw = GetErrorStreamWriter();
                        //書き込みを開始
                        if (sw != null)
                        {
                            // Same column order as the three-argument activity overload: code
                            // first, then user id.
                            sw.WriteLine(DateTime.Now + "\t" + msgCode + "\t" + uid + "\t" + logoutput);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    finally
                    {
                        // 13.7.11 Lock インターロック障害対策
                        //lock中は強制終了された時には処理の完了を保証できない
                        //他のスレッドも流れないので強制終了を防ぐこと
                    }
                }
            }
        }

        /// <summary>
        /// エラー ログファイルに出力する。
        /// </summary>
        /// <param name="uid">ユーザーID。</param>
        /// <param name="streamOutput">出力内容。</param>
        public void WriteErrorOutput(string uid, byte[] streamOutput)
        {
            if (m_outPutLog)
            {
                //ターゲットファイルのストリーム オブジェクトを作成
                System.IO.StreamWriter sw = null;

                //１スレッドのみ実行
                lock (m_LockObjectError)
                {
                    try
                    {
                        sw = GetErrorStreamWriter();
                        //書き込みを開始
                        if (sw != null)
                        {
                            // Decodes the bytes with the default encoding, as the byte-array
                            // activity overload does.
                            sw.WriteLine(DateTime.Now + "\t" + "000" + "\t" + uid + "\t" + System.Text.Encoding.Default.GetString(streamOutput));
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    finally
                    {
                        // 13.7.11 Lock インターロック障害対策
                        //lock中は強制終了された時には処理の完了を保証できない
                        //他のスレッドも流れないので強制終了を防ぐこと
                    }
                }
            }
        }

        /// <summary>
        /// エラー ログファイルに出力する。
        /// </summary>
        /// <param name="logoutput">出力内容。</param>
        public void WriteErrorOutput(string logoutput)
        {
            if (m_outPutLog)
            {
                //ターゲットファイルのストリーム オブジェクトを作成
                System.IO.StreamWriter sw = null;

                //１スレッドのみ実行
                lock (m_LockObjectError)
                {
                    try
                    {
                        sw = GetErrorStreamWriter();
                        //書き込みを開始
                        if (sw != null)
                        {
                            // Used when no user is known: both placeholders fill their columns, so
                            // the error file keeps its four columns.
                            sw.WriteLine(DateTime.Now + "\t" + "000" + "\t" + "NO_UID" + "\t" + logoutput);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    finally
                    {
                        // 13.7.11 Lock インターロック障害対策
                        //lock中は強制終了された時には処理の完了を保証できない
                        //他のスレッドも流れないので強制終了を防ぐこと
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no activity path is set. Otherwise it returns a writer at the end of
        /// the file, creating the file if it is absent. The caller owns the writer and closes it,
        /// and calls this only while holding the activity lock.
        /// </summary>
        private StreamWriter GetLogOutPutStreamWriter()
        {
            StreamWriter sw = null;

            if (m_activityLog.Length > 0)
            {
                // CreateText starts a new file and AppendText keeps earlier lines. Both need the
                // parent folder to exist already.
                if (!System.IO.File.Exists(m_activityLog))
                {
                    //ファイルのストリーム オブジェクトを作成
                    sw = System.IO.File.CreateText(m_activityLog);
                }
                else
                {
                    sw = System.IO.File.AppendText(m_activityLog);
                }
                // AutoFlush sends each WriteLine to the file at once, so a line is on disk even if
                // the caller's Close is never reached.
                sw.AutoFlush = true;
            }
            return sw;
        }

        /// <summary>
        /// Same rules as the activity helper, applied to the debug path; called only under the
        /// debug lock.
        /// </summary>
        private StreamWriter GetDebugStreamWriter()
        {
            StreamWriter sw = null;

            if (m_debugLog.Length > 0)
            {
                if (!System.IO.File.Exists(m_debugLog))
                {
                    //ファイルのストリーム オブジェクトを作成
                    sw = System.IO.File.CreateText(m_debugLog);
                }
                else
                {
                    sw = System.IO.File.AppendText(m_debugLog);
                }
                sw.AutoFlush = true;
            }
            return sw;
        }

        /// <summary>
        /// Same rules again for the error path; called only under the error lock.
        /// </summary>
        private StreamWriter GetErrorStreamWriter()
        {
            StreamWriter sw = null;

            if (m_errorLog.Length > 0)
            {
                if (!System.IO.File.Exists(m_errorLog))
                {
                    //ファイルのストリーム オブジェクトを作成
                    sw = System.IO.File.CreateText(m_errorLog);
                }
                else
                {
                    sw = System.IO.File.AppendText(m_errorLog);
                }
                sw.AutoFlush = true;
            }
            // A null return tells the caller to skip writing for this call.
            return sw;
        }
    }
}

/*
 * Runs a Windows service that hosts an FTP server. Main hands FtpService to the service control
 * manager. OnStart reads the port, root folder, IP address and log settings through RegCommon and
 * prepares dated log folders. It then starts FtpServerListener on its own thread, or, when the
 * configured IPv4 address is not yet on the machine, waits for network change events to start it
 * later. A netstat scan checks that the port is free before listening, and the listener accepts
 * clients in a loop, giving each an FtpServerControl on a new thread that a 10-second timer later
 * prunes once stopped.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Timers;

using DRADEVIO.CommonControl.Access;

namespace DRADEVIO
{
    /// <summary>
    /// FtpServerクラス
    /// </summary>
    public class FtpService : ServiceBase
    {
        /// <summary>サービス名</summary>
        public const string SERVICE_NAME = "FTPUtilityService";

        /// <summary>スレッド</summary>
        private Thread m_clientThread;

        /// <summary>リスナー</summary>
        private FtpServerListener m_listen;

        /// <summary>Logクラス</summary>
        private LogOutput m_LogOutput;

        /// <summary>ファイルの出力先</summary>
        private string m_FilePath;

        /// <summary>FTPに使用するポート</summary>
        private int m_Port;

        /// <summary>レジストリアクセスオブジェクト</summary>
        private RegCommon m_RegObj;

        /// <summary>アプリケーションのあるフォルダ(末尾に区切り文字を付ける)</summary>
        internal static string AppFolderPath
        {
            // Trims any trailing separators and then appends one, so the result ends in exactly
            // one separator; for example "C:\svc\" becomes "C:\svc" and then "C:\svc\", and
            // "C:\svc" gives the same result.
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FtpService()
        {
            InitializeComponents();
        }

        /// <summary>
        /// コンポーネントの初期化
        /// </summary>
        private void InitializeComponents()
        {
            //サービス名
            this.ServiceName = SERVICE_NAME;
        }

        /// <summary>
        /// Process entry point: Run blocks and hands the single FtpService instance to the service
        /// control manager, which later calls OnStart and OnStop on it.
        /// </summary>
        public static void Main()
        {

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new FtpService() 
			}; 

            Run(ServicesToRun);
        }

        /// <summary>
        /// コンポーネントの後始末をするメソッド
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// サービスの開始
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Reset before reading the registry, so a value left from an earlier start does not
            // carry over.
            m_Port = 0;

            m_RegObj = new RegCommon();
            //レジストリの初期化
            if (m_RegObj.RegInitialize() == false)
            {
                // A failed registry setup is recorded in the event log before the exception,
                // because throwing out of OnStart makes the service start fail.
                FtpServerControl.WriteEventLog(FtpMessage.strRegIniFailed, EventLogEntryType.Error);
                throw new ApplicationException(FtpMessage.strRegIniFailed);
            }

            // ポート番号の初期化
            m_Port = this.m_RegObj.GetPortNo();
            // A stored port of 0 is taken as unset and replaced by 21, the standard FTP control
            // port.
            if (m_Port == 0)
            {
                m_Port = 21;
            }

            //ルートフォルダ内のバックスラッシュの存在チェック
            string strRootFolder = this.m_RegObj.GetRootFolder();

            // Ensures the root folder ends in a backslash; for example "D:\ftp" becomes "D:\ftp\",
            // while "D:\ftp\" is left as is.
            if (strRootFolder.Substring(strRootFolder.Length - 1) != "\\")
            {
                strRootFolder += "\\";
            }

            // A missing root folder aborts startup: the reason goes to today's error log, OnStop
            // runs (with nothing started yet it has no effect), and the exception fails the start.
            if (!Directory.Exists(strRootFolder))
            {
                //エラーログ
                string FolderPath = FtpService.AppFolderPath;

                //エラーログが配置されているフォルダ存在チェック
                if (!Directory.Exists(FolderPath + "FtpLogs/error"))
                {
                    Directory.CreateDirectory(FolderPath + "FtpLogs/error");
                }

                DateTime dt = DateTime.Now;
                string stringDay = dt.Date.ToString("yyyyMMdd");
                // Error log files are named by day, for example FtpLogs/error/error_20240105.log
                // for a start on that date.
                m_FilePath = FolderPath + "FtpLogs/error/error_" + stringDay + ".log";

                m_LogOutput = new LogOutput(true);
                m_LogOutput.ErrorLogFile = this.m_FilePath;
                m_LogOutput.WriteErrorOutput("ルートフォルダが存在しないため、サービスの起動を中止しました。\r\n ルートフォルダ：" + this.m_RegObj.GetRootFolder());

                OnStop();
                throw new ApplicationException();
            }


            string fileDay = "";

            //デバッグログ
            string newFolderPath = FtpService.AppFolderPath;


            //デバッグログが配置されているフォルダ存在チェック
            if (!Directory.Exists(newFolderPath + "FtpLogs/debug"))
            {
                Directory.CreateDirectory(newFolderPath + "FtpLogs/debug");
            }


            DateTime day = DateTime.Now;
            fileDay = day.Date.ToString("yyyyMMdd");
            // The debug log path follows the same per-day pattern as the error log, under
            // FtpLogs/debug.
            m_FilePath = newFolderPath + "FtpLogs/debug/debug_" + fileDay + ".log";

            //Logクラスへのパスの設定
            LogOutput debugLogOutput = new LogOutput(this.m_RegObj.GetLogOutPut());
            debugLogOutput.DebugLogFile = this.m_FilePath;
            
            try
            {
                //レジストリより取得したIPアドレスを取得
                IPAddress regIPAdress = this.m_RegObj.GetIPAddress();

                //不正なIPアドレスならば処理を終了
                if (regIPAdress == null)
                {
                    // A null address from the registry means there is nothing to bind to, so
                    // startup is stopped with an event log entry and an exception.
                    string EventMessage = "レジストリに設定されているIPアドレスが不正なため、FTPサービスの起動を中止します。";

                    FtpServerControl.WriteEventLog(EventMessage);

                    throw new ApplicationException();
                }

                //指定したIPが有効かチェックする。
                if (this.IsRegIPAddressEnabled(regIPAdress) == true)
                {
                    //Listenポートが使用されていないかチェックする。
                    this.CheckPortUsing(this.m_Port);

                    //Listen処理を開始する。
                    m_listen = new FtpServerListener(m_Port, this.m_RegObj);

                    // The accept loop blocks forever, so it runs on its own thread and lets
                    // OnStart return to the service control manager.
                    m_clientThread = new Thread(new ThreadStart(m_listen.StartListen));
                    m_clientThread.Start();
                }
                else
                {
                    // When the address is not on any local interface, startup does not fail: the
                    // service keeps running and waits for the address to appear.
                    string message = String.Format("指定されたIPアドレスが有効ではないため、FTPサーバーのListen処理を待機します。ネットワークインターフェースの接続状態をご確認下さい。(IPアドレス={0})　", this.m_RegObj.GetIPAddress().ToString());

                    FtpServerControl.WriteEventLog(message);

                    //有効なIPアドレスになるまで待つ。
                    NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                    //ネットワークが既にオンラインで、アドレスが後から割り当てられる場合も待つ。
                    NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the port conflict raised by
                // CheckPortUsing, leaves OnStart and fails the service start.
                throw ex;
            }
        }

        /// <summary>
        /// サービス終了
        /// </summary>
        protected override void OnStop()
        {
            // The accept thread is aborted first so that no new client thread is added while
            // StopListen aborts the existing ones.
            if (m_clientThread != null)
            {
                m_clientThread.Abort();
            }

            if (m_listen != null)
            {
                m_listen.StopListen();
            }
        }

        /// <summary>
        /// Listenポートが使用されていないかチェックする。
        /// </summary>
        /// <param name="chkPort"></param>
        private void CheckPortUsing(int chkPort)
        {
            // Resets the stored FTP error to code 0 and empty text first, so that only a conflict
            // found by this run leaves an error recorded.
            this.m_RegObj.SetErrorInfo(RegCommon.EnumServiceType.FTP, 0, "");

            Process proc = new Process();

            //Exitedイベントを発生させない
            proc.EnableRaisingEvents = false;

            //Windowの型を指定 
            proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

            //Consoleウィンドウを開くか
            proc.StartInfo.CreateNoWindow = true;

            //Shellを使用するか
            proc.StartInfo.UseShellExecute = false;

            //コマンドプロンプトのパス
            proc.StartInfo.FileName = System.Environment.GetEnvironmentVariable("ComSpec");

            //起動の引数にコマンドを指定（/c　指定したコマンドを実行する）
            proc.StartInfo.Arguments = "/c netstat -an -p TCP";

            //標準エラー出力を読み込むか
            proc.StartInfo.RedirectStandardError = true;

            //標準の出力を読み込むか
            proc.StartInfo.RedirectStandardOutput = true;

            //ユーザープロファイルを読み込む
            proc.StartInfo.LoadUserProfile = true;

            //プロセスを起動する
            proc.Start();

            //標準出力の最初の4行は見出しなので、読み飛ばす
            proc.StandardOutput.ReadLine();
            // Together with the lines around it, this skips the four heading lines so that the
            // loop below only sees connection rows.
            proc.StandardOutput.ReadLine();
            proc.StandardOutput.ReadLine();
            proc.StandardOutput.ReadLine();


            char delimiterChar = ' ';

            //ストリームの最後になるまで繰り返す
            while (!proc.StandardOutput.EndOfStream)
            {
                //プロセスの標準出力を読み込む
                string buff = proc.StandardOutput.ReadLine();

                string wkBuff = buff.Replace("\r\r\n", "\n");

                string[] chkBuff = wkBuff.Substring(wkBuff.IndexOf(":") + 1).Split(delimiterChar);

                // The comparison is an exact string match, so a row for port 2121 does not match a
                // check for port 21.
                if (chkBuff[0] == chkPort.ToString())
                {
                    // Only LISTENING or ESTABLISHED on the local port counts as in use; rows in
                    // other states, such as TIME_WAIT, let the check pass.
                    if (buff.Contains("LISTENING") || buff.Contains("ESTABLISHED"))
                    {

                        //ポートが使用されているので、アプリケーションを終了する。
                        string eventMessage = "";
                        // The message is saved with the Winsock address-in-use code 10048 through
                        // SetErrorInfo. The exception then ends startup in OnStart, or is caught
                        // and logged by the network change handler.
                        eventMessage = String.Format("{0}で使用しているポート番号({1})は、他のアプリケーションで使用されています。他のアプリケーションを終了するか、ポート番号を変更してください。", SERVICE_NAME, chkPort);
                        //Ftp通信で通知できるエラー項目ではないので、エラーログを書き込んでおく。
                        this.m_RegObj.SetErrorInfo(RegCommon.EnumServiceType.FTP, (int)EnumSocketServiceErrorCode.WSAEADDRINUSE, eventMessage);

                        throw new ApplicationException(eventMessage);
                    }
                }

            }
        }

        /// <summary>
        /// 指定されたIPアドレスが有効かチェックする。
        /// </summary>
        /// <param name="chkIPAddress"></param>
        /// <returns></returns>
        private bool IsRegIPAddressEnabled(IPAddress chkIPAddress)
        {
            //有効なIPアドレス一覧を取得(機器で有効なIPアドレス一覧)
            IPAddress[] ipAddress = Dns.GetHostAddresses(Dns.GetHostName());

            // Compares the configured address with the host's own addresses from DNS, so an
            // address not bound to this machine returns false.
            foreach (IPAddress address in ipAddress)
            {
                //IPv4のみをチェック対象にする。
                if (address.ToString().Contains(":"))
                {
                    // Any address whose text contains a colon is an IPv6 address and is skipped,
                    // so only IPv4 addresses can match.
                    continue;
                }

                //ローカルIPアドレス(127.0.0.1)は除外する。
                if (IPAddress.IsLoopback(address))
                {
                    continue;
                }

                //指定したIPアドレスが有効かチェックする。
                if (address.Equals(chkIPAddress))
                {
                    return true;
                }
            }

            //指定したIPアドレスが無効
            return false;
        }

        /// <summary>
        /// Fires on every availability or address change, so it proceeds only when the network is up
        /// and the registry address is present locally. The handler is removed at once and runs one
        /// call at a time, so the listener is created only one time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
            //オンラインかつ指定したIPアドレスが有効(アドレスの変更では、IPアドレスが有効かだけを見る)
            NetworkAvailabilityEventArgs availability = e as NetworkAvailabilityEventArgs;
            // An address-change event passes plain EventArgs, so availability is null and only the
            // address check applies. The m_listen null test stops a second listener from being
            // made if another event arrives after the first one has started it.
            if ((availability == null || availability.IsAvailable == true) && m_listen == null && IsRegIPAddressEnabled(this.m_RegObj.GetIPAddress()) == true)
            {
                string message = String.Format("ネットワークの状態がオンラインになりましたので、FTPサーバーのListen処理を開始します。(IPアドレス={0})　", this.m_RegObj.GetIPAddress().ToString());

                FtpServerControl.WriteEventLog(message);

                //NWが繋がったら1回だけ実行
                NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                // Both subscriptions are removed, because the same handler was attached to both
                // events in OnStart.
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

                //Listen処理を開始する。

                try
                {
                    //Listenポートが使用されていないかチェックする。
                    this.CheckPortUsing(this.m_Port);
                }
                catch (Exception ex)
                {
                    FtpServerControl.WriteEventLog(FtpMessage.strStartListenErr + ex.Message, EventLogEntryType.Error);
                    // A port conflict found at this point cannot fail OnStart, which has already
                    // returned, so the service stops itself, and OnStop runs.
                    this.Stop();
                    return;
                }

                m_listen = new FtpServerListener(m_Port, this.m_RegObj);

                // Starts the listener the same way OnStart does once the configured address has
                // appeared.
                m_clientThread = new Thread(new ThreadStart(m_listen.StartListen));
                m_clientThread.Start();
            }
        }

    }

    /// <summary>
    /// FTPListenerクラス
    /// </summary>
    internal class FtpServerListener
    {
        /// <summary>最大クライアント数</summary>
        private const int m_MaxClient = 300;
        /// <summary>チェックインターバル (10秒)</summary>
        private const int m_CheckInterbal = 10000;

        /// <summary>TCPリスナー</summary>
        protected TcpListener serverListener;
        /// <summary>ポート番号</summary>
        protected int m_port;
        /// <summary>スレッドのリスト</summary>
        private ArrayList m_clients;
        
        /// <summary>Logクラス</summary>
        private LogOutput m_logOutput;

        /// <summary>リッスンした回数</summary>
        private static int listenCounter = 0;

        /// <summary>レジストリアクセスオブジェクト</summary>
        private RegCommon m_regAccess;

        /// <summary>タイマークラス</summary>
        private System.Timers.Timer m_CheckTimer;

        /// <summary>
        /// FTPListenerコンストラクタ
        /// </summary>
        /// <param name="port">ポート番号</param>
        public FtpServerListener(int port, RegCommon regObj)
        {
            // The port and the shared RegCommon object are stored before InitializeListener, which
            // reads log settings from the registry object.
            this.m_port = port;
            this.m_regAccess = regObj;

            InitializeListener();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void InitializeListener()
        {
            // The accept thread adds to the list while the timer removes from it
            this.m_clients = ArrayList.Synchronized(new ArrayList());

            // Log settings are read from the registry once, when the listener is created; the file
            // paths are set further down and changed again at each date change.
            this.m_logOutput = new LogOutput(this.m_regAccess.GetLogOutPut());

            //削除をするためのタイマー
            this.m_CheckTimer = new System.Timers.Timer();
            // The timer fires every 10,000 ms and calls DeleteListen. With AutoReset it repeats,
            // and each Elapsed call runs on a thread-pool thread, not on the accept thread.
            this.m_CheckTimer.Interval = m_CheckInterbal;
            this.m_CheckTimer.AutoReset = true;
            this.m_CheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(DeleteListen);
            // Enabling the timer here starts pruning as soon as the listener object exists, even
            // before StartListen begins accepting.
            this.m_CheckTimer.Enabled = true;

            string fileDay = "";
            DateTime dt = DateTime.Now;
            fileDay = dt.Date.ToString("yyyyMMdd");
            string newFolderPath = FtpService.AppFolderPath;

            //アクティビティログが配置されているフォルダ存在チェック
            if (!Directory.Exists(newFolderPath + "FtpLogs/activity"))
            {
                Directory.CreateDirectory(newFolderPath + "FtpLogs/activity");
            }

            //エラーログが配置されているフォルダ存在チェック
            if (!Directory.Exists(newFolderPath + "FtpLogs/error"))
            {
                Directory.CreateDirectory(newFolderPath + "FtpLogs/error");
            }

            //デバッグログが配置されているフォルダ存在チェック
            if (!Directory.Exists(newFolderPath + "FtpLogs/debug"))
            {
                Directory.CreateDirectory(newFolderPath + "FtpLogs/debug");
            }

            // The three file names share the creation date, so all logs for one day sit side by
            // side, for example activity_20240105.log.
            string newActivityLogFile = newFolderPath + "FtpLogs/activity/activity_" + fileDay + ".log";
            string newErrorLogFile = newFolderPath + "FtpLogs/error/error_" + fileDay + ".log";
            string newDebugLogFile = newFolderPath + "FtpLogs/debug/debug_" + fileDay + ".log";

            //ログファイルのパスを設定
            this.m_logOutput.ActivityLogFile = newActivityLogFile;
            this.m_logOutput.ErrorLogFile = newErrorLogFile;
            this.m_logOutput.DebugLogFile = newDebugLogFile;
        }
        
        /// <summary>
        /// FTPリスナーの開始
        /// </summary>
        public void StartListen()
        {
            //リスナーをポート上で開始する
            try
            {
                // Binds to the address from the registry, not to all interfaces. A port that is
                // already taken makes Start throw a SocketException, which is caught below.
                this.serverListener = new TcpListener(m_regAccess.GetIPAddress(), this.m_port);
                this.serverListener.Start();
                this.m_logOutput.WriteLogOutput("DradeVio FTP Server starting on port " + this.m_port.ToString());

                //日付の変更を検知するコード
                DateTime date = DateTime.Now.Date;
                // The loop has no exit condition; it ends only through an exception, such as the
                // abort from OnStop or the listener being stopped.
                while (true)
                {
                    //日付比較処理
                    if (date != DateTime.Now.Date)
                    {
                        // The date check runs once per pass, just before each wait for a client. A
                        // new day is therefore only noticed on the pass after the first client
                        // accepted following midnight.
                        date = DateTime.Now.Date;
                        string fileDay = DateTime.Now.Date.ToString("yyyyMMdd");
                        string LogFilePath = FtpService.AppFolderPath;

                        // Old log files are pruned in all three folders before the paths switch to
                        // the new day's files.
                        FindAllFileAndDel(LogFilePath + "FtpLogs/activity/");
                        FindAllFileAndDel(LogFilePath + "FtpLogs/error/");
                        FindAllFileAndDel(LogFilePath + "FtpLogs/debug/");

                        // The shared LogOutput object is changed in place, so client sessions
                        // already holding it also write to the new day's files.
                        this.m_logOutput.ActivityLogFile = LogFilePath + "FtpLogs/activity/activity_" + fileDay + ".log";
                        this.m_logOutput.ErrorLogFile = LogFilePath + "FtpLogs/error/error_" + fileDay + ".log";
                        this.m_logOutput.DebugLogFile = LogFilePath + "FtpLogs/debug/debug_" + fileDay + ".log";
                    }

                    //FTPクライアントのリクエストを待つ
                    TcpClient serverClient = this.serverListener.AcceptTcpClient();

                    try
                    {
                        listenCounter++;

                        //新しいスレッドにFTPクライアントを追加し、スレッドの開始
                        FtpServerControl stateController = new FtpServerControl(serverClient, this.m_logOutput, this.m_regAccess);
                        // Each client gets its own thread, so a slow session does not hold up the
                        // accept loop.
                        Thread newFTPThread = new Thread(new ThreadStart(stateController.StartProcessing));
                        newFTPThread.Start();
                        // The thread is recorded so that StopListen can abort it and DeleteListen
                        // can drop it after it ends.
                        this.m_clients.Add(newFTPThread);                                               
                    }
                    catch (Exception ex)
                    {
                        // A failure while setting up one client is only logged; the loop goes on
                        // accepting other clients.
                        FtpServerControl.WriteEventLog(ex.Message, EventLogEntryType.Error);
                    }
                }
            }
            catch (SocketException ex)
            {
                this.m_logOutput.WriteDebugOutput(ex.Message);
                this.m_logOutput.WriteErrorOutput("Unable to attach to socket, it is currently in use");
            }
            catch (ThreadAbortException ex)
            {
                // This handles the abort raised by OnStop while the thread waits in
                // AcceptTcpClient.
                FtpServerControl.WriteEventLog(FtpMessage.strExpTheadEnd + ex.Message);
            }
            catch (Exception ex)
            {
                this.m_logOutput.WriteDebugOutput(ex.Message);
                this.m_logOutput.WriteErrorOutput("Unable to listen. Stopping.");
                FtpServerControl.WriteEventLog(FtpMessage.strExpNoListen + ex, EventLogEntryType.Error);

            }
        }

        /// <summary>遗留日志文件删除</summary>
        /// <param name="path">Logファイル新存在路径</param>
        private void FindAllFileAndDel(string path)
        {
            // Only files ending in .log directly in the given folder are checked.
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] fi = di.GetFiles("*.log");

            //サーバー上の日付
            DateTime nowDate;
            foreach (FileInfo f in fi)
            {
                nowDate = DateTime.Now.Date;

                // A file is deleted when its creation time plus the kept days falls before today's
                // midnight. With 7 days, a file created on day D at 10:00 is deleted on the first
                // date change on or after day D+8; with 0 days, any file created before today is
                // deleted.
                if (f.CreationTime.AddDays(m_regAccess.GetLogSaveDays()) < nowDate)
                {
                    f.Delete();
                }
            }
        }


        /// <summary>
        /// スレッド、リスナーを終了する
        /// </summary>
        public void StopListen()
        {
            // Every client thread in the list is aborted before the list is cleared.
            foreach (Thread client in this.m_clients)
            {
                client.Abort();
            }

            this.m_clients.Clear();

            // serverListener is null when StartListen never reached the point of creating it, so
            // the check avoids calling Stop on null.
            if (this.serverListener != null)
                this.serverListener.Stop();

        }
        /// <summary>
        /// 何らかの原因で止まった監視スレッドを削除する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <History>
        /// 監視スレッドが何らかの原因で止まった場合に、
        /// スレッド配列から対象を削除する処理。
        /// </History>
        public void DeleteListen(object sender, ElapsedEventArgs e)
        {
            try
            {
                // cnt tracks the index of the current thread, so that RemoveAt can remove it
                // without searching the list again.
                int cnt = 0;
                foreach (Thread client in this.m_clients)
                {
                    // Only a thread whose state is exactly Stopped is removed; threads in any
                    // other state stay in the list.
                    if (client.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        // Removing an item makes the running enumeration unusable, so the method
                        // calls itself to scan the list again and then leaves the old loop with
                        // break. For example, [running, stopped, stopped] becomes [running,
                        // stopped], then [running], after two nested calls.
                        this.m_clients.RemoveAt(cnt);
                        //残りの監視スレッドがあるか確認する為に再帰呼び出しする。
                        DeleteListen(sender, e);
                        break;
                    }                    
                    cnt++;
                }

            }
            catch (Exception ex)
            {
                this.m_logOutput.WriteDebugOutput(ex.Message);
                // Errors are logged and swallowed, so the timer keeps firing on the next interval.
                FtpServerControl.WriteEventLog(FtpMessage.strExpTheadEnd + ex, EventLogEntryType.Error);
            }
        }
    }

    /// <summary>
    /// 例外のメッセージコード
    /// </summary>
    internal class FtpMessage
    {
        /// <summary>
        /// Fixed message texts that other code in this document puts in front of exception details
        /// or extra text before writing to the event log or error log.
        /// </summary>
        public const string strExpObjDispose = "The ObjectDisposedException was generated. \n";
        public const string strExpIO = "The IOException was generated. \n";
        public const string strExpSocket = "The SocketException was generated. \n";
        public const string strExp = "The Exception was generated. \n";

        public const string strExpNoListen = "Unable to listen. \n";
        public const string strExpPortNo = "The port number is in used.";
        public const string strExpTheadEnd = "It was assumed that the thread was ended.";
        public const string strRegIniFailed = "The registry initialization failed.";

        //Listener初期化でネットワークインターフェース接続エラーメッセージ
        public const string strStartListenErr = "FTP listener start failed \n";
    }

    /// <summary>
    /// ログ列挙型
    /// </summary>
    internal enum LogType
    {
        /// <summary>アクティビティログ</summary>
        Activity,
        /// <summary>エラーログ</summary>
        Error,
        /// <summary>デバッグログ</summary>
        Debug
    }
    /// <summary>
    /// FTP送信モード
    /// </summary>
    public enum FtpType
    {
        /// <summary>アスキー</summary>
        Ascii,
        /// <summary>バイナリ</summary>
        Binary,
        /// <summary>イメージ</summary>
        Image
    }
    /// <summary>
    /// ソケットサービスのエラーコード
    /// </summary>
    public enum EnumSocketServiceErrorCode
    {
        /// <summary>アドレスは既に使用中(Winsock)</summary>
        WSAEADDRINUSE = 10048
    }
}

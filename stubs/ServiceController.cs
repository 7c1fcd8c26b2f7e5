// Stand-in for the service control manager as FTPServiceControl calls it, built into
// FTPUtility only where the build's OS is not Windows (Mono's ServiceController throws
// NotImplementedException there). The service is FTPUtilityService.exe beside the window, run
// under mono-service with the lock file FTPUtilityService.lock beside it; mono-service writes
// that file before it calls OnStart, removes it when OnStart throws or the service ends, and
// sets its SIGTERM handler only once OnStart has returned.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace DRADEVIO
{
    class ServiceController
    {
        /// <summary>サービスの名称</summary>
        private const string SERVICE_NAME = "FTPUtilityService";

        /// <summary>サービス名</summary>
        private string m_strServiceName;

        public ServiceController(string name, string machineName)
        {
            m_strServiceName = name;
        }

        /// <summary>
        /// 登録されているサービス一覧(ウィンドウと同じフォルダにあるFTPUtilityService.exe)
        /// </summary>
        public static ServiceController[] GetServices(string machineName)
        {
            if (!File.Exists(Path.Combine(BaseDirectory, SERVICE_NAME + ".exe")))
            {
                return new ServiceController[0];
            }
            return new ServiceController[] { new ServiceController(SERVICE_NAME, machineName) };
        }

        public string ServiceName
        {
            get { return m_strServiceName; }
        }

        /// <summary>
        /// ロックファイルのプロセスが生きていて、SIGTERMのハンドラがあればRunning(OnStartが戻った後)、
        /// なければStartPending、プロセスがなければStopped
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                int nPid = LockedPid();
                if (nPid > 0 && File.Exists("/proc/" + nPid + "/cmdline")
                    && File.ReadAllText("/proc/" + nPid + "/cmdline").Contains(m_strServiceName))
                {
                    foreach (string strLine in File.ReadAllLines("/proc/" + nPid + "/status"))
                    {
                        if (strLine.StartsWith("SigCgt:") && (Convert.ToUInt64(strLine.Substring(7).Trim(), 16) & 0x4000) != 0)
                        {
                            return ServiceControllerStatus.Running;
                        }
                    }
                    return ServiceControllerStatus.StartPending;
                }
                return ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// mono-serviceでサービスを開始する(このプロセスの環境を引き継ぐ)
        /// </summary>
        public void Start()
        {
            Run("mono-service", string.Format("\"-l:{0}\" \"-d:{1}\" {2}.exe", LockFile, BaseDirectory, m_strServiceName));
        }

        /// <summary>
        /// 停止シグナルを送る(mono-serviceがOnStopを呼ぶ)
        /// </summary>
        public void Stop()
        {
            Run("kill", "-TERM " + LockedPid());
        }

        /// <summary>
        /// 指定の状態になるまで待つ
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime dtLimit = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > dtLimit)
                {
                    throw new System.ServiceProcess.TimeoutException(m_strServiceName + ": " + desiredStatus + " not reached");
                }
                Thread.Sleep(250);
            }
        }

        private static string BaseDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'); }
        }

        private string LockFile
        {
            get { return Path.Combine(BaseDirectory, m_strServiceName + ".lock"); }
        }

        private int LockedPid()
        {
            int nPid;
            if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out nPid))
            {
                return 0;
            }
            return nPid;
        }

        private static void Run(string strFile, string strArgs)
        {
            ProcessStartInfo objInfo = new ProcessStartInfo(strFile, strArgs);
            objInfo.UseShellExecute = false;
            using (Process objP = Process.Start(objInfo))
            {
                objP.WaitForExit();
                if (objP.ExitCode != 0)
                {
                    throw new InvalidOperationException(strFile + " " + strArgs + ": exit code " + objP.ExitCode);
                }
            }
        }
    }
}

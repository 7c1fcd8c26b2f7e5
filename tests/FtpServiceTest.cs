using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DRADEVIO.CommonControl.Access;
using Xunit;

namespace DRADEVIO.Tests
{
    /// <summary>FtpService as the service host runs it: OnStart, then OnStop.</summary>
    internal class TestFtpService : FtpService
    {
        private static int m_nNextPort = 2200;

        public static int NextPort()
        {
            return m_nNextPort++;
        }

        public void Start()
        {
            OnStart(new string[0]);
            // the listener starts on its own thread
            System.Threading.Thread.Sleep(500);
        }

        public void End()
        {
            // OnStop aborts the session threads: let them finish writing their logs first
            System.Threading.Thread.Sleep(500);
            OnStop();
        }
    }

    public class FtpServiceTest
    {
        private static readonly string m_strLogDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FtpLogs");
        private readonly string m_strRoot;

        public FtpServiceTest()
        {
            TestEnv.Init();
            m_strRoot = TestEnv.NewTempDir("root") + "/";
        }

        private static string TodaysLog(string strKind)
        {
            return File.ReadAllText(Path.Combine(m_strLogDir, strKind, strKind + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        [Fact]
        public void StartListensAndAnswersThenStopEndsIt()
        {
            int nPort = TestFtpService.NextPort();
            TestEnv.NewSettings(nPort, m_strRoot, false);
            TestFtpService objService = new TestFtpService();
            objService.Start();
            try
            {
                using (FtpTestClient objClient = new FtpTestClient(nPort))
                {
                    Assert.Equal("220 " + FtpTestClient.HostAddress + " DradeVio FTP Server ready.", objClient.Welcome);
                    // S8: the activity log beside the service records the session's commands
                    Assert.StartsWith("230", objClient.Login("user1", "pass1"));
                    Assert.StartsWith("200", objClient.Send("NOOP"));
                    Assert.StartsWith("221", objClient.Send("QUIT"));
                }
                string strActivity = TodaysLog("activity");
                Assert.Contains("DradeVio FTP Server starting on port " + nPort, strActivity);
                Assert.Contains("user1\tNOOP", strActivity);
                Assert.Contains("221\tuser1\tGoodbye.", strActivity);
            }
            finally
            {
                objService.End();
            }
            Assert.Throws<SocketException>(() => new FtpTestClient(nPort));
        }

        [Fact]
        public void MissingRootFolderFailsTheStartWithItsErrorLine()
        {
            string strMissing = m_strRoot + "missing/";
            TestEnv.NewSettings(TestFtpService.NextPort(), strMissing, false);
            Assert.Throws<ApplicationException>(() => new TestFtpService().Start());
            Assert.Contains("ルートフォルダ：" + strMissing, TodaysLog("error"));
        }

        [Fact]
        public void PortAlreadyTakenFailsTheStartWith10048()
        {
            int nPort = TestFtpService.NextPort();
            RegCommon objReg = TestEnv.NewSettings(nPort, m_strRoot, false);
            TcpListener objOther = new TcpListener(FtpTestClient.HostAddress, nPort);
            objOther.Start();
            try
            {
                Assert.Throws<ApplicationException>(() => new TestFtpService().Start());
            }
            finally
            {
                objOther.Stop();
            }
            int nCode = 0;
            string strMsg = "";
            Assert.True(objReg.GetErrorInfo(RegCommon.EnumServiceType.FTP, ref nCode, ref strMsg));
            Assert.Equal(10048, nCode);
            Assert.Contains("(" + nPort + ")", strMsg);
        }

        [Fact]
        public void TheInstallToolRunsProjectInstaller()
        {
            ProcessStartInfo objInfo = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe FTPUtilityService.exe");
            objInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            objInfo.UseShellExecute = false;
            objInfo.RedirectStandardOutput = true;
            using (Process objP = Process.Start(objInfo))
            {
                string strOut = objP.StandardOutput.ReadToEnd();
                objP.WaitForExit();
                Assert.Equal(0, objP.ExitCode);
                Assert.Contains("OnAfterInstall", strOut);
                Assert.Contains("OnCommitted", strOut);
            }
        }

        [Fact]
        public void PortZeroIsTakenAs21AndTheRootNeedsNoTrailingSeparator()
        {
            TestEnv.NewSettings(0, m_strRoot.TrimEnd('/'), false);
            TestFtpService objService = new TestFtpService();
            objService.Start();
            try
            {
                using (FtpTestClient objClient = new FtpTestClient(21))
                {
                    Assert.StartsWith("220 ", objClient.Welcome);
                    Assert.StartsWith("230", objClient.Login("user1", "pass1"));
                }
            }
            finally
            {
                objService.End();
            }
        }
    }
}

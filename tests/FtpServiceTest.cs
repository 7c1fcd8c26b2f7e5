/*
 * Runs the FTP service in-process through a subclass that calls its OnStart and OnStop, and checks
 * it end to end. The tests cover a full session and its activity log, and a listener that starts
 * once a configured address appears on the machine. They also cover the log writer, start failures
 * for a missing root folder and for a taken port, and the install tool run on the service
 * executable. The last test covers the defaults for a port of 0 and a root without a trailing
 * separator. Each test stores its own settings with a fresh port before starting the service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;
using DRADEVIO.CommonControl.Access;
using Xunit;

namespace DRADEVIO.Tests
{
    /// <summary>FtpService as the service host runs it: OnStart, then OnStop.</summary>
    internal class TestFtpService : FtpService
    {
        /// <summary>
        /// Shared by every test class that calls NextPort, so ports handed out in one run do not
        /// repeat.
        /// </summary>
        private static int m_nNextPort = 2200;

        public static int NextPort()
        {
            // Post-increment, so the first call returns 2200 and the next returns 2201.
            return m_nNextPort++;
        }

        public void Start()
        {
            // Calls OnStart with an empty argument list, as the service host would.
            OnStart(new string[0]);
            // the listener starts on its own thread
            System.Threading.Thread.Sleep(500);
        }

        public void End()
        {
            // OnStop aborts the session threads: let them finish writing their logs first
            System.Threading.Thread.Sleep(500);
            // OnStop closes the listener, and after it returns the port refuses connections.
            OnStop();
        }
    }

    public class FtpServiceTest
    {
        /// <summary>
        /// Service logs go under FtpLogs beside the test binaries, with one folder per kind and one
        /// file per day.
        /// </summary>
        private static readonly string m_strLogDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FtpLogs");
        private readonly string m_strRoot;

        public FtpServiceTest()
        {
            TestEnv.Init();
            m_strRoot = TestEnv.NewTempDir("root") + "/";
        }

        private static string TodaysLog(string strKind)
        {
            // Reads, for example, FtpLogs/activity/activity_ followed by today's yyyyMMdd and
            // .log, in full. A missing file throws.
            return File.ReadAllText(Path.Combine(m_strLogDir, strKind, strKind + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        [Fact]
        public void StartListensAndAnswersThenStopEndsIt()
        {
            int nPort = TestFtpService.NextPort();
            // The settings are stored before the service is built, because the start reads them.
            TestEnv.NewSettings(nPort, m_strRoot, false);
            TestFtpService objService = new TestFtpService();
            objService.Start();
            try
            {
                using (FtpTestClient objClient = new FtpTestClient(nPort))
                {
                    // The welcome line names the host address the client connected to.
                    Assert.Equal("220 " + FtpTestClient.HostAddress + " DradeVio FTP Server ready.", objClient.Welcome);
                    // The activity log beside the service records the session's commands
                    Assert.StartsWith("230", objClient.Login("user1", "pass1"));
                    Assert.StartsWith("200", objClient.Send("NOOP"));
                    Assert.StartsWith("221", objClient.Send("QUIT"));
                }
                // The log is read after QUIT, and the lines are checked with their tab-separated
                // user and command fields.
                string strActivity = TodaysLog("activity");
                Assert.Contains("DradeVio FTP Server starting on port " + nPort, strActivity);
                Assert.Contains("user1\tNOOP", strActivity);
                Assert.Contains("221\tuser1\tGoodbye.", strActivity);
            }
            finally
            {
                objService.End();
            }
            // After End, the listener is closed, so a new connection is refused.
            Assert.Throws<SocketException>(() => new FtpTestClient(nPort));
        }

        [Fact]
        public void AnAddressGivenToTheMachineAfterTheStartStartsTheListener()
        {
            int nPort = TestFtpService.NextPort();
            TestEnv.NewSettings(nPort, m_strRoot, false);
            // Stores an FTPAddress that the machine does not have yet, so the service starts with
            // nothing to bind on that address.
            using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(TestEnv.SettingsKey, true))
            {
                hKey.SetValue("FTPAddress", "10.99.0.2");
            }
            IPAddress objAddress = IPAddress.Parse("10.99.0.2");
            // the test host's own address is read before the host name is given the second one
            Assert.NotEqual(objAddress, FtpTestClient.HostAddress);
            // The hosts file is saved here because the test appends to it, and finally writes it
            // back.
            string strHosts = File.ReadAllText("/etc/hosts");
            TestFtpService objService = new TestFtpService();
            objService.Start();
            try
            {
                // the network is up already: only the address comes later
                File.AppendAllText("/etc/hosts", objAddress + "\t" + Dns.GetHostName() + "\n");
                // Gives the machine the address with the ip tool while the service is already
                // running. The listener must then start without a restart.
                Process.Start("ip", "addr add " + objAddress + "/32 dev ftpu1").WaitForExit();
                TcpClient objClient = new TcpClient();
                // Tries every 200 ms, up to 50 times (about ten seconds), until the listener
                // accepts. Refused attempts are swallowed.
                for (int i = 0; i < 50 && !objClient.Connected; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    try { objClient.Connect(objAddress, nPort); } catch (SocketException) { }
                }
                Assert.True(objClient.Connected);
                // The welcome line must carry the new address, which shows the listener bound to
                // it.
                Assert.StartsWith("220 " + objAddress + " ", new StreamReader(objClient.GetStream()).ReadLine());
                objClient.Close();
            }
            finally
            {
                objService.End();
                // Removes the address after End and restores the hosts file, so later tests see
                // the machine as it was.
                Process.Start("ip", "addr del " + objAddress + "/32 dev ftpu1").WaitForExit();
                File.WriteAllText("/etc/hosts", strHosts);
            }
        }

        [Fact]
        public void LogOutputWritesByteDataAndTheFilesNamedAtItsBuilding()
        {
            string strDir = TestEnv.NewTempDir("logs") + "/";
            // The three file paths are fixed when LogOutput is built, and each kind of write goes
            // to its own file.
            LogOutput objLog = new LogOutput(strDir + "activity.log", strDir + "error.log", strDir + "debug.log");
            objLog.WriteLogOutput("user1", Encoding.Default.GetBytes("RETR a.txt"));
            objLog.WriteErrorOutput("user1", Encoding.Default.GetBytes("STOR b.txt"));
            objLog.WriteDebugOutput("debug line");
            // Activity and error lines carry a tab-separated 000 field, then the user, then the
            // command bytes decoded back to text. The debug line has only its text after a tab.
            Assert.Contains("\t000\tuser1\tRETR a.txt", File.ReadAllText(strDir + "activity.log"));
            Assert.Contains("\t000\tuser1\tSTOR b.txt", File.ReadAllText(strDir + "error.log"));
            Assert.Contains("\tdebug line", File.ReadAllText(strDir + "debug.log"));
        }

        [Fact]
        public void MissingRootFolderFailsTheStartWithItsErrorLine()
        {
            string strMissing = m_strRoot + "missing/";
            TestEnv.NewSettings(TestFtpService.NextPort(), strMissing, false);
            // The start throws ApplicationException, and today's error log gets a line naming the
            // missing folder.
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
                // While the other listener holds the port, the start fails with
                // ApplicationException.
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
            // Besides the code 10048, the stored message names the port in parentheses.
            Assert.Contains("(" + nPort + ")", strMsg);
        }

        [Fact]
        public void TheInstallToolRunsProjectInstaller()
        {
            // Runs Mono's installutil on the service executable in the test output folder. The
            // test needs a zero exit code and output from both the after-install step and the
            // commit step.
            ProcessStartInfo objInfo = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe FTPUtilityService.exe");
            objInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            objInfo.UseShellExecute = false;
            objInfo.RedirectStandardOutput = true;
            using (Process objP = Process.Start(objInfo))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // stall the child process.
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
            // A port of 0 and a root without its trailing "/" are stored. The service must still
            // listen on 21 and log the user in.
            TestEnv.NewSettings(0, m_strRoot.TrimEnd('/'), false);
            TestFtpService objService = new TestFtpService();
            objService.Start();
            try
            {
                // Connects on 21, the port the service takes when the stored port is 0.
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

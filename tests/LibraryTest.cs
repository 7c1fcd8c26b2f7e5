/*
 * Checks the common library against the test host. SMBClient connects to and disconnects from a
 * Samba share and reports its error codes. LogControl writes into a folder per month, moves to a
 * new file at 50 MB and removes old month folders. RegCommon checks, normalises and reads back the
 * stored listening address.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using DRADEVIO.CommonControl.Access;
using DRADEVIO.CommonControl.Control;
using Xunit;

namespace DRADEVIO.Tests
{
    /// <summary>The library's network share (against the test host's Samba), log and address rules.</summary>
    public class LibraryTest
    {
        // the share and user that stubs/testnet.sh gives the test host's Samba server
        private const string SHARE = @"\\127.0.0.1\share";
        private const string USER = "dradevio";
        private const string PASS = "dradevio-pass";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own client.
        /// </summary>
        private readonly SMBClient m_objSmb = new SMBClient();

        public LibraryTest()
        {
            TestEnv.Init();
        }

        [Fact]
        public void ConnectAndDisconnectTheShare()
        {
            m_objSmb.ConnectDisk(SHARE, USER, PASS);
            // already connected under another user: the session in place is kept
            m_objSmb.ConnectDisk(SHARE, "someone", "else");
            // The first disconnect returns 0. The second finds nothing connected and returns 2250.
            Assert.Equal(0, m_objSmb.DisConnectDisk(SHARE, false));
            Assert.Equal(2250, m_objSmb.DisConnectDisk(SHARE, false));

            // slashes and a trailing separator name the same share
            m_objSmb.ConnectDisk("//127.0.0.1/share/", USER, PASS);
            // The share named with forward slashes and a trailing separator is the same one that
            // is disconnected here, with the second argument true.
            Assert.Equal(0, m_objSmb.DisConnectDisk(SHARE + @"\", true));
        }

        [Fact]
        public void ConnectFailuresCarryTheirCode()
        {
            // A wrong password throws SMBClientException with ErrCode 1326, and its message
            // carries the same status.
            SMBClientException ex = Assert.Throws<SMBClientException>(() => m_objSmb.ConnectDisk(SHARE, USER, "wrong"));
            Assert.Equal(1326, ex.ErrCode);
            Assert.Contains("(status=1326)", ex.Message);
            // An unknown share gives 67, a host with no server gives 53, and a string that is not
            // a share path gives 0.
            Assert.Equal(67, Assert.Throws<SMBClientException>(() => m_objSmb.ConnectDisk(@"\\127.0.0.1\noshare", USER, PASS)).ErrCode);
            Assert.Equal(53, Assert.Throws<SMBClientException>(() => m_objSmb.ConnectDisk(@"\\127.0.0.2\share", USER, PASS)).ErrCode);
            Assert.Equal(0, Assert.Throws<SMBClientException>(() => m_objSmb.ConnectDisk("x", USER, PASS)).ErrCode);
        }

        [Fact]
        public void OutputMovesToTheNextFileAt50MB()
        {
            string strFolder = TestEnv.NewTempDir("log");
            // Log files go into a yyMM folder for the current month, under the given folder.
            string strMonth = Path.Combine(strFolder, DateTime.Now.ToString("yyMM"));
            LogControl.Output(strFolder, "first line");
            LogControl.Output(strFolder, "second line");
            string strFirst = File.ReadAllText(Path.Combine(strMonth, "LogFile_1.txt"));
            Assert.Contains("]first line", strFirst);
            Assert.Contains("]second line", strFirst);

            // Growing the first file to 50*1024*1024 = 52428800 bytes makes the next Output write
            // to LogFile_2.txt.
            using (FileStream fs = File.OpenWrite(Path.Combine(strMonth, "LogFile_1.txt")))
            {
                fs.SetLength(50 * 1024 * 1024);
            }
            LogControl.Output(strFolder, "third line");
            Assert.Contains("]third line", File.ReadAllText(Path.Combine(strMonth, "LogFile_2.txt")));
        }

        [Fact]
        public void OutputRemovesMonthFoldersThreeMonthsOld()
        {
            string strFolder = TestEnv.NewTempDir("log");
            // A month folder dated three months back must be removed by the next Output, while one
            // dated two months back is kept.
            string strOld = Path.Combine(strFolder, DateTime.Now.AddMonths(-3).ToString("yyMM"));
            string strKept = Path.Combine(strFolder, DateTime.Now.AddMonths(-2).ToString("yyMM"));
            Directory.CreateDirectory(strOld);
            Directory.CreateDirectory(strKept);
            LogControl.Output(strFolder, "line");
            Assert.False(Directory.Exists(strOld));
            Assert.True(Directory.Exists(strKept));
        }

        [Fact]
        public void AddressesAreCheckedAndNormalised()
        {
            RegCommon objReg = new RegCommon();
            // Leading zeros are dropped from each part, and the normalised string is written back
            // through the ref argument.
            string strAddr = "192.168.001.010";
            Assert.True(objReg.CheckIPAddress(ref strAddr));
            Assert.Equal("192.168.1.10", strAddr);
            // The all-zero address, an address with three parts, a part over 255 and a part that
            // is not a number are each refused.
            foreach (string strBad in new[] { "0.0.0.0", "10.99.1", "10.99.0.256", "10.99.0.x" })
            {
                string strCheck = strBad;
                Assert.False(objReg.CheckIPAddress(ref strCheck));
            }

            // With the settings key deleted and RegInitialize run, the address read back is the
            // host's first address.
            Registry.LocalMachine.DeleteSubKeyTree(TestEnv.SettingsKey, false);
            objReg.RegInitialize();
            Assert.Equal(FtpTestClient.HostAddress, objReg.GetIPAddress());
            using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(TestEnv.SettingsKey, true))
            {
                // Full-width digits and dots with leading zeros are read back as the plain address
                // 192.168.1.10.
                hKey.SetValue("FTPAddress", "１９２．１６８．００１．０１０");
            }
            Assert.Equal(IPAddress.Parse("192.168.1.10"), objReg.GetIPAddress());
            using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(TestEnv.SettingsKey, true))
            {
                hKey.SetValue("FTPAddress", "999.1.1.1");
            }
            // A stored address with a part over 255 reads back as null, without throwing.
            Assert.Null(objReg.GetIPAddress());
        }
    }
}

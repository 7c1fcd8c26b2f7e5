/*
 * Runs FTP sessions over real sockets against a service started for each test. The root folder
 * holds a 14-byte a.txt and an empty sub folder. The tests check login rules and the three-failure
 * limit, anonymous mode, and keeping the working directory inside the root. They also check
 * passive and active listings, binary and ASCII uploads and downloads, directory and file
 * commands, and the minor commands. The last cases cover a command split across reads and a client
 * that closes in mid-command.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using DRADEVIO.CommonControl.Access;
using Xunit;

namespace DRADEVIO.Tests
{
    /// <summary>FTP sessions against the listener as the service starts it.</summary>
    public class FtpSessionTest : IDisposable
    {
        private readonly int m_nPort = TestFtpService.NextPort();
        private readonly string m_strRoot;
        private readonly RegCommon m_objReg;
        /// <summary>
        /// Built along with the other fields, but started only at the end of the constructor, once
        /// its root and settings exist.
        /// </summary>
        private readonly TestFtpService m_objService = new TestFtpService();

        public FtpSessionTest()
        {
            TestEnv.Init();
            m_strRoot = TestEnv.NewTempDir("root") + "/";
            // Two CRLF-ended lines of 5 characters each make 5+2+5+2 = 14 bytes, the size that
            // LIST must show.
            File.WriteAllText(m_strRoot + "a.txt", "line1\r\nline2\r\n");
            Directory.CreateDirectory(m_strRoot + "sub");
            m_objReg = TestEnv.NewSettings(m_nPort, m_strRoot, false);
            // Started last, after everything it reads is in place. Dispose ends it after each
            // test.
            m_objService.Start();
        }

        public void Dispose()
        {
            m_objService.End();
        }

        private FtpTestClient LoggedIn()
        {
            FtpTestClient objClient = new FtpTestClient(m_nPort);
            // The 230 is checked here, so a failed login shows at once and not as a later,
            // unrelated reply.
            Assert.StartsWith("230", objClient.Login("user1", "pass1"));
            return objClient;
        }

        [Fact]
        public void LoginTakesTheStoredUserAndPasswordAndClosesAfterThreeFailures()
        {
            using (FtpTestClient objClient = new FtpTestClient(m_nPort))
            {
                // An unknown user gets 530 at once. The user name is matched without regard to
                // case, since USER1 gets 331. The password is matched with case, since PASS1 gets
                // 530.
                Assert.StartsWith("530", objClient.Send("USER nobody"));
                Assert.StartsWith("331", objClient.Send("USER USER1"));
                Assert.StartsWith("530", objClient.Send("PASS PASS1"));
                Assert.StartsWith("230", objClient.Login("user1", "pass1"));
            }
            using (FtpTestClient objClient = new FtpTestClient(m_nPort))
            {
                // After the third wrong password in one session, the server closes the connection,
                // so the next read returns null.
                Assert.StartsWith("530", objClient.Login("user1", "wrong"));
                Assert.StartsWith("530", objClient.Login("user1", "wrong"));
                Assert.StartsWith("530", objClient.Login("user1", "wrong"));
                Assert.Null(objClient.Reply());
            }
        }

        [Fact]
        public void AnonymousModeTakesAnyPassword()
        {
            // Anonymous mode is switched on while the service runs. The new session then refuses
            // the stored user and accepts anonymous with any password.
            m_objReg.SetAnonymous(true);
            using (FtpTestClient objClient = new FtpTestClient(m_nPort))
            {
                Assert.StartsWith("530", objClient.Login("user1", "pass1"));
                Assert.StartsWith("230", objClient.Login("anonymous", "guest@"));
            }
        }

        [Fact]
        public void DirectoriesStayInsideTheRootFolder()
        {
            // a root folder typed without the separator, beside a folder whose name begins with it
            m_objReg.SetRootFolder(m_strRoot.TrimEnd('/'));
            // Creates a sibling folder whose name is the root's name plus x. The CWD into it
            // further down must still get 550.
            Directory.CreateDirectory(m_strRoot.TrimEnd('/') + "x");
            using (FtpTestClient objClient = LoggedIn())
            {
                // PWD and XPWD report the full local path, and the root is shown with its trailing
                // "/" even though the stored root lacks it.
                Assert.Equal("257 \"" + m_strRoot + "\" is cwd.", objClient.Send("PWD"));
                Assert.Equal("250 \"" + m_strRoot + "sub\" is new cwd.", objClient.Send("CWD sub"));
                Assert.Equal("257 \"" + m_strRoot + "sub\" is cwd.", objClient.Send("XPWD"));
                Assert.Equal("250 \"" + m_strRoot + "\" is new cwd.", objClient.Send("CDUP"));
                Assert.StartsWith("250", objClient.Send("CWD sub"));
                Assert.StartsWith("250", objClient.Send("CWD .."));
                Assert.StartsWith("250", objClient.Send("CWD sub"));
                // An absolute path inside the root is accepted, while /etc outside it gets 550.
                Assert.StartsWith("250", objClient.Send("CWD " + m_strRoot));
                Assert.StartsWith("550", objClient.Send("CWD /etc"));
                Assert.StartsWith("550", objClient.Send("CWD " + m_strRoot.TrimEnd('/') + "x"));
                // a directory given with a trailing "/" is left by CDUP and by CWD ..
                Assert.StartsWith("250", objClient.Send("CWD sub/"));
                Assert.Equal("250 \"" + m_strRoot + "\" is new cwd.", objClient.Send("CDUP"));
                Assert.StartsWith("250", objClient.Send("CWD sub/"));
                // CWD .. from sub/ reports the root without its trailing separator, while CDUP
                // above reports it with one.
                Assert.Equal("250 \"" + m_strRoot.TrimEnd('/') + "\" is new cwd.", objClient.Send("CWD .."));
                Assert.StartsWith("550", objClient.Send("CWD missing"));
                // CWD with no argument is refused with 550, and the session goes on.
                Assert.StartsWith("550", objClient.Send("CWD"));
            }
        }

        [Fact]
        public void ListingsOverPassiveThenActiveConnections()
        {
            using (FtpTestClient objClient = LoggedIn())
            {
                // In LIST output, folders show as drwxrwxrwx with size 0 and files as -rwxrwxrwx
                // with their byte size, both owned by nobody.
                string strList = objClient.List("LIST", true);
                Assert.Contains("drwxrwxrwx 2 nobody nobody 0 ", strList);
                Assert.Matches(@"-rwxrwxrwx 1 nobody nobody 14 .* a\.txt\r\n", strList);
                // The passive NLST names are sorted before comparing. The active one below is
                // compared in the order the server sent.
                Assert.Equal(new[] { "a.txt", "sub" }, objClient.List("NLST", true).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).OrderBy(s => s));
                // PORT after PASV goes back to active mode
                Assert.Contains(" sub\r\n", objClient.List("LIST", false));
                Assert.Equal("sub\r\na.txt\r\n", objClient.List("NLST", false));
                // a data port that refuses the connection ends the listing, not the session
                Assert.StartsWith("200", objClient.Send("PORT " + FtpTestClient.HostAddress.ToString().Replace('.', ',') + ",0,1"));
                Assert.StartsWith("150", objClient.Send("LIST"));
                Assert.StartsWith("425", objClient.Reply());
                // past the highest port number, passive ports are taken from the first one again
                typeof(FtpServerControl).GetField("m_passivePort", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, IPEndPoint.MaxPort);
                Assert.Contains("a.txt\r\n", objClient.List("NLST", true));
            }
        }

        [Fact]
        public void StorThenRetrGiveBackTheSameData()
        {
            // A fixed seed gives the same 70000 bytes on every run.
            byte[] binary = new byte[70000];
            new Random(1).NextBytes(binary);
            string strFinal;
            using (FtpTestClient objClient = LoggedIn())
            {
                Assert.Equal("200 Type set to IMAGE", objClient.Send("TYPE I"));
                // The upload goes over passive and the download over active, so both modes carry
                // the binary data, which must come back unchanged.
                objClient.Transfer("STOR bin.dat", true, binary, out strFinal);
                Assert.StartsWith("226", strFinal);
                Assert.Equal(binary, objClient.Transfer("RETR bin.dat", false, null, out strFinal));
                Assert.StartsWith("226", strFinal);

                Assert.Equal("200 Type set to ASCII", objClient.Send("TYPE A"));
                // In ASCII type, CRLF text is stored on disk unchanged, and a.txt comes back with
                // its CRLF line ends.
                objClient.Transfer("STOR text.txt", false, Encoding.ASCII.GetBytes("one\r\ntwo\r\n"), out strFinal);
                Assert.StartsWith("226", strFinal);
                Assert.Equal("one\r\ntwo\r\n", File.ReadAllText(m_strRoot + "text.txt"));
                Assert.Equal("line1\r\nline2\r\n", Encoding.ASCII.GetString(objClient.Transfer("RETR a.txt", true, null, out strFinal)));
                // A relative name with a folder part stores the file into that folder under the
                // root.
                objClient.Transfer("STOR sub/up.txt", true, Encoding.ASCII.GetBytes("up\r\n"), out strFinal);
                Assert.StartsWith("226", strFinal);
                Assert.Equal("up\r\n", File.ReadAllText(m_strRoot + "sub/up.txt"));

                // A refused RETR or STOR answers the command itself with 550 instead of 150, so
                // Transfer returns null without reading any data.
                Assert.Null(objClient.Transfer("RETR missing.txt", true, null, out strFinal));
                Assert.StartsWith("550", strFinal);
                // A path climbing out of the root and an absolute path outside it are both
                // refused.
                Assert.Null(objClient.Transfer("RETR ../../etc/passwd", true, null, out strFinal));
                Assert.StartsWith("550", strFinal);
                Assert.Null(objClient.Transfer("STOR /tmp/outside.txt", true, binary, out strFinal));
                Assert.StartsWith("550", strFinal);
            }
        }

        [Fact]
        public void MakeAndRemoveDirectoriesAndDeleteFiles()
        {
            using (FtpTestClient objClient = LoggedIn())
            {
                // MKD answers 257 with the name as given, not the full path.
                Assert.Equal("257 \"sub2\" directory created.", objClient.Send("MKD sub2"));
                Assert.True(Directory.Exists(m_strRoot + "sub2"));
                // Creating a folder outside the root gets 521, not 550.
                Assert.StartsWith("521", objClient.Send("XMKD /tmp/outside"));
                Assert.StartsWith("250", objClient.Send("RMD sub2"));
                Assert.False(Directory.Exists(m_strRoot + "sub2"));
                // Removing the same folder a second time fails with 550.
                Assert.StartsWith("550", objClient.Send("XRMD sub2"));
                Assert.StartsWith("250", objClient.Send("DELE a.txt"));
                Assert.False(File.Exists(m_strRoot + "a.txt"));
                // no name, or ".." in a name with no "/": refused, and the session goes on
                Assert.StartsWith("550", objClient.Send("DELE"));
                Assert.StartsWith("550", objClient.Send("DELE a..txt"));
                // MKD with no name also gets 521, while the other commands without a name get 550.
                Assert.StartsWith("521", objClient.Send("MKD"));
                Assert.StartsWith("550", objClient.Send("RMD"));
                Assert.StartsWith("550", objClient.Send("STOR"));
                // NOOP still answers 200, which shows that none of the refusals closed the
                // session.
                Assert.StartsWith("200", objClient.Send("NOOP"));
            }
        }

        [Fact]
        public void TheRestOfTheProtocol()
        {
            using (FtpTestClient objClient = LoggedIn())
            {
                Assert.Equal("200 NOOP okay.", objClient.Send("NOOP"));
                // Only stream mode and file structure are accepted. Modes B and R get 504, and the
                // unknown mode X gets 550.
                Assert.StartsWith("200", objClient.Send("MODE S"));
                Assert.StartsWith("504", objClient.Send("MODE B"));
                Assert.StartsWith("550", objClient.Send("MODE X"));
                Assert.StartsWith("200", objClient.Send("STRU F"));
                Assert.StartsWith("504", objClient.Send("STRU R"));
                Assert.Equal("502 SYST not implemented.", objClient.Send("SYST"));
                // a command that comes in two reads
                objClient.Write("NO");
                // The pause lets "NO" arrive as a read of its own, so the server has to join it
                // with the "OP" that follows.
                System.Threading.Thread.Sleep(200);
                Assert.Equal("200 NOOP okay.", objClient.Send("OP"));
                Assert.Equal("221 Goodbye.", objClient.Send("QUIT"));
                // After QUIT the server closes the connection, so the next read returns null.
                Assert.Null(objClient.Reply());
            }
            // a client that goes away in the middle of a command ends its session
            using (FtpTestClient objClient = LoggedIn())
            {
                // An unfinished command is followed by closing the sending half. The server
                // answers 221 Goodbye instead of waiting for the rest.
                objClient.Write("NOO");
                objClient.EndSending();
                Assert.Equal("221 Goodbye.", objClient.Reply());
            }
        }
    }
}

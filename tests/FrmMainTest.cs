/*
 * Drives the settings window frmMain through reflection, along paths that show no dialog. Each
 * test instance first stores fresh settings with its own port and temporary root folder, and then
 * builds a form that loads them. The tests set the private text boxes and call private methods
 * directly. They check the loaded values, the input checks, writing the settings back, and
 * starting and stopping the FTP service with a real login. They also check the error code stored
 * when the port is taken and the daily error log.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using DRADEVIO.CommonControl.Access;
using Xunit;

namespace DRADEVIO.Tests
{
    /// <summary>The settings window on a real form (under Xvfb), along paths that show no dialog.</summary>
    public class FrmMainTest : IDisposable
    {
        /// <summary>
        /// The form's controls and handlers are private instance members, so every reflection
        /// lookup needs these flags.
        /// </summary>
        private const BindingFlags PRIVATE = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Each instance takes the next number from the shared counter, so test instances listen on
        /// distinct ports.
        /// </summary>
        private readonly int m_nPort = TestFtpService.NextPort();
        private readonly string m_strRoot;
        private readonly RegCommon m_objReg;
        private readonly frmMain m_objForm;

        public FrmMainTest()
        {
            // The order matters: the environment comes first, then the stored settings, then the
            // form, which reads those settings into its boxes.
            TestEnv.Init();
            m_strRoot = TestEnv.NewTempDir("root") + "/";
            m_objReg = TestEnv.NewSettings(m_nPort, m_strRoot, false);
            m_objForm = new frmMain();
        }

        public void Dispose()
        {
            m_objForm.Dispose();
        }

        private T Control<T>(string strName)
        {
            // Reads a private field of the form by name and casts it. A misspelt name makes
            // GetField return null, and the GetValue call then throws NullReferenceException.
            return (T)typeof(frmMain).GetField(strName, PRIVATE).GetValue(m_objForm);
        }

        private object Call(object objTarget, string strMethod, params object[] args)
        {
            try
            {
                // Finds a public or private instance method by name. If that name is overloaded,
                // GetMethod with no parameter types throws AmbiguousMatchException.
                return objTarget.GetType().GetMethod(strMethod, PRIVATE | BindingFlags.Public).Invoke(objTarget, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the invoked method's own exception so that Assert.Throws sees it, for
                // example the ApplicationException, instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }

        private void SetBoxes(string strPort, string strRoot, string strUser, string strPass)
        {
            // Overwrites all four settings boxes at once and leaves the anonymous check box as it
            // is.
            Control<TextBox>("txtPortNo").Text = strPort;
            Control<TextBox>("txtRootFolder").Text = strRoot;
            Control<TextBox>("txtFTPUser").Text = strUser;
            Control<TextBox>("txtFTPPassword").Text = strPass;
        }

        [Fact]
        public void OpensWithTheStoredSettingsAndTheStoppedState()
        {
            // These are the values NewSettings stored in the constructor: the test's port, its
            // root, user1, pass1 and anonymous off.
            Assert.Equal(m_nPort.ToString(), Control<TextBox>("txtPortNo").Text);
            Assert.Equal(m_strRoot, Control<TextBox>("txtRootFolder").Text);
            Assert.Equal("user1", Control<TextBox>("txtFTPUser").Text);
            Assert.Equal("pass1", Control<TextBox>("txtFTPPassword").Text);
            Assert.False(Control<CheckBox>("chkAnonymous").Checked);
            // The stopped state shows its message, with Start enabled and Stop disabled.
            Assert.Equal("FTPサーバー停止状態のためFTP通信はできません。FTP設定の変更は行えます。", Control<Label>("lblSrvStatus").Text);
            Assert.True(Control<Button>("btnSrvStart").Enabled);
            Assert.False(Control<Button>("btnSrvStop").Enabled);
            Assert.StartsWith("FTP Utility Version:", Control<Label>("lblVersion").Text);
        }

        [Fact]
        public void InputChecksRefuseMissingAndBadValues()
        {
            string strNone = "未入力項目があります。";
            // Each row holds the port, root, user and password, then the exact message InputCheck
            // must throw. Each row breaks one field, so each message pins down one check. Ports 0
            // and 65536 sit just outside the accepted range of 1 to 65535.
            string[,] cases = {
                { "", m_strRoot, "u", "p", strNone + "(ポート)" },
                { "12a", m_strRoot, "u", "p", "無効な文字が入力されています。(ポート)" },
                { "0", m_strRoot, "u", "p", "ポート番号は1～65535の値を入力してください。" },
                { "65536", m_strRoot, "u", "p", "ポート番号は1～65535の値を入力してください。" },
                { "21", "", "u", "p", strNone + "(ルートフォルダ)" },
                { "21", m_strRoot + "missing/", "u", "p", "指定のフォルダは存在しません。" },
                { "21", m_strRoot, "", "p", strNone + "(ユーザー)" },
                { "21", m_strRoot, "u", "", strNone + "(パスワード)" },
            };
            for (int i = 0; i < cases.GetLength(0); i++)
            {
                // All four boxes are rewritten on every pass, so a row never inherits the previous
                // row's bad value.
                SetBoxes(cases[i, 0], cases[i, 1], cases[i, 2], cases[i, 3]);
                Assert.Equal(cases[i, 4], Assert.Throws<ApplicationException>(() => Call(m_objForm, "InputCheck")).Message);
            }
            // Anonymous needs no user or password
            SetBoxes("65535", m_strRoot, "", "");
            Control<CheckBox>("chkAnonymous").Checked = true;
            // With anonymous on and both credentials empty, InputCheck must return without
            // throwing. Port 65535 tests the top of the range here.
            Call(m_objForm, "InputCheck");
        }

        [Fact]
        public void SetRegistryWritesWhatTheBoxesHold()
        {
            string strRoot = TestEnv.NewTempDir("root2") + "/";
            SetBoxes("2021", strRoot, "user2", "pass2");
            // Boxes that differ from the stored values make IsModifyData true. After SetRegistry
            // stores them, it goes back to false.
            Assert.True((bool)Call(m_objForm, "IsModifyData"));
            Call(m_objForm, "SetRegistry");
            Assert.False((bool)Call(m_objForm, "IsModifyData"));
            Assert.Equal(2021, m_objReg.GetPortNo());
            Assert.Equal(strRoot, m_objReg.GetRootFolder());
            Assert.Equal("user2", m_objReg.GetUserName());
            Assert.Equal("pass2", m_objReg.GetPassword());

            // Anonymous greys out user and password
            Control<CheckBox>("chkAnonymous").Checked = true;
            // Checking the box alone disables both credential boxes, before anything is stored.
            Assert.False(Control<TextBox>("txtFTPUser").Enabled);
            Assert.False(Control<TextBox>("txtFTPPassword").Enabled);
            Call(m_objForm, "SetRegistry");
            Assert.True(m_objReg.GetAnonymous());

            // the port box takes digits and backspace only
            KeyPressEventArgs objLetter = new KeyPressEventArgs('a');
            KeyPressEventArgs objDigit = new KeyPressEventArgs('7');
            // The handler is called directly with a null sender. Handled set to true is how a key
            // press is dropped, so the letter is dropped and the digit is not.
            Call(m_objForm, "txtPortNo_KeyPress", null, objLetter);
            Call(m_objForm, "txtPortNo_KeyPress", null, objDigit);
            Assert.True(objLetter.Handled);
            Assert.False(objDigit.Handled);
        }

        [Fact]
        public void StartRunsTheServiceAndStopEndsIt()
        {
            // ServiceStart returns the controller's status, which must be Running before the rest
            // of the test means anything.
            Assert.Equal(ServiceControllerStatus.Running, Call(m_objForm, "ServiceStart"));
            try
            {
                Assert.False(Control<GroupBox>("grpFtpSetting").Enabled);
                Assert.True(Control<Button>("btnSrvStop").Enabled);
                Assert.StartsWith("FTPサーバーが動作中です。", Control<Label>("lblSrvStatus").Text);
                // the service's listener starts on its own thread once OnStart has returned
                System.Threading.Thread.Sleep(1000);
                // A real login on the stored port with the stored credentials shows that the
                // started service is serving.
                using (FtpTestClient objClient = new FtpTestClient(m_nPort))
                {
                    Assert.StartsWith("230", objClient.Login("user1", "pass1"));
                }
            }
            finally
            {
                // Stop runs in finally so that a failed assertion does not leave the service
                // holding the port.
                Call(m_objForm, "btnSrvStop_Click", null, EventArgs.Empty);
            }
            Assert.True(Control<GroupBox>("grpFtpSetting").Enabled);
            Assert.StartsWith("FTPサーバー停止状態", Control<Label>("lblSrvStatus").Text);
            // After the stop, a connection on the port is refused, so building the client throws
            // SocketException.
            Assert.Throws<SocketException>(() => new FtpTestClient(m_nPort));
        }

        [Fact]
        public void StartOnAPortInUseReturnsStoppedWith10048()
        {
            // Another listener takes the port first, on the same host address the test client
            // uses.
            TcpListener objOther = new TcpListener(FtpTestClient.HostAddress, m_nPort);
            objOther.Start();
            try
            {
                object objSrvCtrl = typeof(frmMain).GetField("m_objFTPSrvCtrl", PRIVATE).GetValue(m_objForm);
                // StartService is called on the form's private controller. With the port taken, it
                // reports Stopped instead of throwing.
                Assert.Equal(ServiceControllerStatus.Stopped, Call(objSrvCtrl, "StartService"));
            }
            finally
            {
                objOther.Stop();
            }
            int nCode = 0;
            string strMsg = "";
            // The failed start leaves an FTP error entry in the stored settings. The test requires
            // it to be found, with the code 10048.
            Assert.True(m_objReg.GetErrorInfo(RegCommon.EnumServiceType.FTP, ref nCode, ref strMsg));
            Assert.Equal(10048, nCode);
        }

        [Fact]
        public void ErrorLinesLandInTheDailyLogBesideTheProgram()
        {
            // A GUID makes the line unique, so finding it proves that this call wrote it.
            string strLine = "[test] " + Guid.NewGuid();
            object objErrLog = typeof(frmMain).GetField("m_objErrLog", PRIVATE).GetValue(m_objForm);
            Assert.True((bool)Call(objErrLog, "OutputLog", strLine));
            // The file is named by today's date inside a Log folder beside the test binaries.
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains(strLine, File.ReadAllText(strFile));
        }
    }
}

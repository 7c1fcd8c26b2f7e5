/*
 * Edits FTP server settings (port, root folder, anonymous flag, user, password) kept through
 * RegCommon, and starts or stops the FTP Windows service through FTPServiceControl. The
 * constructor must run in a fixed order: error log, then messages (the process exits if they fail
 * to load), then registry values into the controls, then the service status, which decides which
 * controls are enabled. If the service is not running, it also probes netstat for a clash on the
 * configured port. Starting the service goes through InputCheck, SaveData and StartService.
 * Closing saves, then offers to start a stopped service and can cancel the close.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using DRADEVIO.CommonControl.Access;
using DRADEVIO.Properties;

namespace DRADEVIO
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Each step needs the one before it. MessageCtrlInit hands m_objErrLog to the message
        /// control. RegInit creates m_objRegCom, which the port probe uses. FTPSrvInit reads its
        /// status texts from m_objMesControl.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();

            m_objErrLog = new ErrLogOutput();

            // Every dialog and status text depends on m_objMesControl. So if messages cannot be
            // read, the process ends with exit code 0 before the form is shown.
            if (!MessageCtrlInit())
            {
                Environment.Exit(0);
            }

            RegInit();

            // FTPSrvInit returns false for a stopped or unregistered service, or when reading the
            // status threw. Only then is the port probed, because a running service would itself
            // be holding the port.
            if (!FTPSrvInit())
            {
                int iNativeErrCode = 0;
                string strErrMsg = "";
                // Any exception from the port probe is caught here, so the form still opens.
                try
                {
                    CheckPortUsing(m_objRegCom.GetPortNo());
                }
                catch
                {
                    m_objRegCom.GetErrorInfo(RegCommon.EnumServiceType.FTP, ref iNativeErrCode, ref strErrMsg);
                }
            }

            // Limits keystrokes in the port box to digits and backspace. InputCheck still parses
            // the text and checks its range before anything is saved.
            this.txtPortNo.KeyPress += new KeyPressEventHandler(this.txtPortNo_KeyPress);
            try
            {
                string strVersion = Application.ProductVersion;
                lblVersion.Text = "FTP Utility Version:" + strVersion;
            }
            catch (Exception ex)
            {
                // Every log entry has the same shape: "[yyyy/MM/dd HH:mm:ss]", the stack trace, a
                // line break, then "Message:" and the exception text.
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs "netstat -an -p TCP" through the command interpreter and collects the first token
        /// after the first colon of every row. If chkPort appears there in the LISTENING or
        /// ESTABLISHED state and the user agrees, it picks the lowest free port from 49152 to
        /// 65535. It stores that port and shows it in the port box. The FTP error info is reset
        /// first and again after a new port is chosen.
        /// </summary>
        private void CheckPortUsing(int chkPort)
        {
            //一旦初期化
            m_objRegCom.SetErrorInfo(RegCommon.EnumServiceType.FTP, 0, "");

            //プロセスインスタンスを生成
            Process objP = new Process();

            //イベントを発生させない
            objP.EnableRaisingEvents = false;

            //ウィンドウを非表示にする
            objP.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            //ウィンドウないで起動するように指示
            objP.StartInfo.CreateNoWindow = true;

            //シェルを使用するか
            objP.StartInfo.UseShellExecute = false;

            //アプリケーションの名前
            objP.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");

            //コマンド引数
            objP.StartInfo.Arguments = "/c netstat -an -p TCP";

            //標準出力・エラー出力を読み取れるようにする
            objP.StartInfo.RedirectStandardError = true;
            objP.StartInfo.RedirectStandardOutput = true;

            //ロードユーザプロファイル
            objP.StartInfo.LoadUserProfile = true;

            //プロセスを起動する
            objP.Start();

            //各行から必要な情報を切り出す
            char[] space = new char[] { ' ' };
            // Holds one token per netstat row, used later to test whether a candidate port is
            // already taken.
            ArrayList arrRes = new ArrayList();        //netstat -anの実行結果を1行ごとに格納

            // Discards four lines taken as the netstat header, so only connection rows reach the
            // parser below.
            objP.StandardOutput.ReadLine();   //最初の4行は ヘッダなので削除
            objP.StandardOutput.ReadLine();
            objP.StandardOutput.ReadLine();
            objP.StandardOutput.ReadLine();

            // Becomes true once the user agrees to change ports. After that no more prompts
            // appear, but reading continues so every used port is collected before the search.
            bool dupFlg = false;
            //各行をArrayListに格納していく
            while (!objP.StandardOutput.EndOfStream)
            {
                string Line = objP.StandardOutput.ReadLine().Replace("\r\r\n", "\n");  //ローカルポートを含む行を切り出す
                string[] NetStatList = Line.Substring(Line.IndexOf(":") + 1).Split(space);  //空白でスプリットする

                if (!dupFlg)
                {
                    // LISTENINGしていたら、警告(ESTABLISHEDだとFTPサーバが起動できないので。)
                    if (NetStatList[0] == chkPort.ToString())
                    {
                        // Both states count as a clash, because the comment above treats an
                        // established connection on the port as also blocking the server from
                        // starting.
                        if (Line.Contains("LISTENING") || Line.Contains("ESTABLISHED"))
                        {
                            // The message shows the stored port. The constructor passes that same
                            // value as chkPort.
                            string strErrMsg = string.Format(m_objMesControl.ReturnMessage("ERR_AUTO_PORT"), m_objRegCom.GetPortNo().ToString());

                            DialogResult dRes = MessageBox.Show(strErrMsg, m_conStrCaptionMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            // Answering No stops reading output entirely. dupFlg stays false, so
                            // the port is left as it is.
                            if (dRes != DialogResult.Yes)
                            {
                                break;
                            }
                            dupFlg = true;
                        }
                    }
                }
                // Every row's token is added, including the clashing port. The search below
                // therefore sees every local port netstat listed.
                arrRes.Add(NetStatList[0]);
            }

            if (dupFlg)
            {
                int count;
                // Scans the dynamic port range and takes the first number not found among the
                // local ports. Example: if 49152 and 49153 were listed, 49154 is chosen.
                for (count = 49152; count <= 65535; count++)
                {
                    if (!arrRes.Contains(count.ToString()))
                    {
                        // Stores the port through m_objRegCom directly, without SaveData's
                        // confirmation. The box gets the same text, so IsModifyData sees no port
                        // change as long as GetPortNo returns the new value.
                        m_objRegCom.SetPortNo(count.ToString());
                        txtPortNo.Text = count.ToString();

                        //一旦初期化
                        m_objRegCom.SetErrorInfo(RegCommon.EnumServiceType.FTP, 0, "");

                        break;
                    }
                }
                // count passes 65535 only when the loop ran out without a break, meaning every
                // port in the range was listed.
                if (count > 65535)
                {
                    MessageBox.Show(m_objMesControl.ReturnMessage("ERR_PORT_NON"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Creates m_objRegCom and loads stored values into the controls. If RegInitialize reports
        /// failure, it falls back to port 21 with anonymous off. Exceptions are only logged, and
        /// controls keep whatever was set before the throw.
        /// </summary>
        private void RegInit()
        {
            m_objRegCom = new RegCommon();

            try
            {
                if (m_objRegCom.RegInitialize())
                {
                    // Assigning Checked raises CheckedChanged when the value changes, so the user
                    // and password boxes are enabled or disabled to match.
                    chkAnonymous.Checked = m_objRegCom.GetAnonymous();
                    txtPortNo.Text = m_objRegCom.GetPortNo().ToString();
                    txtRootFolder.Text = m_objRegCom.GetRootFolder();
                    txtFTPUser.Text = m_objRegCom.GetUserName();
                    txtFTPPassword.Text = m_objRegCom.GetPassword();
                }
                else
                {
                    // 21 is the standard FTP control port.
                    txtPortNo.Text = "21";
                    chkAnonymous.Checked = false;
                }
            }
            catch (Exception ex)
            {
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Creates m_objFTPSrvCtrl and sets the enabled state of the settings group and the buttons
        /// from the service state. It returns true only for Running or StartPending. The settings
        /// group is locked whenever the service is running or starting.
        /// </summary>
        private bool FTPSrvInit()
        {
            ServiceControllerStatus ssCtrlSts;
            bool blRunFlg = false;

            try
            {
                m_objFTPSrvCtrl = new FTPServiceControl();
                m_objFTPSrvCtrl.ErrLog = m_objErrLog;
                // An unregistered service leaves the settings editable but disables both buttons.
                // The same error appears in the status label and in a dialog.
                if (m_objFTPSrvCtrl.IsRegisterService())
                {
                    ssCtrlSts = m_objFTPSrvCtrl.GetFTPServiceStatus();
                    if (ssCtrlSts == ServiceControllerStatus.Running)
                    {
                        grpFtpSetting.Enabled = false;
                        btnSrvStart.Enabled = false;
                        btnSrvStop.Enabled = true;
                        lblSrvStatus.Text = m_objMesControl.ReturnMessage("INFO_SRV_RUN");
                        blRunFlg = true;
                    }
                    else if (ssCtrlSts == ServiceControllerStatus.StartPending)
                    {
                        grpFtpSetting.Enabled = false;
                        btnSrvStart.Enabled = false;
                        btnSrvStop.Enabled = true;
                        lblSrvStatus.Text = m_objMesControl.ReturnMessage("INFO_SRV_STARTPENDING");
                        blRunFlg = true;
                    }
                    else
                    {
                        grpFtpSetting.Enabled = true;
                        btnSrvStart.Enabled = true;
                        btnSrvStop.Enabled = false;
                        lblSrvStatus.Text = m_objMesControl.ReturnMessage("INFO_SRV_STOP");
                    }
                }
                else
                {
                    grpFtpSetting.Enabled = true;
                    btnSrvStart.Enabled = false;
                    btnSrvStop.Enabled = false;
                    lblSrvStatus.Text = m_objMesControl.ReturnMessage("ERR_NOREGIST_SRV");
                    MessageBox.Show(m_objMesControl.ReturnMessage("ERR_NOREGIST_SRV"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // After an exception the controls keep their designer state (all enabled), and the
                // method returns false, which triggers the port probe.
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }

            return blRunFlg;
        }

        /// <summary>
        /// Creates the message control, gives it the error log, and returns whether its messages
        /// were read. The constructor exits the process on false.
        /// </summary>
        private bool MessageCtrlInit()
        {
            m_objMesControl = new MessageControl();
            m_objMesControl.ErrLog = m_objErrLog;
            return m_objMesControl.IsReadMessage();
        }

        /// <summary>
        /// Returns true whenever RegInitialize succeeds, even if nothing changed or the user
        /// declined to save. ServiceStart relies on that to go ahead with starting. It returns
        /// false when registry setup fails or anything throws.
        /// </summary>
        private bool SaveData()
        {
            bool blRtn = false;
            try
            {
                if (m_objRegCom.RegInitialize())
                {
                    if(IsModifyData())
                    {
                        // The user is asked only when IsModifyData finds a difference. Answering
                        // No leaves the stored values unchanged but still returns true.
                        if (MessageBox.Show(m_objMesControl.ReturnMessage("QUESTION_SETTING"), m_conStrCaptionMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            SetRegistry();
                        }
                    }
                    blRtn = true;
                }
                else
                {
                    // 作成失敗時はエラーを表示して処理を続ける
                    MessageBox.Show(m_objMesControl.ReturnMessage("ERR_CREATE_REG"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException ex)
            {
                // ApplicationException comes from SetRegistry and names the first value that could
                // not be written. The setters called before it have already run.
                MessageBox.Show(ex.Message, m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(m_objMesControl.ReturnMessage("ERR_FATAL_SAVEDATA"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }
            return blRtn;
        }

        /// <summary>
        /// Saves first, then returns false only when the user chose to start a non-running service
        /// and the result was not Running. An unregistered service never blocks closing, and the
        /// result of SaveData is not consulted here.
        /// </summary>
        private bool IsClosing()
        {

            SaveData();

            bool blRes = true;
            ServiceControllerStatus ssCtrlSts = ServiceControllerStatus.Stopped;

            if (m_objFTPSrvCtrl.IsRegisterService())
            {
                ssCtrlSts = m_objFTPSrvCtrl.GetFTPServiceStatus();
                // Prompts only when closing would leave the service neither running nor starting.
                if (ssCtrlSts != ServiceControllerStatus.Running && ssCtrlSts != ServiceControllerStatus.StartPending)
                {
                    DialogResult dRes = MessageBox.Show(m_objMesControl.ReturnMessage("INFO_QUIT_SRVSTOP"), m_conStrCaptionMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                    if (dRes == DialogResult.Yes)
                    {
                        try
                        {
                            // ServiceStart validates and saves again. If the user declined to save
                            // a moment earlier, its own SaveData asks once more.
                            ssCtrlSts = ServiceStart();
                        }
                        catch (ApplicationException ex)
                        {
                            MessageBox.Show(ex.Message, m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // A failed start keeps the form open so the settings can be corrected.
                        if (ssCtrlSts != ServiceControllerStatus.Running)
                        {
                            blRes = false;
                        }
                    }
                }
            }
            return blRes;
        }

        #region イベント

        /// <summary>
        /// Runs for every close, including the one from btnCancel. Cancelling here keeps the form
        /// open.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!IsClosing())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Close goes through frmMain_FormClosing, so the save and start prompts apply here too.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 「参照」ボタン押下時の処理
        /// ルートフォルダの指定
        /// </summary>
        private void btnRefFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // The browser starts at My Computer, so any drive can be chosen. Only fixed drives
                // are accepted below.
                FolderBrowserDialog objRefFolder = new FolderBrowserDialog();
                objRefFolder.RootFolder = Environment.SpecialFolder.MyComputer;

                if (objRefFolder.ShowDialog() == DialogResult.OK)
                {
                    if (objRefFolder.SelectedPath.Length > 0)
                    {

                        // DriveInfo uses the drive root of the selected path. A UNC path makes the
                        // constructor throw, which lands in the ERR_ETC handler.
                        DriveInfo objDrive = new DriveInfo(objRefFolder.SelectedPath);
                        DriveType objDriveType = objDrive.DriveType;

                        // ドライブタイプのチェック
                        switch (objDriveType)
                        {
                            case DriveType.Fixed:    // ローカルディスクの場合
                                // Makes the root folder always end with a backslash. Example:
                                // "D:\Share" becomes "D:\Share\", while "D:\" is kept as it is.
                                if (!objRefFolder.SelectedPath.EndsWith("\\"))
                                {
                                    txtRootFolder.Text = objRefFolder.SelectedPath + "\\";
                                }
                                else
                                {
                                    txtRootFolder.Text = objRefFolder.SelectedPath;
                                }
                                break;
                            // Removable, network, optical and other non-fixed drives are rejected,
                            // and the text box keeps its old value.
                            default:
                                MessageBox.Show(m_objMesControl.ReturnMessage("ERR_SELECT_FOLDER"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                        }
                    }
                    else
                    {
                        //フォルダが何も選択されていなかった場合
                        MessageBox.Show(m_objMesControl.ReturnMessage("ERR_NONSELECT_FOLDER"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(m_objMesControl.ReturnMessage("ERR_ETC"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// The returned status is ignored, because ServiceStart updates the buttons and status
        /// label itself.
        /// </summary>
        private void btnSrvStart_Click(object sender, EventArgs e)
        {
            ServiceStart();
        }

        private void btnSrvStop_Click(object sender, EventArgs e)
        {
            // Only a Stopped result unlocks the settings and swaps the buttons. Any other result
            // leaves the UI as it was and shows an error.
            ServiceControllerStatus ssCtrlSts = m_objFTPSrvCtrl.StopService();

            if (ssCtrlSts == ServiceControllerStatus.Stopped)
            {
                grpFtpSetting.Enabled = true;
                btnSrvStop.Enabled = false;
                btnSrvStart.Enabled = true;
                lblSrvStatus.Text = m_objMesControl.ReturnMessage("INFO_SRV_STOP");
            }
            else
            {
                MessageBox.Show(m_objMesControl.ReturnMessage("ERR_SRV_STOP"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// [Anonymous]チェック状態の切り替え
        /// </summary>
        private void chkAnonymous_CheckedChanged(object sender, EventArgs e)
        {
            // Disabled boxes keep their text. IsModifyData skips them while anonymous is checked,
            // but SetRegistry still writes them.
            if (chkAnonymous.Checked)
            {
                txtFTPUser.Enabled = false;
                txtFTPPassword.Enabled = false;
            }
            else
            {
                txtFTPUser.Enabled = true;
                txtFTPPassword.Enabled = true;
            }
        }

        /// <summary>
        /// ポート番号に半角数字と削除(‘\b’)以外の入力を許可しない
        /// </summary>
        private void txtPortNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar >= '0' && e.KeyChar <= '9')
            {
                // 何もしない
            }
            else if (e.KeyChar == '\b')
            {
                // 何もしない
            }
            else
            {
                // Handled suppresses the character, so only '0' to '9' and backspace reach the
                // box.
                e.Handled = true;
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Writes the five settings in a fixed order and throws ApplicationException at the first
        /// setter that reports failure, so later values are not attempted. Its only caller,
        /// SaveData, shows the message.
        /// </summary>
        private void SetRegistry()
        {
            if (!m_objRegCom.SetAnonymous(chkAnonymous.Checked))
            {
                throw new ApplicationException(string.Format("{0}({1})", m_objMesControl.ReturnMessage("ERR_WRITE_REG"), "Anonymous"));
            }
            if (!m_objRegCom.SetPortNo(txtPortNo.Text))
            {
                throw new ApplicationException(string.Format("{0}({1})", m_objMesControl.ReturnMessage("ERR_WRITE_REG"), "PortNo"));
            }
            if (!m_objRegCom.SetRootFolder(txtRootFolder.Text))
            {
                throw new ApplicationException(string.Format("{0}({1})" , m_objMesControl.ReturnMessage("ERR_WRITE_REG"), "RootFolder"));
            }
            if (!m_objRegCom.SetUserName(txtFTPUser.Text))
            {
                throw new ApplicationException(string.Format("{0}({1})" , m_objMesControl.ReturnMessage("ERR_WRITE_REG"), "User"));
            }
            if (!m_objRegCom.SetPassword(txtFTPPassword.Text))
            {
                throw new ApplicationException(string.Format("{0}({1})", m_objMesControl.ReturnMessage("ERR_WRITE_REG"),"Password"));
            }
        }

        /// <summary>
        /// Checks run in this order: port present, numeric, in 1 to 65535, root folder present and
        /// existing, then user and password unless anonymous is checked. The first failure focuses
        /// its control and throws.
        /// </summary>
        private void InputCheck()
        {
            #region 未入力チェック

            if (txtPortNo.Text.Length <= 0)
            {
                txtPortNo.Focus();
                throw new ApplicationException(string.Format("{0}({1})", m_objMesControl.ReturnMessage("ERR_NONINPUT"), "ポート"));
            }

            int i;
            if (!int.TryParse(txtPortNo.Text, out i))
            {
                txtPortNo.Focus();
                throw new ApplicationException(string.Format("{0}({1})",  m_objMesControl.ReturnMessage("ERR_INPUT_TYPE"), "ポート"));
            }


            // Example: "0" and "99999" both parse but fail here. Five-digit input that passes the
            // key filter can still exceed 65535.
            if (i < 1 || 65535 < i)
            {
                txtPortNo.Focus();
                throw new ApplicationException(m_objMesControl.ReturnMessage("ERR_RANGEOVER"));
            }

            if (txtRootFolder.Text.Length <= 0)
            {
                txtRootFolder.Focus();
                throw new ApplicationException(string.Format("{0}({1})", m_objMesControl.ReturnMessage("ERR_NONINPUT"), "ルートフォルダ"));
            }

            // Directory.Exists also returns false for a path that cannot be accessed, and that
            // case gets the same message.
            if (!Directory.Exists(txtRootFolder.Text))
            {
                txtRootFolder.Focus();
                throw new ApplicationException(m_objMesControl.ReturnMessage("ERR_NONEXIST_FOLDER"));
            }

            // Anonymousのチェック
            if (chkAnonymous.Checked == false)
            {
                if (txtFTPUser.Text.Length <= 0)
                {
                    // ユーザーが未入力の場合
                    txtFTPUser.Focus();
                    throw new ApplicationException(string.Format("{0}({1})", m_objMesControl.ReturnMessage("ERR_NONINPUT"), "ユーザー"));
                }

                if (txtFTPPassword.Text.Length <= 0)
                {
                    // パスワードが未入力の場合
                    txtFTPPassword.Focus();
                    throw new ApplicationException(string.Format("{0}({1})",m_objMesControl.ReturnMessage("ERR_NONINPUT"), "パスワード"));
                }
            }
            #endregion 未入力チェック
        }

        /// <summary>
        /// サービスの開始処理
        /// </summary>
        private ServiceControllerStatus ServiceStart()
        {
            // Starts as Stopped, so a validation or save failure returns Stopped. IsClosing reads
            // that as a failed start.
            ServiceControllerStatus ssCtrlSts = ServiceControllerStatus.Stopped;
            try
            {
                // 入力チェック
                InputCheck();

                // データ保存
                if (SaveData())
                {
                    // Shows a wait cursor while StartService runs on the UI thread.
                    Cursor.Current = Cursors.WaitCursor;
                    ssCtrlSts = m_objFTPSrvCtrl.StartService();
                    Cursor.Current = Cursors.Default;

                    if (ssCtrlSts == ServiceControllerStatus.Running)
                    {
                        grpFtpSetting.Enabled = false;
                        btnSrvStop.Enabled = true;
                        btnSrvStart.Enabled = false;
                        lblSrvStatus.Text = m_objMesControl.ReturnMessage("INFO_SRV_RUN");
                    }
                    else
                    {
                        int iNativeErrCode = 0;
                        string strErrMsg = "";
                        // Reads the native error code and text stored for the FTP service through
                        // m_objRegCom, to choose which message to show.
                        m_objRegCom.GetErrorInfo(RegCommon.EnumServiceType.FTP,ref iNativeErrCode, ref strErrMsg);

                        // 10048 is the Winsock "address already in use" code. It gets a message
                        // naming the configured port.
                        if (iNativeErrCode == 10048)
                        {
                            MessageBox.Show(String.Format(m_objMesControl.ReturnMessage("ERR_PORT_DUP"),m_objRegCom.GetPortNo().ToString()), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(m_objMesControl.ReturnMessage("ERR_SRV_START"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (ApplicationException ex)
            {
                MessageBox.Show(ex.Message, m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged, then a generic start-failure message is shown.
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]" + ex.StackTrace + "\r\nMessage:" + ex.Message);
                MessageBox.Show( m_objMesControl.ReturnMessage("ERR_FATAL_SRV_START"), m_conStrCaptionMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return ssCtrlSts;
        }

        /// <summary>
        /// 設定情報の変更有無チェック
        /// </summary>
        /// <returns>true：変更あり、false：変更なし</returns>
        private bool IsModifyData()
        {
            // Compares in order: port, root folder, anonymous flag, then user and password only
            // when anonymous is unchecked. It stops at the first difference. Example: with
            // anonymous on and only the user text edited, it returns false, so nothing is saved.
            bool blRet = false;

            if (txtPortNo.Text != m_objRegCom.GetPortNo().ToString())
            {
                blRet = true;
            }
            else if (txtRootFolder.Text != m_objRegCom.GetRootFolder())
            {
                blRet = true;
            }
            else if (chkAnonymous.Checked != m_objRegCom.GetAnonymous())
            {
                blRet = true;
            }
            else
            {
                if (!chkAnonymous.Checked)
                {
                    if (txtFTPUser.Text != m_objRegCom.GetUserName())
                    {
                        blRet = true;
                    }
                    else if (txtFTPPassword.Text != m_objRegCom.GetPassword())
                    {
                        blRet = true;
                    }
                }
            }

            return blRet;
        }
        #endregion
        #region フィールド

        /// <summary>実行ファイル名</summary>
        private const string EXE_NAME = "FTPUtility.exe";
        /// <summary>レジストリ共通クラス</summary>
        private RegCommon m_objRegCom;
        /// <summary>FTPサービスコントロールクラス</summary>
        private FTPServiceControl m_objFTPSrvCtrl;
        /// <summary>メッセージコントロールクラス</summary>
        private MessageControl m_objMesControl;
        /// <summary>エラーログ出力クラス</summary>
        private ErrLogOutput m_objErrLog;

        #endregion
    }
}

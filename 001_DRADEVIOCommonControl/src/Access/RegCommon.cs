/*
 * Keeps the FTP connection settings and the last error code and message as values under one
 * HKEY_LOCAL_MACHINE key, with a get or set method for each value. RegInitialize is meant to run
 * first: it creates the key with defaults, or adds any values missing from an existing key. Each
 * public accessor opens the key, reads or writes what it needs and closes it again, so nothing is
 * cached between calls and separate instances share state only through the registry. User name and
 * password are stored as hex text made by a checksum-and-XOR encoding that RegSetStrCrypto applies
 * and RegGetStrCrypto reverses. Most methods swallow registry errors and report them as false,
 * zero, empty or a default value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Net;
using System.Globalization;
using Microsoft.VisualBasic;
using System.Threading;

namespace DRADEVIO.CommonControl.Access
{
	public class RegCommon
	{
		/// <summary>
		/// サーバー種別
		/// </summary>
		public enum EnumServiceType : int
		{
			/// <summary>
			/// Only FTP maps to a registry key in SetErrorInfo and GetErrorInfo; PANEL (1) and SORT
			/// (2) make both return false without touching the registry.
			/// </summary>
			FTP = 0,
			PANEL,
			SORT,
		}

        /// <summary>
        /// Path under HKEY_LOCAL_MACHINE shared by every method; writes there normally need
        /// administrative rights, and a refused write ends as a caught exception and a false or
        /// default return.
        /// </summary>
        private const string m_conStrKey = "SOFTWARE\\SYVOZA JALNEVO\\FTPUtility";
        /// <summary>
        /// GetIPAddress tries name resolution up to 30 times and sleeps 10000 ms (10 s) after each
        /// attempt that finds nothing, so a lookup that never succeeds blocks the caller for about
        /// 300 s.
        /// </summary>
        private const int m_conIntRetryCount = 30;
        private const int m_conIntRetryInterval = 10000;
        /// <summary>
        /// Anonymous is also the literal text that GetUserName and GetPassword return while
        /// anonymous access is on.
        /// </summary>
        private const string m_conStrAnonymousKeyName = "Anonymous";
        private const string m_conStrControlPortKeyName = "ControlPort";
        private const string m_conStrUserKeyName = "User";
        private const string m_conStrPassKeyName = "Pass";
        private const string m_conStrRootFolderKeyName = "RootFolder";
        private const string m_conFTPAddress = "FTPAddress";
        private const string m_conStrIsProx = "IsProx";
        private const string m_conStrLogOut = "LogOutPut";
        private const string m_conStrLogSaveDays = "LogSaveDays";
        private const string m_strRootPath = "";
        private const int m_nLogSaveDays = 30;
        private const string m_strUserInfo = "";
        private const string REGVALUE_ERRCODE = "eCode";
        private const string REGVALUE_ERRMSG = "eMessage";
        /// <summary>
        /// Stored as 2 for passive and 1 otherwise: SetPassive writes these two numbers, and
        /// GetPassive and IsPasv test for 2.
        /// </summary>
        private const string REGVALUE_FTP_PASSIVE = "Passive";

        /// <summary>
        /// レジストリ初期化
        /// </summary>
        /// <returns>true:成功/false:失敗</returns>
        public bool RegInitialize()
        {
            // ret starts true and is cleared only when the key can be neither opened nor created,
            // or when a registry call throws.
            bool ret = true;
            try
            {
                //
                // レジストリを読み込み
                //
                RegistryKey hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                // The key is opened writable because missing values are added below; a value that
                // already exists is never overwritten, so settings made earlier survive a repeated
                // call.
                if (hFTP != null)
                {
                    // 互換性の為、レジストリの項目を確認し存在しない場合は作成する

                    // 匿名アクセス
                    if (IsRegeditExit(hFTP, m_conStrAnonymousKeyName) == false)
                    {
                        // Numeric defaults are passed as int, so SetValue stores them as DWORD,
                        // the type that GetPassive and GetErrorInfo unbox directly.
                        hFTP.SetValue(m_conStrAnonymousKeyName, 0);
                    }
                    // 接続ポート番号
                    if (IsRegeditExit(hFTP, m_conStrControlPortKeyName) == false)
                    {
                        hFTP.SetValue(m_conStrControlPortKeyName, 21);
                    }
                    // ログインID
                    if (IsRegeditExit(hFTP, m_conStrUserKeyName) == false)
                    {
                        // The default is stored in encoded form so that GetUserName and
                        // GetPassword decode it the same way as a real entry.
                        string strUser = this.RegSetStrCrypto(m_strUserInfo);
                        hFTP.SetValue(m_conStrUserKeyName, strUser);
                    }
                    // パスワード
                    if (IsRegeditExit(hFTP, m_conStrPassKeyName) == false)
                    {
                        string strUser = this.RegSetStrCrypto(m_strUserInfo);
                        hFTP.SetValue(m_conStrPassKeyName, strUser);
                    }
                    // ルートフォルダ
                    if (IsRegeditExit(hFTP, m_conStrRootFolderKeyName) == false)
                    {
                        hFTP.SetValue(m_conStrRootFolderKeyName, m_strRootPath);
                    }
                    // プロキシ
                    if (IsRegeditExit(hFTP, m_conStrIsProx) == false)
                    {
                        hFTP.SetValue(m_conStrIsProx, 0);
                    }
                    // ログ出力
                    if (IsRegeditExit(hFTP, m_conStrLogOut) == false)
                    {
                        // On an existing key a missing LogOutPut is added as 1, while a newly
                        // created key starts with 0 below, so the initial log setting depends on
                        // which branch runs.
                        hFTP.SetValue(m_conStrLogOut, 1);
                    }
                    // ログ保存日数
                    if (IsRegeditExit(hFTP, m_conStrLogSaveDays) == false)
                    {
                        hFTP.SetValue(m_conStrLogSaveDays, m_nLogSaveDays);
                    }
                    // PASVモード
                    if (IsRegeditExit(hFTP, REGVALUE_FTP_PASSIVE) == false)
                    {
                        hFTP.SetValue(REGVALUE_FTP_PASSIVE, 1);
                    }
                }
                else
                {
                    //
                    // レジストリを新規作成
                    //
                    hFTP = Registry.LocalMachine.CreateSubKey(m_conStrKey);
                    // CreateSubKey also creates any missing parent keys on the path; a null result
                    // marks the call as failed.
                    if (hFTP != null)
                    {
                        // 匿名アクセス:使用しない(0)
                        hFTP.SetValue(m_conStrAnonymousKeyName, 0);
                        // 接続ポート番号:21
                        hFTP.SetValue(m_conStrControlPortKeyName, 21);
                        // ログインIDブランク
                        string strUser = this.RegSetStrCrypto(m_strUserInfo);
                        hFTP.SetValue(m_conStrUserKeyName, strUser);
                        // パスワードブランク
                        string strPassword = this.RegSetStrCrypto(m_strUserInfo);
                        hFTP.SetValue(m_conStrPassKeyName, strPassword);
                        // ルートフォルダブランク
                        hFTP.SetValue(m_conStrRootFolderKeyName, m_strRootPath);
                        // プロキシ:使用しない
                        hFTP.SetValue(m_conStrIsProx, 0);
                        // ログ出力:使用しない
                        hFTP.SetValue(m_conStrLogOut, 0);
                        // ログ保存:30日
                        hFTP.SetValue(m_conStrLogSaveDays, m_nLogSaveDays);
                        // PASVモード:標準(1)
                        hFTP.SetValue(REGVALUE_FTP_PASSIVE, 1);
                    }
                    else
                    {
                        ret = false; //Error
                    }
                }
                hFTP.Close();
            }
            catch
            {
                ret = false;
            }
            finally
            {
            }

            return ret;
        }

        #region ローカル関数

        /// <summary>
        /// レジストリの内容確認(Key名メイン処理)
        /// </summary>
        /// <param name="hFTP">開いているKey(呼び出し元が閉じる)</param>
        /// <param name="name">Key名</param>
        /// <returns>true:存在する/false:存在しない</returns>
        private bool IsRegeditExit(RegistryKey hFTP, string name)
        {
            // Scans all value names instead of reading the value, so a value of any type or
            // content counts as present; names are compared with ==, so the case must match
            // exactly.
            bool ret = false;
            try
            {
                string[] valueNames = hFTP.GetValueNames();

                foreach (string keyName in valueNames)
                {
                    if (keyName == name)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch
            {
                // If listing the names throws, the value is reported as missing, and RegInitialize
                // then tries to write its default.
                ret = false;
            }
            finally
            {
            }

            return ret;
        }

        /// <summary>
        /// レジストリデータ暗号化(パスワードデータ)
        /// </summary>
        /// <param name="strValue">元データ</param>
        /// <returns>変換データ</returns>
        private string RegSetStrCrypto(string strValue)
        {
            //暗号化
            List<byte> workgByte = new List<byte>();
            string dispStrByte = "";
            string workgString = "";

            mfEncript(ref workgByte, strValue);

            // Each encoded byte becomes two hex digits, so n text bytes give 2(n+2) characters,
            // the extra two bytes being the checksums; the two Shift_JIS bytes of "AB" give eight
            // characters.
            for (int i = 0; i < workgByte.Count; i++)
            {
                // X2 pads to two uppercase digits, e.g. byte 0x0A becomes "0A"; RegGetStrCrypto
                // relies on this fixed width when it reads the text back in pairs.
                dispStrByte = workgByte[i].ToString("X2");
                workgString += dispStrByte;
            }

            return workgString;
        }

        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="pDest"></param>
        /// <param name="pStr"></param>
        private static void mfEncript(ref List<byte> pDest, string pStr)
        {
            List<byte> work = new List<byte>();
            // The checksum is the byte sum of the Shift_JIS bytes, wrapping modulo 256: "AB"
            // (0x41, 0x42) gives 0x83, and bytes 0xF0 and 0x20 wrap to 0x10.
            byte sum = 0;
            // Shift_JIS must be available from Encoding.GetEncoding; on .NET Core and later this
            // needs the code-pages encoding provider registered, or the call throws.
            byte[] ByteChu = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(pStr);

            //チェックサム作成
            for (int i = 0; i < ByteChu.Length; i++)
            {
                sum += ByteChu[i];
            }

            //チェックサム
            work.Add(sum);

            //文字列
            for (int i = 0; i < ByteChu.Length; i++)
            {
                work.Add(ByteChu[i]);
            }

            //チェックサム
            work.Add(sum);

            mfEncriptBody(pDest, work);
        }

        /// <summary>
        /// 暗号本体
        /// </summary>
        /// <param name="pDest"></param>
        /// <param name="pSrc"></param>
        private static void mfEncriptBody(List<byte> pDest, List<byte> pSrc)
        {
            string conStr = "HOuj_1Fq5sd";
            List<byte> xk = new List<byte>();

            //要素を作る
            for (int i = 0; i < conStr.Length; i++)
            {
                // Each key byte is its key character shifted right by 0, 1, 2 or 3 bits, depending
                // on its position modulo 4, and then truncated to a byte.
                byte wk = (byte)(conStr[i] >> (i % 4));

                xk.Add(wk);
            }

            // c cycles through the key and restarts at 0 after its last byte, so input byte i is
            // XORed with key byte i modulo the key length.
            int c = 0;
            for (int i = 0; i < pSrc.Count; i++)
            {
                if (c >= xk.Count)
                {
                    c = 0;
                }

                // XOR with the same key stream undoes itself, which is why mfDecript calls this
                // same method to decode; pDest gains exactly as many bytes as pSrc holds.
                byte encriptedByte = (byte)(pSrc[i] ^ xk[c]);

                c++;

                pDest.Add(encriptedByte);
            }
        }

        /// <summary>
        /// レジストリデータ復号化(パスワードデータ)
        /// </summary>
        /// <param name="strValue">元データ</param>
        /// <returns>変換データ</returns>
        private string RegGetStrCrypto(string strValue)
        {
            //復号化
            string workgString = "";
            List<byte> workgByte = new List<byte>();

            // The index advances twice per pass, once in strValue[i++] and once in the for, so
            // characters are read in pairs; an odd-length string makes the second read run past
            // the end and throw, and the calling getter catches this and returns an empty string.
            for (int i = 0; i < strValue.Length; i++)
            {
                string strBuf = "";

                strBuf += strValue[i++];
                strBuf += strValue[i];

                // AllowHexSpecifier reads upper- or lowercase digits without a 0x prefix, e.g.
                // "0A" gives 10; a non-hex character throws FormatException.
                byte by = byte.Parse(strBuf, NumberStyles.AllowHexSpecifier);
                workgByte.Add(by);
            }
            // Empty input skips decoding and returns an empty string.
            if (workgByte.Count > 0)
            {
                workgString = mfDecript(workgByte);
            }

            return workgString;
        }

        /// <summary>
        /// 復号化
        /// </summary>
        /// <param name="pByte"></param>
        /// <returns></returns>
        private static string mfDecript(List<byte> pByte)
        {
            List<byte> work = new List<byte>();
            mfEncriptBody(work, pByte);

            // The byte list must hold at least the two checksum bytes; with only one byte the
            // array length would be -1 and the allocation throws.
            byte[] DecriptedByte = new byte[work.Count - 2];

            byte sum = 0;
            // The bytes between the first and the last are copied out and summed with the same
            // modulo-256 wrap that mfEncript uses.
            for (int i = 1; i < work.Count - 1; i++)
            {
                DecriptedByte[i - 1] = work[i];
                sum += work[i];
            }
            string retStr = System.Text.Encoding.GetEncoding("shift_jis").GetString(DecriptedByte);
            //チェックサムチェック
            if (sum != work[0] || sum != work[work.Count - 1])
            {
                return "";
            }
            return retStr;
        }

        #endregion

        #region プロパティ
        /// <summary>
        /// 匿名アクセス
        /// </summary>
        /// <returns>true:使用する/false:使用しない</returns>
        public bool GetAnonymous()
        {
            RegistryKey hFTP = null;
            bool retflg = false;
            int chkvalue = 0;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {

                }
                else
                {
                    // GetValue returns the stored object, or "0" when the value is missing; the
                    // object is turned into text and parsed, so a DWORD 1 and a string "1" both
                    // count, and only exactly 1 gives true.
                    chkvalue = int.Parse(hFTP.GetValue(m_conStrAnonymousKeyName, "0").ToString());
                    if (chkvalue == 1)
                    {
                        retflg = true;
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                // A value that does not parse as an int throws above and leaves retflg false; the
                // handle is closed here because the Close in the try was skipped.
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retflg);
        }

        /// <summary>
        /// プロクシ使用
        /// </summary>
        /// <returns>true:使用する/false:使用しない</returns>
        public bool IsProxy()
        {
            RegistryKey hFTP = null;
            bool retflg = false;
            int chkvalue = 0;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {

                }
                else
                {
                    // Unlike GetAnonymous, any non-zero value, e.g. 2 or -1, counts as proxy on.
                    chkvalue = int.Parse(hFTP.GetValue(m_conStrIsProx, "0").ToString());
                    if (chkvalue != 0)
                    {
                        retflg = true;
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retflg);
        }

        /// <summary>
        /// 接続ポート番号
        /// </summary>
        /// <returns>ポート番号(接続ポート番号取得エラー：0)</returns>
        public int GetPortNo()
        {
            RegistryKey hFTP = null;
            int retPort = 0;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // A missing value falls back to 21; a missing key or an unparsable value
                    // returns 0, the documented error value, which callers must not use as a port.
                    retPort = int.Parse(hFTP.GetValue(m_conStrControlPortKeyName, "21").ToString());
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retPort);
        }

        /// <summary>
        /// ログインアカウント名
        /// </summary>
        /// <returns>ログインアカウント名(取得エラー："")</returns>
        public string GetUserName()
        {
            RegistryKey hFTP = null;
            string retUsrName = "";

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // A missing Anonymous value is read as "1" here, so the literal text Anonymous
                    // is returned.
                    int chkUsr = int.Parse(hFTP.GetValue(m_conStrAnonymousKeyName, "1").ToString());
                    if (chkUsr == 1)
                    {
                        retUsrName = m_conStrAnonymousKeyName;
                    }
                    else
                    {
                        // When User is missing, a fixed encoded fallback is decoded instead; an
                        // odd-length or non-hex value, or a checksum mismatch, gives an empty
                        // name.
                        string strUser = hFTP.GetValue(m_conStrUserKeyName, "A1CFC9182DC275CAA17DF5").ToString();
                        retUsrName = this.RegGetStrCrypto(strUser);
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retUsrName);
        }

        /// <summary>
        /// ログインパスワード
        /// </summary>
        /// <returns>ログインパスワード(取得エラー："")</returns>
        public string GetPassword()
        {
            RegistryKey hFTP = null;
            string retPassWord = "";
            string strPassWord = "";

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // Same anonymous rule as GetUserName, so the two methods return the text
                    // Anonymous together.
                    int chkPass = int.Parse(hFTP.GetValue(m_conStrAnonymousKeyName, "1").ToString());
                    if (chkPass == 1)
                    {
                        retPassWord = m_conStrAnonymousKeyName;
                    }
                    else
                    {
                        strPassWord = hFTP.GetValue(m_conStrPassKeyName, "A1CFC9182DC275CAA17DF5").ToString();
                        retPassWord = this.RegGetStrCrypto(strPassWord);
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retPassWord);
        }

        /// <summary>
        /// ルートフォルダ名
        /// </summary>
        /// <returns>ルートフォルダ名(取得エラー："")</returns>
        public string GetRootFolder()
        {
            RegistryKey hFTP = null;
            string retfolder = "";

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    retfolder = hFTP.GetValue(m_conStrRootFolderKeyName, m_strRootPath).ToString();
                    if (retfolder == "")
                    {
                        retfolder = m_strRootPath;
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retfolder);
        }

        /// <summary>
        /// ログの出力をするか取得
        /// </summary>
        /// <returns>true:出力する/false:出力しない</returns>
        public bool GetLogOutPut()
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // A missing value reads as "0"; only exactly 1 turns logging on, so a value
                    // such as 2 means off.
                    int chkvalue = int.Parse(hFTP.GetValue(m_conStrLogOut, "0").ToString());
                    if (chkvalue == 1)
                    {
                        retflg = true;
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retflg);
        }

        /// <summary>
        /// ログファイルを何日保管するか取得
        /// </summary>
        /// <returns>保管日数(取得エラー：0日)</returns>
        public int GetLogSaveDays()
        {
            RegistryKey hFTP = null;
            int retLogSaveDays = 0;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // The int default is boxed, turned into text and parsed back, so a missing
                    // value gives 30; a missing key or a non-numeric value returns 0.
                    retLogSaveDays = int.Parse(hFTP.GetValue(m_conStrLogSaveDays, m_nLogSaveDays).ToString());
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retLogSaveDays);
        }

        /// <summary>
        /// IPアドレス
        /// </summary>
        /// <returns>IPアドレス(取得できない:null)</returns>
        public System.Net.IPAddress GetIPAddress()
        {
            // Opened read-only, as the value is only read; unlike the other getters, nothing here
            // catches exceptions.
            RegistryKey hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
            // Without the key the method returns null at once, without trying name resolution.
            if (hFTP == null)
            {
                return (null);
            }

            string admAddr = "";
            string[] valueNames = hFTP.GetValueNames();
            // The names are scanned so that a missing FTPAddress is found without calling
            // GetValue; the first match ends the scan.
            foreach (string name in valueNames)
            {
                if (name == m_conFTPAddress)
                {
                    //アドレスを取得できた場合
                    //取得したアドレスを半角に変換
                    int localLCID = 0x0411; //LOCALE_JAPANESE
                    // StrConv with VbStrConv.Narrow turns full-width digits and dots into their
                    // ASCII forms, so an address typed in full-width characters still parses.
                    admAddr = Microsoft.VisualBasic.Strings.StrConv(hFTP.GetValue(m_conFTPAddress).ToString(), VbStrConv.Narrow, localLCID);
                    break;
                }
            }
            hFTP.Close();

            // A configured address takes priority even when it is invalid: a value that fails
            // CheckIPAddress gives null, with no fallback to the host's own addresses.
            if (admAddr != "")
            {
                if (CheckIPAddress(ref admAddr))
                {
                    return (System.Net.IPAddress.Parse(admAddr));
                }

                return (null);
            }

            for (int nIndex = 0; nIndex < m_conIntRetryCount; nIndex++)
            {
                System.Net.IPAddress[] addrs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                foreach (System.Net.IPAddress addr in addrs)
                {
                    if (addr.ToString().Contains(":") == false && System.Net.IPAddress.IsLoopback(addr) == false)
                    {
                        return addr;
                    }
                }
                // The sleep runs only after a pass that found nothing, so a host that already has
                // an IPv4 address returns on the first pass; after 30 empty passes the method
                // returns null.
                System.Threading.Thread.Sleep(m_conIntRetryInterval);
            }

            return (null);
        }

        /// <summary>
        /// パッシブモード
        /// </summary>
        /// <returns>2:パッシブ/その他:1</returns>
        public int GetPassive()
        {
            RegistryKey hFTP = null;
            int retpasv = 1;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // The value is unboxed directly to int, so it must be stored as a DWORD; a
                    // missing or string-typed value throws, and the catch keeps the initial 1. Any
                    // number other than 2 is then folded to 1.
                    retpasv = (int)hFTP.GetValue(REGVALUE_FTP_PASSIVE);
                    if (retpasv != 2)
                    {
                        retpasv = 1;
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (retpasv);
        }

        /// <summary>
        /// パッシブモードは使用しているか
        /// </summary>
        /// <returns>true:使用/false:未使用</returns>
        public bool IsPasv()
        {
            RegistryKey hFTP = null;
            bool bret = true;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, false);
                if (hFTP == null)
                {
                }
                else
                {
                    // Unlike GetPassive, this reads through text parsing with a "1" default, so a
                    // string-typed value is accepted; only 2 means passive. A missing key or a
                    // value that fails to parse leaves the initial true.
                    int chkvalue = int.Parse(hFTP.GetValue(REGVALUE_FTP_PASSIVE, "1").ToString());
                    if (chkvalue != 2)
                    {
                        bret = false;
                    }
                    hFTP.Close();
                }
            }
            catch
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            finally
            {
            }
            return (bret);
        }

        #endregion

        /// <summary>
        /// IPアドレスの妥当性チェック
        /// </summary>
        /// <param name="strFTPAddress">チェック対象アドレス</param>
        /// <returns>true:正常アドレス/false:エラー</returns>
        public bool CheckIPAddress(ref string strFTPAddress)
        {
            char c = '.';
            string[] strArray = strFTPAddress.Split(c);

            // アドレス入力チェック
            if (strFTPAddress == "0.0.0.0")
            {
                return (false);
            }

            // フィールド数は一定か？
            if (strArray.GetUpperBound(0) != 3)
            {
                return (false);
            }

            // 各値を検査する
            string fmtCldt = "";
            foreach (string addr in strArray)
            {
                int fieldNum;

                // 数値かどうか？
                if (int.TryParse(addr, out fieldNum) == false)
                {
                    return false;
                }
                // 値の範囲チェック 0～255
                if (fieldNum < 0 || 255 < fieldNum)
                {
                    return false;
                }

                fmtCldt = fmtCldt + fieldNum + ".";
            }

            //最後のピリオドは除く
            strFTPAddress = fmtCldt.Remove(fmtCldt.Length - 1);

            return true;
        }

        #region 設定

        /// <summary>
        /// 匿名アクセス
        /// </summary>
        /// <param name="chkAnonymous">true:使用する/false:使用しない</param>
        /// <returns>true:正常/false:エラー</returns>
        public bool SetAnonymous(bool chkAnonymous)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    if (chkAnonymous == true)
                    {
                        // The text "1" or "0" is stored with RegistryValueKind.DWord, and SetValue
                        // converts it to a 32-bit number, so readers that parse or unbox the value
                        // see an int.
                        hFTP.SetValue(m_conStrAnonymousKeyName, "1", RegistryValueKind.DWord);
                    }
                    else
                    {
                        hFTP.SetValue(m_conStrAnonymousKeyName, "0", RegistryValueKind.DWord);
                    }
                    // A missing key gives false and is not created; SetErrorInfo, in contrast,
                    // creates it.
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                // Closing in finally releases the handle after a success, a missing key or a
                // caught exception alike.
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }

            return retflg;
        }

        /// <summary>
        /// 接続ポート番号
        /// </summary>
        /// <param name="PortNo">ポート番号</param>
        /// <returns>true:正常/false:エラー</returns>
        public bool SetPortNo(string PortNo)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    // PortNo is text converted to a DWORD, so "2121" is stored as 2121; a
                    // non-numeric string throws during the conversion and the method returns
                    // false.
                    hFTP.SetValue(m_conStrControlPortKeyName, PortNo, RegistryValueKind.DWord);
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            return retflg;
        }

        /// <summary>
        /// ルートフォルダ名
        /// </summary>
        /// <param name="RootFolder">ルートフォルダ名</param>
        /// <returns>true:正常/false:エラー</returns>
        public bool SetRootFolder(string RootFolder)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    // Stored exactly as given; a null RootFolder throws in SetValue and is
                    // reported as false.
                    hFTP.SetValue(m_conStrRootFolderKeyName, RootFolder, RegistryValueKind.String);
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }

            return retflg;
        }

        /// <summary>
        /// ログインアカウント名
        /// </summary>
        /// <param name="UserName">ログインアカウント名</param>
        /// <returns>true:正常/false:エラー</returns>
        public bool SetUserName(string UserName)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    // Encoded with RegSetStrCrypto so that GetUserName can decode it; the
                    // Anonymous flag is not changed, and while it is on, GetUserName does not read
                    // the stored name.
                    string strUser = this.RegSetStrCrypto(UserName);
                    hFTP.SetValue(m_conStrUserKeyName, strUser, RegistryValueKind.String);
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }

            return retflg;
        }

        /// <summary>
        /// ログインパスワード
        /// </summary>
        /// <param name="Password">ログインパスワード</param>
        /// <returns>true:正常/false:エラー</returns>
        public bool SetPassword(string Password)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    string strPassWord = this.RegSetStrCrypto(Password);
                    hFTP.SetValue(m_conStrPassKeyName, strPassWord, RegistryValueKind.String);
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }

            return retflg;
        }

        /// <summary>
        /// プロキシ使用
        /// </summary>
        /// <param name="bOn">true:使用する/false:使用をしない</param>
        /// <returns>true/false</returns>
        public bool SetProxy(bool bOn)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    if (bOn == true)
                    {
                        hFTP.SetValue(m_conStrIsProx, "1", RegistryValueKind.DWord);
                    }
                    else
                    {
                        hFTP.SetValue(m_conStrIsProx, "0", RegistryValueKind.DWord);
                    }
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            return retflg;
        }

        /// <summary>
        /// パッシブモード
        /// </summary>
        /// <param name="bOn">true:on/false:off</param>
        /// <returns>true/false</returns>
        public bool SetPassive(bool bOn)
        {
            RegistryKey hFTP = null;
            bool retflg = false;

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(m_conStrKey, true);
                if (hFTP != null)
                {
                    if (bOn == true)
                    {
                        // On is stored as 2 and off as 1, matching the test for 2 in GetPassive
                        // and IsPasv.
                        hFTP.SetValue(REGVALUE_FTP_PASSIVE, "2", RegistryValueKind.DWord);
                    }
                    else
                    {
                        hFTP.SetValue(REGVALUE_FTP_PASSIVE, "1", RegistryValueKind.DWord);
                    }
                    retflg = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }
            return (retflg);
        }


        #endregion

        #region エラー情報

        /// <summary>共通レジストリに設定されているエラーコードを設定する</summary>
        /// <param name="type">対象サービスの種別を指定します。</param>
        /// <param name="errCode">エラーコード</param>
        /// <param name="errMsg">エラーメッセージ</param>
        /// <returns>true:正常終了/false:異常終了</returns>
        public bool SetErrorInfo(EnumServiceType type, int errCode, string errMsg)
        {
            RegistryKey hFTP = null;
            bool ret = false;
            string Key = "";
            // Only FTP has a key; for PANEL or SORT the method returns false before any registry
            // access.
            switch (type)
            {
                case EnumServiceType.FTP:
                    Key = m_conStrKey;
                    break;
                default:
                    return false;
            }

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(Key, true);
                if (hFTP == null)
                {
                    // Unlike the other setters, a missing key is created here, so an error can be
                    // recorded before RegInitialize has run.
                    hFTP = Registry.LocalMachine.CreateSubKey(Key);
                }

                if (hFTP != null)
                {
                    // Code and message are written in two calls; if the second one throws, for
                    // example on a null errMsg, the new code stays stored beside the previous
                    // message and false is returned.
                    hFTP.SetValue(REGVALUE_ERRCODE, errCode, RegistryValueKind.DWord);
                    hFTP.SetValue(REGVALUE_ERRMSG, errMsg, RegistryValueKind.String);
                    ret = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }

            return ret;
        }

        /// <summary>共通レジストリから本ソフトエラーの取得</summary>
        /// <param name="type">対象サービスの種別を指定します。</param>
        /// <param name="errCode">エラーコード</param>
        /// <param name="errMsg">エラーメッセージ</param>
        /// <returns>true:正常終了/false異常終了</returns>
        public bool GetErrorInfo(EnumServiceType type, ref int errCode, ref string errMsg)
        {
            RegistryKey hFTP = null;
            bool ret = false;
            string Key = "";
            switch (type)
            {
                case EnumServiceType.FTP:
                    Key = m_conStrKey;
                    break;
                default:
                    return false;
            }

            try
            {
                hFTP = Registry.LocalMachine.OpenSubKey(Key, true);

                if (hFTP != null)
                {
                    // eCode must be a DWORD; if it is missing or has another type, the unboxing
                    // throws, false is returned and both ref arguments keep the caller's values.
                    errCode = (int)hFTP.GetValue(REGVALUE_ERRCODE);
                    // A missing eMessage casts to null instead of throwing, so the method can
                    // return true with errMsg null.
                    errMsg = (string)hFTP.GetValue(REGVALUE_ERRMSG);
                    ret = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (hFTP != null)
                {
                    hFTP.Close();
                }
            }

            return ret;
        }
        #endregion
    }
}

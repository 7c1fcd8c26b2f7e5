/*
 * Appends text entries to a Shift-JIS log file in a Log folder beside the running application,
 * creating the folder and the file on first use. The file name comes from FileName, or, if that is
 * null or empty, from a per-day name built at the first write and then kept in the same field, so
 * later calls on the same instance reuse it. Failures are not thrown to the caller: two error
 * dialogs are shown and the call returns false.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace DRADEVIO
{
    /// <summary>
    /// エラーログ出力クラス
    /// </summary>
    class ErrLogOutput
    {

        #region 定数・変数

        /// <summary>
        /// エラーログファイルの出力フォルダ
        /// </summary>
        private const string ERRLOG_OUTPUTFOLDER = "Log";

        /// <summary>
        /// ログ出力エラーメッセージ
        /// </summary>
        private const string MSG_ERR_LOGOUTPUT = "ログファイルの出力に失敗しました。";

        /// <summary>
        /// ログ出力エラーキャプション
        /// </summary>
        private const string CAP_ERR_LOGOUTPUT = "ログファイル出力失敗";


        /// <summary>
        /// ファイル名
        /// </summary>
        private string m_strFileName;

        /// <summary>
        /// ログ出力先
        /// </summary>
        private string m_strErrLogPath;

        #endregion


        #region プロパティ

        /// <summary>
        /// ファイル名を返す
        /// </summary>
        public string FileName
        {
            get { return m_strFileName; }
            // Setting a non-empty name before the first OutputLog call stops the date-based name
            // from being generated. The name is used as a file name inside the Log folder.
            set { m_strFileName = value; }
        }

        #endregion


        #region 公開メソッド

        public ErrLogOutput()
        {
        }

        /// <summary>
        /// エラーログの出力
        /// </summary>
        /// <param name="LogDetails"></param>
        /// <returns></returns>
        public bool OutputLog(string LogDetails)
        {

            // Stays false unless every step below completes without an exception, from building
            // the path to closing the writer.
            bool IsOutputRslt = false;

            try
            {
                
                // アプリケーションのあるフォルダを取得する
                m_strErrLogPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + ERRLOG_OUTPUTFOLDER;

                // プロパティの指定がなかった場合はメソッドで取得
                if (m_strFileName == null || m_strFileName.Length <= 0)
                {
                    // The generated name is written back to the field, so callers then see it
                    // through FileName.
                    m_strFileName = ReturnFileName();
                }

                // フォルダが存在するかチェックする
                if (!Directory.Exists(m_strErrLogPath))
                {
                    // The folder has to exist before File.Create runs, because creating a file in
                    // a missing folder fails.
                    Directory.CreateDirectory(m_strErrLogPath);
                }
                
                // ファイルの有無確認
                if (!File.Exists(m_strErrLogPath + "\\" + m_strFileName))
                {

                    // 無い場合
                    // ファイル作成
                    //（エラー発生時のみファイルが出来る動作）
                    using (FileStream ErrLog = File.Create(m_strErrLogPath + "\\" + m_strFileName))
                    {
                        // Both branches write one line with a trailing line break in Shift-JIS.
                        // The using blocks flush and close the file before success is recorded.
                        using (StreamWriter sw = new StreamWriter(ErrLog, Encoding.GetEncoding("Shift-JIS")))
                        {
                            sw.WriteLine(LogDetails);
                        }
                    }
                }
                else
                {
                    // ある場合
                    // ファイルオープン
                    using (FileStream ErrLog = new FileStream(m_strErrLogPath + "\\" + m_strFileName, FileMode.Append, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(ErrLog, Encoding.GetEncoding("Shift-JIS")))
                        {
                            // 末尾に情報を追加する
                            sw.WriteLine(LogDetails);
                        }
                    }
                }
                
                IsOutputRslt = true;
            }
            catch (Exception ex)
            {
                // These dialogs block the calling thread until they are dismissed. The first shows
                // the exception text and the second a fixed failure notice, both under the same
                // caption.
                MessageBox.Show(ex.Message, CAP_ERR_LOGOUTPUT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show(MSG_ERR_LOGOUTPUT, CAP_ERR_LOGOUTPUT, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return IsOutputRslt;
        }

        #endregion


        #region 非公開メソッド

        /// <summary>
        /// ファイルネームを返す
        /// </summary>
        private string ReturnFileName()
        {
            // 現在、日時を取得し、年月日ファイル名を作成
            string strFileName = DateTime.Now.ToString("yyyyMMdd") + ".log";

            // Built from the local clock as a yyyyMMdd stamp plus .log, which gives one file per
            // calendar day.
            return strFileName;
        }

        #endregion
    }
}

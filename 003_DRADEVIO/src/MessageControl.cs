/*
 * Supplies the user-facing texts of the FTP settings screens by key. The constructor fills a
 * two-column table of keys and Japanese texts, and ReturnMessage scans it for an exact key match.
 * An unknown key yields a fixed not-found text instead of null or an exception.
 */
using System;

namespace DRADEVIO
{
    /// <summary>
    /// メッセージリストの構造
    /// </summary>
    public class MessageList
    {

        /// <summary>
        /// メッセージ種別
        /// </summary>
        public string MessageType;

        /// <summary>
        /// メッセージリスト
        /// </summary>
        public string Message;

    }

    /// <summary>
    /// エラーメッセージ処理クラス
    /// </summary>
    class MessageControl
    {

        #region 定数・変数

        /// <summary>
        /// メッセージ一致不良メッセージ
        /// </summary>
        private const string MSG_ERR_DISAGREE = "一致するメッセージがありません。";

		/// <summary>
		///	メッセージデータを保持する配列
		/// </summary>
		private	string[,] m_MessageList;


		/// <summary>
		/// エラーログ制御
		/// </summary>
		private	ErrLogOutput	m_objErrLog;

        #endregion


        #region プロパティ

        /// <summary>
        /// エラーログ処理を渡す
        /// </summary>
        public ErrLogOutput ErrLog
        {
            // Used only by the catch in ReturnMessage, which calls it directly, so it must be set
            // before a failure there can be logged.
            set { m_objErrLog = value; }
        }

        #endregion


        #region 公開メソッド

        public MessageControl()
        {

			// Column 0 holds the key and column 1 the text, in 25 rows. ERR_PORT_DUP and
			// ERR_AUTO_PORT contain a {0} placeholder and are returned unformatted, so the caller
			// must apply String.Format. For example, ERR_PORT_DUP formatted with 2121 gives a text
			// that names port 2121.
			string[,] Message ={
								{ "QUESTION_SETTING"	, "設定情報を保存しますか？" },
								{ "INFO_SRV_RUN"		, "FTPサーバーが動作中です。FTPの設定情報を変更する場合は「FTPサーバー停止」ボタンを押してください。" },
								{ "INFO_SRV_STARTPENDING" , "FTPサーバー開始処理中です。FTPの設定を変更する場合は「FTPサーバー停止」ボタンを押してください。" },
								{ "INFO_SRV_STOP"		, "FTPサーバー停止状態のためFTP通信はできません。FTP設定の変更は行えます。" },
								{ "INFO_QUIT_SRVSTOP"	, "FTPサーバー停止状態です。FTPサーバーを開始してFTP通信をご利用になりますか？" },
								{ "INFO_QUIT_SRVSTART"	, "FTPサーバーを開始しました。FTP設定画面を終了します。" },
								{ "ERR_NONINPUT"		, "未入力項目があります。" },
								{ "ERR_INPUT_TYPE"		, "無効な文字が入力されています。" },
								{ "ERR_MAXLENGTH_OVER"	, "最大文字数をオーバーしています。" },
								{ "ERR_RANGEOVER"		, "ポート番号は1～65535の値を入力してください。" },
								{ "ERR_NONEXIST_FOLDER"	, "指定のフォルダは存在しません。" },
                                { "ERR_NONSELECT_FOLDER", "ルートフォルダが選択されていません。"},
                                { "ERR_SELECT_FOLDER"	, "指定のフォルダはルートフォルダに使用できません。" },
								{ "ERR_FATAL_SAVEDATA"	, "設定データが保存できませんでした（予期せぬエラー）。" },
								{ "ERR_CREATE_REG"		, "設定データが保存できませんでした（レジストリ作成エラー）。" },
								{ "ERR_WRITE_REG"		, "設定データが保存できませんでした（レジストリ書き込みエラー）。" },
								{ "ERR_READ_REG"		, "レジストリ読み込み時にエラーが発生しました。" },
								{ "ERR_NOREGIST_SRV"	, "FTPサーバー機能がインストールされていないので、FTP通信は使用できません。" },
								{ "ERR_SRV_START"		, "FTPサーバーを開始できませんでした。" },
								{ "ERR_SRV_STOP"		, "FTPサーバーを停止できませんでした。" },
								{ "ERR_FATAL_SRV_START"	, "FTPサーバーを開始できませんでした（予期せぬエラー）。" },
								{ "ERR_ETC"				, "エラーが発生しました。" },
								{ "ERR_PORT_DUP"		, "FTP通信ポート{0}が他のアプリケーションで使用されています。ポート番号を変更してください。" },
								{ "ERR_AUTO_PORT"		, "FTP通信ポート{0}が他のアプリケーションで使用されています。空きポート番号を自動取得しますか？" },
                                { "ERR_PORT_NON"		, "49152～65535の範囲で空きポート番号がありません。" },
                              };
            // The table is kept by reference, and nothing in this class changes it after
            // construction.
            m_MessageList = Message;
        }


		/// <summary>
		/// メッセージが取得出来たかどうかを返す
		/// </summary>
		/// <returns></returns>
		public	bool	IsReadMessage()
		{
			return	true;
		}


        /// <summary>
        /// メッセージ設定読込
        /// </summary>
        /// <returns></returns>
		public	bool	ReadMessageSetting()
		{
			return	true;
		}


        /// <summary>
        /// 受け取ったメッセージを返す
        /// </summary>
        /// <param name="MessageType"></param>
        /// <returns></returns>
        public string ReturnMessage(string MessageType)
        {
            string Message = "";

            try
            {
                // データ設定
                Message = MSG_ERR_DISAGREE;
                // Linear scan over the GetLength(0) rows: the first row whose key equals
                // MessageType wins, so later rows with a duplicate key are never reached. A null
                // or unlisted key matches nothing and leaves the not-found text set above.
                for (int i = 0; i < m_MessageList.GetLength(0); i++)
                {
                    // リストとマッチしたら・・・
                    if (MessageType == m_MessageList[i, 0])
                    {
                        // メッセージを返す
                        Message = m_MessageList[i, 1];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }

            return Message;
        }

        #endregion


    }
}

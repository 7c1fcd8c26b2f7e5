/*
 * Connects to a network share with the server path, user and password from the command line,
 * appends one line to a log folder, then disconnects. Each step is reported on the console. The
 * exit code is 2 for a wrong argument count, 1 for a failed connection and 0 otherwise.
 */
using System;
using System.IO;
using DRADEVIO.CommonControl.Access;
using DRADEVIO.CommonControl.Control;

namespace DRADEVIO.CommonControl.Example
{
    /// <summary>
    /// ライブラリの使用例：共有フォルダに接続し、ログを1行出力して切断する
    /// </summary>
    class Program
    {
        /// <param name="args">\\サーバー\共有名 ユーザー パスワード ログフォルダ</param>
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: DRADEVIO.CommonControl.Example.exe \\\\server\\share user password logfolder");
                // Returns before any connection is tried, so there is nothing to disconnect.
                return 2;
            }

            SMBClient objSmb = new SMBClient();
            try
            {
                objSmb.ConnectDisk(args[0], args[1], args[2]);
                Console.WriteLine("ConnectDisk: status=0");
            }
            catch (SMBClientException ex)
            {
                Console.WriteLine("ConnectDisk: SMBClientException ErrCode={0} {1}", ex.ErrCode, ex.Message);
                return 1;
            }

            // The log line is written only after the connection has succeeded. GetFullPath turns a
            // relative log folder into one under the current directory.
            LogControl.Output(Path.GetFullPath(args[3]), "connected to " + args[0] + " as " + args[1]);
            Console.WriteLine("LogControl.Output: {0}", args[3]);

            Console.WriteLine("DisConnectDisk: status={0}", objSmb.DisConnectDisk(args[0], false));
            return 0;
        }
    }
}

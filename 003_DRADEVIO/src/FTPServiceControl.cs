/*
 * Checks for, queries, starts and stops one fixed Windows service on the local machine, each call
 * opening its own ServiceController addressed by the DNS host name. The public methods do not
 * throw: each catch writes a timestamped stack trace and message through the ErrLog object and
 * returns a fallback status, so ErrLog must be assigned before any call that can fail. Start and
 * stop act only from the opposite settled state, wait a bounded time, and report whatever status
 * the service has at the end.
 */
using System;
using System.ServiceProcess;
using System.Net;

namespace DRADEVIO
{
    /// <summary>
    /// FTPサービス状態を制御するクラス
    /// </summary>
    class FTPServiceControl
    {

        #region 定数・変数

        /// <summary>
        /// FTPサービスの名称
        /// </summary>
        private const string SERVICE_NAME = "FTPUtilityService";


        /// <summary>
        /// エラーログ処理
        /// </summary>
        private ErrLogOutput m_objErrLog;

        #endregion


        #region プロパティ

        /// <summary>
        /// エラーログ処理
        /// </summary>
        public ErrLogOutput ErrLog
        {
            get { return m_objErrLog; }
            set { m_objErrLog = value; }
        }

        #endregion


        #region 公開メソッド

        /// <summary>
        /// FTPサービスが存在するかを取得するメソッド
        /// </summary>
        /// <returns>true:  FTPサービスを取得した場合
        ///          false: FTPサービスが存在しない場合</returns>
        public Boolean IsRegisterService()
        {

            string strHost;
            ServiceController[] ary_controllers;
            Boolean IsExistServer = false;

            // Returns false both when the name is absent from the list and when listing the
            // services fails. ServiceName is compared with ==, so the match is exact and
            // case-sensitive.
            try
            {
                // ホスト名取得
                strHost = Dns.GetHostName();

                // サービスを取得
                ary_controllers = ServiceController.GetServices(strHost);

                foreach (ServiceController value in ary_controllers)
                {
                    if (value.ServiceName == SERVICE_NAME)
                    {
                        IsExistServer = true;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                IsExistServer = false;

                // Each log entry takes the form [yyyy/MM/dd HH:mm:ss], then the stack trace, then
                // a CRLF and Message: with the exception text.
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }

            return IsExistServer;
        }

        /// <summary>
        /// FTPサービスの状態を取得するメソッド
        /// </summary>
        /// <returns>FTPサービスの状態</returns>
        public ServiceControllerStatus GetFTPServiceStatus()
        {
            string strHost;
            ServiceController srvcon = null;
            ServiceControllerStatus rtnStatus = ServiceControllerStatus.Stopped;

            // Creating the controller does not check that the service exists, but reading Status
            // does. If that read throws, the Stopped default is returned, so an error looks the
            // same as a stopped service.
            try
            {
                // ホスト名取得
                strHost = Dns.GetHostName();

                // 指定したFTPサービスのオブジェクト取得
                srvcon = new ServiceController(SERVICE_NAME, strHost);

                if (srvcon != null)
                {
                    // FTPサービスの状態を取得
                    rtnStatus = srvcon.Status;
                }
            }
            catch (Exception ex)
            {
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }

            return rtnStatus;
        }

        /// <summary>
        /// サービスを開始するメソッド
        /// </summary>
        public ServiceControllerStatus StartService()
        {
            string strHost;
            ServiceController srvcon = null;
            ServiceControllerStatus rtnStatus = ServiceControllerStatus.Stopped;

            try
            {
                // ホスト名取得
                strHost = Dns.GetHostName();

                // 指定したFTPサービスのオブジェクト取得
                srvcon = new ServiceController(SERVICE_NAME, strHost);

                if (srvcon != null)
                {
                    // Only a Stopped service is started. Any other state, such as StartPending or
                    // Running, is returned as it is, without waiting.
                    if (srvcon.Status == ServiceControllerStatus.Stopped)
                    {
                        // FTPサービスを開始する
                        srvcon.Start();

                        // 指定する処理が完了するまで5秒待つ
                        srvcon.WaitForStatus(ServiceControllerStatus.Running,
                                             TimeSpan.FromSeconds(5));
                    }

                    // FTPサービスの状態を取得
                    rtnStatus = srvcon.Status;
                }
            }
            catch (System.ServiceProcess.TimeoutException ex)
            {
                // WaitForStatus throws the ServiceProcess TimeoutException when Running is not
                // reached within 5 seconds. The status read here, for example StartPending, is
                // what the caller gets. This catch has to come before the general one.
                rtnStatus = srvcon.Status;

                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, for example Start throwing for a service that cannot start,
                // leaves the Stopped default as the result.
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }

            return rtnStatus;
        }


        /// <summary>
        /// サービスを停止するメソッド
        /// </summary>
        public ServiceControllerStatus StopService()
        {
            string strHost;
            ServiceController srvcon = null;
            // Besides a service that is actually paused, Paused is the result when an exception
            // other than a timeout escapes before Status is read.
            ServiceControllerStatus rtnStatus = ServiceControllerStatus.Paused;

            try
            {
                // ホスト名取得
                strHost = Dns.GetHostName();

                // 指定したFTPサービスのオブジェクト取得
                srvcon = new ServiceController(SERVICE_NAME, strHost);

                if (srvcon != null)
                {
                    // Only a Running service is stopped, and the wait for Stopped is up to 30
                    // seconds. On timeout the catch below returns the live status, for example
                    // StopPending.
                    if (srvcon.Status == ServiceControllerStatus.Running)
                    {
                        // FTPサービスを停止する
                        srvcon.Stop();

                        // 指定する処理が完了するまで30秒待つ
                        srvcon.WaitForStatus(ServiceControllerStatus.Stopped,
                                             TimeSpan.FromSeconds(30));
                    }

                    // FTPサービスの状態を取得
                    rtnStatus = srvcon.Status;
                }
            }
            catch (System.ServiceProcess.TimeoutException ex)
            {
                rtnStatus = srvcon.Status;

                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }
            catch (Exception ex)
            {
                m_objErrLog.OutputLog("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "]"
                             + ex.StackTrace + "\r\nMessage:" + ex.Message);
            }


            return rtnStatus;
        }

        #endregion


    }
}

/*
 * Carries a Win32 status with the message; ErrCode stays 0 unless the thrower sets it, as
 * ConnectDisk does before each throw.
 */
using System;

namespace DRADEVIO.CommonControl.Access
{
    public class SMBClientException : Exception
    {
        private int m_ErrCode;

        public SMBClientException(string message)
            : base(message)
        {
        }

        public int ErrCode
        {
            set
            {
                m_ErrCode = value;
            }

            get
            {
                return (m_ErrCode);
            }
        }
    }
}

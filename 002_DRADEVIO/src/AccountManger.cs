using System;
using DRADEVIO.CommonControl;
using DRADEVIO.CommonControl.Access;

namespace DRADEVIO
{
    /// <summary>
    /// Only Authenticate builds instances, so each one stands for a user who matched the stored
    /// settings.
    /// </summary>
    public class AccountManger
    {

        #region Private Properties
        private string username;
        private string homeDirectory;
        private bool restrictHome;

        #endregion
        #region Constructor
        private AccountManger(string username, string homedirectory)
        {
            this.username = username;
            // Kept with a trailing "/", so the prefix checks against it take only whole folder names
            this.homeDirectory = homedirectory.TrimEnd('/') + "/";
            this.restrictHome = true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the home directory location of the user.
        /// </summary>
        public string HomeDirectory
        {
            get { return this.homeDirectory; }
        }

        /// <summary>
        /// Gets the username of the user.
        /// </summary>
        public string Username
        {
            get { return this.username; }
        }

        /// <summary>
        /// Gets whether the homedirectory restriction is on
        /// </summary>
        /// SOL-0526 check folder access beyond root folder restiction
        public bool RestrictHomeDirectory
        {
            get { return restrictHome; }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// 認証を行い、ログイン成功ならユーザー情報を返す。
        /// </summary>
        public static AccountManger Authenticate(string username, string password, RegCommon regObj)
        {
            // With anonymous access on, only the username is compared and the password argument is
            // ignored.
            if (regObj.GetAnonymous())
            {
                // Names compare case-insensitively; a null username throws rather than returning
                // null.
                if (regObj.GetUserName().ToUpper() == username.ToUpper())
                {
                    // Backslashes become forward slashes: C:\Data\Ftp is returned as C:/Data/Ftp/.
                    return new AccountManger(username, regObj.GetRootFolder().Replace('\\', '/'));
                }
            }
            else
            {
                // Here the password must also match exactly, case included.
                if (regObj.GetUserName().ToUpper() == username.ToUpper()
                    && string.Equals(regObj.GetPassword(), password, StringComparison.Ordinal))
                {
                    return new AccountManger(username, regObj.GetRootFolder().Replace('\\', '/'));
                }
            }
            // Null means the login failed; callers must check for it.
            return null;
        }

        #endregion
    }
}

using System;
using System.IO;
using Microsoft.Win32;
using DRADEVIO.CommonControl.Access;

namespace DRADEVIO.Tests
{
    /// <summary>
    /// The test run's own Windows stand-ins: a fresh registry store and event log store, and
    /// ComSpec on the netstat stand-in. Every test class calls Init before it touches the registry.
    /// </summary>
    internal static class TestEnv
    {
        public const string SettingsKey = "SOFTWARE\\SYVOZA JALNEVO\\FTPUtility";
        public static readonly string RepoDir;
        public static readonly string BinDir;

        static TestEnv()
        {
            RepoDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            BinDir = Path.Combine(RepoDir, "bin");
            string strStore = NewTempDir("store");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(strStore, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(strStore, "eventlog"));
            Environment.SetEnvironmentVariable("ComSpec", Path.Combine(RepoDir, "stubs/cmd"));
        }

        public static void Init()
        {
        }

        public static string NewTempDir(string strName)
        {
            string strDir = Path.Combine(Path.GetTempPath(), "dradevio-" + strName + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        /// <summary>Empties the settings key, then writes what the window would.</summary>
        public static RegCommon NewSettings(int nPort, string strRoot, bool bAnonymous)
        {
            Registry.LocalMachine.DeleteSubKeyTree(SettingsKey, false);
            RegCommon objReg = new RegCommon();
            objReg.RegInitialize();
            objReg.SetPortNo(nPort.ToString());
            objReg.SetRootFolder(strRoot);
            objReg.SetUserName("user1");
            objReg.SetPassword("pass1");
            objReg.SetAnonymous(bAnonymous);
            return objReg;
        }

        public static object ReadValue(string strName)
        {
            using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(SettingsKey))
            {
                return hKey.GetValue(strName);
            }
        }
    }
}

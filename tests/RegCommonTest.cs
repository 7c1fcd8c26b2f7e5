/*
 * Checks that RegCommon writes its settings to the local machine registry and reads them back,
 * using TestEnv to prepare the environment and to read raw stored values. The constructor runs
 * before each test and removes the settings key, so each test starts with no key. All tests share
 * that one key, so parallel runs are turned off for the whole assembly.
 */
using System;
using Microsoft.Win32;
using DRADEVIO.CommonControl.Access;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRADEVIO.Tests
{
    public class RegCommonTest
    {
        public RegCommonTest()
        {
            TestEnv.Init();
            // Passing false means no exception is thrown when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(TestEnv.SettingsKey, false);
        }

        [Fact]
        public void SettingsRoundTripThroughTheRegistry()
        {
            RegCommon objReg = new RegCommon();
            Assert.True(objReg.RegInitialize());
            Assert.False(objReg.GetAnonymous());
            // These asserts pin the defaults RegInitialize writes into a new key, such as port 21
            // and 30 log days.
            Assert.Equal(21, objReg.GetPortNo());
            Assert.Equal("", objReg.GetRootFolder());
            Assert.False(objReg.GetLogOutPut());
            Assert.Equal(30, objReg.GetLogSaveDays());

            // The port is passed as text but read back as the integer 2121.
            Assert.True(objReg.SetPortNo("2121"));
            Assert.True(objReg.SetRootFolder("/srv/ftp/"));
            Assert.True(objReg.SetUserName("ユーザー1"));
            Assert.True(objReg.SetPassword("Pass word"));
            Assert.True(objReg.SetProxy(true));
            Assert.True(objReg.SetPassive(true));
            Assert.Equal(2121, objReg.GetPortNo());
            Assert.Equal("/srv/ftp/", objReg.GetRootFolder());
            Assert.Equal("ユーザー1", objReg.GetUserName());
            Assert.Equal("Pass word", objReg.GetPassword());
            Assert.True(objReg.IsProxy());
            Assert.True(objReg.IsPasv());
            // With both proxy and passive set to true, GetPassive is expected to return 2.
            Assert.Equal(2, objReg.GetPassive());

            // user and password are kept scrambled, as hex text
            string strStoredPass = (string)TestEnv.ReadValue("Pass");
            Assert.DoesNotContain("Pass", strStoredPass);
            // The pattern allows only whole pairs of uppercase hex digits, so an odd-length value
            // fails.
            Assert.Matches("^([0-9A-F]{2})+$", strStoredPass);
            Assert.Matches("^([0-9A-F]{2})+$", (string)TestEnv.ReadValue("User"));

            // anonymous mode answers with its own name for user and password
            Assert.True(objReg.SetAnonymous(true));
            Assert.True(objReg.GetAnonymous());
            Assert.Equal("Anonymous", objReg.GetUserName());
            Assert.Equal("Anonymous", objReg.GetPassword());

            int nCode = 0;
            string strMsg = "";
            Assert.True(objReg.SetErrorInfo(RegCommon.EnumServiceType.FTP, 10048, "in use"));
            Assert.True(objReg.GetErrorInfo(RegCommon.EnumServiceType.FTP, ref nCode, ref strMsg));
            Assert.Equal(10048, nCode);
            Assert.Equal("in use", strMsg);
            // SetErrorInfo returns false for the PANEL type, so only some service types accept
            // error info.
            Assert.False(objReg.SetErrorInfo(RegCommon.EnumServiceType.PANEL, 1, "x"));
        }

        [Fact]
        public void RegInitializeCompletesAnExistingKey()
        {
            using (RegistryKey hKey = Registry.LocalMachine.CreateSubKey(TestEnv.SettingsKey))
            {
                // Only ControlPort is preset, so RegInitialize must keep 990 and add the other
                // values.
                hKey.SetValue("ControlPort", 990);
            }
            RegCommon objReg = new RegCommon();
            Assert.True(objReg.RegInitialize());
            Assert.Equal(990, objReg.GetPortNo());
            // a key that existed gets log output on, a new key gets it off
            Assert.True(objReg.GetLogOutPut());
            Assert.Equal(1, TestEnv.ReadValue("Passive"));
        }
    }
}

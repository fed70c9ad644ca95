/*
 * Checks what MainViewModel does when it is built: it loads the text table for the thread's UI
 * culture into CommonViewModel.Current.LanguageDefn, and with no Licence.key, or one holding junk
 * text, in the working directory it leaves every privileged mode off. The language test sets
 * CurrentUICulture and the licence test changes Environment.CurrentDirectory. Both are process or
 * thread state that later tests share, so each test restores the old value in finally. The last
 * test pins the output of the MD5 checksum helpers to the known digest of "abc".
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using JalveMex.Helper;
using JalveMex.ViewModel;
using Xunit;

namespace DalriRex.Tests
{
    public class MainViewModelTests
    {
        /// <summary>
        /// Each key must come back non-empty in every culture tested, so a key that is missing for
        /// one language fails that case.
        /// </summary>
        private static readonly string[] Keys =
        {
            "Text_Version", "Text_Prompt", "Text_Prompt_ConnectError", "Text_Prompt_ClearAlarm",
            "Text_FactoryMode", "Text_DebugMode", "Text_AdminMode", "Text_LightDebugMode", "Text_NormalMode"
        };

        /// <summary>
        /// German is expected to give the English "Prompt"; only zh-CN expects the Chinese text.
        /// </summary>
        [Theory]
        [InlineData("zh-CN", "提示")]
        [InlineData("en-US", "Prompt")]
        [InlineData("de-DE", "Prompt")]
        public void LoadsTheLanguageOfTheSystemWithEveryKey(string culture, string prompt)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                new MainViewModel();
                Assert.Equal(prompt, CommonViewModel.Current.LanguageDefn.GetTextValue("Text_Prompt"));
                foreach (string key in Keys)
                {
                    Assert.False(string.IsNullOrEmpty(CommonViewModel.Current.LanguageDefn.GetTextValue(key)));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not a licence, just some bytes in a file")]
        public void WithoutAValidLicenceRunsInNormalMode(string licenceText)
        {
            string saved = Environment.CurrentDirectory;
            // A fresh random folder means the only Licence.key in the working directory is the one
            // written below, or none at all.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                if (licenceText != null)
                {
                    File.WriteAllText(Path.Combine(dir, "Licence.key"), licenceText);
                }
                Environment.CurrentDirectory = dir;
                MainViewModel main = new MainViewModel();
                Assert.False(main.bFactoryMode);
                Assert.False(main.bDebugMode);
                Assert.False(main.bLightDebugMode);
                Assert.False(main.bAdministratorMode);
                Assert.Equal("普通模式", main.UserMode);
            }
            finally
            {
                Environment.CurrentDirectory = saved;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UpdateScreenChecksumForms()
        {
            // MD5("abc") = 900150983CD24FB0D6963F7D28E17F72
            Assert.Equal("3CD24FB0D6963F7D", MD5Encrypt.Encrypt16("abc"));
            // Encrypt16 and GetMD5Hash both give characters 8 to 23 of the full 32-digit digest,
            // and GetMD5Hash_32 gives all 32; the bytes 0x61, 0x62 and 0x63 spell "abc".
            Assert.Equal("3CD24FB0D6963F7D", MD5Encrypt.GetMD5Hash(new byte[] { 0x61, 0x62, 0x63 }));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Encrypt.GetMD5Hash_32(new byte[] { 0x61, 0x62, 0x63 }));
        }
    }
}

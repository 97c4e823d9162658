/*
 * Checks the app's first screen, how the login page treats a malformed account, and Utility's
 * length-prefixed frame format. Each test starts its own app through TestPhone.Start, so the tests
 * share no app state.
 */
using System.IO;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wellevio.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnTheLoginPage()
        {
            Phone phone = TestPhone.Start();
            string screen = phone.Screen();
            Assert.StartsWith("[/MainPage.xaml]", screen);
            Assert.Contains("tboxUser: []", screen);
            Assert.Contains("tboxPasswd: []", screen);
            Assert.Contains("(登录)", screen);
            Assert.Contains("<注册>", screen);
        }

        [Fact]
        public void TheLoginPageRefusesAnAccountThatIsNeitherAMobileNumberNorAnEmail()
        {
            Phone phone = TestPhone.Start();
            phone.Type("tboxUser", "abc");
            phone.Type("tboxPasswd", "secret");
            phone.Tap("登录");
            // An account that is neither a mobile number nor an email address only brings up a
            // message, and the app stays on the login page.
            Assert.Contains("*** message: 提示: 当前输入的登录帐号不合法，请检查您的输入.", phone.Screen());
            Assert.StartsWith("[/MainPage.xaml]", phone.Screen());
        }

        [Fact]
        public void AFrameIsItsLengthInNetworkByteOrderThenItsBytes()
        {
            Stream s = new MemoryStream();
            Utility.ExpandToBuffer(new byte[] { 1, 2, 3, 4, 5 }, ref s);
            byte[] frame = ((MemoryStream)s).ToArray();
            // Five payload bytes get the prefix 0,0,0,5, a four-byte big-endian length, followed
            // by the bytes themselves.
            Assert.Equal(new byte[] { 0, 0, 0, 5, 1, 2, 3, 4, 5 }, frame);
            Assert.Equal(5u, Utility.GetExpandBufferNum(frame));
            // Only the first four bytes are read, most significant first: 1,2,3,4 gives
            // 0x01020304, and the trailing 9s are ignored.
            Assert.Equal(0x01020304u, Utility.GetExpandBufferNum(new byte[] { 1, 2, 3, 4, 9, 9 }));
        }
    }
}

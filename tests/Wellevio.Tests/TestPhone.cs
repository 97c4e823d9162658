using System;
using System.IO;
using System.Net;
using System.Reflection;
using WellevioServer;
using WindowsPhone;

namespace Wellevio.Tests
{
    /// <summary>The phone and the server stand-in as the tests use them: one server in the process, reached through
    /// the proxy setting, with the sample data loaded afresh for each test; the app on a fresh store.</summary>
    public static class TestPhone
    {
        /// <summary>
        /// One server per process, created on first use and never replaced; FreshServer swaps only
        /// its model.
        /// </summary>
        private static Server sServer;

        public static Server Server
        {
            get
            {
                if (sServer == null)
                {
                    sServer = Server.Start(new Model());
                    // Requests that use the default proxy reach this server whatever host they
                    // name.
                    WebRequest.DefaultWebProxy = new WebProxy("http://" + sServer.Address);
                }
                return sServer;
            }
        }

        /// <summary>The server with the sample data, as it was at start, behind a network of 20 ms latency.</summary>
        public static Server FreshServer()
        {
            // Reloaded from file each time so no change a test made leaks into the next; tests run
            // one at a time.
            Server.Model = Model.LoadFile(Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
            // Every test starts at 20 ms; a test that needs longer sets Delay afterwards.
            Server.Delay = 20;
            return Server;
        }

        /// <summary>Starts the app, on a fresh store (a newly installed app) unless told otherwise.</summary>
        public static Phone Start(bool fresh = true) { return Phone.Start(typeof(App).Assembly.Location, fresh); }

        /// <summary>Starts the app and logs in on the login page; returns when the mail page has got the mail.</summary>
        public static Phone LogIn(string user = "zhangsan@mail.example", string password = "zhang123", bool fresh = true)
        {
            Phone phone = Start(fresh);
            phone.Type("tboxUser", user);
            phone.Type("tboxPasswd", password);
            phone.Tap("登录");
            phone.WaitFor("[/MailUI/MailMainUI.xaml]");
            // The mail page shows before the mail arrives, so wait until the screen stops
            // changing.
            phone.WaitStable();
            return phone;
        }

        /// <summary>Waits until the screen has stayed the same for a moment (the mail has come in).</summary>
        public static string WaitStable(this Phone phone)
        {
            // Stable means 8 unchanged checks 100 ms apart, about 0.8 s; after 15 s it returns
            // whatever is shown without failing.
            DateTime end = DateTime.Now.AddSeconds(15);
            string screen = phone.Screen();
            for (int same = 0; same < 8 && DateTime.Now < end; )
            {
                System.Threading.Thread.Sleep(100);
                string now = phone.Screen();
                same = now == screen ? same + 1 : 0;
                screen = now;
            }
            return screen;
        }

        /// <summary>A static property of the running app (its own copy of the assembly).</summary>
        public static object AppStatic(this Phone phone, string type, string property)
        {
            // Read on the UI thread, looking the type up in the app's own assembly.
            return phone.OnUI(() => phone.App.GetType(type).GetProperty(property, BindingFlags.Public | BindingFlags.Static).GetValue(null));
        }

        public static object Member(this object o, string name)
        {
            // A public instance property by name; a missing name ends in an exception.
            return o.GetType().GetProperty(name).GetValue(o);
        }
    }
}

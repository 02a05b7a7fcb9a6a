namespace SIBridge.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// Each test runs the app through the stand-in plug-in's entry point, as the README's start
    /// command does, on addresses that the site check refuses. The activation request goes to the
    /// stand-in activation service, set as the proxy, which answers 403.
    /// </summary>
    public class MainPageTests
    {
        private const string strButton = "hButtonSplash: http://earth.vendor.example/";
        private static readonly TimeSpan hWait = TimeSpan.FromSeconds(10);

        [Fact]
        public void UnlicensedAddressesShowTheVendorButton()
        {
            string strRequest;
            string strOutput = MainPageTests.Run("", out strRequest);

            Assert.StartsWith(MainPageTests.strButton + Environment.NewLine, strOutput);
        }

        [Fact]
        public void ClickingTheButtonNavigatesTheTopWindowToTheVendor()
        {
            string strRequest;
            string strOutput = MainPageTests.Run("hButtonSplash\n", out strRequest);

            Assert.Contains("navigate _top http://earth.vendor.example/" + Environment.NewLine, strOutput);
        }

        [Fact]
        public void EachLoadSendsOneActivationRequestWithAFreshIdAndIgnoresTheRefusal()
        {
            string strFirst;
            string strOutput = MainPageTests.Run("hButtonSplash\n", out strFirst);
            string strSecond;
            MainPageTests.Run("", out strSecond);

            Assert.Matches("^GET http://www\\.vendor\\.example/activate/[0-9a-f]{40} HTTP/1\\.1$", strFirst);
            Assert.NotEqual(strFirst, strSecond);
            // The refusal came before the click, and the page goes on.
            Assert.Equal(MainPageTests.strButton + Environment.NewLine + "navigate _top http://earth.vendor.example/" + Environment.NewLine, strOutput);
        }

        private static string Run(string strInput, out string strRequest)
        {
            TcpListener hListener = new TcpListener(IPAddress.Loopback, 0);
            hListener.Start();
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)hListener.LocalEndpoint).Port);
                Task<string> hServer = Task.Run(() => ActivationServer.Program.Refuse(hListener));

                StringWriter hOutput = new StringWriter();
                Console.SetOut(hOutput);
                Console.SetIn(new InputAfter(hServer, strInput));
                Silverlight.Plugin.Main(new[] { Path.Combine(AppContext.BaseDirectory, "SIBridge.dll"), "http://www.customer.example/index.html", "http://www.customer.example/ClientBin/SIBridge.xap" });

                // Null unless exactly one request came.
                strRequest = hServer.Wait(MainPageTests.hWait) && !hListener.Pending() ? hServer.Result : null;
                return hOutput.ToString();
            }
            finally
            {
                hListener.Stop();
            }
        }

        /// <summary>
        /// Standard input whose lines come only once the activation service has answered.
        /// </summary>
        private sealed class InputAfter : StringReader
        {
            private readonly Task hServer;

            public InputAfter(Task hServer, string strInput)
                : base(strInput)
            {
                this.hServer = hServer;
            }

            public override string ReadLine()
            {
                this.hServer.Wait(MainPageTests.hWait);
                return base.ReadLine();
            }
        }
    }
}

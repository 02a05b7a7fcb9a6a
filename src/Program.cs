/*
 * Locks a Silverlight page to permitted addresses and, when the lock fails, shows a vendor splash
 * and pings an activation address. MainPage's constructor passes itself to SINorthWest.Init, which
 * HMACs every directory-level prefix of the hosting page URL and of the application source URL and
 * looks for one stored hex marker among them. Only when both URLs contain a matching prefix does
 * Init return null, leaving MainPage idle. Otherwise Init may install MainPage as the root visual
 * and start the app by reflection, then return the vendor Uri. That Uri triggers a per-load id
 * sent as a serial key, and feeds the splash button's text and navigation target.
 */
namespace SIBridge
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Holds the URL lock. Init is its only entry point, and GetPartial, the two URL properties and
    /// the hex helpers serve it.
    /// </summary>
    public class SINorthWest
    {
        private const string strData0 = @"06d120e7d01608b8597b8996b2e1c180cb5f6ee87f4078d74403dcdabd3a3ff800d1ef57a7c2fedcc5a73d2df3f380c7";
        /// <summary>
        /// Split at character 64. The first 64 hex characters, normalised through ToHexBytes and
        /// ToHexString, become the marker each URL prefix hash is compared with. The remaining
        /// text, taken as UTF-8 characters rather than decoded as hex, is the HMAC-SHA256 key.
        /// </summary>
        private const string strData1 = @"140ac4b2317ca994b92f2e5609334203d2e7522a842b652e8f156e1a122c5c320db941671712a0604b36582dba115367";
        /// <summary>
        /// Returned by Init when the lock does not pass. MainPage keeps it as hVendorUri, which
        /// gates the activation request and drives the splash button.
        /// </summary>
        private const string strData2 = @"http://earth.vendor.example/";

        private static readonly byte[] hSignature = new byte[] { 232, 81, 2, 167, 169, 70, 243, 81, 34, 63, 181, 10, 225, 44, 176, 110, 169, 191, 31, 186, 52, 67, 126, 97, 245, 162, 68, 143, 153, 124, 154, 100, 143, 221, 157, 140, 153, 175, 34, 185, 96, 20, 226, 224, 84, 227, 208, 172, 220, 196, 196, 46, 73, 237, 181, 244, 68, 228, 239, 110, 13, 124, 17, 202, 96, 114, 224, 59, 184, 165, 187, 0, 74, 203, 176, 204, 149, 168, 207, 27, 107, 0, 53, 3, 97, 209, 226, 10, 149, 233, 195, 47, 80, 95, 199, 163, 29, 29, 247, 185, 172, 14, 66, 75, 240, 248, 190, 182, 178, 8, 104, 183, 168, 218, 7, 29, 205, 120, 2, 43, 142, 25, 31, 187, 197, 206, 112, 243, 104, 15, 40, 64, 82, 211, 103, 61, 176, 59, 47, 55, 97, 237, 27, 208, 136, 62, 60, 94, 223, 34, 206, 153, 15, 207, 14, 79, 70, 82, 1, 214, 182, 116, 49, 15, 73, 179, 132, 230, 238, 205, 82, 119, 189, 178, 88, 87, 32, 16, 223, 66, 39, 161, 224, 51, 60, 238, 211, 229, 213, 186, 193, 242, 59, 45, 114, 96, 139, 195, 86, 5, 218, 35, 48, 94, 113, 25, 26, 236, 219, 75, 215, 100, 156, 200, 190, 152, 6, 226, 118, 72, 66, 167, 153, 108, 65, 70, 51, 93, 38, 230, 204, 111, 164, 236, 70, 145, 43, 90, 85, 202, 17, 34, 104, 208, 206, 129, 113, 45, 163, 146, 88, 209, 254, 150, 151, 19, 120, 155, 160, 97, 219, 189, 77, 91, 227, 160, 254, 81, 7, 9, 65, 102, 38, 82, 126, 86, 122, 185, 157, 114, 121, 252, 0, 202, 161, 247, 218, 144, 246, 83, 254, 142, 178, 221, 1, 253, 47, 164, 4, 37, 128, 123, 159, 91, 175, 229, 4, 205, 250, 117, 20, 176, 28, 179, 202, 253, 136, 114, 200, 106, 253, 120, 218, 35, 11, 99, 225, 233, 57, 192, 212, 188, 241, 178, 122, 120, 97, 241, 179, 70, 156, 119, 130, 31, 230, 44, 122, 237, 132, 121, 76, 208, 204, 38, 212, 226, 13, 241, 240, 50, 95, 178, 110, 40, 194, 225, 249, 11, 121, 32, 14, 143, 91, 203, 84, 60, 128, 195, 80, 42, 59, 197, 246, 11, 202, 119, 213, 45, 67, 96, 71, 2, 5, 62, 246, 34, 21, 151, 132, 57, 168, 80, 43, 209, 132, 217, 173, 6, 156, 14, 254, 95, 198, 227, 224, 76, 10, 54, 210, 176, 38, 52, 95, 11, 211, 155, 130, 230, 29, 147, 62, 130, 115, 19, 237, 175, 30, 4, 35, 251, 0, 46, 132, 177, 54, 86, 20, 143, 43, 9, 250, 183, 189, 197, 173, 182, 136, 203, 143, 74, 251, 110, 178, 195, 112, 143, 24, 184, 36, 242, 216, 227, 219, 153, 205, 150, 127, 65, 93, 179, 185, 229, 150, 74, 204, 67, 88, 9, 144, 0, 21, 35, 169, 32, 156, 108, 186, 22, 159, 222, 108, 105, 167, 108, 153, 3, 191, 122, 50, 235, 104, 176, 48, 31, 33, 113, 185, 94, 45, 71, 92, 209, 52, 72, 141, 31, 73, 92, 231, 95, 191, 174, 181, 167, 111, 95, 29, 148, 116, 62, 91, 239, 162, 74, 4, 137, 109, 21, 113, 254, 126, 247, 185, 142, 110, 117, 156, 254, 65, 120, 17, 231, 113, 207, 232, 91, 239, 157, 153, 197, 71, 193, 114, 210, 10, 14, 208, 43, 191, 164, 15, 153, 211, 170, 248, 238, 55, 22, 199, 42, 13, 186, 90, 83, 249, 32, 195, 199, 215, 156, 198, 118, 180, 66, 19, 168, 82, 182, 60, 22, 99, 155, 201, 226, 148, 79, 96, 147, 167, 212, 200, 250, 214, 201, 63, 195, 169, 79, 215, 247, 206, 65, 127, 235, 182, 71, 93, 92, 201, 163, 116, 41, 22, 200, 62, 227, 202, 137, 202, 221, 74, 244, 169, 71, 136, 243, 166, 148, 210, 137, 136, 120, 37, 197, 92, 110, 88, 233, 145, 253, 149, 180, 109, 17, 25, 13, 109, 164, 230, 2, 29, 229, 227, 110, 21, 135, 45, 8, 90, 39, 24, 84, 77, 212, 161, 151, 9, 87, 9, 145, 135, 5, 253, 158, 201, 121, 125, 245, 115, 187, 227, 70, 231, 163, 70, 20, 81, 149, 248, 75, 16, 135, 138, 238, 215, 197, 120, 233, 168, 49, 153, 200, 188, 221, 68, 244, 93, 201, 51, 67, 169, 121, 146, 44, 19, 236, 59, 224, 193, 55, 120, 183, 0, 20, 158, 42, 222, 104, 134, 222, 239, 221, 211, 119, 217, 13, 30, 62, 170, 83, 109, 232, 36, 164, 80, 81, 221, 198, 24, 129, 85, 239, 176, 16, 176, 119, 229, 189, 246, 35, 26, 51, 90, 140, 147, 158, 66, 208, 61, 178, 198, 205, 202, 142, 74, 10, 17, 60, 211, 224, 162, 80, 207, 18, 14, 113, 184, 113, 245, 92, 234, 184, 14, 16, 96, 41, 155, 126, 153, 42, 48, 146, 156, 36, 22, 95, 235, 7, 9, 253, 157, 222, 225, 11, 77, 248, 110, 59, 195, 191, 246, 2, 204, 44, 131, 3, 120, 123, 9, 255, 134, 183, 92, 85, 77, 80, 169, 107, 26, 220, 58, 32, 177, 248, 191, 44, 109, 36, 77, 136, 34, 62, 153, 36, 172, 253, 201, 9, 164, 218, 187, 77, 217, 96, 3, 46, 94, 198, 60, 171, 136, 74, 83, 224, 16, 34, 92, 3, 131, 101, 0, 215, 183, 221, 222, 138, 42, 13, 110, 239, 89, 97, 78, 133, 33, 139, 98, 98, 176, 253, 196, 173, 104, 182, 250, 162, 226, 168, 98, 230, 94, 114, 168, 128, 63, 146, 136, 95, 147, 98, 5, 34, 182, 91, 10, 51, 157, 85, 5, 150, 186, 14, 206, 221, 67, 149, 209, 44, 35, 153, 200, 3, 151, 10, 195, 22, 139, 232, 192, 2, 214, 208, 149, 139, 109, 74, 176, 250, 205, 84, 9, 21, 170, 180, 2, 73, 142, 233, 204, 3, 136, 28, 32, 139, 117, 142, 50, 10, 31, 58, 212, 231, 180, 248, 45, 148, 157, 51, 41, 38, 253, 194, 139, 107, 133, 144, 152, 156, 242, 84, 78, 205, 249, 68, 224, 132, 126, 101, 99, 12, 209, 48, 51, 132, 189, 253, 120, 52, 174, 69, 129, 103, 163, 245, 158, 88, 252, 213, 85, 150, 193, 26, 163, 118, 68, 44, 71, 172, 107, 168, 242, 131, 118, 136, 227, 93, 40, 40, 182, 35, 139, 42, 89, 68, 10, 234, 31, 191, 238, 243, 82, 158, 216, 142, 59, 249, 2, 15, 8, 109, 114, 16, 200, 196, 148, 162, 96, 60, 75, 119, 56, 90, 116, 81, 175, 7, 209, 1, 135, 145, 191, 183, 242, 41, 34, 38, 202, 17, 86, 206, 77, 201, 97, 131, 232, 128, 157, 245, 168, 220, 226, 106, 229, 231, 206, 87, 66, 138, 247, 41, 171, 132, 210, 103, 230, 17, 72, 21, 29, 28, 105, 217, 159, 231, 253, 128, 35, 144, 35, 73, 214, 218, 19, 205, 211, 197, 228, 179, 194, 87, 233, 183, 202, 43, 171, 179, 14, 44, 181, 226, 20, 139, 130, 42, 184, 251, 108, 236, 111, 96, 166, 220, 39, 192, 145, 85, 134, 152, 110, 191, 63, 251, 127, 102, 112, 94, 60, 202, 97, 115, 41, 72, 196, 43, 148, 206, 175, 34, 246, 94, 97, 55 };

        internal SINorthWest() { }
        internal object Init(UIElement hUI)
        {
            // Round-tripping through bytes lowercases the hex and yields 64 characters, the same
            // shape ToHexString gives a 32-byte HMAC-SHA256 result, so Array.IndexOf can match
            // with plain string equality.
            string strMarker = ToHexString(ToHexBytes(strData1.Substring(0, 64)));

            // Both the page and the application source must match. These properties fall back to
            // an empty string, which GetPartial turns into an empty array that never matches.
            string[] hNetworkList = GetPartial(PageURL);
            if (hNetworkList != null && Array.IndexOf(hNetworkList, strMarker) >= 0)
            {
                string[] hDomainList = GetPartial(AppURL);
                if (hDomainList != null && Array.IndexOf(hDomainList, strMarker) >= 0)
                {
                    // Null tells MainPage not to hook Loaded, so no activation request is sent and
                    // hVendorUri stays null.
                    return null;
                }
            }

            Application hCurrent = Application.Current;
            // Takes over only when no root visual is set yet, since Silverlight lets RootVisual be
            // assigned just once.
            if (hCurrent.RootVisual == null)
            {
                hCurrent.RootVisual = hUI;
                // Forces a layout pass so the element is measured and arranged before StartApp
                // runs.
                hUI.UpdateLayout();

                // GetMethod without binding flags finds only a public method named StartApp on the
                // runtime Application type. If none exists it returns null, and Invoke throws a
                // NullReferenceException out of Init and the MainPage constructor.
                hCurrent.GetType().GetMethod("StartApp").Invoke(hCurrent, null);
            }

            return new Uri(strData2, UriKind.Absolute);
        }

        // ======================================
        // Expect Allow Network+Domain to Execute
        // ======================================
        //
        private string[] GetPartial(string strInput)
        {
            // Null yields null, which Init treats as no match. An empty string passes through and
            // yields an empty array.
            if (strInput == null)
            {
                return null;
            }

            // The same keyed instance serves every prefix, because ComputeHash reinitialises the
            // HMAC after each hash.
            HMACSHA256 hSignatures = new HMACSHA256(Encoding.UTF8.GetBytes(strData1.Substring(64)));

            string[] strPartials = strInput.Split('/');
            int hInt32 = strPartials.Length;
            List<string> strResults = new List<string>();
            for (int hIndex = 3; hIndex <= hInt32; hIndex++)
            {
                string strTarget = String.Join("/", strPartials, 0, hIndex);
                if (hIndex < hInt32)
                {
                    strTarget = (strTarget + "/");
                }
                else
                {
                    if (strPartials[hInt32 - 1] == "")
                    {
                        continue;
                    }
                }

                byte[] hBuffer = Encoding.UTF8.GetBytes(strTarget);
                string hVerify = ToHexString(hSignatures.ComputeHash(hBuffer, 0, hBuffer.Length));
                strResults.Add(hVerify);
            }

            return strResults.ToArray();
        }

        /// <summary>
        /// Address of the hosting HTML page. If reading it throws, the empty fallback makes the
        /// lock fail instead of Init throwing.
        /// </summary>
        private string PageURL
        {
            get
            {
                try
                {
                    return HtmlPage.Document.DocumentUri.AbsoluteUri;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Address the application package was loaded from, which can differ from the page address.
        /// A throw gives the same empty fallback.
        /// </summary>
        private string AppURL
        {
            get
            {
                try
                {
                    return Application.Current.Host.Source.AbsoluteUri;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Emits two lowercase hex digits per byte, so 10 becomes "0a" and a 32-byte hash becomes
        /// 64 characters. Invariant culture keeps the output independent of locale.
        /// </summary>
        private static string ToHexString(byte[] hBytes)
        {
            string strResults = "";
            foreach (byte hByte in hBytes)
            {
                strResults += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}", hByte);
            }
            return strResults;
        }

        /// <summary>
        /// Parses the string two characters at a time, so "0aFF" gives bytes 10 and 255. An odd
        /// length makes Substring throw, and a non-hex pair makes byte.Parse throw.
        /// </summary>
        private static byte[] ToHexBytes(string strHex)
        {
            List<byte> hResults = new List<byte>();
            for (int hIndex = 0; hIndex < strHex.Length; hIndex += 2)
            {
                hResults.Add(byte.Parse(strHex.Substring(hIndex, 2), System.Globalization.NumberStyles.HexNumber));
            }

            return hResults.ToArray();
        }
    }

    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Null when the lock passes; otherwise the Uri from Init, used as both button text and
        /// navigation target.
        /// </summary>
        private object hVendorUri;
        /// <summary>
        /// Twenty derived bytes that SerialKey renders as hex.
        /// </summary>
        private byte[] hID;

        public MainPage()
        {
            SINorthWest hNW = new SINorthWest();
            // Components must exist before Init, because Init may make this control the root
            // visual and run a layout pass on it.
            InitializeComponent();

            this.hVendorUri = hNW.Init(this);
            if (hVendorUri != null)
            {
                // Activation waits for Loaded so the request starts only once the control is in
                // the visual tree.
                Loaded += MainPage_Loaded;
            }
        }

        // destined for being chained with hClient_OpenReadCompleted
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            byte[] password = new byte[20];
            Stream.Null.Read(password, 0, password.Length);

            // The current tick count in uppercase hex is used as the salt, so each load yields
            // a different id.
            byte[] salt = Encoding.UTF8.GetBytes(
                String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X}", DateTime.Now.Ticks)
                );

            // 2 << 10 is 2048 iterations. Because the salt changes with every load, the 20 derived
            // bytes differ each time.
            Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, salt, (2 << 10));
            // It is only set once Loaded has run.
            this.hID = derive.GetBytes(20);

            WebClient hClient = new WebClient();
            hClient.OpenReadCompleted += hClient_OpenReadCompleted;
            // The 40-character serial key is appended as the last path segment. The asynchronous
            // reply arrives in hClient_OpenReadCompleted.
            hClient.OpenReadAsync(new Uri("http://www.vendor.example/activate/" + this.SerialKey, UriKind.Absolute));
        }

        private string SerialKey
        {
            // Renders hID as five groups of four bytes, each eight lowercase hex digits, joined
            // without separators into 40 characters; bytes 1, 2, 3, 4 give "01020304". Reading it
            // before hID is set throws a NullReferenceException.
            get
            {
                string[] str = new string[5];
                str[0] = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", this.hID[0], this.hID[1], this.hID[2], this.hID[3]);
                str[1] = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", this.hID[4], this.hID[5], this.hID[6], this.hID[7]);
                str[2] = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", this.hID[8], this.hID[9], this.hID[10], this.hID[11]);
                str[3] = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", this.hID[12], this.hID[13], this.hID[14], this.hID[15]);
                str[4] = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", this.hID[16], this.hID[17], this.hID[18], this.hID[19]);

                return String.Concat(str);
            }
        }
        private void hClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Error and cancellation are checked first because reading Result after a failed or
            // cancelled call throws.
            if (e.Error != null)
            {
                return;
            }
            if (e.Cancelled)
            {
                return;
            }

            // Only completion of the request matters: the stream is disposed without its contents
            // being read.
            using (e.Result)
            {
            }
        }

        private void hButtonSplash_Click(object sender, RoutedEventArgs e)
        {
            // open in the current browser page.
            try
            {
                // The "_top" target replaces the whole browser window rather than one frame. Any
                // exception from navigation, including a null target, is swallowed so the click
                // never throws.
                HtmlPage.Window.Navigate(this.hVendorUri as Uri, "_top", "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the vendor address exactly as written in strData2, because OriginalString keeps
        /// the text given to the Uri constructor.
        /// </summary>
        private void hButton_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Button).Content = (this.hVendorUri as Uri).OriginalString;
        }

    }


}

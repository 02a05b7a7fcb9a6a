// Stand-in for Silverlight's System.Windows.Browser: the web page that holds the plug-in.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlDocument Document { get; internal set; }

        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlDocument
    {
        public Uri DocumentUri { get; internal set; }
    }

    public class HtmlWindow
    {
        /// <summary>
        /// Moves the stand-in page to the address and prints it with its target.
        /// </summary>
        public void Navigate(Uri navigateToUri, string target, string targetFeatures)
        {
            HtmlPage.Document.DocumentUri = navigateToUri;
            Console.WriteLine("navigate {0} {1}", target, navigateToUri);
        }
    }
}

// Stand-in for the Silverlight plug-in on a web page. Arguments: the application's assembly path,
// the page address and the package (XAP) address. Each line read on standard input clicks the
// element of that name.
namespace Silverlight
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;

    public static class Plugin
    {
        public static void Main(string[] args)
        {
            Assembly hAssembly = Assembly.LoadFrom(args[0]);
            HtmlPage.Document = new HtmlDocument { DocumentUri = new Uri(args[1]) };

            Type hEntry = hAssembly.GetTypes().Single(hType => hType.IsSubclassOf(typeof(Application)));
            Application hApplication = (Application)Activator.CreateInstance(hEntry);
            hApplication.Host.Source = new Uri(args[2]);
            hApplication.RaiseStartup();

            FrameworkElement hRoot = hApplication.RootVisual as FrameworkElement;
            if (hRoot == null)
            {
                Console.WriteLine("no root visual");
                return;
            }

            // The runtime raises Loaded down the tree once the root visual is in the page.
            foreach (FrameworkElement hElement in hRoot.Descendants().Prepend(hRoot))
            {
                hElement.RaiseLoaded();
            }

            foreach (Button hButton in hRoot.Descendants().OfType<Button>().Where(hItem => hItem.Name != null))
            {
                Console.WriteLine("{0}: {1}", hButton.Name, hButton.Content);
            }

            string strLine;
            while ((strLine = Console.In.ReadLine()) != null)
            {
                Button hButton = hRoot.FindName(strLine) as Button;
                if (hButton == null)
                {
                    Console.WriteLine("no button named {0}", strLine);
                }
                else
                {
                    hButton.RaiseClick();
                }
            }
        }
    }
}

// Stand-in for Silverlight's System.Windows.Application: only the members that SIBridge calls.
namespace System.Windows
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Xml.Linq;

    public class Application
    {
        private static readonly XName hXamlName = XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml");

        private UIElement hRootVisual;

        public Application()
        {
            Application.Current = this;
            this.Host = new SilverlightHost();
        }

        public event StartupEventHandler Startup;

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        /// <summary>
        /// Can be set once; a later set leaves it as it is.
        /// </summary>
        public UIElement RootVisual
        {
            get
            {
                return this.hRootVisual;
            }
            set
            {
                if (this.hRootVisual == null)
                {
                    this.hRootVisual = value;
                }
            }
        }

        /// <summary>
        /// Reads the XAML named by "/Assembly;component/Name.xaml" from that assembly's resources
        /// and builds its elements into the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] strParts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            Assembly hAssembly = AppDomain.CurrentDomain.GetAssemblies().First(hItem => hItem.GetName().Name == strParts[0]);
            using (Stream hStream = hAssembly.GetManifestResourceStream(strParts[1]))
            {
                Application.Build((FrameworkElement)component, (FrameworkElement)component, XElement.Load(hStream));
            }
        }

        internal void RaiseStartup()
        {
            this.Startup?.Invoke(this, new StartupEventArgs());
        }

        // x:Name registers the element with the component; an attribute that names an event of
        // the element joins that event to the component's method of that name.
        private static void Build(FrameworkElement hComponent, FrameworkElement hElement, XElement hXaml)
        {
            foreach (XAttribute hAttribute in hXaml.Attributes())
            {
                EventInfo hEvent = hElement.GetType().GetEvent(hAttribute.Name.LocalName);
                if (hAttribute.Name == Application.hXamlName)
                {
                    hElement.Name = hAttribute.Value;
                    hComponent.Register(hElement);
                }
                else if (hEvent != null)
                {
                    hEvent.AddEventHandler(hElement, Delegate.CreateDelegate(hEvent.EventHandlerType, hComponent, hAttribute.Value));
                }
            }

            foreach (XElement hChildXaml in hXaml.Elements())
            {
                Type hType = typeof(UserControl).Assembly.GetType(typeof(UserControl).Namespace + "." + hChildXaml.Name.LocalName);
                FrameworkElement hChild = (FrameworkElement)Activator.CreateInstance(hType);
                hElement.Children.Add(hChild);
                Application.Build(hComponent, hChild, hChildXaml);
            }
        }
    }

    public class SilverlightHost
    {
        /// <summary>
        /// The address of the application package (XAP).
        /// </summary>
        public Uri Source { get; internal set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }
}

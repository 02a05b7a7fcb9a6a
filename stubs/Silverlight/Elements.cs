// Stand-in for Silverlight's visual elements: no renderer, only the members that SIBridge and the
// stand-in plug-in call.
namespace System.Windows
{
    using System.Collections.Generic;

    public class UIElement
    {
        /// <summary>
        /// Does nothing: nothing is drawn.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, FrameworkElement> hNames = new Dictionary<string, FrameworkElement>();

        public event RoutedEventHandler Loaded;

        public string Name { get; internal set; }

        internal List<FrameworkElement> Children { get; } = new List<FrameworkElement>();

        /// <summary>
        /// Finds only elements passed to Register on this element, unlike Silverlight, which
        /// searches the XAML namescope.
        /// </summary>
        public object FindName(string name)
        {
            FrameworkElement hElement;
            this.hNames.TryGetValue(name, out hElement);
            return hElement;
        }

        internal void Register(FrameworkElement hElement)
        {
            this.hNames[hElement.Name] = hElement;
        }

        internal void RaiseLoaded()
        {
            this.Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal IEnumerable<FrameworkElement> Descendants()
        {
            foreach (FrameworkElement hChild in this.Children)
            {
                yield return hChild;
                foreach (FrameworkElement hDescendant in hChild.Descendants())
                {
                    yield return hDescendant;
                }
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
    }

    public class Grid : FrameworkElement
    {
    }

    public class Button : FrameworkElement
    {
        public event RoutedEventHandler Click;

        public object Content { get; set; }

        internal void RaiseClick()
        {
            this.Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}

// SIBridge names these only in using directives; one type in each lets them exist.
namespace System.Windows.Documents
{
    internal class Documents
    {
    }
}

namespace System.Windows.Ink
{
    internal class Ink
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal class Animation
    {
    }
}

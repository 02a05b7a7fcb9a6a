/*
 * Declares SIAuth, a public class whose only member is an empty constructor, holding no state or
 * behaviour.
 */
namespace SIBridge
{
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public class SIAuth
    {
        public SIAuth()
        {
        }
    }
}

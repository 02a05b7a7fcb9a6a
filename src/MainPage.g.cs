// Written in place of the MainPage.g.cs that Silverlight's XAML build generates from MainPage.xaml.
namespace SIBridge
{
    using System;
    using System.Windows;

    public partial class MainPage
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/SIBridge;component/MainPage.xaml", UriKind.Relative));
        }
    }
}

using System;
using System.Windows;
using Dortetia.Theorie.Controls;

namespace TheorieBrowserExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // TheorieBrowser.IsLicenced is set by the host's own licence check, which this example does not have.
            var window = new Window { Title = "TheorieBrowser", Content = new TheorieBrowser() };
            new Application().Run(window);
        }
    }
}

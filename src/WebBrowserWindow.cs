/*
 * Creates a new WPF WebBrowser, makes it the given Border's child in place of any earlier child,
 * and exposes it.
 */
using System.Windows.Controls;

namespace xj_launcher
{
    /// <summary>
    /// 把浏览器控件放进界面上的Border
    /// </summary>
    public class WebBrowserWindow
    {
        public WebBrowser WebBrowser { get; private set; }

        public WebBrowserWindow(Border border)
        {
            this.WebBrowser = new WebBrowser();
            border.Child = this.WebBrowser;
        }
    }
}

/*
 * Stand-in for Microsoft's WebView2 (the Edge browser engine and its WinForms control), which
 * cannot run under Mono on Linux. It holds only the members Ticker.cs uses. It shows no web page:
 * it paints the address last navigated to as plain text, writes "Navigate <address>" to standard
 * error, raises ContextMenuRequested on a right click and NewWindowRequested (for the address
 * shown) on a left click. CreateAsync fails as a missing runtime does when the variable
 * WEBVIEW2_BROWSER_EXECUTABLE_FOLDER names a folder that does not exist.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class WebView2RuntimeNotFoundException : Exception
    {
        public WebView2RuntimeNotFoundException(string message) : base(message) { }
    }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder)
        {
            string motor = browserExecutableFolder ?? Environment.GetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER");
            if (motor != null && !Directory.Exists(motor)) throw new WebView2RuntimeNotFoundException("WebView2 runtime not found in " + motor);
            if (userDataFolder != null) Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; private set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        private readonly Control vista;
        internal CoreWebView2(Control vista) { this.vista = vista; Settings = new CoreWebView2Settings(); }

        public CoreWebView2Settings Settings { get; private set; }
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        /// <summary>Shows the address on the control instead of loading the page.</summary>
        public void Navigate(string uri)
        {
            Console.Error.WriteLine("Navigate " + uri);
            vista.Text = uri;
            vista.Invalidate();
        }

        internal void Clic(MouseButtons boton)
        {
            if (boton == MouseButtons.Right && ContextMenuRequested != null)
                ContextMenuRequested(this, new CoreWebView2ContextMenuRequestedEventArgs());
            else if (boton == MouseButtons.Left && NewWindowRequested != null)
                NewWindowRequested(this, new CoreWebView2NewWindowRequestedEventArgs(vista.Text));
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public WebView2() { ForeColor = Color.White; }

        public Color DefaultBackgroundColor { get { return BackColor; } set { BackColor = value; } }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(this);
            return Task.FromResult(true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (CoreWebView2 != null) CoreWebView2.Clic(e.Button);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
        }
    }
}

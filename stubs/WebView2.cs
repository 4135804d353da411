// Stand-in for the WebView2 browser control, which needs the Edge runtime and so exists only on
// Windows, where the project uses the real Microsoft.Web.WebView2 package. It holds only what
// Program.cs uses and draws no page: Navigate checks that the mapped file is there, each line typed
// on standard input is raised as WebMessageReceived on the UI thread, as if the page had posted it,
// and PostWebMessageAsString writes its message on standard output, one a line.
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, object options)
            => Task.FromResult(new CoreWebView2Environment());
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;
        public CoreWebView2WebMessageReceivedEventArgs(string message) { this.message = message; }
        public string TryGetWebMessageAsString() => message;
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
    }

    public class CoreWebView2
    {
        private string hostName, folder;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            this.hostName = hostName;
            folder = folderPath;
        }

        public void Navigate(string uri)
        {
            var url = new Uri(uri);
            bool found = url.Host == hostName && File.Exists(Path.Combine(folder, url.AbsolutePath.TrimStart('/')));
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = found });
        }

        public void PostWebMessageAsString(string message) => Console.WriteLine(message);

        internal void ReadMessages(Control owner)
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                owner.Invoke((Action)(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(line))));
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = new CoreWebView2();
            new Thread(() => CoreWebView2.ReadMessages(this)) { IsBackground = true }.Start();
            return Task.CompletedTask;
        }
    }
}

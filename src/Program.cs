using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace ArcRaidersLootHelper
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }

    public class MainForm : Form
    {
        private WebView2 webView;
        /// <summary>
        /// True after the page asks for any resize, false after a collapse; ToggleWindow uses it to
        /// choose which toggle message to post.
        /// </summary>
        private bool isExpanded = false;
        private const int ICON_SIZE = 70;
        private const int PANEL_WIDTH = 520;
        private const int SNAP_DISTANCE = 20;
        private string webFolder;

        // Win32 API imports
        [DllImport("user32.dll")]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll")]
        static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sending a non-client left-button-down with HTCAPTION makes Windows treat the click as a
        /// title-bar press and run its own window-move loop.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;
        private const int HOTKEY_ID = 1;
        private const int MOD_ALT = 0x0001;
        private const int VK_I = 0x49;

        public MainForm()
        {
            // Get the folder where the executable is running
            webFolder = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(
                    System.Reflection.Assembly.GetExecutingAssembly().Location),
                "web");

            InitializeForm();
            InitializeWebView();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The hotkey needs a real window handle, so it is registered here rather than in the
            // constructor; its WM_HOTKEY messages then arrive in WndProc with id HOTKEY_ID.
            RegisterHotKey(this.Handle, HOTKEY_ID, MOD_ALT, VK_I);
        }

        private void InitializeForm()
        {
            // Set the form title
            this.Text = "Arc Raiders Loot Helper";

            // Set up the window
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(50, 50);
            this.Size = new Size(ICON_SIZE, ICON_SIZE);
            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.BackColor = Color.FromArgb(26, 26, 26);
            // NavigationCompleted sets this back to 1, so the empty dark square never shows before
            // the page does.
            this.Opacity = 0;  // Start hidden, show after WebView2 loads
        }

        /// <summary>
        /// Async void lets the constructor start this without awaiting, so the form is already
        /// running while the WebView2 environment is created.
        /// </summary>
        private async void InitializeWebView()
        {
            webView = new WebView2();
            webView.Dock = DockStyle.Fill;
            webView.DefaultBackgroundColor = Color.FromArgb(26, 26, 26);
            this.Controls.Add(webView);

            // Use a local user data folder
            string userDataFolder = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                "ArcRaidersLootHelper_WebView2");

            // Browser data goes in a fixed folder under the temp path, so it is shared by every
            // run of the app.
            var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
            await webView.EnsureCoreWebView2Async(env);

            // Map https://app.local/ to the web folder
            webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "app.local",
                webFolder,
                CoreWebView2HostResourceAccessKind.Allow);

            // Handle messages from JavaScript
            webView.CoreWebView2.WebMessageReceived += (s, e) =>
            {
                // Message protocol: "resize:600" gives Substring(7) = "600" and a 520x600 panel. A
                // non-numeric height and any unknown message are ignored.
                string message = e.TryGetWebMessageAsString();
                if (message.StartsWith("resize:"))
                {
                    // Extract height and resize window
                    if (int.TryParse(message.Substring(7), out int newHeight))
                    {
                        ResizeToHeight(newHeight);
                    }
                }
                else if (message == "collapse")
                {
                    CollapseWindow();
                }
                else if (message == "quit")
                {
                    Application.Exit();
                }
                else if (message == "startDrag")
                {
                    StartWindowDrag();
                }
            };

            // Disable browser features
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;

            // Show window once page is loaded
            webView.CoreWebView2.NavigationCompleted += (s, e) =>
            {
                this.Opacity = 1;
            };

            // Navigation starts only after both handlers are attached, so the first load's
            // NavigationCompleted is not missed.
            webView.CoreWebView2.Navigate("https://app.local/index.html");
        }

        private void ResizeToHeight(int height)
        {
            // Any resize request counts as expanding. The width is always PANEL_WIDTH and only the
            // height comes from the page.
            isExpanded = true;
            this.Size = new Size(PANEL_WIDTH, height);
            // Growing from the icon can push the panel off screen. For example, at X=1700 in a
            // working area 1920 wide, 1700+520 > 1920, so X becomes 1400.
            SnapToScreenBounds();
        }

        private void CollapseWindow()
        {
            isExpanded = false;
            this.Size = new Size(ICON_SIZE, ICON_SIZE);
        }

        private void ToggleWindow()
        {
            // The hotkey can fire before WebView2 has finished starting, and then it does nothing.
            if (webView?.CoreWebView2 == null) return;

            if (isExpanded)
            {
                // Collapsing shrinks the window at once. Expanding only notifies the page, and the
                // window grows when the page replies with a "resize:" message.
                webView.CoreWebView2.PostWebMessageAsString("toggle_collapse");
                CollapseWindow();
            } else {
                webView.CoreWebView2.PostWebMessageAsString("toggle_expand");
            }
        }

        private void StartWindowDrag()
        {
            // SendMessage does not return until the user releases the mouse and the move loop
            // ends, so SnapToEdge sees the final dropped position.
            ReleaseCapture();
            SendMessage(this.Handle, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
            // Snap to screen edges after dragging ends
            SnapToEdge();
        }

        protected override void WndProc(ref Message m)
        {
            // Handle global hotkey (Alt+I)
            const int WM_HOTKEY = 0x0312;
            if (m.Msg == WM_HOTKEY)
            {
                if (m.WParam.ToInt32() == HOTKEY_ID)
                {
                    ToggleWindow();
                }
            }
            // Every message, the hotkey included, still goes to the default handling.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Pulls the window flush to any working-area edge it lies within SNAP_DISTANCE of. For
        /// example, X=15 with the left edge at 0 becomes 0. The right and bottom checks run after
        /// the left and top checks, so they win when both apply.
        /// </summary>
        private void SnapToEdge()
        {
            // Get the screen the window is on
            Rectangle screen = Screen.FromControl(this).WorkingArea;
            Point current = this.Location;
            Size windowSize = this.Size;

            // Snap to left edge
            if (current.X < screen.Left + SNAP_DISTANCE)
                current.X = screen.Left;

            // Snap to right edge
            if (current.X + windowSize.Width > screen.Right - SNAP_DISTANCE)
                current.X = screen.Right - windowSize.Width;

            // Snap to top edge
            if (current.Y < screen.Top + SNAP_DISTANCE)
                current.Y = screen.Top;

            // Snap to bottom edge
            if (current.Y + windowSize.Height > screen.Bottom - SNAP_DISTANCE)
                current.Y = screen.Bottom - windowSize.Height;

            this.Location = current;
        }

        /// <summary>
        /// Clamps the window fully inside the working area. The left and top checks run last, so a
        /// window larger than the screen keeps its top-left corner visible.
        /// </summary>
        private void SnapToScreenBounds()
        {
            Rectangle screen = Screen.FromControl(this).WorkingArea;
            Point current = this.Location;
            Size windowSize = this.Size;

            // Ensure panel stays on screen
            if (current.X + windowSize.Width > screen.Right)
                current.X = screen.Right - windowSize.Width;
            if (current.Y + windowSize.Height > screen.Bottom)
                current.Y = screen.Bottom - windowSize.Height;
            if (current.X < screen.Left)
                current.X = screen.Left;
            if (current.Y < screen.Top)
                current.Y = screen.Top;

            this.Location = current;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Unregistering here happens while the handle is still valid, before the base close
            // handling runs.
            UnregisterHotKey(this.Handle, HOTKEY_ID);
            base.OnFormClosing(e);
        }
    }
}

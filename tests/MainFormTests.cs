/*
 * Drives MainForm through the WebView2 control's message path: lines queued on a fake standard
 * input reach the form as page messages, and text the form posts to the page is captured from
 * standard output. Each test shows the form, waits for the reader thread to block on input, sends
 * messages while pumping the message loop, then checks bounds, style or posted text.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ArcRaidersLootHelper;
using Xunit;

public class MainFormTests : IDisposable
{
    // Standard input as the WebView2 stand-in reads it; it asks for the next line only once the
    // last one has been handled.
    class Input : TextReader
    {
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public int Reads;
        /// <summary>
        /// Counts the call before blocking, so a rise in Reads means the previous line's handler,
        /// run through Invoke on the UI thread, has returned.
        /// </summary>
        public override string ReadLine() { Interlocked.Increment(ref Reads); return Lines.Take(); }
    }

    readonly Input input = new Input();
    readonly StringWriter output = new StringWriter();
    readonly MainForm form;

    public MainFormTests()
    {
        // Replaced first so the reader's ReadLine calls and PostWebMessageAsString reach these
        // objects.
        Console.SetIn(input);
        Console.SetOut(output);
        form = new MainForm();
    }

    public void Dispose() => form.Dispose();

    static void Pump(Func<bool> done)
    {
        // Pumps window messages so Invoke calls from the reader thread can run, and gives up after
        // ten seconds so an assertion fails instead of hanging.
        for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
    }

    void Shown()
    {
        form.Show();
        Pump(() => input.Reads > 0);
    }

    void Send(string message)
    {
        // With Reads at 1 while the reader waits, adding the line lets Take return, and Reads
        // becomes 2 only once that message is handled and the next ReadLine starts.
        int reads = input.Reads;
        input.Lines.Add(message);
        Pump(() => input.Reads > reads);
    }

    void Hotkey()
    {
        // 0x0312 is WM_HOTKEY with id 1; WndProc is protected, so reflection calls it, and virtual
        // dispatch reaches any override in MainForm.
        var m = Message.Create(form.Handle, 0x0312, (IntPtr)1, IntPtr.Zero);
        typeof(Form).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(form, new object[] { m });
    }

    [Fact]
    public void StartsAsVisibleTopMostIcon()
    {
        Shown();
        Assert.Equal(new Rectangle(50, 50, 70, 70), form.Bounds);
        Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
        Assert.True(form.TopMost);
        Assert.Equal(1.0, form.Opacity);
    }

    [Fact]
    public void ResizeExpandsToPanelAndKeepsItOnScreen()
    {
        Shown();
        Send("resize:640");
        Assert.Equal(new Size(520, 640), form.Size);
        Send("resize:abc");
        Assert.Equal(new Size(520, 640), form.Size);
        Rectangle screen = Screen.FromControl(form).WorkingArea;
        Send("resize:" + (screen.Height + 100));
        Assert.Equal(screen.Top, form.Top);
    }

    [Fact]
    public void CollapseShrinksToIcon()
    {
        Shown();
        Send("resize:640");
        Send("collapse");
        Assert.Equal(new Size(70, 70), form.Size);
    }

    [Fact]
    public void DragSnapsToNearEdge()
    {
        Shown();
        Rectangle screen = Screen.FromControl(form).WorkingArea;
        form.Location = new Point(screen.Right - 80, screen.Top + 200);
        Send("startDrag");
        // The 70-pixel-wide form starts 10 pixels short of the right edge and is expected flush
        // with it.
        Assert.Equal(new Point(screen.Right - 70, screen.Top + 200), form.Location);
    }

    [Fact]
    public void HotkeyTogglesThroughThePage()
    {
        Shown();
        Hotkey();
        Assert.Equal(new Size(70, 70), form.Size);
        Send("resize:640");
        Hotkey();
        Assert.Equal(new Size(70, 70), form.Size);
        Assert.Equal("toggle_expand\ntoggle_collapse\n", output.ToString().Replace("\r", ""));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        bool closing = false, timedOut = false;
        form.FormClosing += (s, e) => closing = true;
        form.Shown += (s, e) => input.Lines.Add("quit");
        // Ends a loop that quit failed to end, so the test fails rather than hangs.
        var guard = new System.Windows.Forms.Timer { Interval = 10000, Enabled = true };
        guard.Tick += (s, e) => { timedOut = true; form.Close(); };
        Application.Run(form);
        guard.Dispose();
        Assert.True(closing && !timedOut);
    }
}

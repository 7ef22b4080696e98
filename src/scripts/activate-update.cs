/*
 * Waits for the process whose id is the sole argument to exit, then starts the game again and
 * closes. A small fixed dialog is shown meanwhile, and its timer polls the process. Exit code 2
 * means the argument was rejected, 1 means setup failed, and 0 means the window ran to its end.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

// Shows progress while the installed process is closed and the new version is activated.
static class UpdateWindow {
  [STAThread]
  static int Main(string[] args) {
    int expected;
    // Exactly one positive integer is required, so "0", "abc" or two arguments return 2 before any
    // window appears.
    if (args.Length != 1 || !int.TryParse(args[0], out expected) || expected <= 0) return 2;
    string root = AppDomain.CurrentDomain.BaseDirectory;
    string launcher = Path.Combine(root, "Survival-Prime-Evil.exe");
    Process game = null;
    try {
      if (!File.Exists(launcher)) throw new IOException("The Prime Evil launcher is missing from the installation folder.");
      // An id with no running process throws ArgumentException, leaving game null, which the tick
      // treats as already closed.
      try { game = Process.GetProcessById(expected); } catch (ArgumentException) {}
      Application.EnableVisualStyles();
      using (Form window = new Form())
      using (Timer timer = new Timer())
      using (Label title = new Label())
      using (Label detail = new Label())
      using (Icon icon = Icon.ExtractAssociatedIcon(launcher)) {
        window.Text = "Survival Prime Evil"; window.Icon = icon; window.StartPosition = FormStartPosition.CenterScreen;
        window.FormBorderStyle = FormBorderStyle.FixedDialog; window.ControlBox = false; window.TopMost = false;
        window.BackColor = Color.FromArgb(26, 18, 16); window.ClientSize = new Size(414, 102);
        title.SetBounds(22, 17, 376, 30); title.Font = new Font("Georgia", 12.0f, FontStyle.Bold);
        title.ForeColor = Color.FromArgb(244, 210, 149); title.Text = "Updating Survival Prime Evil";
        detail.SetBounds(23, 55, 374, 38); detail.ForeColor = Color.WhiteSmoke;
        detail.Text = "The game will reopen automatically.";
        window.Controls.AddRange(new Control[] { title, detail });
        Stopwatch elapsed = Stopwatch.StartNew();
        timer.Interval = 120;
        // Every 120 ms the tick keeps waiting while the process runs. Once it has exited, the tick
        // also waits until 850 ms have passed since the stopwatch started, then stops the timer so
        // the launch happens once.
        timer.Tick += delegate {
          bool closed = game == null || game.HasExited;
          if (!closed) {
            if (elapsed.Elapsed.TotalSeconds > 45) detail.Text = "Waiting for the game to finish saving and close.";
            return;
          }
          if (elapsed.ElapsedMilliseconds < 850) return;
          timer.Stop();
          try {
            ProcessStartInfo info = new ProcessStartInfo(launcher) { WorkingDirectory = root, UseShellExecute = false };
            // Under the rehearsal channel, the bundled runtime is started with the quoted game
            // folder instead of the launcher.
            if (Environment.GetEnvironmentVariable("PRIME_EVIL_CHANNEL") == "rehearsal") {
              info.FileName = Path.Combine(root, "runtime", "electron.exe");
              info.Arguments = "\"" + Path.Combine(root, "game") + "\"";
            }
            Process.Start(info);
          } catch (Exception error) {
            // A failed launch is reported, but the window still closes and Main returns 0.
            MessageBox.Show(window, error.Message, "Open Survival-Prime-Evil.exe to resume the update");
          }
          window.Close();
        };
        window.Shown += delegate { timer.Start(); };
        Application.Run(window);
      }
      return 0;
    } catch (Exception error) {
      MessageBox.Show(error.Message, "Survival Prime Evil updater");
      return 1;
    } finally {
      if (game != null) game.Dispose();
    }
  }
}

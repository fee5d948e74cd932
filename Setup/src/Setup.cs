using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

// A tiny one-file installer for Windows: it carries the whole game packed inside it,
// shows a progress bar, unpacks into %LOCALAPPDATA%\Programs\GarriTec with shortcuts,
// then starts the game.
internal static class Setup
{
    const string Title = "GarriTec";

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        string dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "GarriTec");
        string exe = Path.Combine(dir, "GarriTec.exe");
        string code = InviteCode();
        // "/update" means: this run came from inside the game updating it, so close the
        // running copy and wait a moment before replacing its files.
        bool update = Environment.GetCommandLineArgs().Any(a => a.Equals("/update", StringComparison.OrdinalIgnoreCase));

        var form = new Form
        {
            Text = Title, Width = 420, Height = 150, FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen,
            BackColor = Color.FromArgb(59, 42, 66), ForeColor = Color.FromArgb(255, 244, 224),
        };
        // A missing icon is cosmetic and must not stop the install.
        try { form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
        string heading = update
            ? (Ru() ? "Обновляем GarriTec…" : "Updating GarriTec…")
            : (Ru() ? "Ставим GarriTec…" : "Installing GarriTec…");
        var label = new Label
        {
            Text = heading,
            Left = 20, Top = 18, Width = 370, Font = new Font("Segoe UI", 11f),
        };
        var bar = new ProgressBar { Left = 20, Top = 55, Width = 365, Height = 22, Minimum = 0, Maximum = 1000 };
        form.Controls.Add(label);
        form.Controls.Add(bar);

        Exception error = null;
        // The work starts once the form is shown, so BeginInvoke always has a window handle to
        // post to.
        form.Shown += (_, __) => new Thread(() =>
        {
            try
            {
                CloseRunning(dir, update ? 15000 : 0);
                // Progress arrives on the worker thread, so the bar is updated through
                // BeginInvoke; the fraction is scaled to the bar's 0–1000 range and capped at
                // 1000.
                Extract(dir, p => form.BeginInvoke(new Action(() => bar.Value = Math.Min(1000, (int)(p * 1000)))));
                Shortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), exe, dir);
                Shortcut(Environment.GetFolderPath(Environment.SpecialFolder.Programs), exe, dir);
                var psi = new ProcessStartInfo(exe) { WorkingDirectory = dir, UseShellExecute = false };
                if (code != null) psi.Arguments = "garritec://friend/" + code;   // a friend's invite, passed to the game
                Process.Start(psi);
            }
            catch (Exception e) { error = e; }
            // Closing is marshalled to the UI thread; any error is shown only after
            // Application.Run returns.
            form.BeginInvoke(new Action(form.Close));
        }) { IsBackground = true }.Start();

        Application.Run(form);
        if (error != null)
            MessageBox.Show((Ru() ? "Не получилось поставить игру:\n" : "Could not install the game:\n") + error.Message,
                            Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    static bool Ru()
    {
        return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "ru";
    }

    // A friend's invite code is carried in THIS installer's own file name: the host hands out
    // "GarriTec-Setup-AB23CD.exe", and the friend's browser may add " (2)" when the same setup
    // is downloaded twice — so the code is whatever sits right before that extension.
    static string InviteCode()
    {
        string name = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
        // The match is anchored at the end, so a copy suffix such as " (2)" is skipped while any
        // text before "GarriTec-Setup-" is allowed; exactly six letters or digits are taken and
        // upper-cased, so "garritec-setup-ab23cd (2)" yields "AB23CD".
        Match m = Regex.Match(name, @"GarriTec-Setup-([A-Za-z0-9]{6})(?:\s*\(\d+\))?$", RegexOptions.IgnoreCase);
        return m.Success ? m.Groups[1].Value.ToUpperInvariant() : null;
    }

    // Close running copies of the game (and give a game that is saving first its chance to finish).
    static void CloseRunning(string dir, int graceMs)
    {
        foreach (Process p in Process.GetProcessesByName("GarriTec"))
        {
            try
            {
                // Only copies started from this install folder are touched; reading MainModule can
                // throw for processes of other users or bitness, and the catch below then skips
                // that process.
                if (!p.MainModule.FileName.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) continue;
                // When updating, a copy that exits on its own within the grace period is left
                // alone; with zero grace it is killed at once.
                if (graceMs > 0 && p.WaitForExit(graceMs)) continue;
                p.Kill();
                // The wait lets the process release its open files before extraction overwrites
                // them.
                p.WaitForExit(5000);
            }
            catch { }
        }
    }

    // The zip's own folder name is GarriTec\... — strip it so files land directly in dir.
    static void Extract(string dir, Action<double> progress)
    {
        Directory.CreateDirectory(dir);
        using (Stream s = typeof(Setup).Assembly.GetManifestResourceStream("game.zip"))
        using (var zip = new ZipArchive(s, ZipArchiveMode.Read))
        {
            // Entries with an empty Name are folder entries and carry no data to extract.
            var entries = zip.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).ToList();
            // The total is kept at least 1 so an archive of empty files cannot divide by zero.
            long total = Math.Max(1, entries.Sum(e => e.Length));
            long done = 0;
            // The trailing separator makes the prefix check reject sibling folders such as
            // "GarriTec2".
            string root = Path.GetFullPath(dir) + Path.DirectorySeparatorChar;
            foreach (ZipArchiveEntry e in entries)
            {
                string name = e.FullName.Replace('\\', '/');
                int slash = name.IndexOf('/');
                // Only a leading folder named exactly "GarriTec" is stripped; other top-level
                // folders keep their names.
                if (slash >= 0 && name.Substring(0, slash).Equals("GarriTec", StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(slash + 1);
                string target = Path.GetFullPath(Path.Combine(dir, name));
                // Entries whose resolved path falls outside the install folder, for example
                // through "..", are skipped.
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;   // no path tricks
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                e.ExtractToFile(target, true);
                done += e.Length;
                progress((double)done / total);
            }
        }
    }

    // Shortcuts without COM assemblies: use the WScript.Shell automation object.
    static void Shortcut(string folder, string exe, string dir)
    {
        try
        {
            Directory.CreateDirectory(folder);
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(t);
            object sc = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell,
                                       new object[] { Path.Combine(folder, "GarriTec.lnk") });
            Type st = sc.GetType();
            st.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { exe });
            st.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { dir });
            st.InvokeMember("IconLocation", BindingFlags.SetProperty, null, sc, new object[] { exe + ",0" });
            st.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
        }
        catch { }   // a missing shortcut is no reason to fail the install
    }
}

/*
 * Keeps the tray app to a single running instance and wires up its parts. The first process takes
 * a named mutex, starts a named-pipe listener, loads the user config and builds the overlay
 * window, effects engine and tray manager around that shared config. A later launch does not
 * start: with --settings it sends a one-line message over the pipe so the running instance opens
 * settings on the UI thread, otherwise it shows a notice. On exit the parts are stopped in turn,
 * the config is saved and the mutex is released only if this process owns it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace AlbeRix
{
    public partial class App : Application
    {
        private static Mutex? _mutex;
        /// <summary>
        /// True only when this process created the mutex and so holds initial ownership; exit
        /// relies on it to decide whether releasing is allowed.
        /// </summary>
        private static bool _ownsMutex;
        private TrayManager? _trayManager;
        private OverlayWindow? _overlayWindow;
        private EffectsEngine? _engine;
        private UserConfig? _config;
        private CancellationTokenSource? _pipeCts;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Single instance check
            _mutex = new Mutex(true, "AlbeRix_SingleInstance", out bool created);
            _ownsMutex = created;
            if (!created)
            {
                // Check if --settings flag was passed; if so, signal the running instance
                if (e.Args.Contains("--settings", StringComparer.OrdinalIgnoreCase))
                {
                    // Sends the request and exits, so one settings window opens in the instance
                    // that is already running.
                    SignalExistingInstance();
                }
                else
                {
                    MessageBox.Show(
                        "AlbeRix is already running.\nCheck your system tray.",
                        "AlbeRix",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                // Returning here leaves every startup field null, so Application_Exit skips them
                // through its null checks.
                Shutdown();
                return;
            }

            // Start named pipe server to listen for "show settings" signals
            StartPipeServer();

            // Load config
            _config = UserConfig.Load();

            // Create overlay window (shown at startup)
            _overlayWindow = new OverlayWindow();

            // Create effects engine
            _engine = new EffectsEngine(_overlayWindow, _config);

            // Create tray manager
            _trayManager = new TrayManager(_engine, _config);

            // Show overlay
            _overlayWindow.Show();

            // Start engine
            _engine.Start();

            // If launched with --settings, open settings window
            if (e.Args.Contains("--settings", StringComparer.OrdinalIgnoreCase))
            {
                ShowSettings();
            }
        }

        private void SignalExistingInstance()
        {
            // Send a message over the named pipe to the running instance
            try
            {
                using var pipe = new NamedPipeClientStream(".", "AlbeRix_IPC", PipeDirection.Out);
                // Waits at most 500 ms; a timeout throws and is swallowed below.
                pipe.Connect(500);
                using var writer = new StreamWriter(pipe);
                // Must match the exact text the listener compares against.
                writer.WriteLine("show_settings");
                writer.Flush();
            }
            catch
            {
                // Best effort — if pipe server isn't ready, we simply exit
            }
        }

        private void StartPipeServer()
        {
            _pipeCts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!_pipeCts.Token.IsCancellationRequested)
                {
                    try
                    {
                        // A fresh server instance per loop pass handles one connection and one
                        // line, then is disposed before the next client is accepted.
                        using var server = new NamedPipeServerStream("AlbeRix_IPC", PipeDirection.In);
                        // Cancelling the token aborts this wait with an exception; the catch
                        // absorbs it and the loop condition then ends the task.
                        await server.WaitForConnectionAsync(_pipeCts.Token);
                        using var reader = new StreamReader(server);
                        var msg = await reader.ReadLineAsync();
                        // The listener runs on a pool thread, so the window work is queued onto
                        // the UI dispatcher.
                        if (msg == "show_settings")
                        {
                            // Dispatch to UI thread
                            Dispatcher.BeginInvoke(ShowSettings);
                        }
                    }
                    catch
                    {
                        // Ignore errors in the pipe listener
                    }
                }
            });
        }

        internal void ShowSettings()
        {
            // Reuses an open settings window instead of opening a second one.
            var existing = Windows.OfType<SettingsWindow>().FirstOrDefault();
            if (existing != null)
            {
                existing.Activate();
                return;
            }

            // The null-forgiving operators rely on startup having created the engine and config
            // before any call here.
            var win = new SettingsWindow(_engine!, _config!);
            win.Show();
            win.Activate();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _engine?.Stop();
            _pipeCts?.Cancel();
            _trayManager?.Dispose();
            _overlayWindow?.Close();
            _config?.Save();
            // ReleaseMutex throws when the calling thread does not own the mutex, so it is guarded
            // by the ownership flag.
            if (_ownsMutex)
            {
                _mutex?.ReleaseMutex();
            }
            _mutex?.Dispose();
        }
    }
}

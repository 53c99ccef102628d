using System;
using System.Windows;
using Microsoft.Win32;

namespace AlbeRix;

/// <summary>
/// Edits the config that the engine reads, so each change shows on the overlay at once.
/// </summary>
public partial class SettingsWindow : Window
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private readonly UserConfig _config;

    public SettingsWindow(EffectsEngine engine, UserConfig config)
    {
        _config = config;
        InitializeComponent();
        EffectBox.ItemsSource = engine.Effects;
        DataContext = config;
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        _config.ResetToDefaults();
        // UserConfig raises no change events, so the bindings are read again this way.
        DataContext = null;
        DataContext = _config;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        using (var run = Registry.CurrentUser.CreateSubKey(RunKey))
        {
            if (_config.LaunchAtStartup)
                run.SetValue("AlbeRix", $"\"{Environment.ProcessPath}\"");
            else
                run.DeleteValue("AlbeRix", false);
        }
        _config.Save();
    }
}

/*
 * Puts an icon in the notification area whose menu edits the shared UserConfig that the engine
 * reads each frame. Effect items set ActiveEffect to their key and Enabled toggles, while Settings
 * or a double-click open the settings window through App. Check marks are read from the config
 * each time the menu opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeRix;

/// <summary>
/// The notification-area icon and its menu.
/// </summary>
public class TrayManager : IDisposable
{
    private readonly UserConfig _config;
    private readonly NotifyIcon _icon;
    private readonly ContextMenuStrip _menu = new();
    private readonly ToolStripMenuItem _enabledItem = new("Enabled");

    public TrayManager(EffectsEngine engine, UserConfig config)
    {
        _config = config;
        foreach (var (key, effect) in engine.Effects)
        {
            // Tag holds the config key, which UpdateChecks uses to tell effect items from the
            // rest.
            var item = new ToolStripMenuItem(effect.Name) { Tag = key };
            item.Click += (_, _) => _config.ActiveEffect = key;
            _menu.Items.Add(item);
        }
        _menu.Items.Add(new ToolStripSeparator());
        _enabledItem.Click += (_, _) => _config.Enabled = !_config.Enabled;
        _menu.Items.Add(_enabledItem);
        _menu.Items.Add("Settings...", null, (_, _) => ShowSettings());
        _menu.Items.Add(new ToolStripSeparator());
        _menu.Items.Add("Exit", null, (_, _) => System.Windows.Application.Current.Shutdown());
        // The settings window changes the config too, so the checks are read as the menu opens.
        _menu.Opening += (_, _) => UpdateChecks();

        _icon = new NotifyIcon
        {
            Icon = SystemIcons.Application,
            Text = "AlbeRix",
            ContextMenuStrip = _menu,
            Visible = true,
        };
        _icon.DoubleClick += (_, _) => ShowSettings();
    }

    private static void ShowSettings() => ((App)System.Windows.Application.Current).ShowSettings();

    private void UpdateChecks()
    {
        foreach (var item in _menu.Items)
        {
            // Only effect items carry a string Tag, so Enabled, Settings and Exit are skipped
            // here.
            if (item is ToolStripMenuItem { Tag: string key } effectItem)
                effectItem.Checked = key == _config.ActiveEffect;
        }
        _enabledItem.Checked = _config.Enabled;
    }

    public void Dispose()
    {
        _icon.Visible = false;
        _icon.Dispose();
        _menu.Dispose();
    }
}

/*
 * Holds the effect settings and persists them as indented JSON in a fixed data directory. Load
 * returns the stored settings, or a fresh default instance when the file is missing, unreadable or
 * deserializes to null. Save creates the directory if needed and overwrites the file, discarding
 * any exception.
 */
using System.IO;
using System.Text.Json;

namespace AlbeRix;

public class UserConfig
{
    private static readonly string DataDir = @"C:\Pribedex\Data\AlbeRix";
    private static string ConfigPath => Path.Combine(DataDir, "settings.json");

    public string ActiveEffect { get; set; } = "glow";
    public string Color { get; set; } = "#00FFFF";
    public int Size { get; set; } = 50;
    public int TrailLength { get; set; } = 50;
    public int ParticleDensity { get; set; } = 50;
    public int Opacity { get; set; } = 80;
    public int FadeSpeed { get; set; } = 50;
    public int MotionSmoothing { get; set; } = 50;
    public int GlowIntensity { get; set; } = 50;
    public bool Enabled { get; set; } = true;
    public bool UseRainbow { get; set; } = false;
    public bool PerformanceMode { get; set; } = false;
    public bool LaunchAtStartup { get; set; } = false;

    public static UserConfig Load()
    {
        try
        {
            if (File.Exists(ConfigPath))
            {
                var json = File.ReadAllText(ConfigPath);
                // A JSON null deserializes to null, and the ?? keeps Load from returning null.
                return JsonSerializer.Deserialize<UserConfig>(json) ?? new UserConfig();
            }
        }
        catch { }
        return new UserConfig();
    }

    public void Save()
    {
        try
        {
            if (!Directory.Exists(DataDir))
                Directory.CreateDirectory(DataDir);
            var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(ConfigPath, json);
        }
        catch { }
    }

    /// <summary>
    /// Restores the same values the initializers set, except LaunchAtStartup, which it leaves
    /// unchanged.
    /// </summary>
    public void ResetToDefaults()
    {
        ActiveEffect = "glow";
        Color = "#00FFFF";
        Size = 50;
        TrailLength = 50;
        ParticleDensity = 50;
        Opacity = 80;
        FadeSpeed = 50;
        MotionSmoothing = 50;
        GlowIntensity = 50;
        Enabled = true;
        UseRainbow = false;
        PerformanceMode = false;
    }

    /// <summary>
    /// Parses Color with the WPF converter, which accepts forms such as "#00FFFF" or named colours;
    /// any parse failure falls back to cyan.
    /// </summary>
    public System.Windows.Media.Color GetMediaColor()
    {
        try { return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Color); }
        catch { return System.Windows.Media.Colors.Cyan; }
    }
}

// The start: the host's part that Unity plays. Loads level 0, then reads lines of input, each a
// duration in seconds and what is held meanwhile (KeyCode names, axes as NAME=VALUE), steps the
// loop and prints one status line read from the scripts and the scene.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        UnityEngine.Random.InitState(1);
        Level.Register();
        Application.LoadLevel(0);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine(Play(line) ? Status() : "Cannot read: " + line);
        }
    }

    /// <summary>Holds what the line names for the seconds it starts with; false for a line that cannot be read.</summary>
    public static bool Play(string line)
    {
        if (!Hold(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries), out float seconds)) return false;
        Engine.Run(seconds);
        return true;
    }

    static bool Hold(string[] words, out float seconds)
    {
        Engine.ReleaseAll();
        if (!float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0) return false;
        foreach (var word in words.Skip(1))
        {
            var parts = word.Split('=');
            if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                Engine.SetAxis(parts[0], value);
            else if (Enum.TryParse(word, out KeyCode key))
                Engine.SetKey(key, true);
            else
            {
                Engine.ReleaseAll();
                return false;
            }
        }
        return true;
    }

    static string Status()
    {
        var player = Player.get;
        var creature = player == null || player.compressor == null ? "no player"
            : $"{player.powerState} balloons {player.GetComponentsInChildren<Balloon>().Length}"
              + $" compressing {player.compressor.compressing} laser {player.compressor.laserGoingOn}"
              + $" at {player.bottomPosition}";
        var rival = UnityEngine.Object.FindObjectOfType<Enemy>();
        return $"t={Time.time:F2} {creature} | buildings {Count<Building>()} humans {Count<Human>()}"
            + $" tanks {Count<Tank>()} shots {Count<Projectile>()} | rival "
            + (rival == null ? "inactive" : $"active balloons {rival.GetComponentsInChildren<Balloon>().Length}");
    }

    static int Count<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().Length;
}

// The start: does the Unity player's part. Builds the scene, then runs the frame loop at real speed until
// Application.Quit or, when a number of seconds is given as the first argument, until they have passed.
// With no screen here, each line typed on standard input presses the on-screen button with that label;
// an unknown label logs the labels of the buttons shown. A line `hold <Key>[+<Key>...] <seconds>` holds
// those keyboard keys down for that many real seconds.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : -1f;
        EngineLoop.ResetWorld();
        SceneBuilder.Start();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string label = line.Trim();
                string[] words = label.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "hold") Hold(words[1], words[2]);
                else EngineLoop.Post(() => Press(label));
            }
        }) { IsBackground = true };
        reader.Start();
        EngineLoop.RunRealtime(seconds);
        PlayerPrefs.Save();
    }

    static string LabelOf(Button b) => string.Join(" ", b.GetComponentsInChildren<Text>().Select(t => t.text.Replace("\u200A", ""))).Trim();

    static void Hold(string keyNames, string seconds)
    {
        Key[] keys = keyNames.Split('+').Select(n => Enum.TryParse(n, true, out Key k) && k != Key.None ? k : Key.None).ToArray();
        if (keys.Contains(Key.None) || !float.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out float held))
        {
            EngineLoop.Post(() => Debug.Log("Use: hold <Key>[+<Key>...] <seconds>, keys named as UnityEngine.InputSystem.Key"));
            return;
        }
        EngineLoop.Post(() => { foreach (Key k in keys) Keyboard.current.Press(k); });
        Task.Delay(TimeSpan.FromSeconds(held)).ContinueWith(_ => EngineLoop.Post(() => { foreach (Key k in keys) Keyboard.current.Release(k); }));
    }

    static void Press(string label)
    {
        if (label.Length == 0) return;
        Button[] shown = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None).Where(b => b.IsInteractable()).ToArray();
        Button match = shown.FirstOrDefault(b => string.Equals(LabelOf(b), label, StringComparison.OrdinalIgnoreCase));
        if (match == null)
        {
            Debug.Log("No button '" + label + "'. Shown: " + string.Join(" | ", shown.Select(LabelOf).Where(l => l.Length > 0)));
            return;
        }
        Debug.Log("Pressed " + label);
        match.onClick.Invoke();
    }
}

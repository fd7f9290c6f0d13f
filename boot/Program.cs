// The start: does the Unity player's part. Builds the scene, then runs the frame loop at real speed until
// Application.Quit or, when a number of seconds is given as the first argument, until they have passed.
// With no screen here, each line typed on standard input presses the on-screen button with that label;
// an unknown label logs the labels of the buttons shown.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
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
                EngineLoop.Post(() => Press(label));
            }
        }) { IsBackground = true };
        reader.Start();
        EngineLoop.RunRealtime(seconds);
        PlayerPrefs.Save();
    }

    static string LabelOf(Button b) => string.Join(" ", b.GetComponentsInChildren<Text>().Select(t => t.text.Replace("\u200A", "")));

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

/*
 * Turns one typed line into engine input and frames, and reports the screen as text. Do splits the
 * line on spaces, reads the last word as a number in invariant culture and the second word as an
 * object name via GameObject.Find. It then sets mouse, key or wheel state through Input and Engine
 * and runs frames so the game scripts see that state. Screen walks Engine.Objects to list texts,
 * icons, 3D texts, sounds, buttons and flags, plus the textbox, bottle and camera.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The player's side of the engine: one typed line is one action, handed in as the engine would
/// hand in the mouse and the keys, and "screen" prints what the screen shows.
/// </summary>
public static class Player
{
    /// <summary>
    /// Returned after any line that matches no action or lacks a needed number.
    /// </summary>
    public const string Usage = "actions: click NAME | hover NAME | leave | hold NAME SECONDS | keys [ctrl+]left|right|up|down|pageup|pagedown SECONDS | wheel AMOUNT | wait SECONDS | close | screen | quit";

    /// <summary>Does one action and returns what it prints.</summary>
    public static string Do(string line)
    {
        string[] words = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return string.Empty;
        float number = 0;
        // The number is always the last word, so "hold Cowhouse 2" gives 2. A name that itself
        // parses as a number would also set hasNumber.
        bool hasNumber = words.Length > 1
            && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        // Looked up for every action, but only click, hover and hold use it; Find only sees active
        // objects.
        GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;

        switch (words[0])
        {
            case "click":
            case "hover":
            case "hold":
                if (target == null)
                    return "nothing active is named " + (words.Length > 1 ? words[1] : "that") + "\n";
                if (words[0] == "hold" && !hasNumber)
                    break;
                // The mouse moves only from the next frame, so this frame lets OnMouseEnter reach
                // the target before any button is pressed.
                Engine.MouseOn(target);
                Engine.Frame();
                // A click uses button 0 and a hold uses button 1; the engine sends OnMouseDown
                // only for button 0.
                int button = words[0] == "click" ? 0 : 1;
                if (words[0] != "hover")
                {
                    Input.SetMouseButton(button, true);
                    // A click presses for one frame, since 0.02 / 0.02 rounds to 1; "hold X 2"
                    // presses for 100 frames.
                    Engine.Run(words[0] == "hold" ? number : Time.deltaTime);
                    Input.SetMouseButton(button, false);
                }
                // This frame sees the release, because the up flag set above is only cleared at
                // the end of a frame.
                Engine.Frame();
                return string.Empty;
            case "leave":
                Engine.MouseOn(null);
                Engine.Frame();
                return string.Empty;
            case "keys":
                // The action needs exactly three words, e.g. "keys ctrl+left 1.5".
                if (words.Length != 3 || !hasNumber)
                    break;
                KeyCode[] keys = Keys(words[1]);
                if (keys == null)
                    break;
                foreach (KeyCode key in keys)
                    Input.SetKey(key, true);
                Engine.Run(number);
                foreach (KeyCode key in keys)
                    Input.SetKey(key, false);
                return string.Empty;
            case "wheel":
                if (!hasNumber)
                    break;
                // The wheel delta adds up until the next frame reads it, after which the engine
                // resets it to 0.
                Input.Scroll(number);
                Engine.Frame();
                return string.Empty;
            case "wait":
                if (!hasNumber)
                    break;
                Engine.Run(number);
                return string.Empty;
            case "close":
                // The next GUILayout.Button drawn reports a click; two frames let that click and
                // its result show.
                Engine.ClickGUIButton();
                Engine.Run(2 * Time.deltaTime);
                return string.Empty;
            case "screen":
                return Screen();
        }
        // This also catches a hold without seconds and malformed keys or wheel lines.
        return Usage + "\n";
    }

    private static KeyCode[] Keys(string spec)
    {
        // "ctrl+up" gives LeftControl and UpArrow; one unknown name makes the whole spec null.
        string[] names = spec.ToLowerInvariant().Split('+');
        KeyCode[] keys = new KeyCode[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            switch (names[i])
            {
                case "ctrl": keys[i] = KeyCode.LeftControl; break;
                case "left": keys[i] = KeyCode.LeftArrow; break;
                case "right": keys[i] = KeyCode.RightArrow; break;
                case "up": keys[i] = KeyCode.UpArrow; break;
                case "down": keys[i] = KeyCode.DownArrow; break;
                case "pageup": keys[i] = KeyCode.PageUp; break;
                case "pagedown": keys[i] = KeyCode.PageDown; break;
                default: return null;
            }
        }
        return keys;
    }

    private static string PathOf(GameObject go)
    {
        Transform parent = go.transform.parent;
        // Only one parent level is shown, e.g. "BottomBar/CowCount".
        return parent == null ? go.name : parent.name + "/" + go.name;
    }

    /// <summary>Every active text with its object's name, the textbox, the suspicion bottle, the sounds playing, the flags and the camera.</summary>
    public static string Screen()
    {
        StringBuilder s = new StringBuilder();
        s.AppendFormat(CultureInfo.InvariantCulture, "--- screen at {0:0.00} s ---\n", Time.time);
        foreach (GameObject go in Engine.Objects)
        {
            if (go.GetComponent<GUIText>() != null)
                s.Append(PathOf(go)).Append(": ").Append(go.GetComponent<GUIText>().text.Replace("\n", " / ")).Append('\n');
            if (go.GetComponent<GUITexture>() != null && go.GetComponent<GUITexture>().texture != null)
                s.Append(PathOf(go)).Append(" (icon): ").Append(go.GetComponent<GUITexture>().texture.name).Append('\n');
            if (go.GetComponent<TextMesh>() != null)
                s.Append(PathOf(go)).Append(" (3D text): ").Append(go.GetComponent<TextMesh>().text).Append('\n');
        }
        foreach (string label in Engine.Labels)
            s.Append("Textbox: ").Append(label.Replace("\n", " / ")).Append('\n');
        GameObject filler = GameObject.Find("Filler");
        if (filler != null)
            s.AppendFormat(CultureInfo.InvariantCulture, "Suspicion bottle: {0:0}% full\n", 100 * filler.transform.localScale.y / Level.BottleHeight);
        s.Append("Sounds playing:");
        foreach (GameObject go in Engine.Objects)
            if (go.GetComponent<AudioSource>() != null && go.GetComponent<AudioSource>().isPlaying)
                s.Append(' ').Append(go.name);
        s.Append("\nButtons:");
        foreach (GameObject go in Engine.Objects)
            if (go.GetComponent<GenericGUIMethods>() != null)
                s.Append(' ').Append(go.name).Append(go.GetComponent<GenericGUIMethods>().ButtonEnabled ? "" : "(dimmed)");
        s.Append("\nFlags:");
        foreach (GameObject go in Engine.Objects)
            if (go.GetComponent<Flag>() != null)
                s.Append(' ').Append(go.transform.parent.name).Append('=').Append(go.name);
        Transform camera = Camera.main.transform;
        s.Append("\nCamera: ").Append(camera.position).Append(" facing ").Append(camera.eulerAngles).Append('\n');
        return s.ToString();
    }
}

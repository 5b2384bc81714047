/*
 * Splits each input line on spaces and dispatches on its first word. The input commands set keys,
 * the mouse position or mouse buttons through Input and advance the engine with EngineHost.Frame
 * or Frames. show, prefs and option read scene objects, the player-prefs JSON file or SROptions,
 * using reflection for some fields, and print what they find. All output goes to the one
 * TextWriter given to the constructor. No state is kept between lines. Malformed arguments are
 * reported as a bad command, and Run returns, so the reading loop goes on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Runs the host's typed commands, one line at a time, writing what they print to a TextWriter.
/// </summary>
public class Commands
{
    readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" parses the same on every machine; "1,5" throws
    /// FormatException, which Run reports.
    /// </summary>
    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    public void Run(string line)
    {
        // RemoveEmptyEntries ignores repeated spaces: "tap  10 20" still gives three words, and a
        // blank line gives none and returns here.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        // A missing argument indexes past the end of words, a non-number fails parsing, and an
        // unknown key name fails Enum.Parse; the catch below reports all three.
        try
        {
            switch (words[0])
            {
                case "frames":
                    EngineHost.Frames(int.Parse(words[1]));
                    break;
                // Space is down for the Frames call with the given count and up for the single
                // Frame after it, so the release is seen within this command.
                case "hold":
                    Input.SetKey(KeyCode.Space, true);
                    EngineHost.Frames(int.Parse(words[1]));
                    Input.SetKey(KeyCode.Space, false);
                    EngineHost.Frame();
                    break;
                // Enum.Parse ignores case, so "escape" names KeyCode.Escape. The key is down for
                // one frame and then released with no frame run, so the next command's frames see
                // the release.
                case "key":
                    var key = Enum.Parse<KeyCode>(words[1], true);
                    Input.SetKey(key, true);
                    EngineHost.Frame();
                    Input.SetKey(key, false);
                    break;
                case "click":
                    Click(words[1]);
                    break;
                case "tap":
                    Input.SetMousePosition(new Vector3(F(words[1]), F(words[2]), 0f));
                    Input.SetMouseButton(0, true);
                    EngineHost.Frame();
                    Input.SetMouseButton(0, false);
                    EngineHost.Frame();
                    break;
                case "drag":
                    Drag(new Vector3(F(words[1]), F(words[2]), 0f), new Vector3(F(words[3]), F(words[4]), 0f), int.Parse(words[5]));
                    break;
                case "show":
                    Show();
                    break;
                case "prefs":
                    Prefs();
                    break;
                case "option":
                    // Missing words become null: "option" alone lists, "option name" prints or
                    // calls, and "option name value" sets.
                    Option(words.Length > 1 ? words[1] : null, words.Length > 2 ? words[2] : null);
                    break;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            // Echoes the whole line with the exception message; Run then returns normally and the
            // next line is read.
            output.WriteLine("bad command: " + line + " (" + e.Message + ")");
        }
    }

    /// <summary>
    /// Presses the first active, enabled MeshButton whose name matches, in the order
    /// FindObjectsOfType gives. Scene.Build makes three buttons named Back, so which one is pressed
    /// depends on which menus are active.
    /// </summary>
    void Click(string name)
    {
        foreach (var button in UnityEngine.Object.FindObjectsOfType<MeshButton>())
        {
            if (button.name == name && button.isActiveAndEnabled)
            {
                // A non-interactable match is reported but is still pressed, and one frame
                // follows.
                if (!button.interactable)
                {
                    output.WriteLine("not interactable: " + name);
                }
                button.OnPressed();
                EngineHost.Frame();
                return;
            }
        }
        output.WriteLine("no active button: " + name);
    }

    /// <summary>
    /// Presses at from for one frame, then moves in frames equal steps of one frame each, then
    /// releases. "drag 0 0 100 0 4" visits x = 25, 50, 75 and 100 and runs six frames in all. With
    /// 0 the loop is skipped and the release happens at from.
    /// </summary>
    void Drag(Vector3 from, Vector3 to, int frames)
    {
        Input.SetMousePosition(from);
        Input.SetMouseButton(0, true);
        EngineHost.Frame();
        for (int i = 1; i <= frames; i++)
        {
            Input.SetMousePosition(Vector3.Lerp(from, to, i / (float)frames));
            EngineHost.Frame();
        }
        Input.SetMouseButton(0, false);
        EngineHost.Frame();
    }

    /// <summary>
    /// The text of each active FontRenderer (its translation, or the text set on it, with its
    /// number inserted), the name and shown value of each active NumericCounter and the name of
    /// each active, interactable MeshButton, with its icon's name in GlobalReferences; and the
    /// sun's colour and intensity, the ambient sky colour and the fog colour that the lighting set.
    /// </summary>
    void Show()
    {
        // The private text field is used only when a FontRenderer has no translation key. If that
        // field is renamed, GetField returns null and the read below throws.
        var textField = typeof(FontRenderer).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var font in UnityEngine.Object.FindObjectsOfType<FontRenderer>())
        {
            if (!font.isActiveAndEnabled)
            {
                continue;
            }
            var text = font.translationKey != null && !string.IsNullOrEmpty(font.translationKey.Key) ? font.translationKey.Translation : (string)textField.GetValue(font);
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // numberToInsert fills any {0} in the text. Text with unmatched braces throws
                    // here and is printed unformatted.
                    text = string.Format(text, font.numberToInsert);
                }
                catch (FormatException)
                {
                }
                output.WriteLine("text: " + text);
            }
        }
        var valueField = typeof(NumericCounter).GetField("currentValue", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var counter in UnityEngine.Object.FindObjectsOfType<NumericCounter>())
        {
            if (counter.isActiveAndEnabled)
            {
                output.WriteLine("counter: " + counter.name + " " + Mathf.RoundToInt((float)valueField.GetValue(counter)));
            }
        }
        var sun = LightingSettings.mainLight;
        if (sun != null)
        {
            output.WriteLine("light: sun " + sun.color + " " + sun.intensity.ToString("0.00", CultureInfo.InvariantCulture) + ", ambient " + RenderSettings.ambientSkyColor + ", fog " + Shader.GetGlobalColor("_fogColor"));
        }
        foreach (var button in UnityEngine.Object.FindObjectsOfType<MeshButton>())
        {
            if (button.isActiveAndEnabled && button.interactable)
            {
                // Finds the public Mesh field of GlobalReferences.Instance that holds the button's
                // icon. The cast to object makes == compare references rather than use Unity's
                // overloaded equality. An icon held by no field prints no name.
                var icon = button.icon == null ? null : Array.Find(typeof(GlobalReferences).GetFields(), f => f.FieldType == typeof(Mesh) && (object)f.GetValue(GlobalReferences.Instance) == button.icon);
                output.WriteLine("button: " + button.name + (icon != null ? " (" + icon.Name + ")" : ""));
            }
        }
        foreach (var car in UnityEngine.Object.FindObjectsOfType<Car>())
        {
            // A car on the main road is labelled only "main road", even if it has also decided to
            // cross.
            output.WriteLine("car: " + car.transform.position + (car.isOnMainRoad ? " main road" : car.hasDecidedToCrossCrossing ? " crossing" : ""));
        }
        var legs = BiPed.Instance;
        if (legs != null && legs.HasFeet && !legs.hasFallenOver && Game.Instance.IsInGameplay)
        {
            ShowPavement(legs.backFoot.solePos.z, legs.inFrontFoot.solePos.z);
        }
    }

    /// <summary>
    /// The feet's sole z, back then front, and from the crack just behind the back foot the next
    /// cracks' hole (minPos to maxPos) with the marks drawn on them.
    /// </summary>
    void ShowPavement(float back, float front)
    {
        output.WriteLine("feet: " + Z(back) + " " + Z(front));
        var ground = Ground.Instance;
        // Starts at the crack before the back foot or, if there is none, at the first crack after
        // the sentinel.
        var crack = ground.FurthestCrackBeforePosition(back) ?? ground.crackListSentinel.next;
        // The crack list is a ring closed by its sentinel, so at most six cracks are printed, and
        // fewer if the walk gets back to the sentinel.
        for (int i = 0; i < 6 && crack != ground.crackListSentinel; i++, crack = crack.next)
        {
            // A coin bag replaces the coin mark, and a filled-in crack hides its TNT mark. A
            // speed-up is shown only while collectedSpeedupAtTime is negative.
            output.WriteLine("crack: " + Z(crack.minPos) + " to " + Z(crack.maxPos)
                + (crack.hasCoin ? crack.isCoinBag ? " coin bag" : " coin" : "")
                + (crack.isFilledIn ? " filled in" : crack.isCrackExplosive ? " TNT" : "")
                + (crack.isSpeedupCrack && crack.collectedSpeedupAtTime < 0 ? " speed-up" : ""));
        }
    }

    /// <summary>
    /// Two fixed decimals in the invariant culture: 3.14159 prints as 3.14, and 2 prints as 2.00.
    /// </summary>
    static string Z(float z)
    {
        return z.ToString("0.00", CultureInfo.InvariantCulture);
    }

    void Prefs()
    {
        if (!File.Exists(EngineHost.PlayerPrefsPath))
        {
            return;
        }
        // The file is read as an object of objects; only the inner name/value pairs are printed. A
        // string value prints without quotes, and a number prints as its JSON text.
        using (var doc = JsonDocument.Parse(File.ReadAllText(EngineHost.PlayerPrefsPath)))
        {
            foreach (var kind in doc.RootElement.EnumerateObject())
            {
                foreach (var pref in kind.Value.EnumerateObject())
                {
                    output.WriteLine(pref.Name + " = " + pref.Value);
                }
            }
        }
    }

    /// <summary>
    /// The debug panel: with no name lists the options; sets (or prints) a property, or calls a
    /// method, of SROptions.Current.
    /// </summary>
    void Option(string name, string value)
    {
        var options = SROptions.Current;
        // DeclaredOnly keeps to members declared on SROptions itself, leaving out inherited ones.
        // IgnoreCase lets a name typed in any case match.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase;
        if (name == null)
        {
            foreach (var p in typeof(SROptions).GetProperties(flags))
            {
                output.WriteLine(p.Name + " = " + p.GetValue(options));
            }
            foreach (var m in typeof(SROptions).GetMethods(flags))
            {
                // Property accessors are special-name methods, so they are skipped. Only
                // parameterless methods are listed, because only those can be invoked here.
                if (!m.IsSpecialName && m.GetParameters().Length == 0)
                {
                    output.WriteLine(m.Name + "()");
                }
            }
            return;
        }
        var property = typeof(SROptions).GetProperty(name, flags);
        if (property != null)
        {
            if (value != null)
            {
                // "2" becomes 2 for an int property. A property with no setter, or text that is
                // not a number for a numeric property, ends in Run's bad-command report.
                property.SetValue(options, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            // The value is read back after setting, so the line shows what the property now holds.
            output.WriteLine(property.Name + " = " + property.GetValue(options));
            return;
        }
        var method = typeof(SROptions).GetMethod(name, flags, Type.EmptyTypes);
        if (method == null)
        {
            output.WriteLine("no option: " + name);
            return;
        }
        try
        {
            // DoNotWrapExceptions throws the method's own exception instead of a
            // TargetInvocationException. It is logged, and the command loop goes on.
            method.Invoke(options, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}

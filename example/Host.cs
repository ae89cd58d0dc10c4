// The host's part: runs the engine's frames and takes a user's actions as lines:
// click BUTTON, type FIELD TEXT, toggle TOGGLE on|off, slide SLIDER VALUE, drag TILE ROW COLUMN,
// drag TILE slot N, wait SECONDS, show, quit.
// A control is named by its object's name or by the text on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps user action lines in a queue and runs at most one per Step, after the frame. Program reads
/// a new line only while Idle is true.
/// </summary>
public class Host
{
    private readonly TextWriter output;
    private readonly Queue<string> commands = new Queue<string>();
    /// <summary>
    /// Game time before which no queued action runs; the wait action sets it.
    /// </summary>
    private float waitUntil;

    /// <summary>
    /// Set by the quit action, or when the engine reports that the game quit.
    /// </summary>
    public bool Finished { get; private set; }

    public Host(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>Resets the engine, registers the scenes and opens the Start scene.</summary>
    public void Start()
    {
        // RegisterAll fills Engine.Scenes before the first LoadScene.
        Engine.Reset();
        SceneBuilder.RegisterAll();
        Engine.LoadScene((int)Scenes.Start);
    }

    public void Enqueue(string line)
    {
        commands.Enqueue(line);
    }

    /// <summary>One frame, then the next waiting action unless a wait is running.</summary>
    public void Step(float deltaTime)
    {
        // The frame runs first, so a quit during that frame ends the run before another action is
        // taken.
        Engine.Frame(deltaTime);
        if (Engine.QuitRequested)
        {
            output.WriteLine("(the game has quit)");
            Finished = true;
            return;
        }
        // An action runs only when the wait is over, a line is waiting and Engine.LoadedFrame
        // differs from Engine.FrameCount.
        if (Time.time >= waitUntil && commands.Count > 0 && Engine.LoadedFrame != Engine.FrameCount) Execute(commands.Dequeue());
    }

    /// <summary>
    /// Program reads the next input line only when this is true, so the queue holds at most one
    /// line at a time.
    /// </summary>
    public bool Idle
    {
        get { return commands.Count == 0 && Time.time >= waitUntil; }
    }

    public void Execute(string line)
    {
        // Splits off only the first word, so the rest keeps its spaces. "type inputId abc def"
        // gives "type" and "inputId abc def".
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped.
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "click": Click(rest); break;
            case "type": Type(rest); break;
            case "toggle": SetToggle(rest); break;
            case "slide": Slide(rest); break;
            // The wait counts from the current game time: "wait 1.5" at time 10 holds actions
            // until 11.5. The invariant culture means the dot is read the same in any locale.
            case "wait": waitUntil = Time.time + float.Parse(rest, CultureInfo.InvariantCulture); break;
            case "show": Show(); break;
            case "drag": GameScene.Drag(rest, output); break;
            // quit only ends the host loop.
            case "quit": Finished = true; break;
            default: output.WriteLine("unknown action: " + line); break;
        }
    }

    /// <summary>
    /// The label is the Text on the first child, where SceneBuilder's Button and Toggle put it. It
    /// is null when the first child has no Text or there are no children.
    /// </summary>
    private static string LabelOf(Component c)
    {
        var label = c.transform.childCount > 0 ? c.transform.GetChild(0).GetComponent<Text>() : null;
        return label != null ? label.text : null;
    }

    /// <summary>The active control of that type named so, or showing that text.</summary>
    public T Find<T>(string name) where T : Component
    {
        // Matches in three passes, all ignoring case and all over active objects only: the object
        // name, then the whole label, then the label's part before its first tab. A button named
        // StartSolo and labelled "Solo spielen" answers to either.
        var all = Engine.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();
        return all.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))
            ?? all.FirstOrDefault(c => string.Equals(LabelOf(c), name, StringComparison.OrdinalIgnoreCase))
            ?? all.FirstOrDefault(c => LabelOf(c) != null && string.Equals(LabelOf(c).Split('\t')[0], name, StringComparison.OrdinalIgnoreCase));
    }

    private T FindOrSay<T>(string name) where T : Component
    {
        T found = Find<T>(name);
        // Prints, for example, "no button 'Start' here" and returns null. Every caller stops on
        // null.
        if (found == null) output.WriteLine("no " + typeof(T).Name.ToLowerInvariant() + " '" + name + "' here");
        return found;
    }

    private void Click(string name)
    {
        Button button = FindOrSay<Button>(name);
        if (button == null) return;
        if (!button.interactable || !button.enabled)
        {
            output.WriteLine("'" + name + "' can't be clicked");
            return;
        }
        // Calls the listeners directly.
        button.onClick.Invoke();
    }

    private void Type(string rest)
    {
        // The field name is the first word and the rest, spaces included, becomes the text. A name
        // with nothing after it clears the field.
        string[] parts = rest.Split(' ', 2);
        InputField field = FindOrSay<InputField>(parts[0]);
        if (field == null) return;
        field.text = parts.Length > 1 ? parts[1] : string.Empty;
        field.onEndEdit.Invoke();
    }

    private void SetToggle(string rest)
    {
        // Splits at the last space, so toggle names may contain spaces: "toggle Keep me logged in
        // on". Any last word but "on" turns the toggle off, and a line with no space does nothing.
        int space = rest.LastIndexOf(' ');
        Toggle toggle = space < 0 ? null : FindOrSay<Toggle>(rest.Substring(0, space));
        if (toggle != null) toggle.isOn = rest.Substring(space + 1).Equals("on", StringComparison.OrdinalIgnoreCase);
    }

    private void Slide(string rest)
    {
        int space = rest.LastIndexOf(' ');
        Slider slider = space < 0 ? null : FindOrSay<Slider>(rest.Substring(0, space));
        if (slider == null) return;
        // Clamps the value to the slider's range, so "slide ComputerPlayers 9" sets 4 on a 1 to 4
        // slider. The listeners run even if the value did not change.
        float value = float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture);
        slider.value = Math.Max(slider.minValue, Math.Min(slider.maxValue, value));
        slider.onValueChanged.Invoke();
    }

    /// <summary>Prints the scene: its active panels, texts, buttons, fields, toggles and sliders.</summary>
    public void Show()
    {
        // Prints active roots and their UI children, then the scene's extra lines.
        output.WriteLine("== scene " + (Scenes)Engine.LoadedLevel + " ==");
        foreach (var root in Engine.SceneObjects().Where(o => o.transform.parent == null && o.activeSelf))
        {
            ShowObject(root, 0);
        }
        SceneBuilder.ShowExtra(output);
    }

    private void ShowObject(GameObject go, int depth)
    {
        string indent = new string(' ', depth * 2);
        Button button = go.GetComponent<Button>();
        Toggle toggle = go.GetComponent<Toggle>();
        Text text = go.GetComponent<Text>();
        InputField field = go.GetComponent<InputField>();
        Slider slider = go.GetComponent<Slider>();
        if (button != null)
        {
            bool clickable = button.interactable && button.enabled;
            // Active children after the first, the label, are printed as icons, such as
            // "[Icon200]" on a server item.
            var icons = go.transform.Cast<Transform>().Skip(1).Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
            output.WriteLine(indent + "button " + go.name + " \"" + LabelOf(button).Replace("\t", "  ") + "\"" + (clickable ? "" : " (can't be clicked)")
                + (icons.Count > 0 ? " [" + string.Join(", ", icons) + "]" : ""));
        }
        else if (toggle != null)
        {
            output.WriteLine(indent + "toggle " + go.name + " \"" + LabelOf(toggle) + "\" " + (toggle.isOn ? "on" : "off"));
            // Returns before the children, so a toggle's label is not printed a second time.
            return;
        }
        else if (text != null)
        {
            // Line breaks become " | ". White is marked because GameScene.Show uses white to mark
            // whose turn it is.
            output.WriteLine(indent + "text " + go.name + ": \"" + text.text.Replace("\r\n", " | ").Replace("\n", " | ") + "\"" + (text.color.Equals(Color.white) ? " (white)" : ""));
        }
        else if (field != null)
        {
            output.WriteLine(indent + "field " + go.name + " = \"" + field.text + "\"");
        }
        else if (slider != null)
        {
            output.WriteLine(indent + "slider " + go.name + " = " + slider.value + " (" + slider.minValue + " to " + slider.maxValue + ")");
        }
        else if (go.transform.childCount > 0 && go.transform is RectTransform)
        {
            // A UI object with children and none of the controls above prints as a bracketed
            // group.
            output.WriteLine(indent + "[" + go.name + "]");
        }
        else if (go.GetComponent<SpriteRenderer>() != null && go.transform.eulerAngles.z != 0)
        {
            // The angle is cut to whole degrees, so 90.7 prints as 90.
            output.WriteLine(indent + "sprite " + go.name + " turned " + ((int)go.transform.eulerAngles.z % 360) + " degrees");
        }
        // A button's label and icons are already on its line, so its children are not walked.
        if (button != null) return;
        foreach (Transform child in go.transform)
        {
            // Only active RectTransform children are walked, so world objects under a root, such
            // as tiles under GameController, are not printed.
            if (child.gameObject.activeSelf && child.transform is RectTransform) ShowObject(child.gameObject, depth + 1);
        }
    }
}

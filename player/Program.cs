/*
 * Reads commands one a line, echoes each with "> " and prints what Run returns, skipping blank
 * lines and lines that begin with "#". Run splits a command into words and drives the Engine:
 * frames, waits on virtual time, pointer input, pause, network reachability and the back key. Find
 * turns a slash path into an object. Call invokes a component method on that object by reflection,
 * and Show prints the active hierarchy under it. Scenes.Start has to run before the first command,
 * so that the Init scene exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the game's scenes (Scenes), runs frames on virtual time and delivers input read
/// one command a line from standard input or a file.
/// </summary>
public static class Program {
  public static int Main(string[] args) {
    // The save folder defaults to "save" in the working folder. "--data DIR" replaces it, and any
    // other argument names the command file; if there are several, the last one wins.
    string data = Path.Combine(Directory.GetCurrentDirectory(), "save"), file = null;
    for (int i = 0; i < args.Length; i++) {
      // A trailing "--data" with no value fails the bounds test and is taken as the file name.
      if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
      else file = args[i];
    }
    Scenes.Start(data);
    var input = file == null ? Console.In : new StreamReader(file);
    string line;
    // QuitRequested is checked before each read, so no further line is read once a command has set
    // it.
    while (!Engine.QuitRequested && (line = input.ReadLine()) != null) {
      if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
      Console.WriteLine("> " + line.Trim());
      // A failing command prints "error: " and its message, and the loop goes on. Each command
      // ends its own output with a newline.
      try { Console.Write(Run(line)); } catch (Exception e) { Console.WriteLine("error: " + e.Message); }
    }
    return 0;
  }

  /// <summary>Runs one command and gives what it shows.</summary>
  public static string Run(string line) {
    // Main never passes a blank line here, so words[0] always exists.
    var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    // arg gives null past the end of the words; seconds then throws, and Main prints the error.
    string arg(int i) { return words.Length > i ? words[i] : null; }
    float seconds(int i) { return float.Parse(arg(i), CultureInfo.InvariantCulture); }
    switch (words[0]) {
      case "wait": Engine.Run(seconds(1)); return "";
      // "frames 3" runs three frames; a count of zero or less runs none.
      case "frames": for (int i = int.Parse(arg(1)); i > 0; i--) Engine.Frame(); return "";
      case "click": {
        var go = Find(arg(1));
        Engine.PointerDown(go); Engine.PointerUp(go);
        // The reply depends only on what Engine.Click returns, and one frame runs before it is
        // given.
        var clicked = Engine.Click(go);
        Engine.Frame();
        return clicked ? "" : "not clickable: " + arg(1) + "\n";
      }
      case "hold": {
        var go = Find(arg(1));
        // "hold X 2" keeps the pointer down for two seconds of virtual time, then releases it.
        Engine.PointerDown(go); Engine.Run(seconds(2)); Engine.PointerUp(go); Engine.Frame();
        return "";
      }
      // "call Path Type.Method a b" passes the words after the third as the method's arguments.
      case "call": return Call(Find(arg(1)), arg(2), words.Skip(3).ToArray());
      case "show": return Show(arg(1) == null ? null : Find(arg(1)));
      case "pause": Engine.SetPaused(true); Engine.Frame(); return "";
      case "resume": Engine.SetPaused(false); Engine.Frame(); return "";
      case "away":
        Engine.SetPaused(true); Engine.Frame();
        // The clock moves forward while the game is paused, so on resume it sees those seconds as
        // time spent away; "away 3600" adds an hour.
        UnbiasedTime.Instance.secondsMovedForward += seconds(1);
        Engine.SetPaused(false); Engine.Frame();
        return "";
      case "network":
        // Any value other than "off" makes the network reachable.
        Application.internetReachability = arg(1) == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.Frame(); return "";
      case "back": Engine.PressKey(KeyCode.Escape); Engine.Frame(); Engine.Frame(); return "";
      case "quit": Application.Quit(); return "";
    }
    return "unknown command: " + words[0] + "\n";
  }

  /// <summary>An object by path from a root: "Root/Child/Child#2".</summary>
  public static GameObject Find(string path) {
    // The first name must match a root. Later "#N" steps count from 1, so "Menus/Panel#2" is the
    // second child named Panel, and a plain name is the first. Once a step misses, t stays null.
    var names = path.Split('/');
    var t = Engine.Roots.Where(r => r.name == names[0]).Select(r => r.transform).FirstOrDefault();
    // "Name#N" is the N-th child of that name.
    foreach (var step in names.Skip(1).Select(n => n.Split('#'))) t = t == null ? null : t.Cast<Transform>().Where(c => c.name == step[0]).Skip(step.Length > 1 ? int.Parse(step[1]) - 1 : 0).FirstOrDefault();
    if (t == null) throw new ArgumentException("no object at " + path);
    return t.gameObject;
  }

  static string Call(GameObject go, string target, string[] args) {
    var parts = target.Split('.');
    // The first component whose type's simple name matches wins. Then the first public instance
    // method with that name and that argument count is used; First throws if nothing matches.
    var component = go.GetComponents<Component>().First(c => c.GetType().Name == parts[0]);
    var method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
      .First(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
    // Enum arguments parse by member name. Other arguments convert with the invariant culture, so
    // "true", "3" or "0.5" work for bool, int or float.
    var values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
      : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
    var result = method.Invoke(component, values);
    Engine.Frame();
    // A void or null result prints nothing.
    return result == null ? "" : result + "\n";
  }

  /// <summary>The active objects under go (or every root), with their texts, sliders and buttons.</summary>
  public static string Show(GameObject go) {
    var sb = new StringBuilder();
    foreach (var root in go == null ? Engine.Roots : new[] { go }) Show(root.transform, 0, sb);
    return sb.ToString();
  }

  static void Show(Transform t, int depth, StringBuilder sb) {
    // An inactive object hides its whole subtree.
    if (!t.gameObject.activeInHierarchy) return;
    sb.Append(new string(' ', 2 * depth)).Append(t.name);
    var text = t.GetComponent<Text>();
    if (text != null) sb.Append(" \"").Append(text.text).Append('"');
    var slider = t.GetComponent<Slider>();
    // Values print with at most two decimals: a value of 2.5 with a max of 10 gives " [2.5/10]".
    if (slider != null) sb.Append(" [").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)).Append('/').Append(slider.maxValue.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
    var image = t.GetComponent<Image>();
    // Fill is shown only below 1, so a full image adds nothing.
    if (image != null && image.fillAmount < 1f) sb.Append(" fill ").Append(image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
    var toggle = t.GetComponent<Toggle>();
    if (toggle != null) sb.Append(toggle.isOn ? " (on)" : " (off)");
    var selectable = t.GetComponent<Selectable>();
    if (selectable != null) sb.Append(selectable.interactable ? " (button)" : " (button, not interactable)");
    sb.Append('\n');
    foreach (Transform c in t) Show(c, depth + 1, sb);
  }
}

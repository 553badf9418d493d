using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene (the debug scene with the argument "test"), runs frames at about 30
/// a second and takes one click per line of standard input (DESIGN.md, "Player console").
/// </summary>
public static class Program
{
    const int FrameMilliseconds = 33;

    static readonly Stopwatch clock = Stopwatch.StartNew();
    static long lastFrame;

    public static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        var input = new LineQueue(new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false)));
        // Scripts that read standard input (the file dialog stand-in) take the next line.
        Console.SetIn(input);

        if (args.Length > 0 && args[0] == "test")
        {
            DebugScene.Build();
        }
        else
        {
            Prefabs.Register();
            MainScene.Build();
        }

        // The first frame (Start) runs before the first click, as the scene starts before any.
        Frame();
        while (!Host.QuitRequested)
        {
            string line;
            if (input.TryTake(out line))
            {
                Run(line);
            }
            else if (input.Ended)
            {
                break;
            }
            Frame();
        }
        Host.Quit();
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    /// <summary>One frame, then a sleep for the rest of its time.</summary>
    static void Frame()
    {
        try
        {
            Host.RunFrame();
        }
        catch (Exception e)
        {
            Console.WriteLine("error: frame: " + e);
        }
        long rest = FrameMilliseconds - (clock.ElapsedMilliseconds - lastFrame);
        if (rest > 0)
        {
            Thread.Sleep((int)rest);
        }
        lastFrame = clock.ElapsedMilliseconds;
    }

    static void Run(string line)
    {
        string text = line.Trim();
        if (text.Length == 0)
        {
            return;
        }
        Console.WriteLine("> " + text);
        string rest = text;
        try
        {
            string command = NextToken(ref rest);
            switch (command)
            {
                case "type":
                    TypeInto(Find(NextToken(ref rest)).GetComponent<InputField>(), rest);
                    break;
                case "show":
                    string path = NextToken(ref rest);
                    Console.WriteLine("show " + path + ": " + Show(Find(path)));
                    break;
                case "mouse":
                    Host.MouseMove(Number(NextToken(ref rest)), Number(NextToken(ref rest)));
                    if (rest == "down") Host.MouseDown();
                    else if (rest == "up") Host.MouseUp();
                    break;
                case "wait":
                    double until = clock.Elapsed.TotalSeconds + Number(NextToken(ref rest));
                    do
                    {
                        Frame();
                    } while (clock.Elapsed.TotalSeconds < until && !Host.QuitRequested);
                    break;
                default:
                    GameObject gameObject = Find(command);
                    string componentName = NextToken(ref rest);
                    string methodName = NextToken(ref rest);
                    Call(FindComponent(gameObject, componentName), methodName, rest.Length > 0 ? rest : null);
                    break;
            }
        }
        catch (TargetInvocationException e)
        {
            Exception inner = e.InnerException;
            Console.WriteLine("error: " + text + ": " + inner.GetType().Name + ": " + inner.Message + " " + (inner.StackTrace ?? "").Split('\n')[0].Trim());
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + text + ": " + e.Message);
        }
    }

    /// <summary>
    /// The first word of text (or a "quoted" one, for names with spaces); text keeps the rest.
    /// </summary>
    static string NextToken(ref string text)
    {
        text = text.TrimStart();
        int end;
        string token;
        if (text.StartsWith("\""))
        {
            end = text.IndexOf('"', 1);
            if (end < 0) throw new Exception("missing closing quote");
            token = text.Substring(1, end - 1);
            end++;
        }
        else
        {
            end = text.IndexOf(' ');
            if (end < 0) end = text.Length;
            token = text.Substring(0, end);
        }
        text = text.Substring(end).Trim();
        if (token.Length == 0) throw new Exception("missing argument");
        return token;
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>An object by its path from the scene root, inactive objects included below the root.</summary>
    static GameObject Find(string path)
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        GameObject root = GameObject.Find("/" + parts[0]);
        Transform found = root == null ? null : parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
        if (found == null) throw new Exception("no object " + path);
        return found.gameObject;
    }

    /// <summary>The object's component of the type named (GameObject names the object itself).</summary>
    static object FindComponent(GameObject gameObject, string typeName)
    {
        if (typeName == "GameObject")
        {
            return gameObject;
        }
        Type type = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
            .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
        if (type == null) throw new Exception("no component type " + typeName);
        MethodInfo getComponent = typeof(GameObject).GetMethods()
            .First(m => m.Name == "GetComponent" && m.IsGenericMethodDefinition && m.GetParameters().Length == 0);
        object component = getComponent.MakeGenericMethod(type).Invoke(gameObject, null);
        if (component == null) throw new Exception(gameObject.name + " has no " + typeName);
        return component;
    }

    /// <summary>
    /// Calls a public method with no argument, or with one int, float, bool or string parsed from
    /// argument, as a button's static argument; without one, an event-data parameter gets null
    /// (Button OnPointerClick).
    /// </summary>
    static void Call(object target, string methodName, string argument)
    {
        var methods = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
            .OrderBy(m => m.GetParameters().Length);
        foreach (MethodInfo method in methods)
        {
            if (argument == null)
            {
                var parameters = method.GetParameters();
                if (parameters.Length == 0 || typeof(UnityEngine.EventSystems.BaseEventData).IsAssignableFrom(parameters[0].ParameterType))
                {
                    method.Invoke(target, new object[parameters.Length]);
                    return;
                }
                continue;
            }
            if (method.GetParameters().Length == 0) continue;
            object value;
            if (TryParse(argument, method.GetParameters()[0].ParameterType, out value))
            {
                method.Invoke(target, new[] { value });
                return;
            }
        }
        throw new Exception("no method " + methodName + (argument == null ? "()" : "(" + argument + ")") + " on " + target.GetType().Name);
    }

    static bool TryParse(string text, Type type, out object value)
    {
        value = null;
        if (type == typeof(string))
        {
            value = text;
        }
        else if (type == typeof(int))
        {
            int i;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) value = i;
        }
        else if (type == typeof(float))
        {
            float f;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) value = f;
        }
        else if (type == typeof(bool))
        {
            bool b;
            if (bool.TryParse(text, out b)) value = b;
        }
        return value != null;
    }

    /// <summary>
    /// Replaces the field's text by typing text into it (as after selecting all): each character
    /// goes through onValidateInput ('\0' drops it) and is appended; then the edit ends.
    /// </summary>
    static void TypeInto(InputField field, string text)
    {
        if (field == null) throw new Exception("no InputField");
        if (!field.gameObject.activeInHierarchy || !field.interactable) throw new Exception("the InputField is hidden or not interactable");
        field.text = "";
        foreach (char typed in text)
        {
            char c = field.onValidateInput != null ? field.onValidateInput(field.text, field.text.Length, typed) : typed;
            if (c != '\0')
            {
                field.text += c;
            }
        }
        field.onEndEdit.Invoke(field.text);
    }

    /// <summary>Whether the object is active, and the text or value of its UI components.</summary>
    static string Show(GameObject gameObject)
    {
        var result = new StringBuilder("active=" + gameObject.activeInHierarchy);
        if (gameObject.activeSelf != gameObject.activeInHierarchy) result.Append(" (activeSelf=True, a parent is hidden)");
        var text = gameObject.GetComponent<Text>();
        if (text != null) result.Append(" text=" + OneLine(text.text));
        var tmpText = gameObject.GetComponent<TextMeshProUGUI>();
        if (tmpText != null) result.Append(" text=" + OneLine(tmpText.text));
        var inputField = gameObject.GetComponent<InputField>();
        if (inputField != null) result.Append(" text=" + OneLine(inputField.text) + " interactable=" + inputField.interactable);
        var dropdown = gameObject.GetComponent<Dropdown>();
        if (dropdown != null)
        {
            string option = dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
            result.Append(" value=" + dropdown.value + " (" + option + ") interactable=" + dropdown.interactable);
        }
        var toggle = gameObject.GetComponent<Toggle>();
        if (toggle != null) result.Append(" isOn=" + toggle.isOn);
        var button = gameObject.GetComponent<Button>();
        if (button != null) result.Append(" interactable=" + button.interactable);
        return result.ToString();
    }

    static string OneLine(string text)
    {
        return (text ?? "").Replace("\r", "").Replace("\n", "\\n");
    }

    /// <summary>
    /// Standard input, read line by line on a background thread. The frame loop takes lines
    /// without waiting; ReadLine (Console.ReadLine once this is Console.In) waits for the next.
    /// </summary>
    class LineQueue : TextReader
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public LineQueue(TextReader source)
        {
            var thread = new Thread(() =>
            {
                string line;
                while ((line = source.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public bool Ended => lines.IsCompleted;

        public bool TryTake(out string line) => lines.TryTake(out line);

        public override string ReadLine()
        {
            string line;
            return lines.TryTake(out line, Timeout.Infinite) ? line : null;
        }
    }
}

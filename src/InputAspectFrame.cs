/*
 * Edits an aspect value either by choosing a preset from a dropdown or by typing a percentage for
 * one axis, with up and down buttons that repeat while held. SetOption loads the presets, sets the
 * starting value and wires every control to _OnChanged. _OnChanged formats the current value
 * through Text and calls the owner's callback only when that string differs from the one last
 * reported. Held buttons are stepped from Update and pass isByLoop true, while typed edits,
 * releases and control switches pass false.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputAspectFrame : MonoBehaviour
{
    /// <summary>
    /// isByLoop is true only for changes produced by a held button's steps.
    /// </summary>
    public delegate void OnChanged(bool isByLoop);
    OnChanged onChanged = null;

    /// <summary>
    /// True until the first step of a press has fired, so that step happens at once; ButtonEnd sets
    /// it back.
    /// </summary>
    bool buttonFirst = true;
    /// <summary>
    /// Time of the last step, used to keep repeats at least 0.05 s apart.
    /// </summary>
    DateTime buttonEdited = DateTime.Now;
    float min;
    float max;
    float step;
    /// <summary>
    /// Last string reported to onChanged; _OnChanged compares against it to skip repeats.
    /// </summary>
    string lastText;

    public void SetOption(OnChanged onChanged, string value, float min, float max, float step)
    {
        this.onChanged = onChanged;

        this.min = min;
        this.max = max;
        this.step = step;

        var dropdown = transform.Find("Dropdown").GetComponent<Dropdown>();
        // In template mode, the index of the chosen preset becomes the value's body.
        dropdown.AddOptions(HevData.ASPECT_TEMPLATE.Select((aspectTemplate) => new Dropdown.OptionData(aspectTemplate)).ToList());

        // Text is set before the listeners below exist, so it picks the mode and fills the
        // controls without reporting a change.
        Text = value;

        var toggleGroup = transform.Find("ToggleGroup");
        toggleGroup.Find("ToggleTemplate").GetComponent<Toggle>().onValueChanged.AddListener((bool _) =>
        {
            ChangeSetMethod();
            this._OnChanged();  // なんか受け取りたくないので受け取らない
        });
        toggleGroup.Find("ToggleInput").GetComponent<Toggle>().onValueChanged.AddListener((bool _) =>
        {
            ChangeSetMethod();
            this._OnChanged();  // なんか受け取りたくないので受け取らない
        });
        dropdown.onValueChanged.AddListener(_ =>
        {
            this._OnChanged();  // なんか受け取りたくないので受け取らない
        });

        var inputFrame = transform.Find("InputFrame");
        var groupVH = inputFrame.Find("ToggleGroup");
        groupVH.Find("ToggleVertical").GetComponent<Toggle>().onValueChanged.AddListener((bool _) =>
        {
            this._OnChanged();  // なんか受け取りたくないので受け取らない
        });
        groupVH.Find("ToggleHorizontal").GetComponent<Toggle>().onValueChanged.AddListener((bool _) =>
        {
            this._OnChanged();  // なんか受け取りたくないので受け取らない
        });

        // Wraps a parameterless action as an EventTrigger entry that ignores the event data.
        EventTrigger.Entry CreateEntry(EventTriggerType eventTriggerType, Action func)
        {
            var entry = new EventTrigger.Entry();
            entry.eventID = eventTriggerType;
            entry.callback.AddListener((_) => func());
            return entry;
        }

        var inputField = inputFrame.Find("InputField").GetComponent<InputField>();
        var buttonUp = inputFrame.Find("ButtonUp").gameObject.AddComponent<EventTrigger>();
        // A press starts the hold, and a click or the pointer leaving the button ends it, so
        // dragging off a button also stops the repeat.
        buttonUp.triggers.Add(CreateEntry(EventTriggerType.PointerDown, OnButtonUp));
        buttonUp.triggers.Add(CreateEntry(EventTriggerType.PointerClick, ButtonEnd));
        buttonUp.triggers.Add(CreateEntry(EventTriggerType.PointerExit, ButtonEnd));
        var buttonDown = inputFrame.Find("ButtonDown").gameObject.AddComponent<EventTrigger>();
        buttonDown.triggers.Add(CreateEntry(EventTriggerType.PointerDown, OnButtonDown));
        buttonDown.triggers.Add(CreateEntry(EventTriggerType.PointerClick, ButtonEnd));
        buttonDown.triggers.Add(CreateEntry(EventTriggerType.PointerExit, ButtonEnd));
        inputField.onEndEdit.AddListener((_) => OnInputEditEnd(false));

        // Records the starting value so the first real edit is compared against it.
        this.lastText = this.Text;
    }

    /// <summary>
    /// Press start times for each button, or null when that button is not held.
    /// </summary>
    DateTime? dateTimeButtonUp = null;
    DateTime? dateTimeButtonDown = null;

    void Update()
    {
        void DoButton(DateTime? baseDateTime, float doStep)
        {
            if (baseDateTime != null)
            {
                // The first step fires on the frame the press is seen; after that, one fires only
                // once the button has been held for a second and 0.05 s have passed since the
                // previous step. Example: with step 0.5 and text 20, a press shows 20.5 at once,
                // then 21, 21.5 and so on from one second on.
                if (buttonFirst || ((DateTime.Now - baseDateTime.Value).TotalSeconds >= 1 && (DateTime.Now - buttonEdited).TotalSeconds >= 0.05f))
                {
                    buttonEdited = DateTime.Now;
                    buttonFirst = false;
                    var inputField = transform.Find("InputFrame").Find("InputField").GetComponent<InputField>();
                    // The stepped value is rounded to one decimal here and then clamped to min and
                    // max by OnInputEditEnd.
                    inputField.text = ReText(float.Parse(inputField.text) + doStep);
                    OnInputEditEnd(true);
                }
            }
        }

        DoButton(dateTimeButtonUp, this.step);
        DoButton(dateTimeButtonDown, -this.step);
    }

    void OnButtonUp()
    {
        dateTimeButtonUp = DateTime.Now;
        buttonEdited = DateTime.Now;
    }

    void OnButtonDown()
    {
        dateTimeButtonDown = DateTime.Now;
        buttonEdited = DateTime.Now;
    }

    void ButtonEnd()
    {
        // Both the click and the exit event call this; the second call normally finds Text
        // unchanged, so no second report is sent.
        buttonFirst = true;
        dateTimeButtonUp = null;
        dateTimeButtonDown = null;
        OnInputEditEnd(false);
    }

    void ChangeSetMethod()
    {
        GameObject dropdown = transform.Find("Dropdown").gameObject;
        GameObject inputFrame = transform.Find("InputFrame").gameObject;
        dropdown.SetActive(false);
        inputFrame.SetActive(false);
        // Both panels are hidden first so exactly one ends up shown, chosen by the template
        // toggle.
        if (transform.Find("ToggleGroup").Find("ToggleTemplate").GetComponent<Toggle>().isOn)
        {
            dropdown.SetActive(true);
        }
        else
        {
            inputFrame.SetActive(true);
        }
    }

    public void OnInputEditEnd(bool isByLoop)
    {
        InputField inputField = transform.Find("InputFrame").Find("InputField").GetComponent<InputField>();
        float point;
        // Unparsable text is replaced with max and nothing is reported.
        if (!float.TryParse(inputField.text, out point))
        {
            inputField.text = max.ToString();
            return;
        }
        // Out-of-range values are rewritten to the nearest bound; the value is reported through
        // _OnChanged whether or not it was clamped.
        if (point < min)
        {
            inputField.text = min.ToString();
        }
        if (point > max)
        {
            inputField.text = max.ToString();
        }
        this._OnChanged(isByLoop);
    }

    public string Text
    {
        get
        {
            // In template mode the value is the preset's dropdown index. Otherwise the typed
            // percentage scales the chosen axis: 80 with Horizontal on becomes (0.8, 1), and with
            // it off (1, 0.8).
            Transform dropdown = transform.Find("Dropdown");
            if (dropdown.gameObject.activeSelf)
            {
                return HevData.IntBodyFormated(dropdown.GetComponent<Dropdown>().value, false);
            }

            float inputedValue = float.Parse(transform.Find("InputFrame").Find("InputField").GetComponent<InputField>().text);
            return HevData.VectorToAspect(
                    (transform.Find("InputFrame").Find("ToggleGroup").Find("ToggleHorizontal").GetComponent<Toggle>().isOn ?
                        // 横軸
                        new Vector2(inputedValue * 0.01f, 1) :
                        // 縦軸
                        new Vector2(1, inputedValue * 0.01f)));
        }


        set
        {
            // Magnitudes up to 7 select a preset by index. Larger ones switch to typed mode: the
            // sign picks vertical (positive) or horizontal (negative), and the percentage is 100 -
            // (|v| - 20) * 0.5, kept between 21 and 99.5. Example: 40 gives 90 vertical; -8 gives
            // 106, clamped to 99.5 horizontal.
            int valueInt = int.Parse(value);
            Transform toggleGroup = transform.Find("ToggleGroup");
            Transform inputFrame = transform.Find("InputFrame");
            Dropdown dropdown = transform.Find("Dropdown").GetComponent<Dropdown>();
            // Both controls are reset first, so whichever mode is not chosen below is left at its
            // default.
            inputFrame.Find("InputField").GetComponent<InputField>().text = max.ToString();
            dropdown.value = 0;
            if (0 <= Math.Abs(valueInt) && Math.Abs(valueInt) <= 7)
            {
                toggleGroup.Find("ToggleTemplate").GetComponent<Toggle>().isOn = true;
                dropdown.value = valueInt;
            }
            else
            {
                toggleGroup.Find("ToggleInput").GetComponent<Toggle>().isOn = true;
                if (valueInt >= 0)
                {
                    inputFrame.Find("ToggleGroup").Find("ToggleVertical").GetComponent<Toggle>().isOn = true;
                }
                else
                {
                    inputFrame.Find("ToggleGroup").Find("ToggleHorizontal").GetComponent<Toggle>().isOn = true;
                }
                inputFrame.Find("InputField").GetComponent<InputField>().text = Mathf.Min(99.5f, Mathf.Max(21.0f, 100 - (Mathf.Abs(valueInt) - 20) * 0.5f)).ToString();
            }
            ChangeSetMethod();
        }
    }

    // 小数第二位以下を四捨五入して文字列として返す
    public string ReText(float value)
    {
        // Example: 12.34 becomes 123.4, rounds to 123 and prints as 12.3.
        return string.Format("{0:F1}", (Mathf.Round(value * 10) * 0.1f));
    }

    void _OnChanged(bool isByLoop = false)
    {
        string text = this.Text;
        // lastText is updated even when nothing is reported.
        if (text != lastText)
        {
            onChanged(isByLoop);
        }
        this.lastText = text;
    }
}

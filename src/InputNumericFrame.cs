/*
 * Drives a numeric entry box with up and down buttons, keeping its text within a range and showing
 * some range ends, or zero, as words such as OFF, FULL, AUTO, NORMAL or NONE, depending on which
 * list contains id. Start hooks keystroke filtering and adds pointer triggers to the buttons. A
 * held button records a start time that Update reads every frame to step the value, faster the
 * longer it is held. Each step and default reset goes through OnEdited, which snaps the number to
 * the step, lets StepFullOff turn it back into a word where needed and then calls onChanged. Value
 * maps the words back to numbers.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using Ookii.Dialogs;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class InputNumericFrame : MonoBehaviour
{
    public float step = 1.0f;
    public float min;
    public float max = 100.0f;
    public string defaultValue = "0";
    public string id = "";
    /// <summary>
    /// isByLoop is true for changes from the button loop and its release, and false from
    /// OnButtonDefault.
    /// </summary>
    public delegate void OnChanged(bool isByLoop);
    public OnChanged onChanged;

    /// <summary>
    /// Assigned only in Start. SetOption finds the field by path instead, so it works before Start
    /// has run.
    /// </summary>
    InputField inputField;

    /// <summary>
    /// True until the first step of a press, so that step fires at once and later ones wait for the
    /// repeat delay checked in Update.
    /// </summary>
    bool buttonFirst = true;
    /// <summary>
    /// Time of the last step or press. Update keeps repeated steps at least 0.05 seconds apart from
    /// it.
    /// </summary>
    DateTime buttonEdited = DateTime.Now;
    /// <summary>
    /// After Reverse the table is {3, 50} then {2, 10}, so the larger threshold is tested first: a
    /// hold of 2.5 seconds matches {2, 10} and multiplies the step by 10, 3 seconds or more gives
    /// 50, and under 2 seconds the scale stays 1.
    /// </summary>
    static float[][] buttonDeltaSpeed = new float[][] { new float[] { 2, 10 }, new float[] { 3, 50 } }.Reverse().ToArray();

    /// <summary>
    /// The list that holds the tree ID decides how StepFullOff shows range ends and which words
    /// MyValidate lets through. An id in none of them shows plain clamped numbers and accepts no
    /// letters.
    /// </summary>
    string[] arrayFullOff = { "p0Ad", "p0Ae", "p0Af", "p0Ag", "p0Ah", "p0Av", "i1Fa", "i2Fa", "i3Fa", "i4Fa" };
    string[] arrayZeroOff = { "p0Ab", "p0Ac", "p0Al", "p0Am", "p0At", "p0Au" };
    string[] arrayZeroNormal = { "p0Ak", "p0As" };
    string[] arrayZeroAuto = { "p0Ap", "p0Aq" };
    string[] arrayZeroNone = { "p0Aa" };
    string[] arrayMinOff = { "p0Aw" };

    void Start()
    {
        // onValidateInput sees each typed character before it reaches the text, and returning '\0'
        // drops it.
        inputField = transform.Find("InputNumeric").GetComponent<InputField>();
        inputField.onValidateInput += new InputField.OnValidateInput(MyValidate);

        // PointerDown starts a hold, and both PointerClick and PointerExit end it, so releasing
        // over the button or dragging off it stops the repeat.
        var ETbuttonUp = transform.Find("ButtonUp").gameObject.AddComponent<EventTrigger>();
        ETbuttonUp.triggers.Add(CreateEntry(EventTriggerType.PointerDown, () => { OnButtonUp(); }));
        ETbuttonUp.triggers.Add(CreateEntry(EventTriggerType.PointerClick, () => { ButtonEnd(); }));
        ETbuttonUp.triggers.Add(CreateEntry(EventTriggerType.PointerExit, () => { ButtonEnd(); }));
        var ETbuttonDown = transform.Find("ButtonDown").gameObject.AddComponent<EventTrigger>();
        ETbuttonDown.triggers.Add(CreateEntry(EventTriggerType.PointerDown, () => { OnButtonDown(); }));
        ETbuttonDown.triggers.Add(CreateEntry(EventTriggerType.PointerClick, () => { ButtonEnd(); }));
        ETbuttonDown.triggers.Add(CreateEntry(EventTriggerType.PointerExit, () => { ButtonEnd(); }));

        // Formats the value that SetOption wrote before Start ran.
        StepFullOff();

        EventTrigger.Entry CreateEntry(EventTriggerType eventTriggerType, Action func)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventTriggerType };
            entry.callback.AddListener((p) => func());

            return entry;
        }
    }

    /// <summary>
    /// Non-null while the matching button is held, holding the time the press began.
    /// </summary>
    DateTime? dateTimeButtonUp = null;
    DateTime? dateTimeButtonDown = null;
    private void Update()
    {
        DoButton(dateTimeButtonUp, 1.0f);
        DoButton(dateTimeButtonDown, -1.0f);

        void DoButton(DateTime? baseDateTime, float sign)
        {
            if (baseDateTime != null)
            {
                // Time since the press began, which sets both the repeat delay and the speed.
                float deltaSecond = (float)(DateTime.Now - baseDateTime).Value.TotalSeconds;
                // After the first step nothing repeats until the button has been held a full
                // second, and then there is at most one step every 0.05 seconds.
                if (!buttonFirst)
                {
                    // フレーム問題を武骨な解決による
                    if ((deltaSecond < 1)
                        || ((DateTime.Now - buttonEdited).TotalSeconds < 0.05f)) return;
                }

                float speedScale = 1;
                foreach (float[] values in buttonDeltaSpeed)
                {
                    if (values[0] <= deltaSecond)
                    {
                        speedScale = values[1];
                        break;
                    }
                }

                // These two assignments are what the repeat delay and spacing above measure
                // against on the next frame.
                buttonEdited = DateTime.Now;
                buttonFirst = false;

                float floatValue;
                var text = inputField.text;

                // Parse失敗時は定数の解釈を試す
                if (!float.TryParse(inputField.text, out floatValue))
                {
                    // TryParse leaves floatValue at 0 on failure, so text that is none of these
                    // words, or OFF in a box with no OFF list, steps from 0.
                    if (text == "O" || text == "OF" || text == "OFF")
                    {
                        if (IsFullOff)
                            floatValue = IsFullRev ? max : min;
                        else if (IsZeroOff)
                            floatValue = 0;
                        else if (IsMinOff)
                            floatValue = min;
                    }
                    else if (text == "A" || text == "AU" || text == "AUT" || text == "AUTO"
                        || text == "N" || text == "NO" || text == "NOR" || text == "NORM" || text == "NORMA" || text == "NORMAL"
                        || text == "NON" || text == "NONE")
                        floatValue = 0;
                    else if (text == "F" || text == "FU" || text == "FUL" || text == "FULL")
                    {
                        // A FullAuto box reads FULL as max here whatever the sign of the range,
                        // while Value checks only IsFullRev.
                        if (IsFullAuto)
                            floatValue = max;
                        else
                            floatValue = IsFullRev ? min : max;
                    }
                }

                // Whole steps print the raw sum, and smaller steps are rounded to one decimal by
                // ReText.
                if (step >= 1)
                    inputField.text = (floatValue + sign * step * speedScale).ToString();
                else
                    inputField.text = ReText(floatValue + sign * step * speedScale);

                OnEdited(true);
            }
        }
    }

    /// <summary>
    /// Normalises the box after an edit: it reads the text through Value so words count as their
    /// numbers, snaps the number to the step, reformats it through StepFullOff and only then
    /// notifies onChanged.
    /// </summary>
    public void OnEdited(bool isByLoop)
    {
        float floatValue;

        // 数値変換できない場合は最小値を適用
        // A special word in the box is read as its number (Value), as the steps read it.
        if (!float.TryParse(Value, out floatValue))
        {
            // A non-number resets the box to min and returns before StepFullOff and onChanged, so
            // no change is reported.
            inputField.text = min.ToString();
            return;
        }

        // 0.5区切りの値
        if (0.5 <= step && step < 1)
        {
            // % keeps the sign of the dividend, so this moves toward zero to a multiple of 0.5:
            // 2.7 becomes 2.5 and -2.7 becomes -2.5.
            floatValue = floatValue - floatValue % 0.5f;
            inputField.text = floatValue.ToString();
        }

        if (1 <= step)
        {
            // Floor rounds down, so 3.9 becomes 3 and -1.5 becomes -2.
            floatValue = (float)Math.Floor(floatValue);
            inputField.text = floatValue.ToString();
        }

        // When step is below 0.5 the text is not rewritten above, so a word already in the box
        // stays, because StepFullOff ignores text that is not a number.
        StepFullOff();

        // 登録したイベントに通知
        onChanged(isByLoop);
    }

    /// <summary>
    /// Rewrites numeric text into the form the id's list asks for. At or past an end the value
    /// becomes that end's number or a word, and inside the range it stays, except that ZeroOff and
    /// ZeroNormal show exactly 0 as a word. Text that is not a number is left alone.
    /// </summary>
    void StepFullOff()
    {
        float floatValue;

        // 数値変換できない場合は何もしない
        if (!float.TryParse(inputField.text, out floatValue))
            return;

        // With a reversed range (max at or below 0) the words swap ends, so FULL sits at min and
        // OFF at max.
        if (IsFullOff)
        {
            // 特殊文字に変える
            if (floatValue <= min)
                inputField.text = IsFullRev ? "FULL" : "OFF";
            else if (floatValue >= max)
                inputField.text = IsFullRev ? "OFF" : "FULL";
        }
        else if (IsFullAuto)
        {
            if (floatValue <= min)
                inputField.text = "AUTO";
            else if (floatValue >= max)
                inputField.text = "FULL";
        }
        else if (IsZeroOff || IsZeroNormal)
        {
            // The bounds are tested first, so when min or max is 0, a zero shows as that number
            // and not as a word.
            if (floatValue <= min)
                inputField.text = min.ToString();
            else if (floatValue >= max)
                inputField.text = max.ToString();
            else if (floatValue == 0)
            {
                if (IsZeroOff)
                    inputField.text = "OFF";
                else if (IsZeroNormal)
                    inputField.text = "NORMAL";
            }
        }
        else if (IsZeroNone)
        {
            if (floatValue <= min)
                inputField.text = "NONE";
            else if (floatValue >= max)
                inputField.text = max.ToString();
        }
        else if (IsMinOff)
        {
            if (floatValue <= min)
                inputField.text = "OFF";
            else if (floatValue >= max)
                inputField.text = max.ToString();
        }
        else
        {
            if (floatValue <= min)
                inputField.text = min.ToString();
            else if (floatValue >= max)
                inputField.text = max.ToString();
        }
    }

    /// <summary>
    /// Checks each typed character against the text so far. Digits, '-', '+' and '.' go on to the
    /// step checks, and a letter is kept only if input plus that letter spells the start of a word
    /// this id's list allows, as in F, FU, FUL, FULL.
    /// </summary>
    char MyValidate(string input, int charIndex, char addedChar)
    {
        // 0～9.以外はここ
        // フルオフ対応の値を許可する
        if (!('0' <= addedChar && addedChar <= '9'))
        {
            if (addedChar != '-' && addedChar != '+' && addedChar != '.')
            {
                // FullOff boxes accept only the start of FULL or OFF, and the other lists share
                // one wider set of words.
                if (IsFullOff)
                {
                    switch (input + addedChar.ToString())
                    {
                        case "F":
                        case "FU":
                        case "FUL":
                        case "FULL":
                        case "O":
                        case "OF":
                        case "OFF":
                            break;
                        default:
                            return '\0';
                    }
                }
                else if (IsZeroOff || IsZeroNormal || IsFullAuto || IsZeroNone || IsMinOff)
                {
                    switch (input + addedChar.ToString())
                    {
                        case "O":
                        case "OF":
                        case "OFF":
                        case "A":
                        case "AU":
                        case "AUT":
                        case "AUTO":
                        case "F":
                        case "FU":
                        case "FUL":
                        case "FULL":
                        case "N":
                        case "NO":
                        case "NOR":
                        case "NORM":
                        case "NORMA":
                        case "NORMAL":
                        case "NON":
                        case "NONE":
                            break;
                        default:
                            return '\0';
                    }
                }
                else
                    return '\0';
            }
        }

        // 0.5区切りの場合、0.5の倍数以外は入力できない
        if (0.5 <= step && step < 1)
        {
            float toFloat;
            // The candidate is the current text with the character appended. With step 0.5, typing
            // 2 after "1." gives 1.2, which is 0.2 past a multiple of 0.5 and is dropped.
            if (float.TryParse(inputField.text + addedChar.ToString(), out toFloat))
                if (toFloat % 0.5 > 0)
                    return '\0';
        }

        // 小数点入力不可
        if (1 <= step && addedChar == '.')
            return '\0';

        return addedChar;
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

    /// <summary>
    /// Clears both hold timers so the next press steps at once again, and calls onChanged(true).
    /// Because PointerExit also lands here, leaving a button without pressing it notifies as well.
    /// </summary>
    void ButtonEnd()
    {
        buttonFirst = true;
        dateTimeButtonUp = null;
        dateTimeButtonDown = null;
        onChanged(true);
    }

    /// <summary>
    /// Puts defaultValue in the box and runs it through OnEdited like any other edit, reporting
    /// isByLoop as false.
    /// </summary>
    public void OnButtonDefault()
    {
        inputField.text = defaultValue;
        OnEdited(false);
    }

    /// <summary>
    /// Rounds to one decimal and always prints one: 2.349 gives Round(23.49) = 23, times 0.1, shown
    /// as 2.3, and 2 is shown as 2.0.
    /// </summary>
    public string ReText(float value)
    {
        return string.Format("{0:F1}", Mathf.Round(value * 10.0f) * 0.1f);
    }

    /// <summary>
    /// Sets the range, step and id that every check in this class reads, and writes the label as
    /// min, unit, ～, max, unit, so min 0, max 100 and unit s give 0s～100s.
    /// </summary>
    public void SetOption(OnChanged onChanged, string id, string value, float min, float max, float step, string defaultValue, string unit)
    {
        this.onChanged = onChanged;
        this.id = id;
        this.step = step;
        this.min = min;
        this.max = max;
        this.defaultValue = defaultValue;

        transform.Find("TextDescription").GetComponent<Text>().text = min + unit + "～" + max + unit;
        transform.Find("InputNumeric").GetComponent<InputField>().text = value;
        transform.Find("TextUnit").GetComponent<Text>().text = unit;
    }

    bool IsFullOff
    {
        get
        {
            return Array.IndexOf(arrayFullOff, id) >= 0;
        }
    }

    /// <summary>
    /// True when max is 0 or below, so the range runs into negative numbers and the OFF and FULL
    /// ends are swapped.
    /// </summary>
    bool IsFullRev
    {
        get
        {
            // 設定値が0～-100の場合
            return max <= 0;
        }
    }

    bool IsZeroOff
    {
        get
        {
            return Array.IndexOf(arrayZeroOff, id) >= 0;
        }
    }

    bool IsZeroNormal
    {
        get
        {
            return Array.IndexOf(arrayZeroNormal, id) >= 0;
        }
    }

    bool IsFullAuto
    {
        get
        {
            return Array.IndexOf(arrayZeroAuto, id) >= 0;
        }
    }

    bool IsZeroNone
    {
        get
        {
            return Array.IndexOf(arrayZeroNone , id) >= 0;
        }
    }

    bool IsMinOff
    {
        get
        {
            return Array.IndexOf(arrayMinOff, id) >= 0;
        }
    }

    /// <summary>
    /// Returns the box text with any of the words or their prefixes replaced by a number. Plain
    /// numbers, and OFF in a box with none of the OFF lists, come back unchanged.
    /// </summary>
    public string Value
    {
        get
        {
            var text = inputField.text;
            if (text == "O" || text == "OF" || text == "OFF")
            {
                if (IsFullOff)
                {
                    if (IsFullRev)
                        return max.ToString();
                    else
                        return min.ToString();
                }
                else if (IsZeroOff)
                    return 0.ToString();
                else if (IsMinOff)
                    return min.ToString();
            }
            else if (text == "A" || text == "AU" || text == "AUT" || text == "AUTO"
                || text == "N" || text == "NO" || text == "NOR" || text == "NORM" || text == "NORMA" || text == "NORMAL"
                || text == "NON" || text == "NONE")
                return 0.ToString();
            else if (text == "F" || text == "FU" || text == "FUL" || text == "FULL")
            {
                if (IsFullRev)
                    return min.ToString();
                else
                    return max.ToString();
            }
                
            return text;
        }
    }

}

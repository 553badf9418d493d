/*
 * Edits a title limited to 32 printable ASCII characters, shown on two lines by inserting a line
 * break after the sixteenth character. Keystrokes that would break the limit are dropped. When
 * editing ends, the title either notifies onChanged(false) or shows an alert. Text reads the title
 * back without the break, padded with spaces to 32.
 */
using UnityEngine;
using System;
using System.Text;
using UnityEngine.UI;

public class InputTitleFrame : MonoBehaviour
{
    public delegate void OnChanged(bool isByLoop);
    public OnChanged onChanged;

    public void Start()
    {
        var titleInputField = transform.Find("InputTitle").GetComponent<InputField>();
        titleInputField.onValidateInput += new InputField.OnValidateInput(MyValidate);

        Text textAlert = transform.Find("TextAlert").GetComponent<Text>();
        var inputField = GetComponentInChildren<InputField>();

        GetComponentInChildren<InputField>().onEndEdit.AddListener(d =>
        {
            if (IsTitleStringOK(inputField.text))
                onChanged(false);
            else
                textAlert.text = "入力が不正です、32文字を超えていないか、ASCII以外の文字が使われていないか確認してください。";
        });
        GetComponentInChildren<InputField>().onValueChanged.AddListener(d =>
        {
            // Changing the text here fires this listener again, but the break now exists, so it
            // stops after one insert. Any edit also clears the alert.
            if (inputField.text.Length > 16 && inputField.text.IndexOf('\n') < 0)
                inputField.text = inputField.text.Insert(16, "\n");
            textAlert.text = "";
        });
    }

    public string Text
    {
        get
        {
            return GetComponentInChildren<InputField>().text.Replace("\n", "").PadRight(32, ' ');
        }

        set
        {
            InputField inputField = GetComponentInChildren<InputField>();
            inputField.text = value;
            if (inputField.text.Length > 16 && inputField.text.IndexOf('\n') < 0)
                inputField.text = inputField.text.Insert(16, "\n");
        }
    }

    char MyValidate(string input, int charIndex, char addedChar)
    {
        if (IsTitleStringOK(GetComponentInChildren<InputField>().text + addedChar.ToString()))
            return addedChar;

        return '\0';
    }

    public static bool IsTitleStringOK(string title)
    {
        // 33 allows 32 characters plus the inserted line break.
        if (title.Length > 33)
            return false;

        foreach (byte b in Encoding.UTF8.GetBytes(title))
        {
            if (b == 0x0a) continue;
            // Any non-ASCII character encodes to bytes of 0x80 or above, so it fails here, along
            // with every control character except the line break.
            if (b < 0x20 || 0x7e < b)
                return false;
        }

        return true;
    }
}

/*
 * Shows the editors for the tree row picked in TreeContent.Focus. It clears earlier editors,
 * clones numeric, title, aspect or dropdown controls from a Template child, stacks them, and fills
 * them from DataStore under an ID rewritten for the current pattern and input. Each editor reports
 * changes through ChangedChild to the changed delegate. GetMessageBody later reads the first
 * clone, named input_0, or the dropdown back into a string. SetCurrent changes the pattern and
 * input numbers and redraws the current row.
 */
using UnityEngine;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Linq;
using UnityEngine.UI;
using Ookii.Dialogs;

public class OptionFrame : MonoBehaviour
{
    public delegate void Changed(bool isByLoop);
    public Changed changed;

    int currentPatternID = 0;
    int currentInputID = 0;
    TreeContent currentTreeContent = null;

    /// <summary>
    /// A null argument redraws the row already shown, so the first call needs a row.
    /// </summary>
    public void ShowTreeContent(TreeContent treeContent = null)
    {
        if (treeContent != null)
            currentTreeContent = treeContent;

        var data = DataStore.GetInstance().Data;
        var option = currentTreeContent.optionItem;

        Transform template = transform.Find("Template");

        string treeId = currentTreeContent.treeItem.ID;
        // Stored values are looked up with this rewritten ID, while the numeric editor gets the
        // plain tree ID, which picks its word lists.
        string rewritedId = HevData.RewriteInputID(HevData.RewritePatternID(treeId, currentPatternID, currentInputID), currentInputID);

        ObjectReset();
        int inputNum = 0;
        // Clones are named input_0, input_1 and so on in creation order, and each sits 50 units
        // below the one before.
        GameObject CloneUnderChild(string name)
        {
            var t = Instantiate(template.Find(name), transform);
            t.name = "input_" + inputNum;
            t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y - inputNum * 50, t.localPosition.z);
            inputNum++;
            return t.gameObject;
        }

        if (option.isNumeric)
        {
            var inputNumericFrameGameObject = CloneUnderChild("InputNumericFrame");

            var inputNumericFrame = inputNumericFrameGameObject.transform.GetComponent<InputNumericFrame>();
            // Stored and default values go through ScaledValue before display, and GetMessageBody
            // reverses this with UnscaledValue.
            inputNumericFrame.SetOption(
                ChangedChild,
                treeId,
                MyDatabase.GetInstance().ScaledValue(treeId, data[rewritedId]),
                option.startv, option.endv, option.intervalv,
                MyDatabase.GetInstance().ScaledValue(treeId, DataStore.GetInstance().defaultData[rewritedId]),
                option.unit);
        }
        if (option.isString)
        {
            var inputTitleFrame = CloneUnderChild("InputTitleFrame")
                .GetComponent<InputTitleFrame>();
            inputTitleFrame.onChanged = new InputTitleFrame.OnChanged(ChangedChild);
            // The title is stored under its own key, rewritten only for the input number and not
            // under rewritedId.
            inputTitleFrame.Text = data[HevData.RewriteInputID("i0Fc", currentInputID)];
        }
        if (option.isAspect)
        {
            CloneUnderChild("InputAspectFrame")
                .GetComponent<InputAspectFrame>()
                .SetOption(ChangedChild, data[rewritedId], option.startv, option.endv, option.intervalv);
        }

        if (option.dictSelectable != null)
        {
            var dropdown = CloneUnderChild("Dropdown").GetComponent<Dropdown>();

            var texts = option.dictSelectable.Values.ToArray();
            var pairs = option.dictSelectable.ToArray();
            int selectedValue = -1;
            // texts and pairs both come from the same dictionary, so index i names the same entry
            // in both. The entry whose key equals the stored value, compared as integers, is
            // selected, or the first entry if none does.
            for (int i = 0; i < pairs.Length; i++)
            {
                dropdown.options.Add(new Dropdown.OptionData(texts[i]));
                if (int.Parse(pairs[i].Key) == int.Parse(data[rewritedId]))
                    selectedValue = i;
            }

            dropdown.value = selectedValue >= 0 ? selectedValue : 0;
            dropdown.onValueChanged.AddListener(delegate { OnDropdownChanged(); });
        }

        if (option.listNumbers != null && !option.isAspect)
        {
            // These extra boxes get no SetOption call, so they keep the component's own id, range
            // and step, and each shows the same stored value.
            foreach (string str in option.listNumbers)
            {
                GameObject inputNumericFrameGameObject = CloneUnderChild("InputNumericFrame");

                var inputNumeric = inputNumericFrameGameObject.transform.Find("InputNumeric").GetComponent<InputField>();
                var inputNumericFrame = inputNumericFrameGameObject.GetComponent<InputNumericFrame>();

                inputNumericFrame.onChanged = new InputNumericFrame.OnChanged(ChangedChild);
                inputNumeric.text = data[rewritedId];
            }
        }
    }

    public void SetCurrent(int patternID, int inputID)
    {
        this.currentPatternID = patternID;
        this.currentInputID = inputID;

        if (currentTreeContent != null)
            ShowTreeContent();
    }

    public void ObjectReset()
    {
        Transform template = transform.Find("Template");
        // Enumerating a Transform yields its direct children, so every child except Template is
        // destroyed.
        foreach (Transform obj in GetComponentInChildren<Transform>())
        {
            if (obj.name != template.name)
                Destroy(obj.gameObject);
        }
    }

    public string GetMessageBody()
    {
        OptionItem op = currentTreeContent.optionItem;

        if (op.dictSelectable != null)
        {
            // Dropdown
            var dropdown = GetComponentInChildren<Dropdown>();
            var keys = op.dictSelectable.Keys.ToArray();
            // The dropdown index maps back to the key at the same position, the order
            // ShowTreeContent used to fill it.
            return keys[dropdown.value];
        }
        else
        {
            if (op.isString)
            {
                return transform.Find("input_0").GetComponent<InputTitleFrame>().Text;
            }
            else if (op.isAspect)
            {
                return transform.Find("input_0").GetComponent<InputAspectFrame>().Text;
            }
            else
            {
                // 通常の数字ボックス
                float fv;
                string text = transform.Find("input_0").GetComponent<InputNumericFrame>().Value;

                // A box left holding a word that Value does not map sends +0000.
                if (!float.TryParse(text, out fv))
                    return "+0000";
                else
                    return MyDatabase.GetInstance().UnscaledValue(currentTreeContent.treeItem.ID, text);
            }
        }
    }

    public TreeContent CurrentTreeContent
    {
        get
        {
            return currentTreeContent;
        }
    }

    public void OnDropdownChanged()
    {
        ChangedChild(false);
    }

    void ChangedChild(bool isByLoop)
    {
        changed(isByLoop);
    }
}

using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Objects that both scenes hold under their Canvas: the option popup, the progress frame, the
/// layout editor's window and its template. Sizes and positions are in canvas units (800x450
/// reference); a localPosition is the centre relative to the parent's centre.
/// </summary>
public static class SharedScene
{
    /// <summary>
    /// Canvas/HevOptionPopup, built inactive: HevOptionPopup.Setup activates it, its Start builds
    /// the trees and hides it again.
    /// </summary>
    public static GameObject BuildOptionPopup(Transform canvas)
    {
        var popupObject = SceneUtil.Child(canvas, "HevOptionPopup");
        popupObject.SetActive(false);
        // IsMouseInCheck and MoveClamped take the centre and size from here, in an 800x450 frame
        // centred on the mouse point (400, 225): here the mouse area x 220..580, y 25..425.
        SetRect(popupObject, 0, 0, 360, 400);
        var popup = popupObject.AddComponent<HevOptionPopup>();

        var sortChanger = SceneUtil.Child(popupObject.transform, "CanvasSortChanger");
        sortChanger.AddComponent<Canvas>();
        SetRect(sortChanger, 0, 0, 360, 400);

        // Category toggles, one on at a time; Pattern is on as the popup starts with the pattern tree.
        var toggleCategory = SceneUtil.Child<ToggleGroup>(sortChanger.transform, "ToggleCategory");
        var toggleInput = CategoryToggle(toggleCategory, "Input", false);
        var toggleOutput = CategoryToggle(toggleCategory, "Output", false);
        var togglePattern = CategoryToggle(toggleCategory, "Pattern", true);
        toggleInput.onValueChanged.AddListener(popup.OnTypeInput);
        toggleOutput.onValueChanged.AddListener(popup.OnTypeOutput);
        togglePattern.onValueChanged.AddListener(popup.OnTypePattern);

        // Pattern and input choice; Start fills the options.
        var selectTarget = SceneUtil.Child(sortChanger.transform, "SelectTarget");
        SceneUtil.Child<Dropdown>(selectTarget.transform, "DropdownPattern").onValueChanged.AddListener(_ => popup.OnSelectChange());
        SceneUtil.Child<Dropdown>(selectTarget.transform, "DropdownInput").onValueChanged.AddListener(_ => popup.OnSelectChange());

        // Start copies TreeviewBase three times (input, output, pattern).
        var treeviewFrame = SceneUtil.Child(sortChanger.transform, "TreeviewFrame");
        BuildTreeview(treeviewFrame.transform);

        BuildOptionFrame(sortChanger.transform);

        SceneUtil.Child<Button>(sortChanger.transform, "ButtonClose");
        return popupObject;
    }

    /// <summary>
    /// Canvas/ProgressFrame, built inactive: the scene activates it, its Start hides it again.
    /// </summary>
    public static GameObject BuildProgressFrame(Transform canvas)
    {
        var frameObject = SceneUtil.Child(canvas, "ProgressFrame");
        frameObject.SetActive(false);
        SetRect(frameObject, 0, 0, 700, 200);
        frameObject.AddComponent<ProgressFrame>();

        var sortChanger = SceneUtil.Child(frameObject.transform, "CanvasSortChanger");
        sortChanger.AddComponent<Canvas>();
        SceneUtil.Child<Text>(sortChanger.transform, "TextDescription");
        // Set sizes the bar from the frame's width.
        var barFrame = SceneUtil.Child<Image>(sortChanger.transform, "ImageBarFrame");
        SetRect(barFrame.gameObject, 0, 0, 600, 30);
        var bar = SceneUtil.Child<Image>(barFrame.transform, "ImageBar");
        SetRect(bar.gameObject, 0, 0, 600, 30);
        SceneUtil.Child<Text>(sortChanger.transform, "TextResult");
        SceneUtil.Child<Button>(sortChanger.transform, "ButtonResult");
        return frameObject;
    }

    /// <summary>
    /// Canvas/Blocker: what a Dropdown puts over the canvas while its list is open. While it exists
    /// HevOptionPopup.IsMouseInCheck counts every point as inside the popup, so a scene holds it
    /// only to stand for an open list.
    /// </summary>
    public static GameObject BuildBlocker(Transform canvas)
    {
        var blocker = SceneUtil.Child(canvas, "Blocker");
        SetRect(blocker, 0, 0, 800, 450);
        blocker.AddComponent<Canvas>();
        blocker.AddComponent<Image>();
        blocker.AddComponent<Button>();
        return blocker;
    }

    /// <summary>
    /// A layout window template, built inactive under parent (the area its copies move in: its
    /// sizeDelta is the mother size, its centre the origin). Each copy's Start and Update fill the
    /// sizes and positions.
    /// </summary>
    public static GameObject BuildControlTarget(Transform parent, string name)
    {
        var targetObject = SceneUtil.Child(parent, name);
        targetObject.SetActive(false);
        targetObject.AddComponent<ControlTarget>().parent = parent.gameObject;

        var canvas = SceneUtil.Child(targetObject.transform, "Canvas");
        canvas.AddComponent<Canvas>();
        SceneUtil.Child(canvas.transform, "ImageResizeMarkFrame");
        SceneUtil.Child<Image>(canvas.transform, "ImageBackgroundBorder");
        SceneUtil.Child<Image>(canvas.transform, "ImageBackground");

        var titleFrame = SceneUtil.Child(canvas.transform, "TitleFrame");
        SceneUtil.Child<Image>(titleFrame.transform, "ImageBackground");
        SceneUtil.Child<TextMeshProUGUI>(titleFrame.transform, "TextTitle");

        var soundFrame = SceneUtil.Child(canvas.transform, "SoundFrame");
        SceneUtil.Child<Image>(soundFrame.transform, "ImageSoundL");
        SceneUtil.Child<Image>(soundFrame.transform, "ImageSoundR");

        SceneUtil.Child<Text>(canvas.transform, "TextName");
        return targetObject;
    }

    /// <summary>
    /// The layout editor under parent, as TestUIControl: the windows' area, the template that Start
    /// copies four times, the priority rows and the background. Built inactive.
    /// </summary>
    public static GameObject BuildTestUIControl(Transform parent)
    {
        var controlObject = SceneUtil.Child(parent, "TestUIControl");
        controlObject.SetActive(false);
        SetRect(controlObject, 0, 0, 800, 450);
        controlObject.AddComponent<TestUIControl>();

        var sortChanger = SceneUtil.Child(controlObject.transform, "CanvasSortChanger");
        sortChanger.AddComponent<Canvas>();
        SetRect(sortChanger, 0, 0, 800, 450);

        var background = SceneUtil.Child<Image>(sortChanger.transform, "CanvasBackground");
        SetRect(background.gameObject, 0, 0, 800, 450);

        // The windows' positions are measured from this area's corner, the mouse in canvas units.
        var controls = SceneUtil.Child(sortChanger.transform, "Controls");
        SetRect(controls, 0, 0, 800, 450);
        BuildControlTarget(controls.transform, "ControlTargetBase");

        // Four rows, top first. Its hit test, like the popup's, takes the mouse less (400, 225) as
        // the centre's frame: this rect is the mouse area x 700..780, y 20..180 (lower right).
        var priority = SceneUtil.Child(sortChanger.transform, "PriorityControl");
        SetRect(priority, 340, -125, 80, 160);
        for (int i = 0; i < 4; i++)
        {
            var row = SceneUtil.Child<Image>(priority.transform, "Row" + i);
            SetRect(row.gameObject, 0, 60 - i * 40, 80, 40);
        }
        priority.AddComponent<PriorityControl>();
        return controlObject;
    }

    static Toggle CategoryToggle(ToggleGroup group, string name, bool isOn)
    {
        var toggle = SceneUtil.Child<Toggle>(group.transform, name);
        toggle.isOn = isOn;
        toggle.group = group;
        return toggle;
    }

    /// <summary>
    /// TreeviewBase (inactive template): a scroll view whose Content gets the rows, and the row
    /// template BaseContent (inactive).
    /// </summary>
    static void BuildTreeview(Transform treeviewFrame)
    {
        var treeview = SceneUtil.Child(treeviewFrame, "TreeviewBase");
        treeview.SetActive(false);
        SetRect(treeview, 0, 0, 200, 330);
        treeview.AddComponent<MyTreeview>();

        var scrollView = SceneUtil.Child(treeview.transform, "Scroll View");
        SetRect(scrollView, 0, 0, 200, 330);
        var scrollRect = scrollView.AddComponent<ScrollRect>();
        var viewport = SceneUtil.Child(scrollView.transform, "Viewport");
        SetRect(viewport, 0, 0, 200, 330);
        var content = SceneUtil.Child(viewport.transform, "Content");
        SetRect(content, 0, 0, 200, 0);

        var baseContent = SceneUtil.Child(treeview.transform, "BaseContent");
        baseContent.SetActive(false);
        SetRect(baseContent, 0, 0, 200, 18);
        var background = SceneUtil.Child<Image>(baseContent.transform, "Background");
        SetRect(background.gameObject, 0, 0, 200, 18);
        SceneUtil.Child<Text>(baseContent.transform, "Text");
        baseContent.AddComponent<TreeContent>();
    }

    /// <summary>
    /// OptionFrame with its inactive Template, whose children ShowTreeContent copies as input_N.
    /// </summary>
    static void BuildOptionFrame(Transform sortChanger)
    {
        var optionFrame = SceneUtil.Child(sortChanger, "OptionFrame");
        SetRect(optionFrame, 90, 0, 160, 330);
        optionFrame.AddComponent<OptionFrame>();

        var template = SceneUtil.Child(optionFrame.transform, "Template");
        template.SetActive(false);

        // Numeric box: end of edit goes to OnEdited(false), in each copy.
        var numeric = SceneUtil.Child(template.transform, "InputNumericFrame");
        SetRect(numeric, 0, 140, 160, 40);
        var numericEndEdit = numeric.AddComponent<NumericEndEdit>();
        numericEndEdit.frame = numeric.AddComponent<InputNumericFrame>();
        numericEndEdit.field = SceneUtil.Child<InputField>(numeric.transform, "InputNumeric");
        SceneUtil.Child<Button>(numeric.transform, "ButtonUp");
        SceneUtil.Child<Button>(numeric.transform, "ButtonDown");
        SceneUtil.Child<Button>(numeric.transform, "ButtonDefault");
        SceneUtil.Child<Text>(numeric.transform, "TextDescription");
        SceneUtil.Child<Text>(numeric.transform, "TextUnit");

        // Title box.
        var title = SceneUtil.Child(template.transform, "InputTitleFrame");
        SetRect(title, 0, 140, 160, 40);
        SceneUtil.Child<InputField>(title.transform, "InputTitle");
        SceneUtil.Child<Text>(title.transform, "TextAlert");
        title.AddComponent<InputTitleFrame>();

        // Aspect: preset dropdown or a percentage along one axis, each pair of toggles one at a time.
        var aspect = SceneUtil.Child(template.transform, "InputAspectFrame");
        SetRect(aspect, 0, 140, 160, 40);
        SceneUtil.Child<Dropdown>(aspect.transform, "Dropdown");
        var methodGroup = SceneUtil.Child<ToggleGroup>(aspect.transform, "ToggleGroup");
        GroupToggle(methodGroup, "ToggleTemplate", true);
        GroupToggle(methodGroup, "ToggleInput", false);
        var inputFrame = SceneUtil.Child(aspect.transform, "InputFrame");
        var axisGroup = SceneUtil.Child<ToggleGroup>(inputFrame.transform, "ToggleGroup");
        GroupToggle(axisGroup, "ToggleVertical", true);
        GroupToggle(axisGroup, "ToggleHorizontal", false);
        SceneUtil.Child<InputField>(inputFrame.transform, "InputField");
        SceneUtil.Child<Button>(inputFrame.transform, "ButtonUp");
        SceneUtil.Child<Button>(inputFrame.transform, "ButtonDown");
        aspect.AddComponent<InputAspectFrame>();

        // Choice list.
        var dropdown = SceneUtil.Child<Dropdown>(template.transform, "Dropdown");
        SetRect(dropdown.gameObject, 0, 140, 160, 30);
    }

    static void GroupToggle(ToggleGroup group, string name, bool isOn)
    {
        var toggle = SceneUtil.Child<Toggle>(group.transform, name);
        toggle.isOn = isOn;
        toggle.group = group;
    }

    /// <summary>Centre relative to the parent's centre, and size, in canvas units.</summary>
    internal static void SetRect(GameObject gameObject, float x, float y, float width, float height)
    {
        var rect = gameObject.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(x, y, 0);
        rect.sizeDelta = new Vector2(width, height);
    }
}

/// <summary>
/// The numeric box's end-of-edit call to InputNumericFrame.OnEdited(false), which the scene file
/// holds as a serialized listener that each copy of the template gets. Listeners added in code are
/// not copied by Instantiate, so this component (copied, with its references to the copy) adds it
/// when the copy wakes.
/// </summary>
public class NumericEndEdit : MonoBehaviour
{
    public InputField field;
    public InputNumericFrame frame;

    void Awake()
    {
        field.onEndEdit.AddListener(_ => frame.OnEdited(false));
    }
}

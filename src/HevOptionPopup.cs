/*
 * Runs a single draggable options popup with three tree views (input, output, pattern), a category
 * toggle group, and pattern and input dropdowns that pick which slot edits apply to. Setup
 * activates the popup under the scene canvas so Unity runs Start, which builds the tree views from
 * MyDatabase, fills the dropdowns and hides the popup again; it is then shown through SetActive or
 * ActiveByID. ShowTreeContent hands a tree item to the child OptionFrame and routes its edits back
 * into OnValueChanged. OnValueChanged rewrites the item's ID for the current pattern and input,
 * stores the new body in DataStore and sends it through HevConnect while connected. The instance
 * and canvas are static, so only one popup may exist at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class HevOptionPopup : MonoBehaviour
{
    /// <summary>
    /// Set once by Start and not cleared anywhere in this class, so GetInstance returns null until
    /// the popup has been activated once.
    /// </summary>
    private static HevOptionPopup instance;
    /// <summary>
    /// Assigned by Setup and read by IsMouseInCheck, so Setup must run before that check.
    /// </summary>
    static GameObject controlCanvas;

    private SqliteDatabase db;
    private GameObject treeviewInput;
    private GameObject treeviewOutput;
    private GameObject treeviewPattern;
    /// <summary>
    /// MoveClamped and IsMouseInCheck both assume a canvas of this size with its origin at the
    /// centre.
    /// </summary>
    private const int CANVAS_WIDTH = 800;  // Canvasオブジェクトの定義サイズ
    private const int CANVAS_HEIGHT = 450; // CanvasSortChangerの座標設定に影響が出てるので一緒に変更忘れずに

    /// <summary>
    /// Category under the last tracked press: 0 input, 1 output, 2 pattern, -1 none; read on
    /// release to choose which toggle to turn on.
    /// </summary>
    private int nextCategory = 0;
    /// <summary>
    /// Time of the press being tracked, or null when none is in progress, which also stops a second
    /// press from restarting the timer.
    /// </summary>
    private float? mouseDownedTime;
    /// <summary>
    /// Update only tracks presses while this is true; ActiveByID clears it for input and output IDs
    /// and sets it for every other ID.
    /// </summary>
    private bool patternDelay; // パターン設定がされるまで遅延させるフラグ
    /// <summary>
    /// Offset from the popup's position to the pointer at drag start, so the grab point stays under
    /// the cursor while dragging.
    /// </summary>
    private Vector2 dragHoldPosition;

    public static HevOptionPopup GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Activating the inactive child is what lets Unity run Start on it; Start then hides it again.
    /// </summary>
    public static void Setup()
    {
        controlCanvas = GameObject.Find("Canvas");
        controlCanvas.transform.Find("HevOptionPopup").gameObject.SetActive(true);
    }

    // Start is called before the first frame update
    void Start()
    {
        // A second instance throws here before changing any state, leaving the first one
        // registered.
        if (instance != null)
        {
            throw new Exception("Hev option popupは2つ以上同時にゲームオブジェクトにできません");
        }
        instance = this;

        // treeview生成
        MyDatabase myDatabase = MyDatabase.GetInstance();

        // Each tree view is a copy of the TreeviewBase template placed in the same frame and
        // filled with the tree built for its category.
        var treeItemFrame = transform.Find("CanvasSortChanger").Find("TreeviewFrame");
        var treeviewTemplate = treeItemFrame.Find("TreeviewBase");

        treeviewInput = Instantiate(treeviewTemplate.gameObject, treeItemFrame);
        var treeItemInput = myDatabase.CreateTreeItem("input");

        treeviewOutput = Instantiate(treeviewTemplate.gameObject, treeItemFrame);
        var treeItemOutput = myDatabase.CreateTreeItem("output");

        treeviewPattern = Instantiate(treeviewTemplate.gameObject, treeItemFrame);
        var treeItemPattern = myDatabase.CreateTreeItem("pattern");

        treeviewInput.GetComponent<MyTreeview>().Apply(treeItemInput);
        treeviewOutput.GetComponent<MyTreeview>().Apply(treeItemOutput);
        treeviewPattern.GetComponent<MyTreeview>().Apply(treeItemPattern);

        var selectTarget = transform.Find("CanvasSortChanger").Find("SelectTarget");

        {
            // Pattern
            var dropdownPattern = selectTarget.Find("DropdownPattern").GetComponent<Dropdown>();
            // Options are labelled from 1 while the dropdown value stays zero-based;
            // CurrentPattern adds one to convert.
            for (var i = 0; i < HevData.LAYOUT_NUM; ++i)  // pattern数はここで決定
            {
                dropdownPattern.options.Add(new Dropdown.OptionData((i + 1).ToString()));
            }

            // Dropdown raises onValueChanged only when the value actually differs, so stepping to
            // 1 and back to 0 makes listeners run for an initial selection that is already 0.
            dropdownPattern.value = 1;  // 値の変更通知用
            dropdownPattern.value = 0;  // 初期状態は入力1のため
        }

        {
            // Input
            var dropdownInput = selectTarget.Find("DropdownInput").GetComponent<Dropdown>();
            // Input options are also labelled from 1, but CurrentInput uses the zero-based value
            // directly, so label "1" is input 0.
            for (var i = 0; i < HevData.INPUT_NUM; ++i)  // input数はここで決定
            {
                dropdownInput.options.Add(new Dropdown.OptionData((i + 1).ToString()));
            }

            dropdownInput.value = 1; // 値の変更を通知

            // 初期状態は入力1
            dropdownInput.value = 0;
        }

        // Only the pattern view starts visible; the whole popup is then hidden.
        treeviewPattern.SetActive(true);
        treeviewOutput.SetActive(false);
        treeviewInput.SetActive(false);
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (patternDelay)
        {
            var toggleCategory = transform.Find("CanvasSortChanger").Find("ToggleCategory");
            var dropdownPattern = transform.Find("CanvasSortChanger").Find("SelectTarget").Find("DropdownPattern").GetComponent<Dropdown>();
            // Re-enabling here on every frame undoes the one-frame disable applied on a short
            // release further down.
            dropdownPattern.enabled = true; // ここで戻してもダメ
            // トグルのドラッグはリスナで検知できなさそうだからUpdateで（ドラッグの始まりをPointerDownでドラッグ可確定，EndDragのところでキャンセル解除）
            if (Input.GetMouseButtonDown(0) && mouseDownedTime == null)
            {
                // The timer starts for any press, even one that misses the toggles; the hold time
                // checked on release decides what follows.
                mouseDownedTime = Time.time;
                // Raycasts every UI element under the cursor and checks whether any of them
                // belongs to one of the three category toggles.
                var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
                eventDataCurrentPosition.position = Input.mousePosition;
                var results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

                if (results.Any(raycastResult => raycastResult.gameObject.transform.IsChildOf(toggleCategory.Find("Input"))))
                {
                    nextCategory = 0;
                }
                else if (results.Any(raycastResult => raycastResult.gameObject.transform.IsChildOf(toggleCategory.Find("Output"))))
                {
                    nextCategory = 1;
                }
                else if (results.Any(raycastResult => raycastResult.gameObject.transform.IsChildOf(toggleCategory.Find("Pattern"))))
                {
                    nextCategory = 2;
                }
                else
                {
                    nextCategory = -1;  // 該当なし
                }

                if (nextCategory >= 0)  // 該当なしじゃない場合
                {
                    // カテゴリー切り替えトグルを動かなくする → ドラッグしても動かないようにする
                    toggleCategory.Find("Input").GetComponent<Toggle>().enabled = false;
                    toggleCategory.Find("Output").GetComponent<Toggle>().enabled = false;
                    toggleCategory.Find("Pattern").GetComponent<Toggle>().enabled = false;
                }
            }
            // マウスを離し終わった時
            if (Input.GetMouseButtonUp(0))
            {
                // カテゴリー切り替えトグルをうごくようにする
                toggleCategory.Find("Input").GetComponent<Toggle>().enabled = true;
                toggleCategory.Find("Output").GetComponent<Toggle>().enabled = true;
                toggleCategory.Find("Pattern").GetComponent<Toggle>().enabled = true;

                if (mouseDownedTime != null)  // ドラッグが始まっていた時だけ処理
                {
                    // Example: pressed at 3.0 s and released at 4.2 s, the 1.2 s hold turns on the
                    // toggle stored in nextCategory; nothing is turned on when it is -1.
                    if (Time.time - mouseDownedTime.Value >= 1)  // 1秒押し続けてたらドラッグ成功判定したいのでパターン制御をやめる
                    {
                        if (nextCategory == 0)
                        {
                            toggleCategory.Find("Input").GetComponent<Toggle>().isOn = true;
                        }
                        else if (nextCategory == 1)
                        {
                            toggleCategory.Find("Output").GetComponent<Toggle>().isOn = true;
                        }
                        else if (nextCategory == 2)
                        {
                            toggleCategory.Find("Pattern").GetComponent<Toggle>().isOn = true;
                        }
                    }
                    else
                    {
                        // A shorter hold disables the pattern dropdown only until the next Update
                        // re-enables it at the top of this block.
                        dropdownPattern.enabled = false;  // 移動指示
                    }
                    mouseDownedTime = null; // ドラッグ終わってるのでnull
                }
            }
        }
    }

    public bool PatternDelay
    {
        set
        {
            patternDelay = value;
        }
    }

    /// <summary>
    /// A negative pattern or input leaves that dropdown as it is; pattern is one-based here because
    /// the CurrentPattern setter subtracts one. The current pair is pushed to OptionFrame before
    /// the visibility change, and passing a pattern also switches the category to Pattern.
    /// </summary>
    public void SetActive(bool flag, int pattern = -1, int input = -1)
    {
        if (pattern >= 0)
        {
            this.CurrentPattern = pattern;
        }
        if (input >= 0)
        {
            this.CurrentInput = input;
        }
        // The popup may still be hidden here, so inactive objects are searched too.
        GetComponentInChildren<OptionFrame>(true).SetCurrent(this.CurrentPattern, this.CurrentInput);
        gameObject.SetActive(flag);
        if (pattern >= 0)
        {
            transform.Find("CanvasSortChanger").Find("ToggleCategory").Find("Pattern").GetComponent<Toggle>().isOn = true;
        }
    }

    public bool GetActive()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Clamps the local position so the popup, taken as centred on its position, stays at least 10
    /// units inside the canvas. Example: a 400-wide popup allows x from -190 to 190, since (800 -
    /// 400) / 2 - 10 = 190.
    /// </summary>
    public void MoveClamped(Vector2 position)
    {
        var trans = GetComponent<RectTransform>();
        position.x = Math.Max(Math.Min(position.x, (CANVAS_WIDTH - trans.sizeDelta.x) / 2 - 10), (trans.sizeDelta.x - CANVAS_WIDTH) / 2 + 10);
        position.y = Math.Max(Math.Min(position.y, (CANVAS_HEIGHT - trans.sizeDelta.y) / 2 - 10), (trans.sizeDelta.y - CANVAS_HEIGHT) / 2 + 10);
        transform.localPosition = position;
    }

    // レイヤーでパターンが固定されているIDが指定された時それをアクティブにする
    // その他レイヤーでもパターン変更無しでそれをアクティブにする
    public void ActiveByID(string id)
    {
        // Shows the popup first without changing the pattern or input.
        SetActive(true);
        var treeviewInput = this.treeviewInput.GetComponent<MyTreeview>();
        var treeviewOutput = this.treeviewOutput.GetComponent<MyTreeview>();
        // This local hides the component's transform for the rest of the method.
        var transform = this.transform.Find("CanvasSortChanger").Find("ToggleCategory");

        // Input and output IDs turn press tracking off; any other ID turns it on, even when the
        // pattern tree lacks it and nothing gets focus.
        if (treeviewInput.IsHaveID(id))  // 入力レイヤー
        {
            transform.Find("Input").GetComponent<Toggle>().isOn = true;
            CurrentInput = HevData.GetInputByID(id);
            treeviewInput.SetFocus(id);
            patternDelay = false;
        }
        else if(treeviewOutput.IsHaveID(id))  // 出力レイヤー
        {
            transform.Find("Output").GetComponent<Toggle>().isOn = true;
            treeviewOutput.SetFocus(id);
            patternDelay = false;
        }
        else
        {
            var treeviewPattern = this.treeviewPattern.GetComponent<MyTreeview>();
            if (treeviewPattern.IsHaveID(id))  // パターンレイヤー
            {
                transform.Find("Pattern").GetComponent<Toggle>().isOn = true;
                // Both pattern and input are read back from the ID, so the dropdowns follow the
                // selected node.
                CurrentPattern = HevData.GetPatternByID(id);
                CurrentInput = HevData.GetInputByID(id); 
                treeviewPattern.SetFocus(id);
            }
            patternDelay = true;
        }
    }

    /// <summary>
    /// Converts position from a bottom-left origin to the centred canvas space by subtracting half
    /// the canvas size, so (400, 225) becomes (0, 0).
    /// </summary>
    public bool IsMouseInCheck(Vector2 position)
    {
        var rectTransform = this.GetComponent<RectTransform>();
        var positionOriginal = position - new Vector2(CANVAS_WIDTH / 2f, CANVAS_HEIGHT / 2f);
        // && binds tighter than ||, so the result is true whenever a Blocker child exists on the
        // canvas, and otherwise only when the point lies inside the popup's rectangle.
        return controlCanvas.transform.Find("Blocker")
            || rectTransform.localPosition.x - rectTransform.sizeDelta.x * 0.5f <= positionOriginal.x && positionOriginal.x <= rectTransform.localPosition.x + rectTransform.sizeDelta.x * 0.5f
            && rectTransform.localPosition.y - rectTransform.sizeDelta.y * 0.5f <= positionOriginal.y && positionOriginal.y <= rectTransform.localPosition.y + rectTransform.sizeDelta.y * 0.5f;
    }

    /// <summary>
    /// Wires OptionFrame's change callback to OnValueChanged before showing the content, so edits
    /// made there are stored and sent; unlike SetActive, this searches active children only.
    /// </summary>
    public void ShowTreeContent(TreeContent treeContent)
    {
        var optionFrame = GetComponentInChildren<OptionFrame>();
        optionFrame.changed = OnValueChanged;
        optionFrame.SetCurrent(this.CurrentPattern, this.CurrentInput);
        optionFrame.ShowTreeContent(treeContent);
    }

    /// <summary>
    /// A category toggle calls its handler when switching on and when switching off, so the old
    /// view is hidden and the new one shown, with the option frame cleared and tree focus reset
    /// either way.
    /// </summary>
    public void OnTypeInput(bool flag)
    {
        GetComponentInChildren<OptionFrame>().ObjectReset();
        treeviewInput.GetComponent<MyTreeview>().SetFocus(null);
        treeviewInput.SetActive(flag);
    }

    public void OnTypeOutput(bool flag)
    {
        GetComponentInChildren<OptionFrame>().ObjectReset();
        treeviewOutput.GetComponent<MyTreeview>().SetFocus(null);
        treeviewOutput.SetActive(flag);
    }

    public void OnTypePattern(bool flag)
    {
        GetComponentInChildren<OptionFrame>().ObjectReset();
        treeviewPattern.GetComponent<MyTreeview>().SetFocus(null);
        treeviewPattern.SetActive(flag);
    }

    public void OnToggleInputDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        
    }

    /// <summary>
    /// Input wins over output, and pattern is returned whenever neither of the first two toggles is
    /// on.
    /// </summary>
    private int NowToggleCategory
    {
        get
        {
            var transform = this.transform.Find("CanvasSortChanger").Find("ToggleCategory");
            if (transform.Find("Input").GetComponent<Toggle>().isOn)
            {
                return 0;
            }
            if (transform.Find("Output").GetComponent<Toggle>().isOn)
            {
                return 1;
            }
            return 2;
        }
    }

    /// <summary>
    /// Re-pushes the current dropdown pair to OptionFrame while leaving visibility unchanged.
    /// </summary>
    public void OnSelectChange()
    {
        this.SetActive(GetActive(), -1, -1);
    }


    /// <summary>
    /// Pattern numbers are one-based: dropdown index 0 reads as pattern 1, and assigning 3 selects
    /// index 2.
    /// </summary>
    private int CurrentPattern
    {
        get
        {
            return transform.Find("CanvasSortChanger").Find("SelectTarget").Find("DropdownPattern").GetComponent<Dropdown>().value + 1;
        }
        set
        {
            transform.Find("CanvasSortChanger").Find("SelectTarget").Find("DropdownPattern").GetComponent<Dropdown>().value = value - 1;
        }
    }

    /// <summary>
    /// Input numbers are the zero-based dropdown index, unchanged.
    /// </summary>
    private int CurrentInput
    {
        get
        {
            return transform.Find("CanvasSortChanger").Find("SelectTarget").Find("DropdownInput").GetComponent<Dropdown>().value;
        }
        set
        {
            transform.Find("CanvasSortChanger").Find("SelectTarget").Find("DropdownInput").GetComponent<Dropdown>().value = value;
        }
    }

    /// <summary>
    /// isByLoop chooses between SendLooping and Send; stored data is updated whether or not a
    /// connection is open.
    /// </summary>
    void OnValueChanged(bool isByLoop)
    {
        var optionFrame = GetComponentInChildren<OptionFrame>();
        var treeContent = optionFrame.CurrentTreeContent;
        // SelectFrameからデータを受け取る
        // パターンの方の値設定なら複製してからデータを書き込み
        // それ以外ならそのままデータを書き込み
        var id = treeviewPattern.activeSelf ? HevData.RewritePatternID(treeContent.treeItem.ID, this.CurrentPattern, this.CurrentInput) : HevData.RewriteInputID(treeContent.treeItem.ID, this.CurrentInput);
        var connect = HevConnect.GetInstance();
        var storeData = DataStore.GetInstance().Data;

        // IDs matching this one are handled as a set, with one entry per input under the current
        // pattern, all rewritten together.
        if (HevData.CompareSameID(id, "p0Ay"))
        {
            // 優先度操作
            string[] ids = Enumerable.Range(0, HevData.INPUT_NUM).Select((n) => HevData.RewritePatternID(id, this.CurrentPattern, n)).ToArray();

            // Every input's stored value and the edited body must parse as ints. Swap receives the
            // current input index and the new value, and its returned array is written back to
            // every input's entry.
            int[] priorities = PriorityControl.Swap(ids.Select((_id) => int.Parse(storeData[_id])).ToArray(), this.CurrentInput, int.Parse(optionFrame.GetMessageBody()));

            for (int i = 0; i < priorities.Length; ++i)
            {
                storeData[ids[i]] = HevData.IntBodyFormated(priorities[i], false);
            }
            // Each message is "#" plus the ID plus the body, and the entries for all inputs are
            // sent in one call.
            var messages = ids.Select((_id) => "#" + _id + storeData[_id]).ToArray();
            if (connect.IsConnect)
            {
                if (isByLoop)
                {
                    connect.SendLooping(messages);
                }
                else
                {
                    connect.Send(messages);
                }
            }
        }
        else
        {
            // A single ID is stored, logged and sent as one message in the same "#" + ID + body
            // form.
            storeData[id] = optionFrame.GetMessageBody();
            Debug.Log(id + "の変更" + optionFrame.GetMessageBody() + "(" + DataStore.GetInstance().ShowValue(id) + ")");

            var messageRaw = "#" + id + optionFrame.GetMessageBody();

            if (connect.IsConnect)
            {
                if (isByLoop)
                {
                    connect.SendLooping(new string[] { messageRaw });
                }
                else
                {
                    connect.Send(messageRaw);
                }
            }
        }
    }

    // ウィンドウ閉じる
    public void Close()
    {
        // Goes through SetActive, so the current pattern and input are pushed to OptionFrame again
        // before hiding.
        SetActive(false);
    }

    public void OnDragBegin(BaseEventData ev)
    {
        PointerEventData pointer = ev as PointerEventData;
        // The offset is taken in screen space; OnDrag subtracts it from each new pointer position.
        dragHoldPosition = pointer.position - new Vector2(transform.position.x, transform.position.y);
    }

    public void OnDrag(BaseEventData ev)
    {
        PointerEventData pointer = ev as PointerEventData;
        transform.position = pointer.position - dragHoldPosition;
    }
}

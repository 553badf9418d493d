/*
 * Drives the layout editing screen: it lights the pattern and input buttons, keeps the parameter
 * fields' IDs pointed at the current pattern and input, and sends pattern changes and copies
 * through confirmation panels. The selected pattern lives in MainManager.selectedPatternNumber.
 * Once a connection exists, Update reads it every frame to enable or disable buttons and to show
 * the editing notice. A pattern click goes through SelectPattern, which either opens the copy or
 * change confirmation or applies the change at once through CallChangePattern, and that ends in
 * UpdateLsFieldId. PatternChangeConfirmYes and CallCopyPattern finish the two confirmation flows.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// レイアウト画面の操作を管理する
/// </summary>
public class LayoutSetManager : MonoBehaviour
{
    /// <summary>
    /// Pattern number the pending change will switch to, where 0 means no pattern selected. It is
    /// kept so PatternChangeConfirmYes can replay the selection after the panel.
    /// </summary>
    public int patternChangeTargetNumber;   // パターン変更の確認で対象選択したパターン番号
    /// <summary>
    /// Destination of a pending copy; the source is the currently selected pattern.
    /// </summary>
    public int patternCopyTargetNumber;     // パターンコピーの確認で対象に選択したパターン番号
    /// <summary>
    /// Zero-based index into inputButtonBGs of the lit input. It is also passed to the field ID
    /// rewrites and read by LsFieldAction.FieldClickFunc.
    /// </summary>
    public int lsSelectedInputNum = 0;
    public GameObject lsLayoutButtonBg;
    public GameObject[] inputButtonBGs;         // INボタンのオンオフ
    public GameObject[] patternButtonBGs;       // パターンボタンのオンオフ
    public GameObject isCopyToggleBg;           // パターンコピー切り替えボタン
    /// <summary>
    /// Flipped only by IsCopyToggleChange, which keeps it in step with isCopyToggleBg.
    /// </summary>
    private bool isCopy = false;                // パターンコピーモードかを表すフラグ

    public GameObject isEditingAttentionText;       // 編集中パターンの通知テキスト

    public GameObject patternChangeConfirmPanel;    // パターン変更確認パネル
    public GameObject patternCopyConfirmPanel;      // パターンコピー確認パネル
    public Text patternCopyConfirmLabel;            // パターンコピーの確認パネルのテキスト

    /// <summary>
    /// Set once the MainManager reference has been fetched, so the scene search runs only on the
    /// first connected frame.
    /// </summary>
    private bool onceFlag = false;

    private MainManager mainManager;

    [Header("パターンを選択していない時に無効にするボタン群")]
    public Button[] buttons;

    [Header("入力タイトル設定ボタンのスクリプト")]
    public GpTextFieldAction gpTextFieldAction;

    public LsSubTabController lsTabController = null;   // 修正タブコントローラ

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (HevConnect.GetInstance().IsConnect)
        {
            if (!onceFlag)
            {
                mainManager = GameObject.Find("Main").GetComponent<MainManager>();
                onceFlag = true;
            }

            // Pattern 0 means nothing is selected: the buttons are disabled, the sub tab is forced
            // to page 0 and the input highlight falls back to the layout button. buttonsActive
            // makes each branch run only on the transition, not every frame.
            if (mainManager.selectedPatternNumber == 0)
            {
                if (buttonsActive)
                {
                    buttonsActive = false;
                    foreach (Button button in buttons) button.interactable = buttonsActive;
                    lsTabController.ActivePage(0);
                    LsLayoutButtonAction();
                }
            }
            else
            {
                if (!buttonsActive)
                {
                    buttonsActive = true;
                    foreach (Button button in buttons) button.interactable = buttonsActive;
                }
            }
        }

        // Runs even before a connection, when mainManager has not been fetched yet. The caught
        // exceptions leave the notice in its previous state for that frame.
        try
        {
            if (DataStore.GetInstance().IsEditing(mainManager.selectedPatternNumber))
            {
                isEditingAttentionText.SetActive(true);
            }
            else
            {
                isEditingAttentionText.SetActive(false);
            }
        }
        catch (System.InvalidOperationException)
        {
            //一周目に実行時にエラーを吐くので初期化前のこのタイミングで潰しとく
        }
        catch (System.NullReferenceException)
        {
            //アプリ終了時にも同様のエラー吐くので
        }
    }

    /// <summary>
    /// Starts true so the first connected frame with pattern 0 runs the disabling branch in Update.
    /// </summary>
    public bool buttonsActive = true;

    /// <summary>
    /// パターンコピーモードの切り替え
    /// </summary>
    public void IsCopyToggleChange()
    {
        if (isCopy)
        {
            isCopy = false;
            isCopyToggleBg.SetActive(false);
        }
        else
        {
            isCopy = true;
            isCopyToggleBg.SetActive(true);
        }
    }

    /// <summary>
    /// パターンを選択
    /// 変更が実行されているか・変更の済んでいないパターンが存在しているかを確認
    /// </summary>
    /// <param name="index"></param>
    public void SelectPattern(int index)
    {
        // In copy mode, a click on a different pattern only records the destination and opens the
        // confirmation. A click on the current pattern does nothing.
        if (isCopy)
        {
            if (mainManager.selectedPatternNumber != index)
            {
                patternCopyTargetNumber = index;
                SwitchPatternCopyConfirm(true);
            }
        }
        else
        {
            // A click on the pattern that is already selected deselects it: with pattern 2
            // selected, clicking 2 sets the target to 0 and clicking 3 sets it to 3.
            if (mainManager.selectedPatternNumber == index)
            {
                patternChangeTargetNumber = 0;
            }
            else
            {
                patternChangeTargetNumber = index;
            }
            Debug.Log("LS select pattern " + patternChangeTargetNumber);

            // Unsaved edits on the current pattern defer the change to the confirmation panel.
            // PatternChangeConfirmYes then calls back in here with the stored target.
            if (DataStore.GetInstance().IsEditing(mainManager.selectedPatternNumber))
            {
                SwitchPatternChangeConfirm(true);
            }
            else
            {
                // Only one pattern button is lit, and button i stands for pattern i+1, so a target
                // of 0 leaves all of them off.
                for (int i = 0; i < patternButtonBGs.Length; i++)
                {
                    patternButtonBGs[i].SetActive(false);
                }
                if (patternChangeTargetNumber >= 1)
                {
                    patternButtonBGs[patternChangeTargetNumber - 1].SetActive(true);
                }
                // The new number must be stored before CallChangePattern, which reads it from
                // MainManager.
                mainManager.selectedPatternNumber = patternChangeTargetNumber;
                CallChangePattern();
            }
        }
    }

    /// <summary>
    /// 選択されたパターンのボタンを光らせる
    /// </summary>
    /// <param name="pattern"></param>
    public void ChangePatternButtonBg(int pattern)
    {
        // Follows the same highlight rule as SelectPattern and also resets the test UI. Pattern 0
        // resets the test UI to pattern 1, and a negative value only clears the highlights.
        for (int i = 0; i < patternButtonBGs.Length; i++)
        {
            patternButtonBGs[i].SetActive(false);
        }
        if (pattern >= 1)
        {
            patternButtonBGs[pattern - 1].SetActive(true);
            // The test UI is found by walking Canvas/LayoutUIControl/TestUIControl by name on each
            // call, so renaming any of those objects breaks this lookup.
            GameObject.Find("Canvas").transform.Find("LayoutUIControl").Find("TestUIControl").gameObject.GetComponent<TestUIControl>().ResetPattern(pattern);
            Debug.Log("ResetPattern " + pattern.ToString());
        }
        else if(pattern == 0)
        {
            var testUIControl = GameObject.Find("Canvas").transform.Find("LayoutUIControl").Find("TestUIControl").gameObject.GetComponent<TestUIControl>();
            testUIControl.ResetPattern(1);
        }
    }

    /// <summary>
    /// 選択された入力のボタンを光らせる
    /// </summary>
    /// <param name="inputNum"></param>
    public void SelectInput(int inputNum)
    {
        // Selecting an input turns off the layout button highlight; LsLayoutButtonAction does the
        // reverse.
        lsLayoutButtonBg.SetActive(false);
        for (int i = 0; i < inputButtonBGs.Length; i++)
        {
            inputButtonBGs[i].SetActive(false);
        }
        // inputNum is zero-based and must be within inputButtonBGs; for example, 0 lights the
        // first IN button.
        inputButtonBGs[inputNum].SetActive(true);
        lsSelectedInputNum = inputNum;
        UpdateLsFieldId();
    }

    /// <summary>
    /// LsFieldActionのfieldIDのパターン、入力部分を置き換える
    /// </summary>
    public void UpdateLsFieldId()
    {
        // GetComponentsInChildren without includeInactive skips fields on inactive objects, so
        // those keep their old IDs until a later call finds them active.
        LsFieldAction[] lsFieldActions = transform.parent.Find("Panel").Find("LayoutPanel").Find("LsParameterTab").GetComponentsInChildren<LsFieldAction>();
        for (int i = 0; i < lsFieldActions.Length; i++)
        {
            // Field IDs are rewritten in place, so each call starts from the IDs the previous call
            // produced.
            lsFieldActions[i].fieldId = HevData.RewritePatternID(lsFieldActions[i].fieldId, mainManager.selectedPatternNumber, lsSelectedInputNum);
        }
        // The input title field gets only the input part rewritten, not the pattern.
        gpTextFieldAction.fieldId = HevData.RewriteInputID(gpTextFieldAction.fieldId, lsSelectedInputNum);
    }

    /// <summary>
    /// 全てのパターンのINボタンを元に戻す
    /// </summary>
    public void LsLayoutButtonAction()
    {
        // Clears every IN highlight; Update calls this when the pattern is deselected.
        for (int i = 0; i < inputButtonBGs.Length; i++)
        {
            inputButtonBGs[i].SetActive(false);
        }
        lsLayoutButtonBg.SetActive(true);
    }

    /// <summary>
    /// パターンの設定保存
    /// </summary>
    public void SavePatternParameters()
    {
        // Saves on the device first, then calls EditCancel for the same pattern, the same call the
        // change confirmation makes before switching.
        HevConnect.GetInstance().SavePattern(mainManager.selectedPatternNumber);
        DataStore.GetInstance().EditCancel(mainManager.selectedPatternNumber);
    }

    /// <summary>
    /// パターン変更の確認パネルの表示
    /// </summary>
    /// <param name="isActive"></param>
    public void SwitchPatternChangeConfirm(bool isActive)
    {
        patternChangeConfirmPanel.SetActive(isActive);
    }

    /// <summary>
    /// パターン変更の確認パネルの「はい」
    /// </summary>
    public void PatternChangeConfirmYes()
    {
        // EditCancel is called before SelectPattern repeats its IsEditing check on the same
        // current pattern.
        DataStore.GetInstance().EditCancel(mainManager.selectedPatternNumber);
        Debug.Log(patternChangeTargetNumber);
        // Replays the stored target, which was already resolved. A 0 stays 0, and any other value
        // differs from the current pattern, so it is kept as the target.
        SelectPattern(patternChangeTargetNumber);
    }

    /// <summary>
    /// 他のタブから転場してきた際の動作
    /// </summary>
    /// <param name="index"></param>
    public void SelectPatternFromOtherTab(int index)
    {
        // Leaving copy mode through the toggle keeps isCopyToggleBg in step. The current pattern's
        // edits are then discarded without changing the selection.
        if (isCopy)
        {
            IsCopyToggleChange();
        }
        DataStore.GetInstance().EditCancel(mainManager.selectedPatternNumber);
    }

    /// <summary>
    /// テスト用UIのパターンを変更する
    /// </summary>
    public void CallChangePattern()
    {
        //変更があった時に前のパターンの取得が終わっていなかった場合の対策
        if(mainManager.selectedPatternNumber >= 1)
        {
            // Only real patterns reset the test UI here; unlike in ChangePatternButtonBg, pattern
            // 0 leaves it as it is.
            GameObject.Find("Canvas").transform.Find("LayoutUIControl").Find("TestUIControl").gameObject.GetComponent<TestUIControl>().ResetPattern(mainManager.selectedPatternNumber);
        }

        // The device is told about the change only while connected. UpdateLsFieldId below runs
        // either way, so the fields follow the local selection.
        if (HevConnect.GetInstance().IsConnect)
        {
            HevConnect.GetInstance().ChangePattern(mainManager.selectedPatternNumber);
            Debug.Log("pattern " + mainManager.selectedPatternNumber + " called");
        }

        UpdateLsFieldId();
    }


    /// <summary>
    /// パターンコピーの確認パネルの表示
    /// </summary>
    /// <param name="isActive"></param>
    public void SwitchPatternCopyConfirm(bool isActive)
    {
        if (isActive)
        {
            // Built when the panel opens, with the current pattern as the source and
            // patternCopyTargetNumber as the destination.
            patternCopyConfirmLabel.text = "パターン " + mainManager.selectedPatternNumber +" をパターン " + patternCopyTargetNumber + " にコピーしますか？";
        }
        patternCopyConfirmPanel.SetActive(isActive);
    }

    /// <summary>
    /// パターンコピーを行う
    /// </summary>
    public void CallCopyPattern()
    {
        // Copies the selected pattern onto the stored target, then leaves copy mode; the selection
        // itself does not change.
        HevConnect.GetInstance().CopyPattern(mainManager.selectedPatternNumber, patternCopyTargetNumber);
        IsCopyToggleChange();
    }

    /// <summary>
    /// 入力画面表題が変わった際に呼ばれる
    /// </summary>
    public void TitleChange()
    {
        // Relights the current pattern and resets the test UI to it.
        ChangePatternButtonBg(mainManager.selectedPatternNumber);
    }
}

/*
 * Keeps its own selected pattern and input for the layout edit tab, lights the matching buttons
 * and retargets the parameter fields' IDs. Its numbers are separate from MainManager's.
 * GetAllPattern, SavePatternParameters and PatternCallButtonAction act on selectedPatternNumber as
 * it is stored here.
 */
using UnityEngine;

/// <summary>
/// レイアウト修正タブでの入力・パターン選択マネージャー
/// </summary>
public class LsSelectManager : MonoBehaviour
{
    /// <summary>
    /// Zero-based, the same index used for inputButtonBGs.
    /// </summary>
    public int selectedInputNumber;
    /// <summary>
    /// 1-based: SelectPattern stores its zero-based index plus one.
    /// </summary>
    public int selectedPatternNumber;
    public GameObject lsLayoutButtonBg;
    public GameObject[] inputButtonBGs;         //INボタンのオンオフ
    public GameObject[] patternButtonBGs;       //パターンボタンのオンオフ

    //アプリ起動時に、パターンを1として起動
    void Start()
    {
        SelectPattern(0);
    }

    /// <summary>
    /// パターン選択時の動作
    /// </summary>
    /// <param name="index"></param>
    public void SelectPattern(int index)
    {
        selectedPatternNumber = index + 1;
        for (int i = 0; i < patternButtonBGs.Length; i++)
        {
            patternButtonBGs[i].SetActive(false);
        }
        // index must be within patternButtonBGs; the button index and the pattern number differ by
        // one.
        patternButtonBGs[index].SetActive(true);
    }

    /// <summary>
    /// 入力選択時の動作
    /// </summary>
    /// <param name="index"></param>
    public void SelectInput(int index)
    {
        selectedInputNumber = index;
        lsLayoutButtonBg.SetActive(false);
        for (int i = 0; i < inputButtonBGs.Length; i++)
        {
            inputButtonBGs[i].SetActive(false);
        }
        inputButtonBGs[index].SetActive(true);
        // Only fields on active objects under LsParameterTab are found and rewritten.
        LsFieldAction[] lsFieldActions = transform.parent.Find("Panel").Find("LayoutPanel").Find("LsParameterTab").GetComponentsInChildren<LsFieldAction>();
        for (int i = 0; i < lsFieldActions.Length; i++)
        {
            string str = lsFieldActions[i].fieldId;
            // Pattern IDs get the selected pattern and input, e.g. "p1Ad" with index 2 becomes
            // "p1Cd"; input IDs get the input.
            lsFieldActions[i].fieldId = HevData.RewriteInputID(HevData.RewritePatternID(str, selectedPatternNumber, index), index);
        }
    }

    /// <summary>
    /// layoutボタン選択時の動作
    /// </summary>
    public void LsLayoutButtonAction()
    {
        for (int i = 0; i < inputButtonBGs.Length; i++)
        {
            inputButtonBGs[i].SetActive(false);
        }
        lsLayoutButtonBg.SetActive(true);
    }

    /// <summary>
    /// 全パターン情報を取得
    /// </summary>
    public void GetAllPattern()
    {
        HevConnect.GetInstance().RequestAll();
    }


    /// <summary>
    /// パターンのパラメータを保存
    /// </summary>
    public void SavePatternParameters()
    {
        // Saves the pattern held here, not MainManager's selection.
        HevConnect.GetInstance().SavePattern(selectedPatternNumber);
    }


    /// <summary>
    /// パターンを呼び出す
    /// </summary>
    public void PatternCallButtonAction()
    {
        Debug.Log("pattern " + selectedPatternNumber + " called");
        HevConnect.GetInstance().ChangePattern(selectedPatternNumber);
    }
}

/*
 * Shows one device parameter as text and, at the ends of its range, replaces the number with a
 * word such as OFF, FULL, AUTO, NONE or NORMAL. The ID is matched against fixed lists after it is
 * rewritten with pattern 0 and input 0, so one list entry covers every pattern. Start reads the
 * range from the database, and Update refreshes the text each frame from DataStore.
 * LayoutSetManager rewrites fieldId whenever the pattern or input changes. A click opens the
 * option popup for the ID as it stands for the current selection.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// レイアウトでのフィールドの動作管理
/// </summary>
public class LsFieldAction : MonoBehaviour
{
    /// <summary>
    /// Rewritten in place by LayoutSetManager and LsSelectManager. A first character of 'i' marks
    /// an input ID; anything else is treated as a pattern ID.
    /// </summary>
    public string fieldId = "";
    public Text fieldText;
    /// <summary>
    /// Range read in Start from startv and endv. It stays 0 when the field is in no list or has no
    /// matching row.
    /// </summary>
    public float min;
    public float max;
    /// <summary>
    /// Last number parsed from the displayed text, compared against min and max.
    /// </summary>
    public float nowValue;

    //フル・オフで判定するフィールド
    private string[] arrayFullOff = new string[] { "p0Ad", "p0Ae", "p0Af", "p0Ag", "p0Ah", "p0Av", "i1Fa", "i2Fa", "i3Fa", "i4Fa" };
    //フル・オフの判定が逆向きになるフィールド
    private string[] minusFullOff = new string[] { "p0Ae", "p0Ag" };
    //ゼロで判定するフィールド
    private string[] arrayZeroOff = new string[] { "p0Ab", "p0Ac", "p0Al", "p0Am", "p0At", "p0Au" };
    //ゼロで判定するNormalパターンのフィールド
    private string[] arrayZeroNormal = new string[] { "p0Ak" , "p0As"};
    //フル・オートで判定するフィールド
    private string[] arrayZeroAuto = new string[] { "p0Ap", "p0Aq" };
    //ゼロだとナンになるフィールド
    private string[] arrayZeroNone = new string[] { "p0Aa"};

    /// <summary>
    /// Fields shown as OFF at or below min, with no FULL end.
    /// </summary>
    private string[] arrayMinOff = new string[] { "p0Aw" };

    //このフィールドがフル・オフで判定するフィールドか
    public bool IsFullOff
    {
        get
        {
            // Input IDs are compared as they are, and pattern IDs only after normalization. The
            // other checks below always normalize.
            if (fieldId[0] == 'i')
            {
                return System.Array.IndexOf(arrayFullOff, fieldId) >= 0;
            }
            else
            {
                return System.Array.IndexOf(arrayFullOff, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
            }
        }
    }
    /// <summary>
    /// Both entries of minusFullOff also appear in arrayFullOff, and they only matter inside the
    /// IsFullOff branch of Update.
    /// </summary>
    private bool IsFullRev
    {
        get
        {
            return System.Array.IndexOf(minusFullOff, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
        }
    }
    private bool IsZeroOff
    {
        get
        {
            return System.Array.IndexOf(arrayZeroOff, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
        }
    }
    private bool IsZeroNormal
    {
        get
        {
            return System.Array.IndexOf(arrayZeroNormal, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
        }
    }
    private bool IsFullAuto
    {
        get
        {
            return System.Array.IndexOf(arrayZeroAuto, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
        }
    }
    private bool IsZeroNone
    {
        get
        {
            return System.Array.IndexOf(arrayZeroNone, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
        }
    }
    private bool IsMinOff
    {
        get
        {
            return System.Array.IndexOf(arrayMinOff, HevData.RewritePatternID(fieldId, 0, 0)) >= 0;
        }
    }

    // Start is called before the first frame update
    public void Start()
    {
        // Looks up a child named FieldText, so each field object needs that child.
        fieldText = gameObject.transform.Find("FieldText").GetComponent<Text>();

        // The lookup uses the pattern-0 or input-0 form of the ID, so every pattern shares one
        // database row.
        string rewriteID = fieldId[0] == 'i' ? HevData.RewriteInputID(fieldId, 0) : HevData.RewritePatternID(fieldId, 0, 0);
        // Single quotes are doubled so the ID stays inside the SQL string literal; a null ID is
        // passed through.
        string escapedId = rewriteID == null ? rewriteID : rewriteID.Replace("'", "''");
        // data3 is tried first; data2 is used only when data3 has no row with a start value.
        var data = MyDatabase.GetInstance().db.ExecuteQuery("SELECT * FROM data3 WHERE id='" + escapedId + "' AND startv IS NOT NULL");
        if (data.Rows.Count <= 0)
        {
            data = MyDatabase.GetInstance().db.ExecuteQuery("SELECT * FROM data2 WHERE id='" + escapedId + "' AND startv IS NOT NULL");
        }
        if (data.Rows.Count > 0)
        {
            var row = data.Rows[0];
            // The columns must hold strings that float.Parse accepts under the current culture.
            float f(string col) => float.Parse((string)row[col]);
            if (IsFullOff || IsFullAuto || IsZeroOff || IsZeroNone || IsZeroNormal || IsMinOff) // ゼロ相当値として判定したい項目
            {
                min = f("startv");
                max = f("endv");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (DataStore.GetInstance().Data.ContainsKey(fieldId))
        {
            // Only IDs already present in DataStore are refreshed; the others keep their previous
            // text.
            fieldText.text = MyDatabase.GetInstance().GetShowValue(fieldId, DataStore.GetInstance().Data[fieldId]);

            if (IsFullOff || IsFullAuto || IsZeroOff || IsZeroNone || IsZeroNormal || IsMinOff)
            {
                // The shown value must parse as a float once "%" and "dB" are removed.
                string text = fieldText.text.Replace("%", "");
                text = text.Replace("dB", "");
                nowValue = float.Parse(text);

                // The checks run in this order, so a field listed in several arrays gets the first
                // matching rule.
                if (IsFullOff)
                {
                    // For reversed fields with min 0 and max 100, a value of 100 reads OFF and 0
                    // reads FULL; values in between keep the number.
                    if (IsFullRev)
                    {
                        if (nowValue >= max) //max以上ならOFF
                        {
                            fieldText.text = "OFF";
                        }
                        else if (nowValue <= min) //min以下ならフル
                        {
                            fieldText.text = "FULL";
                        }
                    }
                    else
                    {
                        if (nowValue <= min) //min以下ならOFF
                        {
                            fieldText.text = "OFF";
                        }
                        else if (nowValue >= max) //max以上ならフル
                        {
                            fieldText.text = "FULL";
                        }
                    }
                }
                else if (IsFullAuto)
                {
                    if (nowValue <= min) //min以下ならAUTO
                    {
                        fieldText.text = "AUTO";
                    }
                    else if (nowValue >= max) //max以上ならフル
                    {
                        fieldText.text = "FULL";
                    }
                }
                else if (IsZeroOff || IsZeroNone || IsZeroNormal)
                {
                    // Exact comparison: only a parsed value of exactly 0 is replaced.
                    if (nowValue == 0)//0ならOFF
                    {
                        if (IsZeroOff) { fieldText.text = "OFF"; }
                        else if (IsZeroNone) { fieldText.text = "NONE"; }
                        else if (IsZeroNormal) { fieldText.text = "NORMAL"; }
                    }
                }
                else if (IsMinOff)
                {
                    if (nowValue <= min)//min以下ならOFF
                    {
                        fieldText.text = "OFF";
                    }
                }
            }
        }
    }

    /// <summary>
    /// 項目がクリックされたらオプションポップアップに値・最大値・最小値を渡して起動する。
    /// </summary>
    public void FieldClickFunc()
    {
        // Both managers are found by object name on each click.
        MainManager mainManager = GameObject.Find("Main").GetComponent<MainManager>();
        LayoutSetManager layoutSetManager = GameObject.Find("LayoutSetManager").GetComponent<LayoutSetManager>();
        Debug.Log(HevData.RewritePatternID(fieldId, mainManager.selectedPatternNumber, layoutSetManager.lsSelectedInputNum));

        HevOptionPopup hevOptionPopup = HevOptionPopup.GetInstance();
        // Opens the popup with -1 for both position arguments. It then selects the entry for the
        // ID rewritten with MainManager's pattern and LayoutSetManager's input.
        hevOptionPopup.SetActive(true, -1, -1);
        hevOptionPopup.ActiveByID(HevData.RewritePatternID(fieldId, mainManager.selectedPatternNumber, layoutSetManager.lsSelectedInputNum));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 表示中パターンの4つの入力ウィンドウの重なり順（優先度、0が一番上）を操作する。
/// 子の4つのImageが行で、上の行から優先度0〜3の入力を表す。
/// </summary>
public class PriorityControl : MonoBehaviour
{
    private const int CANVAS_WIDTH = 800;  // Canvasオブジェクトの定義サイズ（HevOptionPopupと同じ）
    private const int CANVAS_HEIGHT = 450;

    private int patternID = 0;
    // 入力ごとの優先度（ResetFromDataStoreまでは入力順）
    private int[] priorities = new int[] { 0, 1, 2, 3 };
    // 入力ごとの行の色
    private Color[] colors = new Color[] { Color.white, Color.white, Color.white, Color.white };
    // 掴んでいる行（-1は無し）
    private int holdRow = -1;

    /// <summary>
    /// 入力に新しい優先度を与え、その優先度を持っていた入力には元の優先度を与える。
    /// For example, {0,1,2,3} with input 3 and priority 0 gives {3,1,2,0}.
    /// </summary>
    public static int[] Swap(int[] priorities, int input, int newPriority)
    {
        int[] ret = (int[])priorities.Clone();
        int oldPriority = ret[input];
        for (int i = 0; i < ret.Length; i++)
        {
            if (i != input && ret[i] == newPriority)
            {
                ret[i] = oldPriority;
            }
        }
        ret[input] = newPriority;
        return ret;
    }

    // 入力ごとの優先度
    public int[] Priorities
    {
        get { return priorities; }
    }

    // 最終保存値に戻すボタンで立てるフラグ（TestUIControlが処理して下ろす）
    public bool ResetLastSavedFlag { get; set; }

    /// <summary>
    /// The position is the mouse in canvas units with the origin at the bottom left, as for
    /// HevOptionPopup.IsMouseInCheck. The rect is localPosition (centre, relative to the canvas
    /// centre) and sizeDelta.
    /// </summary>
    public bool IsInnerPriorityControl(Vector2 position)
    {
        var rectTransform = this.GetComponent<RectTransform>();
        var positionOriginal = position - new Vector2(CANVAS_WIDTH / 2f, CANVAS_HEIGHT / 2f);
        return rectTransform.localPosition.x - rectTransform.sizeDelta.x * 0.5f <= positionOriginal.x && positionOriginal.x <= rectTransform.localPosition.x + rectTransform.sizeDelta.x * 0.5f
            && rectTransform.localPosition.y - rectTransform.sizeDelta.y * 0.5f <= positionOriginal.y && positionOriginal.y <= rectTransform.localPosition.y + rectTransform.sizeDelta.y * 0.5f;
    }

    // 行を掴む
    public void Hold(Vector2 position)
    {
        holdRow = RowAt(position);
    }

    /// <summary>
    /// 掴んだ行を別の行の上で離したら優先度を入れ替えてDataStoreに保存する。
    /// Released outside the control or on the same row, nothing changes.
    /// </summary>
    public void HoldRelease(Vector2 position)
    {
        if (holdRow >= 0 && IsInnerPriorityControl(position))
        {
            int row = RowAt(position);
            // The held row shows the input whose priority equals the row index (none when the
            // stored priorities are not 0..3 each once).
            int input = Array.IndexOf(priorities, holdRow);
            if (row != holdRow && input >= 0)
            {
                priorities = Swap(priorities, input, row);

                Dictionary<string, string> store = DataStore.GetInstance().Data;
                string[] ids = PriorityIDs();
                for (int i = 0; i < ids.Length; i++)
                {
                    store[ids[i]] = HevData.IntBodyFormated(priorities[i], false);
                }
                ShowRows();
            }
        }
        holdRow = -1;
    }

    // 4つの優先度の設定コマンド
    public string[] HevMessage()
    {
        Dictionary<string, string> store = DataStore.GetInstance().Data;
        return PriorityIDs().Select((id) => "#" + id + store[id]).ToArray();
    }

    /// <summary>
    /// パターンの優先度をDataStoreから読み、行を上から入力の色で塗る。
    /// </summary>
    public void ResetFromDataStore(int patternID, Color[] colours)
    {
        this.patternID = patternID;
        this.colors = colours;

        Dictionary<string, string> store = DataStore.GetInstance().Data;
        priorities = PriorityIDs().Select((id) => int.Parse(store[id])).ToArray();
        ShowRows();
    }

    // パターンの4つの入力の優先度ID
    private string[] PriorityIDs()
    {
        return Enumerable.Range(0, HevData.INPUT_NUM).Select((n) => HevData.RewritePatternID("p0Ay", patternID, n)).ToArray();
    }

    /// <summary>
    /// The rect is split into four equal rows; the top row is 0. A point on the bottom edge counts
    /// as row 3.
    /// </summary>
    private int RowAt(Vector2 position)
    {
        var rectTransform = this.GetComponent<RectTransform>();
        var positionOriginal = position - new Vector2(CANVAS_WIDTH / 2f, CANVAS_HEIGHT / 2f);
        float top = rectTransform.localPosition.y + rectTransform.sizeDelta.y * 0.5f;
        int row = (int)((top - positionOriginal.y) / (rectTransform.sizeDelta.y / 4f));
        return Math.Max(0, Math.Min(3, row));
    }

    // 行の色を優先度順に塗る
    private void ShowRows()
    {
        int row = 0;
        foreach (Transform child in transform)
        {
            int input = Array.IndexOf(priorities, row);
            if (input >= 0)
            {
                child.GetComponent<Image>().color = colors[input];
            }
            row++;
        }
    }
}

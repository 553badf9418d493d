/*
 * Drives a single on-screen progress panel that shows either a progress bar with a description or
 * a result message with a button. Start registers the only instance, finds the child objects under
 * CanvasSortChanger, and then hides the panel. Set and the public ShowResult both make the panel
 * visible and use the private ShowResult to choose which group of children is shown. OnClose hides
 * it again. GetInstance returns null until Start has run.
 */
using UnityEngine;
using UnityEngine.UI;


public class ProgressFrame : MonoBehaviour
{
    private Transform textDescription;
    private Transform imageBarFrame;
    private Transform imageBar;
    private Transform textResult;
    private Transform buttonResult;
    private static ProgressFrame instance;

    /// <summary>
    /// 初回処理
    /// </summary>
    void Start()
    {
        // プレハブから作成したゲームオブジェクトは複数扱えないようにしている
        if (instance != null) { throw new System.Exception("Progress Frameは2つ以上同時にゲームオブジェクトにできません"); }
        // Start runs before the panel hides itself, and the stored instance stays valid after the
        // object is deactivated.
        instance = this;

        Transform tmpTransform = transform.Find("CanvasSortChanger");
        this.textDescription = tmpTransform.Find("TextDescription");
        this.imageBarFrame = transform.Find("CanvasSortChanger").Find("ImageBarFrame");
        this.imageBar = this.imageBarFrame.Find("ImageBar");
        this.textResult = tmpTransform.Find("TextResult");
        this.buttonResult = tmpTransform.Find("ButtonResult");

        this.textResult.gameObject.SetActive(false);
        this.buttonResult.gameObject.SetActive(false);

        /* Overlay用Cameraはゲームオブジェクトを非表示にできないため、ゲームオブジェクトを非表示にする初回処理 */
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Progress Frameを進行中の状態にし説明と進捗(%)を設定する
    /// </summary>
    /// <param name="text">進捗状況</param>
    /// <param name="percent">進捗度合の割合[0..1]</param>
    public void Set(string text, float percent)
    {
        this.gameObject.SetActive(true);
        this.ShowResult(false);

        // 説明文
        this.textDescription.GetComponent<Text>().text = text;

        // 進捗バー
        RectTransform barTransform = imageBar.GetComponent<RectTransform>();
        RectTransform parentBarTransform = imageBarFrame.GetComponent<RectTransform>();
        // The bar width is the frame width scaled by percent.
        barTransform.sizeDelta = new Vector2(parentBarTransform.sizeDelta.x * percent, barTransform.sizeDelta.y);
        // With frame width 200 and percent 0.25, the bar width is 50 and x is -200 × 0.75 × 0.5 =
        // -75. With centred pivots the bar then spans -100 to -25, so it grows from the frame's
        // left edge.
        barTransform.localPosition = new Vector3(-parentBarTransform.sizeDelta.x * (1 - percent) * 0.5f, 0, 0);
    }

    /// <summary>
    /// Progress Frameを結果表示状態にし結果を表示する
    /// </summary>
    /// <param name="text">結果</param>
    public void ShowResult(string text)
    {
        this.gameObject.SetActive(true);
        this.ShowResult(true);

        this.textResult.GetComponent<Text>().text = text;
    }

    /// <summary>
    /// 進捗状態と結果状態を切り替える
    /// </summary>
    /// <param name="flag">結果表示時はtrue</param>
    private void ShowResult(bool flag)
    {
        this.textResult.gameObject.SetActive(flag);
        this.buttonResult.gameObject.SetActive(flag);

        // The bar and description are shown only while the result and button are hidden, so
        // exactly one of the two groups is visible.
        this.imageBarFrame.gameObject.SetActive(!flag);
        this.textDescription.gameObject.SetActive(!flag);
    }

    /// <summary>
    /// Progress Frameを閉じる
    /// </summary>
    public void OnClose()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// ProgressFrameのインスタンスを返す。
    /// 制作途中の機能なのでnullが帰る可能性があることに注意。
    /// 帰る可能性があることを前提に、nullチェックすることが推奨される。
    /// </summary>
    /// <returns>インスタンス</returns>
    public static ProgressFrame GetInstance()
    {
        // This is null before Start has run, so callers should check it before use.
        return instance;
    }
}

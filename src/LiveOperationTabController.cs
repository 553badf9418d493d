/*
 * Handles the live operation tab. Its buttons choose an input, a pattern or a test pattern mode,
 * light the matching background images, and send the choice through the HevConnect singleton.
 * Pattern buttons act as toggles, and the test pattern button cycles through three states kept in
 * requestState and testPatternState. The tab opens on page 0.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * ライブオペレーションタブ用のクラス
 */
public class LiveOperationTabController : TabController
{

    // テストパターンボタンのステータス用変数
    private int testPatternState = 0;
    /// <summary>
    /// Indexed by testPatternState, so the entry order must match testPatternButtonImages and the
    /// state numbers sent by SendTestPattern.
    /// </summary>
    private string[] testPatternText = new string[3] { "テストパターン出力", "ゼブラスクロール出力", "オフ" };

    // リクエスト用の変数
    private int requestState = 0;

    // 選択中のパターンナンバーを格納する変数
    private int nowSelectPattern = 0;

    // 入出力ボタン周りのイメージたち、オン・オフ用に使用する
    public GameObject[] inputButtonBGs;
    // パターン周りのトグルボタンのボタンイメージ
    public GameObject[] patternButtonBGs;

    // テストパターンボタンのテキスト、動的に変更する
    public Text testPatternButtonText;

    // テストパターンボタンのイメージ。状態によって切り替える
    public GameObject[] testPatternButtonImages;

    private void Start()
    {
        if (tabs.Length > 0)
            ActivePage(0);
    }

    // Update is called once per frame
    void Update()
    {

    }

    // テストパターンボタンが押されたとき
    public void TestPattern()
    {
        // リクエストステートを切り替える
        requestState++;

        // テストパターンの状態を切り替える。テストパターン、ゼブラスクロール、オフの３状態
        testPatternState = requestState % 3;

        // 一旦すべて消しておく
        for (int i = 0; i < testPatternButtonImages.Length; ++i)
        {
            // Every image is hidden so that only the image for the new state shows. Because the
            // state is requestState % 3, successive presses give 1, 2, 0, 1 and so on, and the
            // array needs at least three entries.
            testPatternButtonImages[i].SetActive(false);
        }

        // 切り替えた状態に対応した画像を表示する
        testPatternButtonImages[testPatternState].SetActive(true);

        // 表示テキストも切り替える
        testPatternButtonText.text = testPatternText[testPatternState];

        // テストパターンステートを送信する
        HevConnect.GetInstance().SendTestPattern(testPatternState);
    }

    // 入力ボタンを押した時の処理
    public void InputButtonOnclick(int inputNum)
    {
        // 一旦すべて消しておく
        for (int i = 0; i < inputButtonBGs.Length; ++i)
        {
            // inputNum is a zero-based index: the same number selects the background and is passed
            // to ChangeSwitch.
            inputButtonBGs[i].SetActive(false);
        }
        
        // 押された入力により、対応したボタンをオンにする
        inputButtonBGs[inputNum].SetActive(true);

        // 入力切り替え
        HevConnect.GetInstance().ChangeSwitch(inputNum);
    }

    // パターンボタンを押したときの処理
    public void PatternButtonOnclick(int patternNum)
    {
        // 一旦すべて消しておく
        for (int i = 0; i < patternButtonBGs.Length; ++i)
        {
            patternButtonBGs[i].SetActive(false);
        }

        // Pressing the pattern that is already selected turns it off: every background stays
        // cleared, and 0, meaning no pattern, is sent. patternNum is one-based, so pattern 1
        // lights patternButtonBGs[0].
        if(nowSelectPattern == patternNum)
        {
            // オフ
            nowSelectPattern = 0;
            HevConnect.GetInstance().ChangePattern(0);
        }
        else
        {
            // 押されたパターンにより、対応したボタンをオンにする
            patternButtonBGs[patternNum - 1].SetActive(true);

            nowSelectPattern = patternNum;

            HevConnect.GetInstance().ChangePattern(patternNum);
        }
    }

    public void KeyLockButtonOnClick()
    {
        // Sends this fixed command text as it is; no state or image changes here.
        HevConnect.GetInstance().Send("#o0Cc00000");
    }
}

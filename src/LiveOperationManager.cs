/*
 * Handles the live operation screen's buttons for test pattern cycling, input switching and
 * pattern recall. Each action is sent to the device through HevConnect and mirrored in the button
 * highlights. Pattern and input choices are stored in the shared MainManager fields. After a
 * pattern change, the device is asked for its last input, and its reply relights the input
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// ライブオペレーション画面の操作を管理する
/// </summary>
public class LiveOperationManager : MonoBehaviour
{
    private MainManager mainManager;
    /// <summary>
    /// Current test pattern, 0, 1 or 2, used to index testPatternButtonImages and both text arrays.
    /// </summary>
    private int testPatternState = 0;
    /// <summary>
    /// Click counter; only its remainder after dividing by 3 is used.
    /// </summary>
    private int requestState = 0;
    public GameObject[] inputButtonBGs;
    public GameObject[] patternButtonBGs;
    public Text testPatternStatusText;
    public Text testPatternButtonText;
    public GameObject[] testPatternButtonImages;

    private float timeElapse = 0.0f;
    private float timeOut = 1.0f;
    /// <summary>
    /// Button caption for each state, naming the next step in the cycle, while
    /// testPatternStatusTexts names the current state.
    /// </summary>
    private string[] testPatternText = new string[3]{ "カラーバー出力", "ゼブラ出力", "テストパターン停止" };
    private string[] testPatternStatusTexts = new string[3] { "オフ", "カラーバー", "ゼブラ" };

    public Text input1InfoText;
    public Text input2InfoText;
    public Text input3InfoText;
    public Text input4InfoText;
    public Text outputInfoText;

    private bool onceFlag = false;

    // Start is called before the first frame update
    void Start()
    {
        // Fetched here and again on the first connected frame in Update.
        mainManager = GameObject.Find("Main").GetComponent<MainManager>();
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
        }
    }

    /// <summary>
    /// テストパターンのボタンクリック時の処理
    /// </summary>
    public void TestPattern()
    {
        // Each click advances the cycle: clicks 1, 2 and 3 give states 1, 2 and 0, so the third
        // click shows the status オフ. The state number is sent to the device as it is.
        requestState += 1;
        testPatternState = requestState % 3;
        for (int i = 0; i < testPatternButtonImages.Length; i++)
        {
            testPatternButtonImages[i].SetActive(false);
        }
        testPatternButtonImages[testPatternState].SetActive(true);
        testPatternStatusText.text = testPatternStatusTexts[testPatternState];
        testPatternButtonText.text = testPatternText[testPatternState];

        HevConnect.GetInstance().SendTestPattern(testPatternState);
    }

    /// <summary>
    /// 入力ボタンのボタンON処理
    /// </summary>
    /// <param name="inputNum"></param>
    public void InputButtonOnclick(int inputNum)
    {
        mainManager.selectedInputNumber = inputNum;
        ChangeInputButtonBg(inputNum);

        // inputNum is 1-based here, while the device switch takes a zero-based index, so input 1
        // is sent as 0.
        HevConnect.GetInstance().ChangeSwitch(mainManager.selectedInputNumber - 1);
    }

    /// <summary>
    /// パターンボタンの時の処理
    /// </summary>
    /// <param name="patternNum"></param>
    public void PatternButtonOnclick(int patternNum)
    {
        // すべてのパターンのボタンをオフに
        for (int i = 0; i < patternButtonBGs.Length; i++)
        {
            patternButtonBGs[i].SetActive(false);
        }

        // Clicking the active pattern turns it off by selecting and sending 0.
        if (mainManager.selectedPatternNumber == patternNum)
        {
            mainManager.selectedPatternNumber = 0;
            HevConnect.GetInstance().ChangePattern(0);
        }
        else
        {
            mainManager.selectedPatternNumber = patternNum;
            HevConnect.GetInstance().ChangePattern(patternNum);
        }

        ChangePatternButtonBg(mainManager.selectedPatternNumber);
        // The reply callback relights the input the device reports, which ChangeInputButtonBg
        // expects to be 1-based.
        HevConnect.GetInstance().RequestLastInput(
            (int inputID) =>
            {
                ChangeInputButtonBg(inputID);
            }
        );
    }


    /// <summary>
    /// テスト用UIのパターンを変更する
    /// </summary>
    public void CallChangePattern(int patternNum)
    {
        HevConnect.GetInstance().ChangePattern(patternNum);
    }

    /// <summary>
    /// 選択された入力のボタンを光らせる
    /// </summary>
    /// <param name="input"></param>
    public void ChangeInputButtonBg(int input)
    {
        for (int i = 0; i < inputButtonBGs.Length; i++)
        {
            inputButtonBGs[i].SetActive(false);
        }
        // input must be between 1 and inputButtonBGs.Length.
        inputButtonBGs[input - 1].SetActive(true);
    }

    /// <summary>
    /// 選択されたパターンのボタンを光らせる
    /// </summary>
    /// <param name="pattern"></param>
    public void ChangePatternButtonBg(int pattern)
    {
        for (int i = 0; i < patternButtonBGs.Length; i++)
        {
            patternButtonBGs[i].SetActive(false);
        }
        // Pattern 0 leaves every button off; pattern n lights element n-1.
        if (pattern >= 1)
        {
            patternButtonBGs[pattern - 1].SetActive(true);
        }
    }
}

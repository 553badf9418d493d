using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TimerTest : MonoBehaviour
{
    [Header("=== 表示用テキスト ===")]
    [SerializeField] Text m_countText;
    [Header("=== STARTボタン ===")]
    [SerializeField] Button m_startButton;
    [Header("=== STOP ボタン ===")]
    [SerializeField] Button m_stopButton;
    [Header("=== Count UP ボタン ===")]
    [SerializeField] Button m_countUpButton;

    // ==============================
    // 現在のカウント値
    // ==============================
    private int m_count;
    // ==============================
    // カウント状態
    // m_isCountStart == true -> CountUp.
    // m_isCountStart == false -> Not CountUp.
    // ==============================
    private bool m_isCountStart;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void Awake()
    {
        // 各ボタンにイベントメソッドを設定
        m_startButton.onClick.AddListener(StartTimer);
        m_stopButton.onClick.AddListener(StopTimer);
        m_countUpButton.onClick.AddListener(CountUp);
    }

    private void StartTimer()
    {
        // A press while counting starts no second coroutine.
        if (m_isCountStart) return;
        StartCoroutine(CountUpTimer());
    }

    private void StopTimer()
    {
        // The coroutine is stopped at once, so a START within its one-second wait runs alone.
        StopAllCoroutines();
        m_isCountStart = false;
        m_count = 0;
        CountTextUpdate(m_count);
    }

    private void CountUp()
    {
        m_count++;
        CountTextUpdate(m_count);
    }

    private IEnumerator CountUpTimer()
    {
        m_isCountStart = true;

        while (m_isCountStart)
        {
            CountUp();
            // Counts first, then waits, so the first step appears at once.
            yield return new WaitForSeconds(1f);
        }
    }

    private void CountTextUpdate(int time)
    {
        // Pads to four digits, e.g. 7 shows as "0007".
        m_countText.text = time.ToString("0000");
    }
}

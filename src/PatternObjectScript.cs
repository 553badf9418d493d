using UnityEngine;
using UnityEngine.UI;

public class PatternObjectScript : MonoBehaviour
{
    // パターンオブジェクトのidは同シーケンス内のパターン間でのみ使用する識別子
    public int patternObjectId;
    // パターン番号
    public int patternNumber;
    // 持続時間をstringで保持
    public string durationString;

    private SequenceSetManager sequenceSetManager;

    // Start is called before the first frame update
    void Start()
    {
        // Requires a scene object named exactly "SequenceSetManager"; Find returns null otherwise
        // and the next call throws.
        sequenceSetManager = GameObject.Find("SequenceSetManager").GetComponent<SequenceSetManager>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    // オブジェクトを選択状態にする
    public void ClickAction()          // <---onclick
    {
        // The id is only unique among patterns of the same sequence, so the manager resolves it
        // within the current sequence.
        sequenceSetManager.SelectPatternItem(patternObjectId);
    }

}

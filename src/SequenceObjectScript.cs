/*
 * Runs one row of the sequence list: it shows a sequence's title, schedule, repeat flag and total
 * duration, and owns a HevSequencer object that plays that sequence. Awake caches the row's text
 * fields by their child paths. SetSequenceData stores the data and renders it, and must be called
 * before Start, which creates the sequencer under the HevSequencers object and hands it that same
 * data. Update starts the sequencer a single time, once HevConnect is connected and the data is
 * active. Clicks go to SequenceSetManager by sequence id, and Destroy removes both the sequencer
 * and the row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SequenceObjectScript : MonoBehaviour
{
    // オブジェクトのID
    public string sequenceObjectId;

    // シーケンスオブジェクトが持つシーケンスデータ
    SequenceData sequenceData;

    // Sequenceを設定するシーンが所持するスクリプト
    public SequenceSetManager sequenceSetManager;

    // 選択状態であることを表示するオブジェクト
    GameObject cursorBgObject;
    // 有効状態であることを表示するオブジェクト
    GameObject isActiveBgObject;

    // 有効状態を表示するテキスト
    Text sequencerActiveText;


    // Sequencerオブジェクト(動作側の親オブジェクト)
    public HevSequencer sequencer;


    #region Textオブジェクト

    Text numberText;        // オブジェクトのidを表示するtext
    Text titleText;         // 番組名の表示text
    Text scheduleText;      // 実行スケジュールの表示text
    Text isRepeatText;      // リピートの可否の表示text
    Text durationText;      // 再生時間の表示text
    #endregion


    bool onceFlag;



    /// <summary>
    /// Runs on instantiation, before a caller can invoke SetSequenceData, so the cached Text
    /// references exist when it writes to them. Each Find path must match the row's child names, or
    /// the chained call on the null result throws NullReferenceException.
    /// </summary>
    private void Awake()
    {
        // シーンからSequenceSetManagerを検索して参照
        sequenceSetManager = GameObject.Find("SequenceSetManager").GetComponent<SequenceSetManager>();

        cursorBgObject = transform.Find("CursorBg").gameObject;

        isActiveBgObject = transform.Find("IsActiveDiv").Find("IsActiveBg").gameObject;

        numberText = transform.Find("NumberDiv").Find("Text").GetComponent<Text>();
        titleText = transform.Find("TitleDiv").Find("Text").GetComponent<Text>();
        scheduleText = transform.Find("ScheduleDiv").Find("Text").GetComponent<Text>();
        isRepeatText = transform.Find("IsRepeatDiv").Find("Text").GetComponent<Text>();
        durationText = transform.Find("DurationDiv").Find("Text").GetComponent<Text>();
        sequencerActiveText = transform.Find("IsActiveDiv").Find("Text").gameObject.GetComponent<Text>();
    }

    // Start is called before the first frame update
    void Start()
    {
        //===============　シーケンサ生成   スタート時にシーケンサを作る ===============

        // プレハブを子オブジェクトにする
        GameObject obj = (GameObject)Resources.Load("Prefab/HevSequencer");
        // A scene object named HevSequencers must exist; the new sequencer is parented under it
        // rather than under this row.
        GameObject sequencersObj = GameObject.Find("HevSequencers");
        GameObject sequencerObj = Instantiate(obj,
                                                    Vector3.zero,
                                                    Quaternion.identity,
                                                    sequencersObj.transform);

        // 取得したオブジェクトのスクリプトを取得
        sequencer = sequencerObj.GetComponent<HevSequencer>();
        // Gives the sequencer a reference back to this row.
        sequencer.parentScript = this;

        //============= データをセットする===================
        sequencer.SetSequenceData(sequenceData);


    }

    // Update is called once per frame
    void Update()
    {
        // 接続してから、一回だけ有効化(送るメッセージを作る)
        if (!onceFlag && HevConnect.GetInstance().IsConnect && sequencer.GetSequenceData().IsActive)
        {
            // onceFlag stops StartSequence from running again on later frames, and nothing here
            // clears it, so a lost and restored connection does not start it twice. A sequence
            // marked active later is started on the first frame when both conditions hold.
            sequencer.StartSequence();
            onceFlag = true;
        }
    }

    // シーケンサのアクティブ情報表示の切り替え
    public void ActiveTextChange(bool sequencerActive)
    {
        // Swaps the label between the active and inactive words and shows the highlight background
        // only while active.
        if (sequencerActive)
        {
            sequencerActiveText.text = "有効";
            isActiveBgObject.SetActive(true);
        }
        else
        {
            sequencerActiveText.text = "無効";
            isActiveBgObject.SetActive(false);
        }
    }

    public void Destroy()
    {
        // The sequence is stopped before the objects go. DestroyImmediate removes both within this
        // call, so no further Update of this row runs, and callers must drop their references to
        // it.
        sequencer.StopSequence();

        // シーケンサ、行オブジェクトの削除
        DestroyImmediate(sequencer.gameObject);
        DestroyImmediate(gameObject);
    }


    // クリックされたら表選択状態にする
    public void ClickAction()           // <---onclick
    {
        // The manager finds the row by the data's SequenceId, not by sequenceObjectId.
        sequenceSetManager.SelectSequenceItem(sequenceData.SequenceId);
    }

    // 選択状態の表示非表示を切り替える
    public void CursorBgActive(bool isActive)
    {
        cursorBgObject.SetActive(isActive);
    }






    public SequenceData GetSequenceData()
    {
        return sequenceData;
    }
    // データをテキストオブジェクトにセットします
    public void SetSequenceData(SequenceData sequenceData)
    {
        // The reference is kept, so later edits to the same SequenceData appear after
        // UpdateColumn.
        this.sequenceData = sequenceData;

        //========== Seqのデータをテキストに代入 =============

        // タイトルテキストにタイトルを入れ込む
        titleText.text = sequenceData.Title;


        // 番組設定スケジュールを文字列にして、代入する

        string ScheduleInsert = "";
        // Index i of this table names Dow[i], Sunday first; e.g. with Monday and Wednesday set the
        // text gets 月水 followed by the time range.
        string DayOfWeekTable = "日月火水木金土";
        // A ScheduleType not matched below leaves the schedule text empty.
        if (sequenceData.ScheduleType == ScheduleType.NotUse)
        {
            ScheduleInsert = "使用しない";
        }
        else if (sequenceData.ScheduleType == ScheduleType.UseDayOfWeek)
        {
            ScheduleInsert = "曜日と時刻 ";

            // 選択された曜日を入れ込む
            for (int i = 0; i < sequenceData.DayOfWeek.Dow.Length; i++)
            {
                if (sequenceData.DayOfWeek.Dow[i])
                {
                    ScheduleInsert += DayOfWeekTable[i].ToString();
                }
            }
            // 開始と終了時刻を入れ込む
            ScheduleInsert += " " + sequenceData.BeginTime + " ~ " + sequenceData.EndTime;

        }
        else if (sequenceData.ScheduleType == ScheduleType.UseDate)
        {
            ScheduleInsert = "日付と時刻 ";

            // 日付と時間を入れ込む
            ScheduleInsert += sequenceData.BeginDate + " ~ " + sequenceData.EndDate + " " + sequenceData.BeginTime + " ~ " + sequenceData.EndTime;
        }
        else if (sequenceData.ScheduleType == ScheduleType.UseTime)
        {
            ScheduleInsert = "時刻のみ ";

            // 時間を入れ込む
            ScheduleInsert += sequenceData.BeginTime + " ~ " + sequenceData.EndTime;
        }

        // 文字列を持ち込んで完成したscheduleをテキストオブジェクトに持っていく
        scheduleText.text = ScheduleInsert;



        // リピートの有無を文字列にして、代入する
        string RepeatInsert = "";
        if (sequenceData.IsRepeat)
        {
            RepeatInsert = "〇";
        }
        else
        {
            RepeatInsert = "×";
        }
        isRepeatText.text = RepeatInsert;



        // 再生時間の合計を計算して文字列に代入する
        string DurationInsert = "";
        int h = 0;
        int m = 0;
        int s = 0;
        // パターンの数分繰り返して合計を取る
        for (int i = 0; i < sequenceData.PatternDatas.Length; i++)
        {
            // :がくっついて入っているのを分ける用の配列
            string[] OneTime;
            string delimit = ":";

            //:で持続時間をstring配列に分解
            OneTime = sequenceData.PatternDatas[i].Duration.Split(delimit.ToCharArray(), 3);

            // それぞれを足し算してく
            h += Convert.ToInt32(OneTime[0]);
            m += Convert.ToInt32(OneTime[1]);
            s += Convert.ToInt32(OneTime[2]);
        }

        // 60秒越えしてたら、分に足して、あまりを表示用に
        if (s > 59)
        {
            // Seconds carry before minutes so that carried minutes can roll into hours. Example:
            // 00:59:30 plus 00:00:45 sums to m 59, s 75, becomes m 60, s 15, then h 1, m 0, giving
            // 01:00:15.
            m += s / 60;
            s %= 60;
        }
        // 60分越えしてたら、時に足して、あまりを表示用に
        if (m > 59)
        {
            // Hours never wrap, and D2 only pads to at least two digits, so a total of 123 hours
            // shows as 123.
            h += m / 60;
            m %= 60;
        }

        // D2で2桁表示にする
        DurationInsert = h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2");

        // durationにdurationの文字列を入れ込む
        durationText.text = DurationInsert;
    }

    /// <summary>
    /// Changes only the displayed title; the stored SequenceData keeps its old Title.
    /// </summary>
    public void UpdateTitletext(string newTitle)
    {
        titleText.text = newTitle;
    }

    /// <summary>
    /// Re-renders every column from the stored SequenceData with the same rules as SetSequenceData,
    /// for use after its properties were edited in place.
    /// </summary>
    public void UpdateColumn()
    {
        // タイトルテキストにタイトルを入れ込む
        titleText.text = sequenceData.Title;


        // 番組設定スケジュールを文字列にして、代入する

        string ScheduleInsert = "";
        string DayOfWeekTable = "日月火水木金土";
        if (sequenceData.ScheduleType == ScheduleType.NotUse)
        {
            ScheduleInsert = "使用しない";
        }
        else if (sequenceData.ScheduleType == ScheduleType.UseDayOfWeek)
        {
            ScheduleInsert = "曜日と時刻 ";

            // 選択された曜日を入れ込む
            for (int i = 0; i < sequenceData.DayOfWeek.Dow.Length; i++)
            {
                if (sequenceData.DayOfWeek.Dow[i])
                {
                    ScheduleInsert += DayOfWeekTable[i].ToString();
                }
            }
            // 開始と終了時刻を入れ込む
            ScheduleInsert += " " + sequenceData.BeginTime + " ~ " + sequenceData.EndTime;

        }
        else if (sequenceData.ScheduleType == ScheduleType.UseDate)
        {
            ScheduleInsert = "日付と時刻 ";

            // 日付と時間を入れ込む
            ScheduleInsert += sequenceData.BeginDate + " ~ " + sequenceData.EndDate + " " + sequenceData.BeginTime + " ~ " + sequenceData.EndTime;
        }
        else if (sequenceData.ScheduleType == ScheduleType.UseTime)
        {
            ScheduleInsert = "時刻のみ ";

            // 時間を入れ込む
            ScheduleInsert += sequenceData.BeginTime + " ~ " + sequenceData.EndTime;
        }

        // 文字列を持ち込んで完成したscheduleをテキストオブジェクトに持っていく
        scheduleText.text = ScheduleInsert;



        // リピートの有無を文字列にして、代入する
        string RepeatInsert = "";
        if (sequenceData.IsRepeat)
        {
            RepeatInsert = "〇";
        }
        else
        {
            RepeatInsert = "×";
        }
        isRepeatText.text = RepeatInsert;



        // 再生時間の合計を計算して文字列に代入する
        string DurationInsert = "";
        int h = 0;
        int m = 0;
        int s = 0;
        // パターンの数分繰り返して合計を取る
        for (int i = 0; i < sequenceData.PatternDatas.Length; i++)
        {
            // :がくっついて入っているのを分ける用の配列
            string[] OneTime;
            string delimit = ":";

            //:で持続時間をstring配列に分解
            OneTime = sequenceData.PatternDatas[i].Duration.Split(delimit.ToCharArray(), 3);

            // それぞれを足し算してく
            h += Convert.ToInt32(OneTime[0]);
            m += Convert.ToInt32(OneTime[1]);
            s += Convert.ToInt32(OneTime[2]);
        }

        // 60秒越えしてたら、分に足して、あまりを表示用に
        if (s > 59)
        {
            m += s / 60;
            s %= 60;
        }
        // 60分越えしてたら、時に足して、あまりを表示用に
        if (m > 59)
        {
            h += m / 60;
            m %= 60;
        }

        // D2で2桁表示にする
        DurationInsert = h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2");

        // durationにdurationの文字列を入れ込む
        durationText.text = DurationInsert;
    }
}

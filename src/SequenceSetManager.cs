/*
 * Keeps a list of sequences, each an ordered list of pattern entries (pattern number plus an
 * "HH:MM:SS" duration) with an optional schedule, mirrored between the sequenceData and
 * patternData tables through MyDatabase and shown as one column object per sequence. On start,
 * LoadCurrentSettings destroys any columns, reads every sequence with its patterns, and builds one
 * numbered column each. SelectSequenceItem records the selected database id and column, and
 * editing, removal, start, stop and the per-frame status display all act on that selection. The
 * edit popup keeps its state in this object's fields, such as title, schedule type, repeat,
 * weekday flags and pattern list, and UpdateSequenceData writes that state back, saves it, reloads
 * it and hands the fresh data to the column and its sequencer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single component holds both the column list and the popup editor, so the popup fields are
/// shared by whichever sequence is selected when the popup is opened.
/// </summary>
public class SequenceSetManager : MonoBehaviour {
    /// <summary>
    /// Replaced by a new list on every LoadSequenceSettingsFromDB, in id order, so a reference to
    /// the old list or its entries stops tracking the database after a reload.
    /// </summary>
    public List<SequenceData> sequenceDatas; // sequenceDataの全体リスト
    public List<GameObject> sequenceObjects; // 生成したシーケンスObjectのリスト

    public GameObject sequencerObjectParent; // 生成したシーケンサオブジェクトのscroll parent
    public GameObject sequenceScrollContentParent; // シーケンスを生成する親オブジェクト
    /// <summary>
    /// Holds a database id, not a position in sequenceDatas. Update and the previous and next
    /// methods treat 0 as "nothing selected".
    /// </summary>
    int selectedSequenceDataId;

    // popup item
    public GameObject sequenceSetPopup; // シーケンスセットpopupオブジェクト

    public InputField titleInputField; // シーケンス名input
    public GameObject isRepeatCheckmark; // リピートするかどうかのチェック

    public GameObject[] dowCheckmarks; // 各曜日のチェックマークオブジェクトの配列

    public GameObject scNotUseCheckmark; // スケジュール使用無しチェック
    public GameObject scUseDayOfWeekCheckmark; // スケジュール曜日使用チェック
    public GameObject scUseDateCheckmark; // スケジュール日付使用チェック
    public GameObject scUseTimeCheckmark; // スケジュール時間使用チェック

    public GameObject dayOfWeekCover; // 曜日使用時の他の要素のカバー
    public GameObject dateCover; // 日付使用時の他の要素のカバー
    public GameObject timeCover; // 時間使用時の他の要素のカバー

    public Dropdown patternDropdown; // 番号のドロップダウン

    public InputField durHourInputField; // 表示時間の入力フィールド
    public InputField durMinuteInputField;
    public InputField durSecondInputField;

    public GameObject patternScrollContentParent; // パターンを生成する親オブジェクト
    /// <summary>
    /// Holds a PatternData.Order value, as passed to SelectPatternItem. RemovePatternObject
    /// compares it with both the row's patternObjectId and the entry's Order.
    /// </summary>
    int selectedPatternObjectId;

    /// <summary>
    /// Only feeds the GameObject names of pattern rows. HideSequenceSetPopup resets it to 0.
    /// </summary>
    int patternObjectIdCounter; // パターンオブジェクトのid（削除する場合に使用する）

    public string title;
    /// <summary>
    /// The pattern list of the sequence open in the popup. EditPopupInitializeProcess reloads it
    /// from the database, and UpdateSequenceData replaces every stored row with it.
    /// </summary>
    public List<PatternData> patternDatas; // パターンデータを保存する変数
    public ScheduleType schedureType;
    public bool isRepeat;
    /// <summary>
    /// Seven flags that share their index order with dowCheckmarks and with the seven-character
    /// dayOfWeek column.
    /// </summary>
    public bool[] dayOfWeekBools;
    public InputField beginDateYearInputField;
    public InputField beginDateMonthInputField;
    public InputField beginDateDayInputField;
    public InputField endDateYearInputField;
    public InputField endDateMonthInputField;
    public InputField endDateDayInputField;
    public InputField beginTimeHourInputField;
    public InputField beginTimeMinuteInputField;
    public InputField beginTimeSecondInputField;
    public InputField endTimeHourInputField;
    public InputField endTimeMinuteInputField;
    public InputField endTimeSecondInputField;

    /// <summary>
    /// The 1-based display number of the most recently numbered column. GenerateSequenceObject
    /// reads it, so callers increment it first.
    /// </summary>
    int sequencerIndexCount; // 生成したsequenceObject カウンタ

    public Text nowPatternText;
    public Text prevPatternText;
    public Text nextPatternText;
    public Text nowIndexText;
    public Text remainingTimeText;

    /// <summary>
    /// Set only by SelectSequenceItem. If no column matches a later selection, it keeps pointing at
    /// the earlier column.
    /// </summary>
    private SequenceObjectScript nowSelectSequencerObject; //選択されたシーケンサ
    /// <summary>
    /// Counts the rows drawn since the last ReDrawPatternObjects. It picks each row's letter and
    /// caps AddNewPattern at the length of patternIndex.
    /// </summary>
    private int patternIndexCount;

    // Button type objects
    public MainTabController mainTabController;
    public Button addNewSequenceButton;
    public Button editSequenceButton;
    public Button deleteSequenceButton;


    public MainManager mainManager;
    private int selectedSequenceObjectId = -1;
    /// <summary>
    /// Twenty-six letters that label positions: position 0 shows "A" and position 2 shows "C". Any
    /// index of 26 or more throws.
    /// </summary>
    private string patternIndex = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    // Start is called before the first frame update
    void Start() {
        // Unity calls Start once before the first frame, so the database is read only once unless
        // Initialize is called again.
        Initialize();
    }



    public void Initialize()
    {
        // Fresh lists are created first because LoadSequenceSettingsFromDB, reached from
        // LoadCurrentSettings, calls Clear on sequenceDatas before replacing it.
        sequenceDatas = new List<SequenceData>();
        sequenceObjects = new List<GameObject>();

        //全てのスケジュール情報を引っ張ってくる
        LoadCurrentSettings();
        // Resets the popup's checkmarks and covers to the state for type value 0.
        SelectScheduleType(0);
        dayOfWeekBools = new bool[7];
        for (int i = 0; i < dayOfWeekBools.Length; i++)
        {
            dayOfWeekBools[i] = false;
        }
        // Created after the load, so any earlier popup pattern list is discarded.
        patternDatas = new List<PatternData>();
    }

    // Update is called once per frame
    void Update() {
        // Runs every frame. Live values are shown only when a sequence is selected, its column is
        // known, the connection is up and that sequencer is active. Every other case shows dashes
        // and disables the previous and next buttons.
        if (selectedSequenceDataId != 0 && nowSelectSequencerObject != null) {
            if (HevConnect.GetInstance().IsConnect && nowSelectSequencerObject.sequencer.GetIsActive()) {
                HevSequencer sequencer = nowSelectSequencerObject.sequencer;
                PatternData[] pd = sequencer.GetSequenceData().PatternDatas;
                nowPatternText.text = sequencer.NowPattern().ToString();
                // Remaining time is the current pattern's duration minus the elapsed time. For
                // example, 90 minus 30 gives 60, which TimeConvertToStr formats.
                int remainingSeconds = sequencer.NowPatternDuration() -
                    nowSelectSequencerObject.sequencer.ElapsedTime;
                remainingTimeText.text = sequencer.TimeConvertToStr(remainingSeconds);
                // Combines the column's display number with the letter for the sequencer's Order.
                // Column "2" at Order 1 shows "2-B".
                nowIndexText.text = nowSelectSequencerObject.sequenceObjectId + "-" + patternIndex[sequencer.Order].ToString();
                // The previous number wraps only when repeating. With patterns numbered 4, 7 and 9
                // at Order 0, it shows 9 if IsRepeat is set and "--" if not.
                if (sequencer.Order > 0)
                    prevPatternText.text = pd[sequencer.Order - 1].PatternNumber.ToString();
                else if (sequencer.Order == 0) {
                    if (sequencer.GetSequenceData().IsRepeat) {
                        prevPatternText.text = pd[pd.Length - 1].PatternNumber.ToString();
                    }
                    else
                        prevPatternText.text = "--";
                }
                // Mirrors the previous case. At the last Order, it wraps to the first pattern's
                // number when repeating and shows "--" otherwise.
                if (sequencer.Order < pd.Length - 1)
                    nextPatternText.text = pd[sequencer.Order + 1].PatternNumber.ToString();
                else if (sequencer.Order == pd.Length - 1) {
                    if (sequencer.GetSequenceData().IsRepeat) {
                        nextPatternText.text = pd[0].PatternNumber.ToString();
                    }
                    else
                        nextPatternText.text = "--";
                }
                // The buttons are found as parents of the text objects, so each Text must sit
                // under its Button or this line throws.
                prevPatternText.gameObject
                    .GetComponentInParent<Button>().interactable = true;
                nextPatternText.gameObject
                    .GetComponentInParent<Button>().interactable = true;
            }
            else {
                nowPatternText.text = "--";
                remainingTimeText.text = "--:--:--";
                nowIndexText.text = "----";
                prevPatternText.text = "--";
                nextPatternText.text = "--";
                prevPatternText.gameObject
                    .GetComponentInParent<Button>().interactable = false;
                nextPatternText.gameObject
                    .GetComponentInParent<Button>().interactable = false;
            }
        }
        else {
            nowPatternText.text = "--";
            remainingTimeText.text = "--:--:--";
            nowIndexText.text = "----";
            prevPatternText.text = "--";
            nextPatternText.text = "--";
            prevPatternText.gameObject
                    .GetComponentInParent<Button>().interactable = false;
            nextPatternText.gameObject
                .GetComponentInParent<Button>().interactable = false;
        }
    }

    // スケジュールタイプを数字から名称にして選択
    public void SelectScheduleType(int type) {
        // The cast accepts any int. A value outside the four handled types still sets schedureType
        // but leaves the checkmarks and covers as they were.
        schedureType = (ScheduleType)type;

        // checkmark操作
        if (schedureType == ScheduleType.NotUse) {
            scNotUseCheckmark.SetActive(true);
            scUseDayOfWeekCheckmark.SetActive(false);
            scUseDateCheckmark.SetActive(false);
            scUseTimeCheckmark.SetActive(false);
            dayOfWeekCover.SetActive(true);
            dateCover.SetActive(true);
            timeCover.SetActive(true);
        } else if (schedureType == ScheduleType.UseDayOfWeek) {
            scNotUseCheckmark.SetActive(false);
            scUseDayOfWeekCheckmark.SetActive(true);
            scUseDateCheckmark.SetActive(false);
            scUseTimeCheckmark.SetActive(false);

            dayOfWeekCover.SetActive(false);
            dateCover.SetActive(true);
            timeCover.SetActive(false);
        }
        else if (schedureType == ScheduleType.UseDate) {
            scNotUseCheckmark.SetActive(false);
            scUseDayOfWeekCheckmark.SetActive(false);
            scUseDateCheckmark.SetActive(true);
            scUseTimeCheckmark.SetActive(false);

            dayOfWeekCover.SetActive(true);
            dateCover.SetActive(false);
            timeCover.SetActive(false);
        }
        else if (schedureType == ScheduleType.UseTime) {
            scNotUseCheckmark.SetActive(false);
            scUseDayOfWeekCheckmark.SetActive(false);
            scUseDateCheckmark.SetActive(false);
            scUseTimeCheckmark.SetActive(true);

            dayOfWeekCover.SetActive(true);
            dateCover.SetActive(true);
            timeCover.SetActive(false);
        }
    }

    /// <summary>
    /// Flips the flag and its checkmark together so the two stay in step. SetRepeatFlag sets them
    /// to a given value instead.
    /// </summary>
    public void SwitchRepeatFlag() {
        if (isRepeat) {
            isRepeat = false;
            isRepeatCheckmark.SetActive(false);
        }
        else {
            isRepeat = true;
            isRepeatCheckmark.SetActive(true);
        }
    }

    // 外から直接リピート情報を入れた場合（全体に反映させるため）
    public void SetRepeatFlag(bool isRepValue) {
        if (isRepValue) {
            isRepeat = true;
            isRepeatCheckmark.SetActive(true);
        }
        else {
            isRepeat = false;
            isRepeatCheckmark.SetActive(false);
        }
    }

    // Dowをスイッチ
    public void SwitchDow(int index) {
        // index is expected to be 0 to 6. It toggles the flag and the matching checkmark together,
        // and an index outside both arrays throws.
        if (dayOfWeekBools[index]) {
            dayOfWeekBools[index] = false;
            dowCheckmarks[index].SetActive(false);
        }
        else {
            dayOfWeekBools[index] = true;
            dowCheckmarks[index].SetActive(true);
        }
    }

    // タイトル名を更新
    public void OnTitleEndEdit() {
        // Runs only when editing ends. UpdateSequenceData reads this field, not the input field,
        // so an edit that has not ended is not saved.
        title = titleInputField.text;
    }
    /// <summary>
    /// Empty or unparsable text becomes 0, a negative value loses its sign, and 60 or more becomes
    /// 59. The result is written back zero-padded: "-7" becomes "07", "75" becomes "59", and "abc"
    /// becomes "00". Hours use the same 59 ceiling as minutes.
    /// </summary>
    public void HourValidation() {
        int ret = 0;
        if (durHourInputField.text.Length >= 1) {
            try {
                ret = int.Parse(durHourInputField.text);
            }
            catch {
                ret = 0;
            }
        }
        if (ret < 0) {
            ret = ret * (-1);
        }
        if (ret >= 60) {
            ret = 59;
        }
        durHourInputField.text = ret.ToString("D2");
    }
    /// <summary>
    /// Same rules as HourValidation, applied to the minute field.
    /// </summary>
    public void MinuteValidation() {
        int ret = 0;
        if (durMinuteInputField.text.Length >= 1) {
            try {
                ret = int.Parse(durMinuteInputField.text);
            }
            catch {
                ret = 0;
            }
        }
        if (ret < 0) {
            ret = ret * (-1);
        }
        if (ret >= 60) {
            ret = 59;
        }
        durMinuteInputField.text = ret.ToString("D2");
    }
    /// <summary>
    /// Same rules as HourValidation, applied to the second field.
    /// </summary>
    public void SecondValidation() {
        int ret = 0;
        if (durSecondInputField.text.Length >= 1) {
            try {
                ret = int.Parse(durSecondInputField.text);
            }
            catch {
                ret = 0;
            }
        }
        if (ret < 0) {
            ret = ret * (-1);
        }
        if (ret >= 60) {
            ret = 59;
        }
        durSecondInputField.text = ret.ToString("D2");
    }
    /// <summary>
    /// Re-pads three numeric strings as "HH:MM:SS", so "1", "5" and "9" give "01:05:09". int.Parse
    /// throws on empty or non-numeric text, and the three validation methods leave the fields in a
    /// form it accepts.
    /// </summary>
    string DurationValidation(string hourStr, string minStr, string secStr) {
        int hourTemp = int.Parse(hourStr);
        int minTemp = int.Parse(minStr);
        int secTemp = int.Parse(secStr);

        return hourTemp.ToString("D2") + ":" +
            minTemp.ToString("D2") + ":" + secTemp.ToString("D2");
    }

    // パターンの追加（全体リストに）
    public void AddNewPattern() {
        // ドロップダウンのパターン番号で新しいものを追加
        if (patternIndexCount < patternIndex.Length) {
            // New entries stop once patternIndexCount reaches 26, because each drawn row takes a
            // letter. The list is still redrawn when nothing is added.
            string durationString = DurationValidation(
                durHourInputField.text, durMinuteInputField.text, durSecondInputField.text);
            // The dropdown is zero-based and pattern numbers start at 1, hence the + 1. The Order,
            // which RemovePatternObject matches against, is one above every Order in the list.
            int order = 0;
            // With existing Orders 0 and 2, the new Order is 3. With an empty list it is 0.
            foreach (PatternData patternData in patternDatas) {
                order = Math.Max(order, patternData.Order + 1);
            }
            PatternData pattern = new PatternData(
                order, patternDropdown.value + 1, durationString);
            patternDatas.Add(pattern);
        }
        ReDrawPatternObjects(); //新しく描画
    }
    public void AddPattern(PatternData patternData) {
        ReDrawPatternObjects();
    }

    // パターン Objectを生成する処理
    private GameObject GeneratePatternObject(PatternData patternData) {
        // Loads the template prefab from Resources and places it under the pattern scroll content.
        // The prefab must have IndexDiv, NumDiv and DurDiv children with Text components, or Find
        // returns null and the next call throws.
        GameObject patternObject = Instantiate(
            (GameObject)Resources.Load("Prefab/PatternTemplate"), Vector3.zero, Quaternion.identity, patternScrollContentParent.transform);
        patternObject.name = "PatternObject " + patternObjectIdCounter.ToString();

        // The letter comes from the row's position in this redraw, not from its Order. After a
        // deletion the letters stay A, B, C even when the Orders have gaps.
        patternObject.transform.Find("IndexDiv").gameObject.GetComponent<Text>().text = patternIndex[patternIndexCount].ToString();
        patternIndexCount++;
        patternObject.transform.Find("NumDiv").gameObject.GetComponent<Text>().text = patternData.PatternNumber.ToString();
        patternObject.transform.Find("DurDiv").gameObject.GetComponent<Text>().text = patternData.Duration;

        PatternObjectScript patternObjectScript = patternObject.GetComponent<PatternObjectScript>();
        // The row carries the entry's Order, which RemovePatternObject matches against
        // selectedPatternObjectId.
        patternObjectScript.patternObjectId = patternData.Order;
        patternObjectScript.patternNumber = patternData.PatternNumber;
        patternObjectScript.durationString = patternData.Duration;

        patternObjectIdCounter++;

        return patternObject;
    }

    // 選択したパターンを削除
    public void RemovePatternObject() {
        //patternScrollContentParent配下のオブジェクトからidが一致してるオブジェクトを消す
        PatternObjectScript[] childPatterns
            = patternScrollContentParent.GetComponentsInChildren<PatternObjectScript>();
        // Destroys the rows whose id matches. The redraw at the end rebuilds every row from
        // patternDatas anyway, so the list removal below is what decides the result.
        for (int i = 0; i < childPatterns.Length; i++) {
            if (childPatterns[i].patternObjectId == selectedPatternObjectId) {
                Destroy(childPatterns[i].gameObject);
            }
        }

        // シーケンス全体から該当するパターンを削除
        for (int i = 0; i < patternDatas.Count; i++) {
            if (patternDatas[i].Order == selectedPatternObjectId) {
                patternDatas.RemoveAt(i);
            }
        }

        // Redrawing relabels the remaining rows with contiguous letters.
        ReDrawPatternObjects();
    }

    /// <summary>
    /// Empties both the list and the rows. The database keeps the old patterns until
    /// UpdateSequenceData saves.
    /// </summary>
    public void ClearPattern() {
        ClearPatternObject();
        patternDatas.Clear();
        ReDrawPatternObjects();
    }
    // パターンobjectだけ消す
    public void ClearPatternObject() {
        // Removes only the row objects and leaves patternDatas as it is.
        PatternObjectScript[] childPatterns
            = patternScrollContentParent.GetComponentsInChildren<PatternObjectScript>();
        foreach (PatternObjectScript child in childPatterns) {
            Destroy(child.gameObject);
        }
    }

    // 選択項目に保存
    public void SelectPatternItem(int itemId) {
        selectedPatternObjectId = itemId;
    }


    // シーケンスセット表示
    public void DisplaySequenceSetPopup() {
        sequenceSetPopup.SetActive(true);
    }

    // シーケンスセットポップアップ非表示
    public void HideSequenceSetPopup() {
        // patternObjectIdのカウンタを0にするためだけ
        patternObjectIdCounter = 0;

        // シーケンスポップアップを非表示
        sequenceSetPopup.SetActive(false);
    }

    // シーケンスデータ一時変数の内容をDB上に保存する
    public void SaveSequenceSettingsToDB() {
        // Writes every in-memory sequence back with one UPDATE per row, keyed by id. Each booleans
        // is stored as 0 or 1.
        for (int i = 0; i < sequenceDatas.Count; i++) {

            string sequenceId = sequenceDatas[i].SequenceId.ToString();
            // A null title is stored as empty. Single quotes are doubled to fit inside the quoted
            // SQL literal, so "it's" becomes "it''s".
            string title = (sequenceDatas[i].Title ?? "").Replace("'", "''");
            string scheduleType = ((int)sequenceDatas[i].ScheduleType).ToString();
            string isRepeat = Convert.ToInt32(sequenceDatas[i].IsRepeat).ToString();
            string isActive = Convert.ToInt32(sequenceDatas[i].IsActive).ToString();
            string dayOfWeek = "";
            // Builds one digit per weekday flag, for example "1000001". CreateSequenceData reads
            // the first seven characters back.
            for (int j = 0; j < sequenceDatas[i].DayOfWeek.Dow.Length; j++) {
                dayOfWeek += (Convert.ToInt32(sequenceDatas[i].DayOfWeek.Dow[j])).ToString();
            }
            string beginDate = sequenceDatas[i].BeginDate;
            string endDate = sequenceDatas[i].EndDate;
            string beginTime = sequenceDatas[i].BeginTime;
            string endTime = sequenceDatas[i].EndTime;

            string sql = "UPDATE sequenceData SET " +
                "title='" + title +
                "', scheduleType='" + scheduleType +
                "', beginDate='" + beginDate +
                "', endDate='" + endDate +
                "', dayOfWeek='" + dayOfWeek +
                "', beginTime='" + beginTime +
                "', endTime='" + endTime +
                "', repeat='" + isRepeat +
                "', isActive='" + isActive +
                "' WHERE id=" + sequenceId + ";";
            Debug.Log(sql);
            MyDatabase.GetInstance().db.ExecuteNonQuery(sql);
        }
    }
    /// <summary>
    /// Assigns a new list built from the database. The Clear call only empties the old list object.
    /// </summary>
    void LoadSequenceSettingsFromDB() {
        sequenceDatas.Clear();
        sequenceDatas = CreateSequenceData();
    }

    /// <summary>
    /// Assigns a new list built from the database rows for this sequence id.
    /// </summary>
    void LoadPatternDatasFromDB(int sequenceID) {
        patternDatas.Clear();
        patternDatas = CreatePatternDataList(sequenceID);
    }

    void SavePatternDatasToDB(int sequenceID) {
        // 該当するパターンデータを全て消す
        string sql = "DELETE FROM patternData WHERE sequenceID=" + sequenceID.ToString();
        MyDatabase.GetInstance().db.ExecuteNonQuery(sql);

        for (int i = 0; i < patternDatas.Count; i++) {
            string id = sequenceID.ToString();
            // Stored order is the list position plus one. In-memory Orders 0, 3 and 4 are saved as
            // 1, 2 and 3, and reloading them gives contiguous Orders.
            string seqOrd = (i + 1).ToString();
            string num = patternDatas[i].PatternNumber.ToString();
            string dur = patternDatas[i].Duration;
            // The positional VALUES list depends on the table's column order: sequence id, order,
            // pattern number, duration.
            sql = "INSERT INTO patternData VALUES ('" + id + "', '" + seqOrd + "', '" + num + "', '" + dur + "')";
            Debug.Log(sql);
            MyDatabase.GetInstance().db.ExecuteNonQuery(sql);
        }
    }
    /// <summary>
    /// Reads every sequence in id order and runs a separate pattern query for each. The
    /// scheduleType value picks which columns are read: 0 reads none of the schedule columns, 1
    /// reads weekdays and times, 2 reads dates and times, and 3 reads times. A row with any other
    /// value is not added, so it gets no column.
    /// </summary>
    public List<SequenceData> CreateSequenceData() {
        List<SequenceData> tmpSequenceData = new List<SequenceData>();

        string sql = "SELECT * FROM sequenceData ORDER BY id";
        var ret = MyDatabase.GetInstance().db.ExecuteQuery(sql);

        foreach (DataRow dr in ret.Rows) {
            if ((int)dr["scheduleType"] == 0) {
                tmpSequenceData.Add(new SequenceData(
                    (int)dr["id"],
                    (string)dr["title"],
                    CreatePatternDataList((int)dr["id"]).ToArray(),
                    (ScheduleType)dr["scheduleType"],
                    Convert.ToBoolean(dr["repeat"]),
                    Convert.ToBoolean(dr["isActive"])
                ));
            } else if ((int)dr["scheduleType"] == 1) {
                // The stored string needs at least seven digit characters. Each nonzero digit
                // becomes true, so "0110000" sets only the second and third flags. Fewer than
                // seven characters throws, and so does a non-digit character.
                string temp = (string)dr["dayOfWeek"];
                byte[] tempBytes = new byte[7];
                for (int i = 0; i < tempBytes.Length; i++) {
                    tempBytes[i] = Convert.ToByte(temp[i].ToString());
                }
                DayOfWeek tempDaysOfWeek = new DayOfWeek(
                    Convert.ToBoolean(tempBytes[0]),
                    Convert.ToBoolean(tempBytes[1]),
                    Convert.ToBoolean(tempBytes[2]),
                    Convert.ToBoolean(tempBytes[3]),
                    Convert.ToBoolean(tempBytes[4]),
                    Convert.ToBoolean(tempBytes[5]),
                    Convert.ToBoolean(tempBytes[6])
                );

                tmpSequenceData.Add(new SequenceData(
                    (int)dr["id"],
                    (string)dr["title"],
                    CreatePatternDataList((int)dr["id"]).ToArray(),
                    (ScheduleType)dr["scheduleType"],
                    Convert.ToBoolean(dr["repeat"]),
                    tempDaysOfWeek,
                    (string)dr["beginTime"],
                    (string)dr["endTime"],
                    Convert.ToBoolean(dr["isActive"])
                ));
            } else if ((int)dr["scheduleType"] == 2) {
                tmpSequenceData.Add(new SequenceData(
                    (int)dr["id"],
                    (string)dr["title"],
                    CreatePatternDataList((int)dr["id"]).ToArray(),
                    (ScheduleType)dr["scheduleType"],
                      Convert.ToBoolean(dr["repeat"]),
                    (string)dr["beginDate"],
                    (string)dr["endDate"],
                    (string)dr["beginTime"],
                    (string)dr["endTime"],
                    Convert.ToBoolean(dr["isActive"])
                ));
            } else if ((int)dr["scheduleType"] == 3) {
                tmpSequenceData.Add(new SequenceData(
                    (int)dr["id"],
                    (string)dr["title"],
                    CreatePatternDataList((int)dr["id"]).ToArray(),
                    (ScheduleType)dr["scheduleType"],
                    Convert.ToBoolean(dr["repeat"]),
                    (string)dr["beginTime"],
                    (string)dr["endTime"],
                    Convert.ToBoolean(dr["isActive"])
                ));
            }
        }

        return tmpSequenceData;
    }
    /// <summary>
    /// Entries come back ordered by their stored order, and that order becomes each PatternData's
    /// Order value.
    /// </summary>
    List<PatternData> CreatePatternDataList(int sequenceID) {
        List<PatternData> tmpPatternDatas = new List<PatternData>();

        string sql = "SELECT * FROM patternData WHERE sequenceID=" + sequenceID.ToString() + " ORDER BY SequenceOrder";
        var ret = MyDatabase.GetInstance().db.ExecuteQuery(sql);

        foreach (DataRow dr in ret.Rows) {
            tmpPatternDatas.Add(new PatternData(
                (int)dr["sequenceOrder"], (int)dr["patternNumber"], (string)dr["duration"]));
        }

        return tmpPatternDatas;
    }
    /// <summary>
    /// Destroys the existing columns before reloading, so repeated calls do not stack duplicates.
    /// The columns are then numbered 1 to n in id order.
    /// </summary>
    void LoadCurrentSettings() {
        ClearSequenceObjects();
        LoadSequenceSettingsFromDB();

        // Generate SequenceObject
        sequencerIndexCount = 0;
        for (int i = 0; i < sequenceDatas.Count; i++) {
            sequencerIndexCount++;
            GenerateSequenceObject(sequenceDatas[i]);
        }
    }

    // 新しいシーケンスを追加する
    public void AddNewSequence() {
        // セットポップアップを出さずスケジュールタイプ以外を初期状態で反映
        SequenceData tempSequenceData = new SequenceData();
        sequenceDatas.Add(tempSequenceData);
        // Leaves the new row's id to the database. Because the reload below orders by id, the new
        // sequence is expected to be the last entry.
        string sql = "INSERT INTO sequenceData(id) VALUES(null)";
        MyDatabase.GetInstance().db.ExecuteQuery(sql);

        LoadSequenceSettingsFromDB();
        sequencerIndexCount++;

        // Generate SequenceObject
        GenerateSequenceObject(sequenceDatas[sequenceDatas.Count - 1]);
        ReDrawSequenceIndex();
    }

    // SequenceObjectを生成する
    public GameObject GenerateSequenceObject(SequenceData sequenceData) {
        // Loads the column template from Resources under the sequence scroll content.
        // NumberDiv/Text must exist in the prefab.
        GameObject sequenceObject = Instantiate(
            (GameObject)Resources.Load("Prefab/SequenceColumnTemplate"), Vector3.zero, Quaternion.identity, sequenceScrollContentParent.transform);
        sequenceObject.name = "SequenceColumnObject " + sequencerIndexCount;

        sequenceObject.transform.Find("NumberDiv").Find("Text").GetComponent<Text>().text = (sequencerIndexCount).ToString();

        SequenceObjectScript sequenceObjectScript = sequenceObject.GetComponent<SequenceObjectScript>();
        sequenceObjectScript.SetSequenceData(sequenceData);
        sequenceObjectScript.UpdateColumn();
        // The display number doubles as sequenceObjectId, which Update shows before the pattern
        // letter in nowIndexText.
        sequenceObjectScript.sequenceObjectId = sequencerIndexCount.ToString();

        return sequenceObject;
    }

    // 選択項目に保存
    public void SelectSequenceItem(int sequenceId) {
        selectedSequenceDataId = sequenceId;

        // Clears the highlight on every column and then highlights each column whose data has the
        // selected id. The last match becomes nowSelectSequencerObject.
        SequenceObjectScript[] childSequences
            = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();

        for (int i = 0; i < childSequences.Length; i++) {
            childSequences[i].CursorBgActive(false);
            if (childSequences[i].GetSequenceData()
                .SequenceId == selectedSequenceDataId) {
                childSequences[i].CursorBgActive(true);
                nowSelectSequencerObject = childSequences[i];
            }
        }

        Debug.Log("selectedSequenceDataIndex: " + selectedSequenceDataId);
    }

    // 選択したシーケンスItemを削除
    public void RemoveSequenceObject() {
        // Does nothing while the selected sequence's sequencer is running. Otherwise it removes
        // the column, the list entry, the sequence row and all of its pattern rows.
        if (!SequencerActiveCheck()) {
            //選択したオブジェクトのidで判断

            //シーケンサー全体から該当する番号のオブジェクトを削除
            SequenceObjectScript[] childSequences
                = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
            for (int i = 0; i < childSequences.Length; i++) {
                if (childSequences[i].GetSequenceData().SequenceId == selectedSequenceDataId) {
                    childSequences[i].Destroy();
                }
            }

            //シーケンスリストから該当する番号のシーケンスデータを削除
            for (int i = 0; i < sequenceDatas.Count; i++) {
                if (sequenceDatas[i].SequenceId == selectedSequenceDataId) {
                    sequenceDatas.RemoveAt(i);

                    string sql = "DELETE FROM sequenceData WHERE id='" + selectedSequenceDataId.ToString() + "';";
                    MyDatabase.GetInstance().db.ExecuteNonQuery(sql);
                    sql = "DELETE FROM patternData WHERE sequenceID='" + selectedSequenceDataId.ToString() + "';";
                    MyDatabase.GetInstance().db.ExecuteNonQuery(sql);
                }
            }

            // Reloads the list from the database and renumbers the remaining columns so their
            // numbers stay contiguous.
            LoadSequenceSettingsFromDB();
            ReDrawSequenceIndex();
        }
    }

    /// <summary>
    /// Numbers the remaining columns 1 to n in hierarchy order. After the second of three is
    /// removed, the third becomes 2, and its name and sequenceObjectId change to match.
    /// </summary>
    public void ReDrawSequenceIndex() {
        // 残りのシーケンスデータを再描画してIDを再配置する
        sequencerIndexCount = 0;

        SequenceObjectScript[] remainSequences
            = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
        for (int i = 0; i < remainSequences.Length; i++) {
            sequencerIndexCount++;
            remainSequences[i].gameObject.transform
                .Find("NumberDiv").Find("Text").GetComponent<Text>()
                .text = sequencerIndexCount.ToString();
            remainSequences[i].UpdateColumn();

            remainSequences[i].gameObject.name = "SequenceColumnObject " + sequencerIndexCount;
            remainSequences[i].sequenceObjectId = sequencerIndexCount.ToString();
        }
    }

    // シーケンスobjectを全て消す
    private void ClearSequenceObjects() {
        // Removes every column found under the sequence scroll content. LoadCurrentSettings runs
        // this before rebuilding.
        SequenceObjectScript[] childSequences
            = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
        foreach (SequenceObjectScript child in childSequences) {
            child.Destroy();
        }
    }


    // シーケンスを編集する
    public void EditSequence() {
        // Opens the popup only when the selected id is in the list and its sequencer is not
        // running.
        for (int i = 0; i < sequenceDatas.Count; i++) {

            if (sequenceDatas[i].SequenceId == selectedSequenceDataId && !SequencerActiveCheck()) {
                // ポップアップを起動
                DisplaySequenceSetPopup();

                // ポップアップの中身を連携
                EditPopupInitialize();
            }
        }
    }

    // 編集ポップアップの初期化（現状の値をセット）
    void EditPopupInitialize() {
        SequenceObjectScript[] childSequences
          = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
        // Clears any pattern selection left from an earlier edit. Loaded entries have Orders 1 and
        // up, so 0 matches none of them.
        selectedPatternObjectId = 0;
        for (int i = 0; i < childSequences.Length; i++) {
            if (childSequences[i].GetSequenceData().SequenceId == selectedSequenceDataId) {
                EditPopupInitializeProcess(childSequences[i]); // 処理を切り出し
            }
        }
    }

    // 編集ポップアップの初期化処理の実働部
    void EditPopupInitializeProcess(SequenceObjectScript sequenceObjectScript) {
        SequenceData tempSeqData = sequenceObjectScript.GetSequenceData();

        // GameObject.Find only finds active objects, so the title field is found only because
        // EditSequence shows the popup before this runs.
        GameObject.Find("SequenceSetInnerDiv").transform
            .Find("Div1").Find("InputField").GetComponent<InputField>()
            .text = tempSeqData.Title;
        title = tempSeqData.Title;

        // Replaces patternDatas with the stored patterns, discarding any unsaved popup list.
        LoadPatternDatasFromDB(tempSeqData.SequenceId);

        // Assigned directly first. The two calls below then set the same values again while also
        // updating the checkmarks and covers.
        schedureType = tempSeqData.ScheduleType;
        isRepeat = tempSeqData.IsRepeat;
        // A copy, so weekday toggles reach the sequence only when it is updated.
        dayOfWeekBools = (bool[])tempSeqData.DayOfWeek.Dow.Clone();
        // Sets the checkmarks and covers for this sequence's schedule type.
        SelectScheduleType((int)tempSeqData.ScheduleType);
        SetRepeatFlag(tempSeqData.IsRepeat);
        // dowの初期処理
        if (tempSeqData.ScheduleType == ScheduleType.UseDayOfWeek) {
            for (int i = 0; i < tempSeqData.DayOfWeek.Dow.Length; i++) {
                if (tempSeqData.DayOfWeek.Dow[i])
                    dowCheckmarks[i].SetActive(true);
                else
                    dowCheckmarks[i].SetActive(false);
            }

            string token = ":";
            // Splits "08:30:00" into "08", "30" and "00". A stored time with fewer than two colons
            // makes the index below throw.
            string[] tBgTimeStr = tempSeqData.BeginTime.Split(token.ToCharArray(), 3);
            beginTimeHourInputField.text = tBgTimeStr[0];
            beginTimeMinuteInputField.text = tBgTimeStr[1];
            beginTimeSecondInputField.text = tBgTimeStr[2];

            string[] tEndTimeStr = tempSeqData.EndTime.Split(token.ToCharArray(), 3);
            endTimeHourInputField.text = tEndTimeStr[0];
            endTimeMinuteInputField.text = tEndTimeStr[1];
            endTimeSecondInputField.text = tEndTimeStr[2];
        } else if (tempSeqData.ScheduleType == ScheduleType.UseDate) {
            string dTokn = "/";
            string tTokn = ":";
            // Dates are split on "/" into year, month and day, with the same three-part
            // requirement as times.
            string[] tBgDateStr = tempSeqData.BeginDate.Split(dTokn.ToCharArray(), 3);
            beginDateYearInputField.text = tBgDateStr[0];
            beginDateMonthInputField.text = tBgDateStr[1];
            beginDateDayInputField.text = tBgDateStr[2];
            string[] tEndDateStr = tempSeqData.EndDate.Split(dTokn.ToCharArray(), 3);
            endDateYearInputField.text = tEndDateStr[0];
            endDateMonthInputField.text = tEndDateStr[1];
            endDateDayInputField.text = tEndDateStr[2];
            string[] tBgTimeStr = tempSeqData.BeginTime.Split(tTokn.ToCharArray(), 3);
            beginTimeHourInputField.text = tBgTimeStr[0];
            beginTimeMinuteInputField.text = tBgTimeStr[1];
            beginTimeSecondInputField.text = tBgTimeStr[2];
            string[] tEndTimeStr = tempSeqData.EndTime.Split(tTokn.ToCharArray(), 3);
            endTimeHourInputField.text = tEndTimeStr[0];
            endTimeMinuteInputField.text = tEndTimeStr[1];
            endTimeSecondInputField.text = tEndTimeStr[2];
        } else if (tempSeqData.ScheduleType == ScheduleType.UseTime) {
            string tokn = ":";
            string[] tBgTimeStr = tempSeqData.BeginTime.Split(tokn.ToCharArray(), 3);
            beginTimeHourInputField.text = tBgTimeStr[0];
            beginTimeMinuteInputField.text = tBgTimeStr[1];
            beginTimeSecondInputField.text = tBgTimeStr[2];
            string[] tEndTimeStr = tempSeqData.EndTime.Split(tokn.ToCharArray(), 3);
            endTimeHourInputField.text = tEndTimeStr[0];
            endTimeMinuteInputField.text = tEndTimeStr[1];
            endTimeSecondInputField.text = tEndTimeStr[2];
        }

        // Draws rows for the patterns loaded above.
        ReDrawPatternObjects();
    }

    /// <summary>
    /// Destroys the old rows, restarts the letter counter at A, and draws one row per entry in list
    /// order.
    /// </summary>
    public void ReDrawPatternObjects() {
        ClearPatternObject();
        patternIndexCount = 0;
        //新しいものを反映
        for (int i = 0; i < patternDatas.Count; i++) {
            GeneratePatternObject(patternDatas[i]);
        }
    }

    // シーケンスデータ更新処理
    public void UpdateSequenceData() {
        for (int i = 0; i < sequenceDatas.Count; i++) {
            if (sequenceDatas[i].SequenceId == selectedSequenceDataId) {
                sequenceDatas[i].Title = title;
                sequenceDatas[i].ScheduleType = schedureType;
                sequenceDatas[i].IsRepeat = isRepeat;
                // All four strings are built whatever the schedule type, so unused groups are
                // saved from whatever their fields hold, and empty fields become zeros.
                string beginDateStr = GenerateDateString(beginDateYearInputField.text, beginDateMonthInputField.text, beginDateDayInputField.text);
                string endDateStr = GenerateDateString(endDateYearInputField.text, endDateMonthInputField.text, endDateDayInputField.text);
                string beginTimeStr = GenerateTimeString(beginTimeHourInputField.text, beginTimeMinuteInputField.text, beginTimeSecondInputField.text);
                string endTimeStr = GenerateTimeString(endTimeHourInputField.text, endTimeMinuteInputField.text, endTimeSecondInputField.text);
                sequenceDatas[i].BeginDate = beginDateStr;
                sequenceDatas[i].EndDate = endDateStr;
                sequenceDatas[i].BeginTime = beginTimeStr;
                sequenceDatas[i].EndTime = endTimeStr;

                sequenceDatas[i].DayOfWeek = new DayOfWeek(dayOfWeekBools);

                //　パターンは毎回消去し、再DB登録する
                SavePatternDatasToDB(sequenceDatas[i].SequenceId);
            }
        }
        SaveSequenceSettingsToDB();
        // The reload creates new SequenceData objects. The columns are given data from the new
        // list below, because the objects they held before no longer match it.
        LoadSequenceSettingsFromDB();

        SequenceObjectScript[] childSequences
            = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
        for (int i = 0; i < childSequences.Length; i++) {
            if (childSequences[i].GetSequenceData().SequenceId == selectedSequenceDataId) {
                childSequences[i].SetSequenceData(sequenceDatas[i]);
                childSequences[i].sequencer.SetSequenceData(sequenceDatas[i]);
            }
        }

    }

    /// <summary>
    /// Empty parts become 0. The result has a four-digit year and two-digit month and day separated
    /// by "/". Non-numeric text makes Convert.ToInt32 throw.
    /// </summary>
    string GenerateDateString(string yearStr, string monthStr, string dayStr) {
        int year = 0;
        if (yearStr != "") {
            year = System.Convert.ToInt32(yearStr);
        }
        int month = 0;
        if (monthStr != "") {
            month = System.Convert.ToInt32(monthStr);
        }
        int day = 0;
        if (dayStr != "") {
            day = System.Convert.ToInt32(dayStr);
        }

        return year.ToString("D4") + "/" + month.ToString("D2") + "/" + day.ToString("D2");
    }

    /// <summary>
    /// Empty parts become 0, so "7", "" and "5" give "07:00:05". Non-numeric text throws.
    /// </summary>
    string GenerateTimeString(string hourStr, string minuteStr, string secondStr) {
        int hour = 0;
        if (hourStr != "") {
            hour = System.Convert.ToInt32(hourStr);
        }
        int minute = 0;
        if (minuteStr != "") {
            minute = System.Convert.ToInt32(minuteStr);
        }
        int second = 0;
        if (secondStr != "") {
            second = System.Convert.ToInt32(secondStr);
        }

        return hour.ToString("D2") + ":" +
            minute.ToString("D2") + ":" + second.ToString("D2");
    }

    // シーケンス開始
    public void SequenceStart() {
        // Starts the sequencer of every column with the selected id, provided that id is in
        // sequenceDatas. The inner loop runs once for each matching list entry.
        for (int i = 0; i < sequenceDatas.Count; i++) {
            // 選択しているシーケンス情報の読み込み
            if (sequenceDatas[i].SequenceId == selectedSequenceDataId) {
                SequenceObjectScript[] childSequences
                  = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
                // 有効なシーケンス情報に合わせてスタート
                for (int j = 0; j < childSequences.Length; j++) {
                    if (childSequences[j].GetSequenceData().SequenceId
                            == selectedSequenceDataId) {
                        childSequences[j].sequencer.StartSequence();
                    }
                }
            }
        }
    }

    // シーケンス停止
    public void SequenceStop() {
        // Stops the sequencer of every column with the selected id, under the same conditions as
        // SequenceStart.
        for (int i = 0; i < sequenceDatas.Count; i++) {
            // 選択しているシーケンス情報の読み込み
            if (sequenceDatas[i].SequenceId == selectedSequenceDataId) {
                SequenceObjectScript[] childSequences
                  = sequenceScrollContentParent.GetComponentsInChildren<SequenceObjectScript>();
                // 有効なシーケンス情報に合わせてストップ
                for (int j = 0; j < childSequences.Length; j++) {
                    if (childSequences[j].GetSequenceData().SequenceId
                            == selectedSequenceDataId) {
                        childSequences[j].sequencer.StopSequence();
                        AnySequencerIsActive();
                    }
                }
            }
        }
    }

    // 流しているパターンを明示する
    public void IndicateNowPattern() {
        nowPatternText.text = "---";
    }
    public void IndicateNowPattern(string numberStr, int index) {
        // The index picks a letter, so ("12", 1) shows "12 - B". The index must be below 26.
        nowPatternText.text = numberStr + " - " + patternIndex[index].ToString();
    }
    public void IndicateNowPattern(string str) {
        nowPatternText.text = str;
    }
    // active sequencer is exist ?
    public bool AnySequencerIsActive() {
        // Finds the sequencers under the object named HevSequencers. GameObject.Find returns null
        // when that object is absent or inactive, and the next call then throws. Returns true when
        // at least one sequencer is active.
        HevSequencer[] seqs = GameObject.Find("HevSequencers")
                                        .GetComponentsInChildren<HevSequencer>();
        bool ret = false;
        foreach (HevSequencer seq in seqs) {
            if (seq.GetIsActive()) {
                ret = true;
            }
        }
        return ret;
    }
    // 選択しているsequencerが動いているか確認
    public bool SequencerActiveCheck() {
        // The first sequencer whose data has the selected id decides the result by its active
        // state. Sequencers without data are skipped, and false is returned when none match.
        HevSequencer[] seqs = GameObject.Find("HevSequencers")
                                        .GetComponentsInChildren<HevSequencer>();
        foreach (HevSequencer seq in seqs) {
            if (seq.GetSequenceData() != null &&
                seq.GetSequenceData().SequenceId == selectedSequenceDataId) {
                if (seq.GetIsActive()) {
                    return true;
                }
                else {
                    return false;
                }

            }
        }
        return false;
    }

    public void SequenceOrderPrevious() {
        // Uses the same selection and activity guard as Update's live branch, without the
        // connection check.
        if (selectedSequenceDataId != 0 &&
               nowSelectSequencerObject != null &&
               nowSelectSequencerObject.sequencer.GetIsActive()) {
            nowSelectSequencerObject.sequencer.OrderPrevious();
        }
    }
    public void SequenceOrderNext() {

        // Same guard as SequenceOrderPrevious before the sequencer moves to its next pattern.
        if (selectedSequenceDataId != 0 &&
            nowSelectSequencerObject != null &&
            nowSelectSequencerObject.sequencer.GetIsActive()) {
            nowSelectSequencerObject.sequencer.OrderNext();
        }

    }
}

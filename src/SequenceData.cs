// シーケンスのデータ
public class SequenceData
{
    // 初期値
    private const string defaultDate = "0000/00/00";
    /// <summary>
    /// Placeholder date and time strings, put into every schedule field that the chosen constructor
    /// does not take.
    /// </summary>
    private const string defaultTime = "00:00:00";

    // デフォルト
    public SequenceData()
    {

        // Default sequence with no patterns and no schedule, so the list row shows a total
        // duration of 00:00:00 and the schedule as unused.
        SequenceId = 0;
        Title = "シーケンス";
        PatternDatas = new PatternData[0];
        ScheduleType = ScheduleType.NotUse;
        IsRepeat = false;
        DayOfWeek = new DayOfWeek();
        BeginDate = defaultDate;
        EndDate = defaultDate;
        BeginTime = defaultTime;
        EndTime = defaultTime;
        IsActive = false;
    }

    // nonsche
    public SequenceData(int id, string title, PatternData[] pDatas ,ScheduleType type, bool isRepeat, bool isActive)
    {
        // For sequences without a schedule: every date and time field gets the placeholders. The
        // type is stored as passed; no constructor checks it against the fields it fills.
        SequenceId = id;
        Title = title;
        PatternDatas = pDatas;
        this.ScheduleType = type;
        IsRepeat = isRepeat;
        DayOfWeek = new DayOfWeek();
        BeginDate = defaultDate;
        EndDate = defaultDate;
        BeginTime = defaultTime;
        EndTime = defaultTime;
        IsActive = isActive;
    }
    // dayofweek
    public SequenceData(int id, string title, PatternData[] pDatas, ScheduleType type, bool isRepeat, DayOfWeek dow, string beginTime, string endTime, bool isActive)
    {
        // For a weekday schedule: takes the selected days and a begin and end time, while both
        // dates keep the placeholder.
        SequenceId = id;
        Title = title;
        PatternDatas = pDatas;
        this.ScheduleType = type;
        IsRepeat = isRepeat;
        DayOfWeek = dow;
        BeginDate = defaultDate;
        EndDate = defaultDate;
        BeginTime = beginTime;
        EndTime = endTime;
        IsActive = isActive;
    }
    // usedate
    public SequenceData(int id, string title, PatternData[] pDatas, ScheduleType type, bool isRepeat, string beginDate, string endDate, string beginTime, string endTime, bool isActive)
    {
        // For a date range: both dates and both times are taken, and the weekday set is all false.
        SequenceId = id;
        Title = title;
        PatternDatas = pDatas;
        this.ScheduleType = type;
        IsRepeat = isRepeat;
        DayOfWeek = new DayOfWeek();
        BeginDate = beginDate;
        EndDate = endDate;
        BeginTime = beginTime;
        EndTime = endTime;
        IsActive = isActive;
    }
    // usetime
    public SequenceData(int id, string title, PatternData[] pDatas, ScheduleType type, bool isRepeat, string beginTime, string endTime, bool isActive)
    {
        // For a time-of-day schedule: only the begin and end times are taken.
        SequenceId = id;
        Title = title;
        PatternDatas = pDatas;
        this.ScheduleType = type;
        IsRepeat = isRepeat;
        DayOfWeek = new DayOfWeek();
        BeginDate = defaultDate;
        EndDate = defaultDate;
        BeginTime = beginTime;
        EndTime = endTime;
        IsActive = isActive;
    }

    /// <summary>
    /// Set only by the constructors; the other properties can be edited in place and shown again
    /// with SequenceObjectScript.UpdateColumn.
    /// </summary>
    public int SequenceId { get; }
    public string Title { get; set; }
    /// <summary>
    /// The array passed in is stored by reference, not copied.
    /// </summary>
    public PatternData[] PatternDatas { get; set; }
    public ScheduleType ScheduleType { get; set; }
    public bool IsRepeat { get; set; }
    public DayOfWeek DayOfWeek { get; set; }
    public string BeginDate { get; set; }
    public string EndDate { get; set; }
    public string BeginTime { get; set; }
    public string EndTime { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// One pattern step in a sequence; its values cannot change once it is built.
/// </summary>
public class PatternData
{
    public PatternData (int order, int patternNum, string duration)
    {
        Order = order;
        PatternNumber = patternNum;
        Duration = duration;
    }

    public int Order { get; }
    public int PatternNumber { get; }
    /// <summary>
    /// Text of the form hours:minutes:seconds. SequenceObjectScript splits it on colons and sums
    /// the parts, so each of the three fields must be an integer.
    /// </summary>
    public string Duration { get; }
}

/// <summary>
/// Weekday selection held both as an array indexed 0 = Sunday to 6 = Saturday and as one flag per
/// day; each constructor sets both from the same values.
/// </summary>
public class DayOfWeek
{
    // デフォルトコンストラクタ
    public DayOfWeek()
    {
        // All days off, since a new bool array starts with every element false.
        Dow = new bool[7];
        Sun = false;
        Mon = false;
        Tue = false;
        Wed = false;
        Thu = false;
        Fri = false;
        Sat = false;
    }

    // boolの配列で初期化するコンストラクタ
    public DayOfWeek(bool[] bools)
    {
        // Copies the first seven values into a new array, so later changes to the caller's array
        // do not reach this object; fewer than seven elements throws IndexOutOfRangeException.
        Dow = new bool[] { bools[0], bools[1], bools[2], bools[3], bools[4], bools[5], bools[6] };
        Sun = bools[0];
        Mon = bools[1];
        Tue = bools[2];
        Wed = bools[3];
        Thu = bools[4];
        Fri = bools[5];
        Sat = bools[6];
    }

    // それぞれのboolを受け取って初期化するコンストラクタ
    public DayOfWeek(bool sun, bool mon, bool tue, bool wed, bool thu, bool fri, bool sat)
    {
        Dow = new bool[] { sun, mon, tue, wed, thu, fri, sat };
        Sun = sun;
        Mon = mon;
        Tue = tue;
        Wed = wed;
        Thu = thu;
        Fri = fri;
        Sat = sat;
    }

    /// <summary>
    /// The array that SequenceObjectScript walks to build the weekday text.
    /// </summary>
    public bool[] Dow { get; }
    public bool Sun { get; }
    public bool Mon { get; }
    public bool Tue { get; }
    public bool Wed { get; }
    public bool Thu { get; }
    public bool Fri { get; }
    public bool Sat { get; }
}

using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// シーケンスの実行側。SequenceObjectScriptが行ごとにプレハブから生成し、SequenceSetManagerが操作する。
/// 有効で接続中かつスケジュールの範囲内の間だけ、パターンを順に本体へ送る。
/// </summary>
public class HevSequencer : MonoBehaviour
{
    // 行オブジェクトのスクリプト
    public SequenceObjectScript parentScript;

    // 実行するシーケンスデータ
    SequenceData sequenceData;

    // 有効状態
    bool isActive;
    // スケジュールの範囲内でパターンを送っているか
    bool isRunning;
    // 現在のパターンを始めた時刻
    DateTime patternBeginTime;

    // PatternDatasの中の現在のパターンの位置
    public int Order { get; private set; }
    // 現在のパターンでの経過秒数
    public int ElapsedTime { get; private set; }

    // Update is called once per frame
    void Update()
    {
        if (!isActive)
        {
            return;
        }

        // Outside the window (or without a connection) nothing is sent; the sequence starts again
        // from its first pattern when it may send again.
        if (!HevConnect.GetInstance().IsConnect || !IsInSchedule(DateTime.Now))
        {
            isRunning = false;
            Order = 0;
            ElapsedTime = 0;
            return;
        }
        if (!isRunning)
        {
            isRunning = true;
            BeginPattern(0);
        }

        ElapsedTime = (int)(DateTime.Now - patternBeginTime).TotalSeconds;
        // 表示時間に達したら次のパターンへ
        if (ElapsedTime >= NowPatternDuration())
        {
            if (Order < sequenceData.PatternDatas.Length - 1)
            {
                BeginPattern(Order + 1);
            }
            else if (sequenceData.IsRepeat)
            {
                BeginPattern(0);
            }
            else
            {
                StopSequence();
            }
        }
    }

    public SequenceData GetSequenceData()
    {
        return sequenceData;
    }

    public void SetSequenceData(SequenceData sequenceData)
    {
        this.sequenceData = sequenceData;
    }

    public bool GetIsActive()
    {
        return isActive;
    }

    /// <summary>
    /// 最初のパターンから有効にする。有効状態はDBにも保存され、次の接続後に再開される。
    /// A sequence with no patterns is not started.
    /// </summary>
    public void StartSequence()
    {
        if (sequenceData.PatternDatas.Length == 0)
        {
            return;
        }
        isActive = true;
        isRunning = false;
        Order = 0;
        ElapsedTime = 0;
        parentScript.ActiveTextChange(true);
        sequenceData.IsActive = true;
        SaveIsActive(true);
    }

    // シーケンスを無効にする
    public void StopSequence()
    {
        isActive = false;
        isRunning = false;
        Order = 0;
        ElapsedTime = 0;
        parentScript.ActiveTextChange(false);
        sequenceData.IsActive = false;
        SaveIsActive(false);
    }

    // 現在のパターン番号
    public int NowPattern()
    {
        return sequenceData.PatternDatas[Order].PatternNumber;
    }

    // 現在のパターンの表示時間（秒）
    public int NowPatternDuration()
    {
        return TimeConvertToInt(sequenceData.PatternDatas[Order].Duration);
    }

    // 秒数を"HH:MM:SS"にする
    public string TimeConvertToStr(int seconds)
    {
        int h = seconds / 3600;
        int m = seconds % 3600 / 60;
        int s = seconds % 60;
        return h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2");
    }

    /// <summary>
    /// 一つ前のパターンに移ってすぐ送る。最初のパターンからはリピート時だけ最後に戻る。
    /// </summary>
    public void OrderPrevious()
    {
        if (!isRunning || !HevConnect.GetInstance().IsConnect)
        {
            return;
        }
        if (Order > 0)
        {
            BeginPattern(Order - 1);
        }
        else if (sequenceData.IsRepeat)
        {
            BeginPattern(sequenceData.PatternDatas.Length - 1);
        }
    }

    /// <summary>
    /// 一つ次のパターンに移ってすぐ送る。最後のパターンからはリピート時だけ最初に戻る。
    /// </summary>
    public void OrderNext()
    {
        if (!isRunning || !HevConnect.GetInstance().IsConnect)
        {
            return;
        }
        if (Order < sequenceData.PatternDatas.Length - 1)
        {
            BeginPattern(Order + 1);
        }
        else if (sequenceData.IsRepeat)
        {
            BeginPattern(0);
        }
    }

    // パターンを始めて本体に送る
    void BeginPattern(int order)
    {
        Order = order;
        ElapsedTime = 0;
        patternBeginTime = DateTime.Now;
        HevConnect.GetInstance().ChangePattern(NowPattern());
    }

    // 有効状態をDBに保存。The manager refills its list with new objects, so its entry for this
    // sequence is kept in step too: the manager saves that list.
    void SaveIsActive(bool active)
    {
        foreach (SequenceData data in parentScript.sequenceSetManager.sequenceDatas)
        {
            if (data.SequenceId == sequenceData.SequenceId)
            {
                data.IsActive = active;
            }
        }
        MyDatabase.GetInstance().db.ExecuteNonQuery(
            "UPDATE sequenceData SET isActive=? WHERE id=?",
            Convert.ToInt32(active), sequenceData.SequenceId);
    }

    /// <summary>
    /// スケジュールの範囲内か。Dates are "yyyy/MM/dd" and times "HH:mm:ss" in local time; a date
    /// that does not parse (such as the "0000/00/00" placeholder) is never in the window.
    /// </summary>
    bool IsInSchedule(DateTime now)
    {
        switch (sequenceData.ScheduleType)
        {
            case ScheduleType.UseDayOfWeek:
                // Dow is indexed from Sunday, as System.DayOfWeek is.
                return sequenceData.DayOfWeek.Dow[(int)now.DayOfWeek] && IsInTime(now);
            case ScheduleType.UseDate:
                DateTime begin;
                DateTime end;
                string format = "yyyy/MM/dd HH:mm:ss";
                return DateTime.TryParseExact(sequenceData.BeginDate + " " + sequenceData.BeginTime, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out begin)
                    && DateTime.TryParseExact(sequenceData.EndDate + " " + sequenceData.EndTime, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out end)
                    && begin <= now && now <= end;
            case ScheduleType.UseTime:
                return IsInTime(now);
            default:
                return true;
        }
    }

    /// <summary>
    /// 開始時刻から終了時刻の間か。A begin time later than the end time spans midnight, e.g.
    /// 22:00:00 ~ 02:00:00.
    /// </summary>
    bool IsInTime(DateTime now)
    {
        int t = (int)now.TimeOfDay.TotalSeconds;
        int begin = TimeConvertToInt(sequenceData.BeginTime);
        int end = TimeConvertToInt(sequenceData.EndTime);
        if (begin <= end)
        {
            return begin <= t && t <= end;
        }
        return begin <= t || t <= end;
    }

    // "HH:MM:SS"を秒数にする
    int TimeConvertToInt(string time)
    {
        string[] hms = time.Split(":".ToCharArray(), 3);
        return Convert.ToInt32(hms[0]) * 3600 + Convert.ToInt32(hms[1]) * 60 + Convert.ToInt32(hms[2]);
    }
}

/// <summary>
/// シーケンスの実行スケジュールの種類。値はDBのscheduleTypeに0〜3で保存される。
/// </summary>
public enum ScheduleType
{
    NotUse = 0,         // 使用しない（常に実行）
    UseDayOfWeek = 1,   // 曜日と時刻
    UseDate = 2,        // 日付と時刻
    UseTime = 3,        // 時刻のみ
}

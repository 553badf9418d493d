/// <summary>
/// Holds fan and temperature alarm flags, set from the device's alarm-poll replies.
/// </summary>
public class AlarmData
{
	public bool fan;
	public bool temperature;
}

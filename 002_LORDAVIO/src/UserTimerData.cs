using System.Collections.Generic;


/// <summary>
/// A DataEntity named UserTimerData holding SecureTimer values keyed by string; Clear replaces the
/// map with an empty one.
/// </summary>
public class UserTimerData : DataEntity
{
	public Dictionary<string, SecureTimer> timers;


	public UserTimerData() : base("UserTimerData")
	{
	}

	public override void Clear()
	{
		base.Clear();

		timers = new Dictionary<string, SecureTimer>();
	}
}

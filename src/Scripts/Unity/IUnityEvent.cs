/// <summary>
/// Two interfaces share IsRemoveEvent; IStatusEvent also gets old and new PlayerParameter.
/// </summary>
public interface IStatusEvent
{
	void OnApplyStatus(PlayerParameter oldParameter, PlayerParameter nowParameter);
	bool IsRemoveEvent();
}

public interface IUnityEvent
{
	bool IsRemoveEvent();
}

public delegate void UpdatePercent(float nowPercent);

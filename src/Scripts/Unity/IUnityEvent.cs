public interface IStatusEvent
{
	void OnApplyStatus(PlayerParameter oldParameter, PlayerParameter nowParameter);
	bool IsEnable();
}

public interface IUnityEvent
{
	bool IsRemoveEvent();
}

public delegate void UpdatePercent(float nowPercent);

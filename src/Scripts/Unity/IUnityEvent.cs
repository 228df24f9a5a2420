public interface IStatusEvent
{
	void OnApplyStatus(PlayerParameter oldPrameter, PlayerParameter nowPrameter);
	bool IsEnable();
}

public interface IUnityEvent
{
	bool IsRemoveEvent();
}

public delegate void UpdatePercent(float nowPercent);

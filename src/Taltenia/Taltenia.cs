namespace Taltenia
{
	// Piyo の補助関数の別名
	public class Coroutine : Piyo.Coroutine
	{
	}

	public class Easing : Piyo.Easing
	{
	}
}

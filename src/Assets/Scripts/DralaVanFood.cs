/*
 * A single food item that moves between an appear point, the eat point and an exit point, and
 * loses hp as it is eaten. Initialize gets the next kind from nextFoodKindDelegate and places the
 * food at the eat point. SetupNewFoodPosition moves it to the appear point. Each MoveStart then
 * slides it over moveTime to whichever point comes next and calls back when it arrives.
 * isEatPosition decides that next point, so a food has to be at the eat point before a move can
 * send it out.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// 動物たちが食べる食べ物（盤の上に１つずつ出る）
/// </summary>
public class DralaVanFood : MonoBehaviour
{
	/// <summary>
	/// 食べ物の種類（ステージの献立の１つ）
	/// </summary>
	public class FoodParam
	{
		public int id;			// 食べ物ID
		public int hp;			// 食べきるのに必要な量
		public float scale;		// 表示の大きさ
		public int eatBonus;	// 食べきった時のスコア

		public FoodParam(int id, int hp, float scale, int eatBonus)
		{
			this.id = id;
			this.hp = hp;
			this.scale = scale;
			this.eatBonus = eatBonus;
		}
	}

	[SerializeField]
	private UISprite sprite;
	[SerializeField]
	private Vector3 eatPosition = Vector3.zero;				// 食べられる位置
	[SerializeField]
	private Vector3 appearPosition = new Vector3(640f, 0f, 0f);	// 出てくる位置
	[SerializeField]
	private Vector3 exitPosition = new Vector3(-640f, 0f, 0f);	// 去っていく位置
	[SerializeField]
	private float moveTime = 0.5f;

	/// <summary>
	/// 次の食べ物の種類を決める
	/// </summary>
	public Func<FoodParam> nextFoodKindDelegate;

	public int foodId { get; private set; }
	public int hp { get; private set; }
	public int eatBonus { get; private set; }

	/// <summary>
	/// True when the next MoveStart sends the food out to the exit point, false when it brings the
	/// food in to the eat point.
	/// </summary>
	private bool isEatPosition;

	/// <summary>
	/// 次の種類の食べ物にして、食べられる位置に置く
	/// </summary>
	public void Initialize()
	{
		FoodParam param = (nextFoodKindDelegate != null) ? nextFoodKindDelegate() : null;
		if (param == null)
		{
			param = new FoodParam(0, int.MaxValue, 1f, 0);	// 献立が無いステージでは食べきれない
		}
		foodId = param.id;
		hp = param.hp;
		eatBonus = param.eatBonus;
		// The id is padded to three digits, e.g. id 7 gives food007.
		sprite.spriteName = string.Format("food{0:000}", param.id);
		transform.localScale = Vector3.one * param.scale;
		transform.localPosition = eatPosition;
		isEatPosition = true;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// 出てくる位置に置く
	/// </summary>
	public void SetupNewFoodPosition()
	{
		transform.localPosition = appearPosition;
		isEatPosition = false;
	}

	/// <summary>
	/// 食べられる位置にいれば去っていき、いなければ食べられる位置へ動く
	/// </summary>
	public void MoveStart(Action onMoveEnd)
	{
		StartCoroutine(MoveCoroutine(isEatPosition ? exitPosition : eatPosition, onMoveEnd));
		// Flipped as the move starts rather than when it ends, so a second call during a move
		// heads for the other point.
		isEatPosition = !isEatPosition;
	}

	IEnumerator MoveCoroutine(Vector3 target, Action onMoveEnd)
	{
		Vector3 start = transform.localPosition;
		yield return StartCoroutine(Piyo.Coroutine.RateTime<int>(0, moveTime, (rate) =>
		{
			transform.localPosition = Vector3.Lerp(start, target, rate);
		}));
		if (onMoveEnd != null)
		{
			onMoveEnd();
		}
	}

	/// <summary>
	/// 食べる。食べきったらtrue
	/// </summary>
	public bool Eat(int attack)
	{
		// An item already eaten, or a zero or negative attack, changes nothing and returns false,
		// so only the bite that takes hp to zero or below returns true. E.g. hp 5 with attack 3
		// leaves hp 2 and returns false; a second attack of 3 leaves hp -1 and returns true; any
		// later call returns false.
		if (hp <= 0 || attack <= 0)
		{
			return false;
		}
		hp -= attack;
		return hp <= 0;
	}
}

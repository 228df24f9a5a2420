/*
 * Animates one animal sprite that waits, then arcs from a world position to the board's current
 * food, eats from it and destroys itself. Update counts down the wait, then advances the jump
 * time, clamped at JUMP_TIME. On arrival, Eat feeds the food through the board and reports a
 * finished food back to it. The IPauseable calls set a pause flag that freezes both the wait and
 * the jump.
 */
using UnityEngine;

/// <summary>
/// 消したパネルから飛び出して、食べ物へ跳んでいく動物
/// </summary>
public class DralaVanAnimal : MonoBehaviour, DralaVanPaz.IPauseable
{
	const float JUMP_TIME = 0.6f;		// 食べ物に着くまでの時間
	const float JUMP_HEIGHT = 200f;		// 跳ぶ高さ

	[SerializeField]
	private UISprite sprite;

	private DralaVanPaz paz;
	private Vector3 startPosition;
	private float wait;
	private float jumpTime;
	private int totalAttack;
	private bool isPause;

	public Global.AnimalId animalId { get; private set; }
	public bool isFavorite { get; private set; }

	public bool IsRemoveEvent()
	{
		// Becomes true once the component has been destroyed, through Unity's overloaded equality
		// on objects.
		return (this == null);
	}

	public void OnPauseIn()
	{
		isPause = true;
	}

	public void OnPauseOut()
	{
		isPause = false;
	}

	/// <summary>
	/// wait秒後にstartPosition（ワールド座標）から食べ物へ跳び、totalAttack分食べる
	/// </summary>
	public void Initialize(DralaVanPaz paz, Vector3 startPosition, Global.AnimalId animal, float wait, int totalAttack, bool isFavorite)
	{
		this.paz = paz;
		this.startPosition = startPosition;
		this.animalId = animal;
		this.wait = wait;
		this.totalAttack = totalAttack;
		this.isFavorite = isFavorite;
		jumpTime = 0f;

		transform.parent = paz.panelRoot.parent;
		transform.localScale = Vector3.one;
		transform.position = startPosition;
		// The sprite name is built from the animal type number; for example, type 3 gives
		// panel103_0001.
		sprite.spriteName = string.Format("panel10{0}_0001", (int)animal.ToAnimalType());
		gameObject.SetActive(true);
	}

	/// <summary>
	/// 食べ物へ跳んでいる途中か
	/// </summary>
	public bool IsJumping()
	{
		// False while still waiting and after landing, true only in between.
		return wait <= 0f && jumpTime < JUMP_TIME;
	}

	void Update()
	{
		if (isPause || paz == null)
		{
			return;
		}
		if (wait > 0f)
		{
			wait -= Time.deltaTime;
			return;
		}

		jumpTime = Mathf.Min(jumpTime + Time.deltaTime, JUMP_TIME);
		float rate = jumpTime / JUMP_TIME;
		// The target is read every frame, so the arc follows the food if it moves.
		Vector3 pos = Vector3.Lerp(startPosition, paz.currentFood.transform.position, rate);
		// A sine bump adds height that peaks at mid jump. At rate 0.5 it adds JUMP_HEIGHT times
		// the board's world y scale; at rates 0 and 1 it adds nothing.
		pos.y += Mathf.Sin(rate * Mathf.PI) * JUMP_HEIGHT * paz.panelRoot.lossyScale.y;
		transform.position = pos;

		if (rate >= 1f)
		{
			Eat();
			Destroy(gameObject);
		}
	}

	void Eat()
	{
		// An animal with no attack lands without calling OnEat or touching the food.
		if (totalAttack <= 0)
		{
			return;
		}
		paz.OnEat();

		DralaVanFood food = paz.currentFood;
		if (food.Eat(totalAttack))
		{
			// 食べきった
			paz.eatFoodCount.AddCount(food.foodId, 1);
			paz.AddLogEatEnd(food.eatBonus);
			paz.ShowGetEatEndScoreText(food.eatBonus);
			paz.EatEndFood(food.eatBonus);
		}
	}
}

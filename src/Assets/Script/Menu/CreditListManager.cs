/*
 * Builds the credit list at start by stacking instantiated items downward from y = 0, one each for
 * the job title, every member name and every sprite in each CreditState. The float bottom holds
 * the running world y for the next item, and itemCount numbers the item names. Start resets both,
 * and the two createCreditItem overloads advance them. Each item is parented beside this object,
 * under its parent, and setAlign then places its label or sprite at the left, center or right x
 * chosen by alignPosition.
 */
using UnityEngine;

public class CreditListManager : MonoBehaviour
{
	public enum CreditAlignPosition
	{
		Left,
		Center,
		Right,
	}

	private const string	CreditItemName			= "CreditListPanel";
	private const float		LeftAlignedPosition		= -0.6f;
	private const float		CenterAlignedPosition	= 0f;
	private const float 	RightAlignedPosition	= 0.6f;
	private const float		FontSize				= 0.1f;
	private const float		SpriteSpace				= 0.2f;
	private const float		DraggableLimitSpace		= 1f;

	public GameObject		creditItemPrefab;
	public UILabel			occupationNamePrefab;
	public UILabel			memberNamePrefab;
	public CreditState[]	creditState;
	public CreditAlignPosition alignPosition		= CreditAlignPosition.Center;
	private float			bottom;
	private int 			itemCount;

	// Use this for initialization
	void Start ()
	{
		bottom = 0;
		itemCount = 0;
		if(creditState != null)
		{
			createCreditList();
		}
	}

	/// <summary>
	/// Worked example with one credit holding a title and two names: items land at y 0, -0.1 and
	/// -0.2, and bottom ends at -0.3. The per-credit gap takes it to -0.4 and the extra 1 to -1.4,
	/// where a final empty label is placed. Both arrays in each CreditState are iterated directly,
	/// so they must be set, though they may be empty.
	/// </summary>
	private void createCreditList()
	{
		foreach(CreditState credit in creditState)
		{
			if(credit.occupationName != string.Empty)
			{
				createCreditItem(credit.occupationName, occupationNamePrefab);
			}
			
			foreach(string name in credit.memberNameList)
			{
				createCreditItem(name, memberNamePrefab);
			}

			foreach(UISprite sprite in credit.spriteList)
			{
				createCreditItem(sprite);
			}

			bottom -= FontSize;
		}
		bottom -= 1;

		createCreditItem(string.Empty, memberNamePrefab);
	}

	private void createCreditItem(string text, UILabel uiLabelSetting)
	{
		GameObject creditItem		= (GameObject)Instantiate(creditItemPrefab);
		UILabel label				= (UILabel)Instantiate(uiLabelSetting);
		label.transform.parent		= creditItem.transform;

		creditItem.transform.parent	= base.transform.parent;
		creditItem.transform.position	= new Vector3(
											creditItem.transform.position.x,
											bottom,
											creditItem.transform.position.z);
		bottom						-= FontSize;
		// This runs after reparenting, so it sets the local scale to the world scale the item has
		// at that point.
		creditItem.transform.localScale	= creditItem.transform.lossyScale;
		creditItem.name				= CreditItemName + itemCount.ToString();
		itemCount++;

		label.text					= text;

		setAlign(label);
	}
	
	/// <summary>
	/// For a sprite item, bottom first rises by FontSize, undoing the last label step, and the next
	/// item then goes below the sprite's world height plus SpriteSpace. For example, bottom -0.3
	/// becomes -0.2, and a sprite 0.5 tall leaves bottom at -0.2 - 0.5 - 0.2 = -0.9.
	/// </summary>
	private void createCreditItem(UISprite sprite)
	{
		bottom					+= FontSize;

		GameObject creditItem = (GameObject)Instantiate(creditItemPrefab);
		creditItem.transform.parent	= base.transform.parent;
		creditItem.transform.position	= new Vector3(
											creditItem.transform.position.x,
											bottom,
											creditItem.transform.position.z);

		bottom 					= creditItem.transform.position.y
									- sprite.transform.lossyScale.y
									- SpriteSpace;
		// The UISprite from spriteList is moved under the item rather than copied, so it leaves
		// its previous parent.
		sprite.transform.parent	= creditItem.transform;
		sprite.transform.position	= Vector3.zero;
		creditItem.name				= CreditItemName + itemCount.ToString();
		itemCount++;
		
		setAlign(sprite);
	}

	private void setAlign(UILabel label)
	{
		switch(alignPosition)
		{
			case CreditAlignPosition.Left:
				label.pivot = UIWidget.Pivot.TopLeft;
				// Only x changes; the label keeps the y that createCreditItem gave its item.
				label.transform.position = new Vector3(
												LeftAlignedPosition, 
												label.transform.position.y,
												label.transform.position.z);
				break;
			case CreditAlignPosition.Center:
				label.pivot = UIWidget.Pivot.Top;
				label.transform.position = new Vector3(
												CenterAlignedPosition, 
												label.transform.position.y,
												label.transform.position.z);
				break;
			case CreditAlignPosition.Right:
				label.pivot = UIWidget.Pivot.TopRight;
				label.transform.position = new Vector3(
												RightAlignedPosition, 
												label.transform.position.y,
												label.transform.position.z);
				break;
			default :
				//処理なし
				break;
		}
	}

	private void setAlign(UISprite sprite)
	{
		sprite.pivot = UIWidget.Pivot.Center;
		switch(alignPosition)
		{
			case CreditAlignPosition.Left:
				// pivotが「Top」でないとpositionが変更されないのでこの順番
				sprite.pivot = UIWidget.Pivot.Top;
				sprite.transform.localPosition = new Vector3(
													LeftAlignedPosition,
													0,
													0);

				sprite.pivot = UIWidget.Pivot.TopLeft;
				sprite.transform.localPosition = new Vector3(
													LeftAlignedPosition,
													0,
													0);
				break;
			case CreditAlignPosition.Center:
				sprite.pivot = UIWidget.Pivot.Top;
				sprite.transform.localPosition = new Vector3(
													0,
													0,
													0);
				break;
			case CreditAlignPosition.Right:
				// pivotが「Top」でないとpositionが変更されないのでこの順番
				sprite.pivot = UIWidget.Pivot.Top;
				sprite.transform.localPosition = new Vector3(
													RightAlignedPosition,
													0,
													0);

				sprite.pivot = UIWidget.Pivot.TopRight;
				sprite.transform.localPosition = new Vector3(
													RightAlignedPosition,
													0,
													0);
				break;
			default :
				//処理なし
				break;
		}
	}
}

[System.Serializable]
public class CreditState
{
	public string 		occupationName;
	public string[]		memberNameList;
	public UISprite[]	spriteList;
}

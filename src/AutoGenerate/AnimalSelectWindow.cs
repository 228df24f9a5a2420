/*
 * Runs an animal picker inside a DialogBase. Open shows only the buttons for the given animals,
 * centres the grid, selects the first given animal and opens the dialog with OnClickDialogButton
 * as its handler. Button number 0 plays the decide sound and passes the selected animal to
 * decideCallback. Any other number is an animal number: that icon gets the sleep sprite and the
 * previously selected icon is restored. Animal numbers start at 1, so array slot n-1 belongs to
 * animal n.
 */
using UnityEngine;
using System;

public class AnimalSelectWindow : MonoBehaviour {

	[SerializeField]
	private DialogBase dialog = null;

	[SerializeField]
	private UIButton[] animalButtons = null;

	[SerializeField]
	private UISprite[] animalIcons = null;
	
	[SerializeField]
	private UIGrid animalIconsGrid = null;

	private Global.AnimalType selectingAnimal;
	
	private Action<Global.AnimalType> decideCallback = null;

	//======================================================================

	private readonly string animalSpriteNameFormat = "panel10{0}_0001";
	private readonly string sleepSpriteNameFormat = "icon10{0}_0008";
	
	/// <summary>
	/// 選択後の決定やキャンセルのコールバック.
	/// </summary>
	private void OnClickDialogButton( int no ) {
		if ( no == 0 ) {
			SoundManager.PlaySE(SoundManager.eSeResource.Decide );
			if ( decideCallback != null ) {
				// 決定
				decideCallback( this.selectingAnimal );
			}
		} else {
			SoundManager.PlaySE(SoundManager.eSeResource.Select );
			this.SelectAnimal( no );
		}
	}

	/// <summary>
	/// アニマルを選択する.
	/// </summary>
	private void SelectAnimal( int no ) {
		// 以前選択していたアニマルのスプライトを戻す.
		UISprite oldIcon = this.animalIcons[ (int)this.selectingAnimal -1 ];
		// The old icon returns to the panel format before the new one gets the sleep format; each
		// scale is recomputed from the sprite just assigned.
		oldIcon.spriteName = string.Format( animalSpriteNameFormat, (int)this.selectingAnimal );
		oldIcon.transform.localScale = Global.GetSpriteDefaultScale( oldIcon );

		// 新しく選択したアニマルのスプライトに変更.
		UISprite newIcon = this.animalIcons[ no -1 ];
		newIcon.spriteName = string.Format( sleepSpriteNameFormat, no );
		newIcon.transform.localScale = Global.GetSpriteDefaultScale( newIcon );

		// 状態変更.
		this.selectingAnimal = (Global.AnimalType)no;
	}

	//======================================================================

	/// <summary>
	/// 表示するアニマルを指定して開く.
	/// </summary>
	public void Open( Global.AnimalType[] showAnimals, Action<Global.AnimalType> decideCallback, Action openCallBack = null ) {
		// 決定時に渡すコールバック.
		this.decideCallback = decideCallback;

		// ボタンの非表示.
		foreach ( var button in this.animalButtons ) {
			button.gameObject.SetActive( false );
		}

		// 指定されたアニマルのボタンのみ表示.
		foreach ( var showAnimal in showAnimals ) {
			// Each value must be at least 1 and within animalButtons. showAnimals must not be
			// empty, because its slot 0 becomes the initial selection, set before SelectAnimal so
			// the restore step hits that same icon.
			this.animalButtons[ (int)showAnimal -1 ].gameObject.SetActive( true );
		}

		// リポジション.
		this.animalIconsGrid.Reposition();
		
		// アニマルアイコンのグリッド座標を修正.
		var gridPosition = this.animalIconsGrid.transform.localPosition;
		// Centres the row: with 3 animals and cellWidth 100, the grid moves to x = -150 + 50 =
		// -100, which is half the row width to the left, less half a cell.
		gridPosition.x = - this.animalIconsGrid.cellWidth * (showAnimals.Length) / 2f + this.animalIconsGrid.cellWidth/2f;
		this.animalIconsGrid.transform.localPosition = gridPosition;
		
		// 初期選択アニマル.
		this.selectingAnimal = showAnimals[0];

		// 初期選択アニマルの状態にアイコンを変更.
		this.SelectAnimal( (int)showAnimals[0] );

		// ダイアログを開く.
		this.dialog.Open( this.OnClickDialogButton, openCallBack );
	}

	/// <summary>
	/// 閉じる.
	/// </summary>
	public void Close( Action callBack ) {
		this.dialog.Close( callBack );
	}
}

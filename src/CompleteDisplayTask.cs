/*
 * Draws one stage completion condition as a small panel and ticks it off as play progresses.
 * SetCompletePanel stores the condition id and two parameters, then switches on the id four times:
 * which parts show, which sprite they use, the starting label text, and the width that
 * CompleteDisplay uses for spacing. UpdateLabel, run every frame, reads the matching counter from
 * paz, shows how many remain, and greys the panel with a check once the target is met.
 * SetCompletePanel must run first, since UpdateLabel reads paz and the stored parameters.
 */
using UnityEngine;

public class CompleteDisplayTask:MonoBehaviour {
	
	/// <summary>
	/// Values matched against completeID. An id not listed here fails every switch, leaving all
	/// parts hidden and width unassigned.
	/// </summary>
	const int COMP_BOTTON 		= 0;
	const int COMP_LINE  		= 1;
	const int COMP_SCORE  		= 2;
	const int COMP_ANIMAL 		= 3;
	const int COMP_FOOD   		= 4;
	const int COMP_BALL  		= 14;
	const int COMP_COLOR  		= 6;
	const int COMP_KURIKINTON	= 12;
	
	const float X_HALF			= 10.0f;
	const float X_3_4			= 20.0f;//20=(BG_SIZE/2)*3/4
	
	[SerializeField]
	private UILabel labelLine;
	[SerializeField]
	private UISprite spriteLineMof;
	
	[SerializeField]
	private UISprite spriteLongIcon;
	[SerializeField]
	private UISprite spriteLongCheck;
	
	[SerializeField]
	private UISprite spriteIcon;
	[SerializeField]
	private UISprite spriteNgSlash;
	[SerializeField]
	private UISprite spriteCheck;
	
	[SerializeField]
	private UILabel labelCount;
	
	public float width;
	/// <summary>
	/// Starts at -1 so the first UpdateLabel sees a change for any counter of zero or more.
	/// </summary>
	private int oldCount=-1;
	
	private int compId;
	private int paramX;
	private int paramY;
	private DralaVanPaz paz;
	
	/// <summary>
	/// Clamped to 0..99 before display, so 150 shows as 99.
	/// </summary>
	public int combo{
		set {
			labelLine.text=Mathf.Clamp(value,0,99).ToString();
		}
	}
	
	private void AllFalse(){
		labelLine.gameObject.SetActive(false);
		spriteLongIcon.gameObject.SetActive(false);
		spriteLineMof.gameObject.SetActive(false);
		spriteLongCheck.gameObject.SetActive(false);
		
		spriteIcon.gameObject.SetActive(false);
		spriteNgSlash.gameObject.SetActive(false);
		spriteCheck.gameObject.SetActive(false);
		labelCount.gameObject.SetActive(false);
	}

	public void SetCompletePanel(DralaVanPaz paz,StageInfoStatus.CompleteStatus completeStatus){
		this.paz=paz;
		compId=completeStatus.completeID;
		paramX=completeStatus.completeParam1;
		paramY=completeStatus.completeParam2;

		AllFalse();
		switch(compId){
		case COMP_BOTTON:
			spriteIcon.gameObject.SetActive(true);
			break;
		case COMP_KURIKINTON:
		case COMP_FOOD:
		case COMP_COLOR:
		case COMP_BALL:
			spriteIcon.gameObject.SetActive(true);
			labelCount.gameObject.SetActive(true);
			break;
		case COMP_ANIMAL:
			spriteIcon.gameObject.SetActive(true);
			labelCount.gameObject.SetActive(true);
			break;
		case COMP_SCORE:
			spriteLongIcon.gameObject.SetActive(true);
			labelCount.gameObject.SetActive(true);
			break;
		case COMP_LINE:
			labelLine.gameObject.SetActive(true);
			spriteLongIcon.gameObject.SetActive(true);
			spriteLineMof.gameObject.SetActive(true);
			labelCount.gameObject.SetActive(true);
			break;
		}
		
		switch(compId){
		case COMP_BOTTON:
			spriteIcon.spriteName=string.Format("spanel502_0001");
			break;
		case COMP_KURIKINTON:
			spriteIcon.spriteName=string.Format("spanel900_0001");
			break;
		case COMP_FOOD:
			spriteIcon.spriteName=string.Format("spanel90{0}_0001",paramX+1);
			break;
		case COMP_BALL:
			spriteIcon.spriteName=string.Format("spanel000_0010");
			Transform tfpim=spriteIcon.transform;//「これダウンしました」とかで盤面のボール消すとき用
			Vector3 tfpos=tfpim.localPosition;
			// Shifts the ball icon left by X_HALF, 10 units, from its prefab position.
			tfpos.x-=X_HALF;
			tfpim.localPosition=tfpos;
			break;
		case COMP_ANIMAL:
			// Integer division picks the sprite, so paramX 23 selects 2; UpdateLabel indexes
			// deleteAnimalNums the same way.
			spriteIcon.spriteName=string.Format("spanel10{0}_0001",paramX/10);
			break;
		case COMP_COLOR:
			// Uses the first non-null color whose id is 1000 plus paramX. With no match, the
			// sprite name is left as it was.
			Global.ColorId id=(Global.ColorId)(1000+paramX);
			foreach (Data_color color in Global.colors) {
				if (color==null)
					continue;
				if(color.id == id){
					spriteIcon.spriteName='s' + color.sprite;
					break;
				}
			}
			break;
		case COMP_SCORE:
			spriteLongIcon.spriteName="spanel506_0002";
			break;
		case COMP_LINE:
			spriteLongIcon.spriteName="spanel505_0001";
			break;
		}

		switch(compId){
		case COMP_BOTTON:
			break;
		case COMP_KURIKINTON:
			// The 00 format pads to two digits, so 5 shows as 05.
			labelCount.text=string.Format("{0:00}",paramX);
			break;
		case COMP_FOOD:
		case COMP_ANIMAL:
		case COMP_COLOR:
		case COMP_BALL:
			labelLine.text=string.Format("{0}",paramX);
			labelCount.text=string.Format("{0:00}",paramY);
			break;
		case COMP_SCORE:
			labelCount.text=string.Format("{0}",paramX);
			break;
		case COMP_LINE:
			labelLine.text=string.Format("{0}",paramX);
			labelCount.text=string.Format("{0:00}",paramY);
			break;
		}

		float LINE_MARGIN=X_HALF;//LINE数と文字の間隔
		float LINE_MARGIN2=X_3_4;//LINE出る出ないときの位置調整
		switch(compId){
		case COMP_BOTTON:
		case COMP_BALL:
		case COMP_ANIMAL:
		case COMP_COLOR:
		case COMP_FOOD:
		case COMP_KURIKINTON:
			Transform tfnum=labelCount.transform;
			Transform tfsys=spriteIcon.transform;
			// Width is label x minus icon x plus half the icon's x scale. A label at 40 and an
			// icon at -20 with scale 30 give 75.
			width=tfnum.localPosition.x-tfsys.localPosition.x+tfsys.localScale.x/2;
			break;
		case COMP_SCORE:
			Transform tfnum2=labelCount.transform;
			Transform tfsys2=spriteLongIcon.transform;
			Vector3 pos=tfsys2.localPosition;
			// Puts the long icon left of the count label, offset by the label's scaled text width
			// plus LINE_MARGIN, so its place depends on how many digits paramX has.
			pos.x=tfnum2.localPosition.x-tfnum2.localScale.x*labelCount.relativeSize.x-LINE_MARGIN;
			tfsys2.localPosition=pos;
			width=tfnum2.localPosition.x-tfsys2.localPosition.x+tfsys2.localScale.x/2;
			break;
		case COMP_LINE:
			Transform tfnum3=labelCount.transform;
			Transform tfnum4=labelLine.transform;
			Transform tfsys3=spriteLongIcon.transform;
			// Only a single-digit line target moves the icon left of the line label, offset by the
			// label's scaled width plus LINE_MARGIN2; otherwise the prefab position stays. This
			// width has no half-scale term.
			if(paramX<10){
				Vector3 pos2=tfsys3.localPosition;
				pos2.x=tfnum4.localPosition.x-tfnum4.localScale.x*labelLine.relativeSize.x-LINE_MARGIN2;
				tfsys3.localPosition=pos2;
			}
			width=tfnum3.localPosition.x-tfsys3.localPosition.x;
			break;
		}
	}
	
	public void UpdateLabel(){
		Color color=new Color(0.5f,0.5f,0.5f);

		int paramCount=0;
		switch(compId){
		case COMP_BOTTON:
			// Marked done the first time allDeleteNum changes to a positive value. The count label
			// is never rewritten for this case.
			paramCount=paz.allDeleteNum;
			if(oldCount!=paramCount&&paramCount>0){
				spriteIcon.color=color;
				labelCount.color=color;
				spriteCheck.gameObject.SetActive(true);
			}
			break;
		case COMP_KURIKINTON:
			paramCount=paz.eatFoodCount.GetAllCount();
			if(oldCount!=paramCount){
				// Remaining is target minus count, floored at zero. Target 10 with count 12 shows
				// 00 and turns on the check.
				labelCount.text=string.Format("{0:00}",Mathf.Max(0,paramX-paramCount));
				if(paramX<=paramCount){
					spriteIcon.color=color;
					labelCount.color=color;
					spriteCheck.gameObject.SetActive(true);
				}
			}
			break;
		case COMP_BALL:
			paramCount=paz.deleteAnyNum;
			if(oldCount!=paramCount){
				labelCount.text=string.Format("{0:00}",Mathf.Max(0,paramX-paramCount));
				if(paramX<=paramCount){
					spriteIcon.color=color;
					labelCount.color=color;
					spriteCheck.gameObject.SetActive(true);
				}
			}
			break;
		case COMP_FOOD:
			paramCount=paz.eatFoodCount.GetCount(paramX);
			if(oldCount!=paramCount){
				labelCount.text=string.Format("{0:00}",Mathf.Max(0,paramY-paramCount));
				if(paramY<=paramCount){
					spriteIcon.color=color;
					labelCount.color=color;
					spriteCheck.gameObject.SetActive(true);
				}
			}
			break;
		case COMP_ANIMAL:
			paramCount=paz.deleteAnimalNums[paramX/10];
			if(oldCount!=paramCount){
				labelCount.text=string.Format("{0:00}",Mathf.Max(0,paramY-paramCount));
				if(paramY<=paramCount){
					spriteIcon.color=color;
					labelCount.color=color;
					spriteCheck.gameObject.SetActive(true);
				}
			}
			break;
		case COMP_COLOR:
			// Indexed by paramX minus one, unlike the 1000 plus paramX id used to pick the sprite.
			paramCount=paz.deleteColorNums[paramX-1];
			if(oldCount!=paramCount){
				labelCount.text=string.Format("{0:00}",Mathf.Max(0,paramY-paramCount));
				if(paramY<=paramCount){
					spriteIcon.color=color;
					labelCount.color=color;
					spriteCheck.gameObject.SetActive(true);
				}
			}
			break;
		case COMP_LINE:
			// A change is detected by the number of logged entries, but only entries of at least
			// paramX count as met. With paramX 5 and entries 3, 6 and 5 that is 2, so paramY 3
			// shows 01.
			paramCount=paz.aLogPanelDeleteNum.Count;
			
			if(oldCount!=paramCount){

				int endNum=0;//登録されているが実際の値は低い
				foreach(int num in paz.aLogPanelDeleteNum){
					if(paramX<=num){
						endNum++;
					}
				}
				labelCount.text=string.Format("{0:00}",Mathf.Max(0,paramY-endNum));
				if(paramY<=endNum){
					spriteLongIcon.color=color;
					labelCount.color=color;
					labelLine.color=color;
					spriteLineMof.color=color;
					spriteLongCheck.gameObject.SetActive(true);
				}
			}
			break;
		case COMP_SCORE:
			paramCount=paz.GetScore();
			if(oldCount!=paramCount){
				// Score only greys out and checks once it reaches paramX. Its label keeps the
				// target text set in SetCompletePanel.
				if(paramX<=paramCount){
					spriteLongIcon.color=color;
					labelCount.color=color;
					spriteLongCheck.gameObject.SetActive(true);
				}
			}
			break;
		}
		// Stored so frames with an unchanged counter skip all label and color work.
		oldCount=paramCount;
	}
}

/*
 * Builds a row of completion-condition panels, one CompleteDisplayTask per status, and has each
 * refresh its label every frame. Both methods do nothing in score attack mode.
 */
using UnityEngine;

public class CompleteDisplay : MonoBehaviour {
	
	private const float MARGIN=24.0f;
	
	private CompleteDisplayTask[] tasks;
	private int taskNum;
	
	[SerializeField]
	private CompleteDisplayTask completeDisplayTaskPrefab;
	
	public void Setup(DralaVanPaz paz,StageInfoStatus.CompleteStatus[] compSt){
		if(Global.gameMode==Global.GameMode.ScoreAttack)
			return;
		
		// Returning here leaves taskNum at 0, so Update loops over nothing.
		if(compSt==null)
			return;
		
		taskNum=compSt.Length;
		tasks=new CompleteDisplayTask[taskNum];
		
		float totalWidth=0;
		Transform myTransform=this.transform;
		for(int i=0;i<taskNum;i++){
			CompleteDisplayTask task=GameObject.Instantiate(this.completeDisplayTaskPrefab) as CompleteDisplayTask;
			task.SetCompletePanel(paz,compSt[i]);
			
			Transform sprite=task.transform;
			sprite.parent=myTransform;
			sprite.localScale=Vector3.one;
			sprite.name=i.ToString();
			
			Vector3 pos=sprite.localPosition;
			pos=Vector3.zero;
			// Panels run leftward. Widths 100 and 80 put the first three panels at 0, -124 and
			// -228.
			pos.x=totalWidth;
			sprite.localPosition=pos;
			
			totalWidth-=task.width+MARGIN;
			tasks[i]=task;
		}
	}

	void Update(){
		if(Global.gameMode==Global.GameMode.ScoreAttack)
			return;
		
		for(int i=0;i<taskNum;i++)
			tasks[i].UpdateLabel();
	}
}

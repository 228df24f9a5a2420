/*
 * Models stage completion conditions as checks with an id, live progress, a required request and a
 * Check that compares them. AllDeleteCount reads paz.allDeleteNum, and DeleteAnimalNums reads the
 * deleteAnimalNums entry for one animal type. Both enumerate only themselves as leaf conditions.
 * Progress is read from paz on every access, so Check reflects the current game state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllDeleteCount : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;

	/// <summary>
	/// With no count given, one all-delete meets the condition.
	/// </summary>
	public AllDeleteCount( DralaVanPaz paz ) :this( paz, 1 )
	{
	}
	
	public AllDeleteCount( DralaVanPaz paz, int num )
	{
		this.paz = paz;
		this.SetTargetNum( num );
	}

	/// <summary>
	/// Yields only itself, so a caller walking nested conditions treats this as a single leaf.
	/// </summary>
	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}
	
	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.AllDelete; }
	}
	
	public override int progress
	{
		get { return paz.allDeleteNum; }
	}

	public override int request
	{
		get { return targetNum; }
	}

//	impl

	public void SetTargetNum( int num )
	{
		this.targetNum = num;
	}

	/// <summary>
	/// Met at equality: request 3 with progress 3 passes.
	/// </summary>
	public override bool Check()
	{
		return ( progress >= request );
	}

	public override string ToString()
	{
		return "AllDelete>=" + targetNum;
	}
}

public class DeleteAnimalNums : GameCheckBase
{
	private DralaVanPaz paz;
	private int	targetNum;

	//	初期化

	public DeleteAnimalNums( DralaVanPaz paz, Global.AnimalType animalType, int count )
	{
		this.paz = paz;
		this.SetTarget( count, animalType );
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}
	
	//	プレイ環境

	public override int id
	{
		get { return (int)StageInfoStatus.CompleteId.XAnimalYCount; }
	}
	
	public override int progress
	{
		get { return paz.deleteAnimalNums[animalType]; }
	}

	public override int request
	{
		get { return targetNum; }
	}
	
	/// <summary>
	/// Kept as an int so it can index deleteAnimalNums directly; ToString casts it back to the enum
	/// for display.
	/// </summary>
	public int animalType
	{
		get;
		private set;
	}
	
	public void SetTarget( int count, Global.AnimalType animalType )
	{
		targetNum = count;
		this.animalType = (int)animalType;
	}

	public override bool Check()
	{
		return ( progress >= request );
	}

	public override string ToString()
	{
		return "DeleteAnimal[" + (Global.AnimalType)animalType + "]>=" + targetNum;
	}
}

/// <summary>
/// ゲームの達成・終了条件
/// </summary>
public abstract class GameCheckBase
{
	/// <summary>
	/// ネスト構造になっている場合、リストとしてIEnumratorを返す
	/// </summary>
	public abstract IEnumerator<GameCheckBase> GetEnumerator();

	/// <summary>ID情報（StageInfoStatus.CompleteId、該当しないなら-1）</summary>
	public abstract int id { get; }

	/// <summary>実際の進行度</summary>
	public abstract int progress { get; }

	/// <summary>必要なリクエスト数（リクエスト系子供が居ないなら-1）</summary>
	public abstract int request { get; }

	/// <summary>
	/// 判断する
	/// </summary>
	public abstract bool Check();
}

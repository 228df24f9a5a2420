using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllDeleteCount : GameCheckBase
{
	private DralaVanPaz paz;
	private int targetNum;

	public AllDeleteCount( DralaVanPaz paz ) :this( paz, 1 )
	{
	}
	
	public AllDeleteCount( DralaVanPaz paz, int num )
	{
		this.paz = paz;
		this.SetTargetNum( num );
	}

	public override IEnumerator<GameCheckBase> GetEnumerator()
	{
		yield return this;
	}
	
	public override int id
	{
		get { return (int)CompleteID.AllDelete; }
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
		get { return (int)CompleteID.DeleteAnimal; }
	}
	
	public override int progress
	{
		get { return paz.deleteAnimalNums[animalType]; }
	}

	public override int request
	{
		get { return targetNum; }
	}
	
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

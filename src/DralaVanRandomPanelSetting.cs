/*
 * Picks keys at random in proportion to their weights: each entry holds a key and its numerator,
 * and denominator tracks the running sum so Judge draws once over the total.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class DralaVanRandomPanelSetting<KeyType> {

	private class RandomRange {
		public KeyType key;
		public float numerator;
	}

	List<RandomRange> numeratorList;

	public DralaVanRandomPanelSetting() {
		numeratorList = new List<RandomRange> ();
		this.denominator = 0.0f;
	}

	// コピーコンストラクタ
	public DralaVanRandomPanelSetting( DralaVanRandomPanelSetting<KeyType> instance ) {
		// Entries are recreated, so changing weights in the copy leaves the source unchanged.
		numeratorList = new List<RandomRange> ( instance.numeratorList.Select ( data => new RandomRange { key = data.key, numerator = data.numerator } ) );
		this.denominator = instance.denominator;
	}
	
	public float denominator {
		get;
		private set;
	}

	public void AddNumerator( KeyType key, float numerator ) {
		RandomRange tmp = new RandomRange ();

		// 登録済みなら登録しない
		foreach ( RandomRange exist in numeratorList ) {
			if ( exist.key.Equals ( key ) ) return;
		}

		// Negative weights are stored as zero, so they never lower the denominator.
		if ( numerator < 0.0f ) numerator = 0.0f;
		tmp.key			= key;
		tmp.numerator	= numerator;
		this.denominator += tmp.numerator;

		numeratorList.Add ( tmp );
	}

	public void RemoveNumerator( KeyType key ) {
		for ( int i = 0; i < numeratorList.Count; i++ ) {
			if ( numeratorList[i].key.Equals ( key ) == true ) {
				this.denominator -= numeratorList[i].numerator;
				numeratorList.RemoveAt ( i );
				break;
			}
		}
	}

	/// <summary>
	/// Existing keys take the new weight without clamping, and the denominator moves by the
	/// difference: 2 changed to 5 adds 3.
	/// </summary>
	public void SetNumerator( KeyType key, float numerator ) {
		if ( !Contain ( key ) ) {
			AddNumerator ( key, numerator );
			return;
		}
		for ( int i = 0; i < numeratorList.Count; i++ ) {
			if ( numeratorList[i].key.Equals ( key ) == true ) {
				float old = numeratorList[i].numerator;
				numeratorList[i].numerator = numerator;
				this.denominator += ( numeratorList[i].numerator - old );
				break;
			}
		}
	}

	public float GetNumerator( KeyType key ) {
		foreach ( RandomRange data in numeratorList ) {
			if ( data.key.Equals ( key ) ) {
				return data.numerator;
			}
		}
		// Absent keys report -1.
		return -1.0f;
	}

	public bool Contain( KeyType key ) {
		foreach ( RandomRange data in numeratorList ) {
			if ( data.key.Equals ( key ) ) {
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Walks the list subtracting weights from a draw in [0, denominator]: with A=1 and B=3, a draw
	/// of 2.5 leaves 1.5 after A and -1.5 after B, so B wins, with chance 3/4; a zero total returns
	/// default(KeyType).
	/// </summary>
	public KeyType Judge() {
		if ( this.denominator == 0 ) return default ( KeyType );
		float rnd = Random.Range ( 0.0f, this.denominator );

		foreach ( RandomRange data in numeratorList ) {
			rnd -= data.numerator;
			if ( rnd <= 0.0f ) {
				return data.key;
			}
		}

		return default ( KeyType );
	}

	public bool Judge( KeyType key ) {
		// Tests one key alone: true when a draw over the total is at most its weight, so about
		// numerator/denominator of the time; unknown keys give false.
		RandomRange target = numeratorList.FirstOrDefault<RandomRange>( data => data.key.Equals ( key ) );
		if ( target == null ) return false;

		float rnd = Random.Range ( 0.0f, this.denominator );
		return ( rnd <= target.numerator );
	}

	public void Clear() {
		numeratorList.Clear();
		this.denominator = 0.0f;
	}
}

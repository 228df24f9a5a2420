/*
 * Shows the player's status in a bar and keeps it in step with Status. Awake registers the bar as
 * Status's event receiver and as the instance reached through Access, then fills in life, cubes,
 * chips and heal items. OnApplyStatus receives each old and new parameter pair, plays the heart's
 * minus or plus effect when life drops or rises, and refreshes the numbers. Update separately
 * polls the name, life, regain countdown and heal items each frame, rewriting a label only when
 * its value changed. While the bar is active, cube and chip counts move toward their new values
 * over several frames.
 */
using UnityEngine;
using System;
using System.Collections;

public class StatusBar : MonoBehaviour, IStatusEvent
{
		[SerializeField]
		private
		UILabel	labelName;
	
		[SerializeField]
		private
		HeartHeal healLife;
	
		[SerializeField]
		private
		UILabel	labelLife;

		[SerializeField]
		private
		UILabel	labelLifeTime;

		[SerializeField]
		private
		UILabel	labelHealItem;

		[SerializeField]
		private
		UILabel	labelCube;
	
		[SerializeField]
		private
		UILabel	labelChip;

		[SerializeField]
		private
		Animation	barAnimation;


		private
		static
		StatusBar	_instance	=	null;

		/// <summary>
		/// Last values written to the labels, so that Update rewrites a label only when its source
		/// changes.
		/// </summary>
		private	string			pre_name	=	null;
		private	int				pre_life	=	0;
		private	System.TimeSpan	pre_lifeTime;
		private	int				pre_healItem	=	0;

		private	string	playerName
		{
			set
			{
				if( labelName != null )
				{
					labelName.text	=	value;
				}
			}
		}

		private	int	life
		{
			set
			{
				// Shows at most one digit: a life of 12 appears as 9.
				labelLife.text	=	Mathf.Min( value, 9 ).ToString();
			}
		}

		private	System.TimeSpan	lifeTime
		{
			set
			{
				if( Status.instance.life >= Status.instance.lifeMax )
				{
					labelLifeTime.text	=	"FULL";
				}
				else
				{
					// Example: 12 minutes 5 seconds left shows as 12:05. TotalMinutes folds hours
					// into the minute count, so 1 h 3 min shows as 63:00.
					int	min = (int)value.TotalMinutes;
					int	sec = value.Seconds;
					
					labelLifeTime.text	=	string.Format( "{0}:{1:00}", min, sec );
				}
			}
		}

		private	int healItem
		{
			set
			{
				labelHealItem.text	=	value.ToString( "00" );
			}
		}

		private void SetCube( int cubeNum )
		{
			// 桁数オーバー
			cubeNum	=	Mathf.Min( cubeNum, 99999999 );

			// Capping at eight digits keeps val*5 + target in SetMoneyCoroutine within int range,
			// at most about 6×10^8. Coroutines can only start on an active GameObject, so an
			// inactive bar sets the label at once.
			if( this.gameObject.activeInHierarchy )
			{
				StartCoroutine( this.SetMoneyCoroutine( this.labelCube, cubeNum ) );
			}
			else
			{
				this.SetMoneyLabel( this.labelCube, cubeNum );
			}
		}

		private void SetChip( int chipNum )
		{
			// 桁数オーバー
			chipNum	=	Mathf.Min( chipNum, 99999999 );
			
			if( this.gameObject.activeInHierarchy )
			{
				StartCoroutine( this.SetMoneyCoroutine( this.labelChip, chipNum ) );
			}
			else
			{
				this.SetMoneyLabel( this.labelChip, chipNum );
			}
		}

		private void SetMoneyLabel( UILabel label, int targetValue )
		{
			label.text	=	targetValue.ToString( "#,0" );
		}
		
		private IEnumerator SetMoneyCoroutine( UILabel label, int targetValue )
		{
			// 差分演出
			// "12,483" みたいな表記になってるので"," 消す。
			string strVal	=	label.text.Replace( ",", string.Empty );
			// The label must already hold a number in the #,0 format written by SetMoneyLabel;
			// otherwise int.Parse throws.
			int val	=	int.Parse( strVal );
			
			while( val != targetValue )
			{
				// Moves one sixth of the way each frame and snaps to the target once within 10.
				// From 1,000 toward 1,600 it shows 1,100, then 1,183, and so on. Each new value is
				// written after the yield, one frame later.
				val	=	( val * 5 + targetValue ) / 6;
				
				// 値が近くなったら指定値にする
				if( Mathf.Abs( val - targetValue ) <= 10 )
				{
					val	=	targetValue;
				}
				
				yield return false;
				
				this.SetMoneyLabel( label, val );
			}
			
			yield return true;
		}

		public	static
		void	Access( Action< StatusBar > action )
		{
			if( _instance == null )
			{
				return;
			}
			action( _instance );
		}

		private	void	Awake()
		{
			_instance	=	this;
			
			Status.instance.AddEventReceiver( this );
			
			this.life		=	Status.instance.life;
			this.SetCube( Status.instance.cube );
			this.SetChip( Status.instance.chip );
			this.healItem	=	Status.instance.healItem;
		}

		private	void	Update()
		{
			// Time left until the next life regain; it becomes negative once that moment has
			// passed.
			System.TimeSpan	current	=	Status.instance.lifeRegainTime - System.DateTime.Now;

			if( pre_name != Status.instance.playerName )
			{
				pre_name		=	Status.instance.playerName;
				
				this.playerName	=	pre_name;
			}
			if( pre_life != Status.instance.life )
			{
				pre_life	=	Status.instance.life;
				// A life change refreshes the countdown at once, without waiting for the
				// whole-second check below.
				pre_lifeTime	=	current;
				
				this.lifeTime	=	pre_lifeTime;
			}
			// Comparing whole seconds limits countdown rewrites to about one per second.
			if( (long)pre_lifeTime.TotalSeconds != (long)current.TotalSeconds )
			{
				pre_lifeTime	=	current;
				this.lifeTime	=	pre_lifeTime;
			}
			if( pre_healItem != Status.instance.healItem )
			{
				pre_healItem	=	Status.instance.healItem;
				
				this.healItem	=	pre_healItem;
			}
		}

		public bool IsRemoveEvent()
		{
				// Unity's overloaded == makes this true once the component has been destroyed.
				return	this == null;
		}

		public void OnApplyStatus( PlayerParameter oldParameter, PlayerParameter nowParameter )
		{
				int diff;
	
				diff	=	nowParameter.life - oldParameter.life;
				// The effect is chosen before the labels update, and only the direction of change
				// matters. Life going from 5 to 3 plays the minus effect once; no change plays
				// nothing.
				if( diff < 0 )
				{
					// ライフを減らしているならそのときの orgLife を渡してモーションを再生するアレ
					UseLifeMotion( oldParameter.life, -diff );
				}
				else if( diff > 0 )
				{
					// ライフを回復しているなら上に同じ orgLife 渡して回復モーションを再生するアレ
					HealLifeMotion( oldParameter.life, diff );
				}
	
				life		=	nowParameter.life;
				SetCube( nowParameter.cube );
				SetChip( nowParameter.chip );
				healItem	=	nowParameter.healItem;
		}

		private	void	UseLifeMotion( int oldLife, int use )
		{
			// Skips the effect when the drop would go below zero.
			if( ( oldLife - use ) < 0 )
			{
				return;
			}

			this.PlayUseLifeMotion();
		}

		private	void	HealLifeMotion( int oldLife, int heal )
		{
			// Skips the effect when the rise would exceed lifeMax.
			if( ( oldLife + heal ) > Status.instance.lifeMax )
			{
				return;
			}
			
			this.PlayHealLifeMotion();
		}

		public	void	UseLife( Action callBack )
		{
			StartCoroutine( this.WaitLifeMotion( callBack ) );
		}

		private	IEnumerator WaitLifeMotion( Action callBack )
		{
			// The coroutine runs synchronously up to its first yield, so if neither effect is
			// playing, callBack runs inside UseLife itself.
			while( this.IsPlayUseLifeMotion() || this.IsPlayHealLifeMotion() )
			{
				yield return 0;
			}
			callBack();
		}

		public	void	PlayIn()
		{
			// Stopping first makes the animation restart from its beginning, even if the other
			// animation is mid-play.
			this.barAnimation.Stop();
			this.barAnimation.Play( "StatusBarIn" );
		}
		public	void	PlayOut()
		{
			this.barAnimation.Stop();
			this.barAnimation.Play( "StatusBarOut" );
		}
		public	void	StopAnim()
		{
			// イベント画面に戻ったときは止めておく。　
			this.barAnimation.Stop();
		}

		private	void	PlayHealLifeMotion()
		{
			healLife.PlayPlusEffect();
		}
		private	void	PlayUseLifeMotion()
		{
			healLife.PlayMinusEffect();
		}

		public	bool	IsPlayHealLifeMotion()
		{
				return	healLife.IsPlayPlusEffect();
		}
		public	bool	IsPlayUseLifeMotion()
		{
			return	healLife.IsPlayMinusEffect();
		}
}

/*
 * Draws short-lived 2D GUI effects: an animated insertion message with twinkle sprites, a particle
 * halo, and number popups that show damage, bonus and point values next to a world position. Each
 * effect builds its sprites or particle object hidden in its constructor, then Play shows and
 * resets them. After that the caller drives it every frame, and the boolean result of Animate (or
 * End for the halo) says when it has finished. The caller passes the elapsed time in, and the
 * effects keep no clock of their own. Destroy releases the sprites or object and clears the
 * references.
 */
using UnityEngine;

namespace Torteza.ea.eaGui
{
	/// <summary>
	/// Draw-order values for the sprites below; the insertion twinkles use Insertion+1 so they sort
	/// just past the message sprite.
	/// </summary>
	public class GuiPriority {
		public const int Halo			= 1;
		public const int InfoBg			= 100;
		public const int HpBarFrame		= 101;
		public const int HpBarDamage		= 102;
		public const int HpBar			= 103;
		public const int DamageNum		= 200;
		public const int Insertion		= 201;
	}

	public class EaGuiUtility
	{
		/// <summary>
		/// Counts decimal digits without the minus sign, e.g. 123 gives 3, -45 gives "-45".Length 3
		/// minus 1 = 2, and 0 gives 1, so the result is never below 1.
		/// </summary>
		public static int	GetDigit( int val )
		{
			int len = val.ToString().Length;
			return ( 0 <= val ) ? ( len ) : ( len-1 );
		}
		/// <summary>
		/// Maps t linearly from the range x1..x2 onto y1..y2 without clamping, so t outside the
		/// range extrapolates; e.g. lerp(1.35, 1.25, 1.45, 0, -30) = -30/0.2*0.1 = -15.
		/// </summary>
		public static float lerp( float t, float x1, float x2, float y1, float y2 )
		{
			return ( y2 - y1 ) / ( x2 - x1 ) * ( t - x1 ) + y1;
		}
	}

	/// @class	Insertion
	/// @brief	挿入イベント
	public class Insertion
	{
		protected Gui.DR2DSprite	sprite;
		protected Gui.DR2DSprite[]	spriteEffect;
		/// <summary>
		/// Picks which private animation Animate runs; ScrollInOut also shrinks the twinkles.
		/// </summary>
		protected Transtion			transtion;
		protected float				time;
		protected float				scale;
		protected float				scaleEffect;

		/// <summary>
		/// One alpha curve per twinkle, rebuilt with fresh random pulses on every Play.
		/// </summary>
		private AnimationCurve[]	acEffect;
		/// <summary>
		/// Twinkle offsets from the message centre, as fractions of the message sprite's width and
		/// height.
		/// </summary>
		private Vector2[]			posEffect;
		/// <summary>
		/// Sizes all three twinkle arrays; the literal offset table in Play has exactly this many
		/// entries.
		/// </summary>
		private int					effectNum = 8;

		public Insertion( GuiSpriteID spriteId, Transtion transtion, float scale )
		{
			this.transtion = transtion;
			this.scale = scale;
			sprite = GuiTextures.CreateSprite(spriteId);
			sprite.priority = GuiPriority.Insertion;
			sprite.SetDispFlag(0, false);

			// scaleEffect stays 0 for other transitions, but it is only applied under this same
			// condition.
			if( transtion == Transtion.ScrollInOut ) {	scaleEffect = 0.7f;	}

			acEffect	= new AnimationCurve[effectNum];
			posEffect	= new Vector2[effectNum];
			spriteEffect = new Gui.DR2DSprite[effectNum];
			for( int ii = 0; ii < effectNum; ii++ ){
				spriteEffect[ii] = GuiTextures.CreateSprite(GuiSpriteID.QUEST_TWINKLE);
				spriteEffect[ii].priority = GuiPriority.Insertion+1;
				spriteEffect[ii].SetDispFlag(0, false);
				if( transtion == Transtion.ScrollInOut ) {
					spriteEffect[ii].SetScale(scaleEffect, scaleEffect);
				}
			}
		}

		/// <summary>
		/// All curves here take normalized time 0..1: fade in over the first tenth, hold, fade out
		/// over the last tenth.
		/// </summary>
		private static AnimationCurve acAlpha = new AnimationCurve(new Keyframe[]	// アルファアニメカーブ
		{
			new Keyframe(0.0f, 0.0f),	new Keyframe(0.1f, 1.0f),	new Keyframe(0.9f, 1.0f),	new Keyframe(1.0f, 0.0f)
		});
		/// <summary>
		/// Starts at 3x and settles to 1x by 0.1 with a steep tangent so the message slams in; at
		/// the end X widens to 1.8x while Y below shrinks to 0.5x.
		/// </summary>
		private static AnimationCurve acScaleX = new AnimationCurve(new Keyframe[]	// ｘ拡大＋回転アニメカーブ
		{
			new Keyframe(0.0f, 3.0f, 0.0f, 1000.0f),new Keyframe(0.1f, 1.0f, 100.0f, 1.0f),new Keyframe(0.9f, 1.0f),new Keyframe(1.0f, 1.80f)
		});
		private static AnimationCurve acScaleY = new AnimationCurve(new Keyframe[]	// ｙ拡大アニメカーブ
		{
			new Keyframe(0.0f, 3.0f, 0.0f, 1000.0f),new Keyframe(0.1f, 1.0f, 100.0f, 1.0f),new Keyframe(0.9f, 1.0f),new Keyframe(1.0f, 0.5f)
		});
		/// <summary>
		/// Horizontal position: from x 0 to the screen centre by 0.1, held there until 0.9, then
		/// out to the right edge by 1.0.
		/// </summary>
		private static AnimationCurve acX = new AnimationCurve(new Keyframe[]	// ｘ移動アニメカーブ
		{
			new Keyframe(0.0f, 0.0f, 0, 0),
			new Keyframe(0.1f, Gui.DRLayer2D.VirtualScreenWidth/2, -Gui.DRLayer2D.VirtualScreenWidth*5, 0.0f),
			new Keyframe(0.9f, Gui.DRLayer2D.VirtualScreenWidth/2),
			new Keyframe(1.0f, Gui.DRLayer2D.VirtualScreenWidth),
		});

		/// <summary>
		/// Shows the message transparent and sizes it for a run lasting time; Animate then divides
		/// its t by this duration, so time must not be zero.
		/// </summary>
		public virtual void Play( float time )
		{
			this.time = time;
			sprite.SetDispFlag(0, true);
			this.sprite.alpha = 0.0f;
			int w = this.sprite.w;
			// Width becomes a fraction of the virtual screen width and height scales by the same
			// ratio to keep the aspect; e.g. scale 0.8 on a 1000-wide screen turns a 200x50 sprite
			// into 800x200.
			this.sprite.w = (int)(Gui.DRLayer2D.VirtualScreenWidth * scale);
			this.sprite.h = (int)(this.sprite.h * ((float)this.sprite.w / (float)w));

			// Three twinkles get y in -0.4..-0.2, three get y in 0.2..0.4, and the last two are
			// pushed out horizontally, one to each side, so they ring the message.
			posEffect = new Vector2[]{
				new Vector2( UnityEngine.Random.Range(-0.4f, 0.4f),	UnityEngine.Random.Range(-0.4f, -0.2f) ),
				new Vector2( UnityEngine.Random.Range(-0.4f, 0.4f),	UnityEngine.Random.Range(-0.4f, -0.2f) ),
				new Vector2( UnityEngine.Random.Range(-0.4f, 0.4f),	UnityEngine.Random.Range(-0.4f, -0.2f) ),
				new Vector2( UnityEngine.Random.Range(-0.4f, 0.4f),	UnityEngine.Random.Range( 0.2f,  0.4f) ),
				new Vector2( UnityEngine.Random.Range(-0.4f, 0.4f),	UnityEngine.Random.Range( 0.2f,  0.4f) ),
				new Vector2( UnityEngine.Random.Range(-0.4f, 0.4f),	UnityEngine.Random.Range( 0.2f,  0.4f) ),
				new Vector2( UnityEngine.Random.Range(-0.4f, -0.2f),UnityEngine.Random.Range(-0.4f, 0.4f) ),
				new Vector2( UnityEngine.Random.Range( 0.2f,  0.4f),UnityEngine.Random.Range(-0.4f, 0.4f) ),
			};
			for(int ii = 0; ii < effectNum; ii++ ){
				spriteEffect[ii].SetDispFlag(0, true);
				spriteEffect[ii].alpha = 0.0f;
				// Each curve stays at 0 until 0.1, while the message is still arriving, and
				// returns to 0 from 0.9 on, as the message leaves.
				acEffect[ii] = new AnimationCurve();
				acEffect[ii].AddKey(new Keyframe(0.0f, 0.0f));
				acEffect[ii].AddKey(new Keyframe(0.1f, 0.0f));
				float timing = 0.1f;
				// Up to five pulses of random length 0.1..0.4, each peaking at its midpoint, kept
				// only if they end before 0.9; e.g. lengths 0.2, 0.3, 0.35 give pulses 0.1-0.3 and
				// 0.3-0.6, and the third, ending at 0.95, is dropped.
				for( int jj = 0; jj < 5; jj++ ){
					float stime = UnityEngine.Random.Range(0.1f, 0.4f);
					if( timing+stime < 0.9f )
					{
						acEffect[ii].AddKey(new Keyframe(timing+stime/2, 1.0f));
						acEffect[ii].AddKey(new Keyframe(timing+stime, 0.0f));
					}
					// timing advances even for a dropped pulse, so once one is dropped timing is
					// at least 0.9 and every later pulse is dropped too.
					timing += stime;
				}
				acEffect[ii].AddKey(new Keyframe(0.9f, 0.0f));
				acEffect[ii].AddKey(new Keyframe(1.0f, 0.0f));
			}
		}

		/// <summary>
		/// Called each frame with time since Play; returns false once t reaches the duration. Any
		/// transition other than ScrollInOut zooms.
		/// </summary>
		public virtual bool Animate( float t )
		{
			bool retv = true;
			switch( this.transtion )
			{
			case Transtion.ScrollInOut:	retv = scrollInOut(t);	break;
			case Transtion.ZoomInOut:
			default:	retv = zoomInOut(t);	break;
			}
			return retv;
		}

		// 拡大縮小する挿入メッセージ
		private bool zoomInOut( float t )
		{
			// Normalizes to 0..1 so the shared curves fit any duration, e.g. t 0.6 of a 2.0 run
			// evaluates at 0.3.
			float tt = t / time;
			this.sprite.alpha = acAlpha.Evaluate(tt);
			float sx = acScaleX.Evaluate(tt);
			float sy = acScaleY.Evaluate(tt);
			this.sprite.SetScale(sx, sy);
			// The message is pinned horizontally centred, one third of the way down the virtual
			// screen.
			this.sprite.x = Gui.DRLayer2D.VirtualScreenWidth/2;
			this.sprite.y = Gui.DRLayer2D.VirtualScreenHeight/3;

			for( int ii = 0; ii < effectNum; ii++ ){
				spriteEffect[ii].alpha = acEffect[ii].Evaluate(tt);
				// Offsets are multiplied by the current scale so the twinkles track the message
				// edges as it grows and shrinks.
				spriteEffect[ii].x = sprite.x+sprite.w*sx*posEffect[ii].x;
				spriteEffect[ii].y = sprite.y+sprite.h*sy*posEffect[ii].y;
			}

			if( 1.0f <= tt ){	return false;	}
			return true;
		}

		// スクロールする挿入メッセージ
		private bool scrollInOut( float t )
		{
			float tt = t / time;
			this.sprite.y = Gui.DRLayer2D.VirtualScreenHeight/3;
			this.sprite.alpha = acAlpha.Evaluate(tt);
			// Only x moves here; size stays as Play set it.
			this.sprite.x = acX.Evaluate(tt);

			for( int ii = 0; ii < effectNum; ii++ ){
				spriteEffect[ii].alpha = acEffect[ii].Evaluate(tt);
				// Unlike the zoom, offsets are not scaled, since the message size is constant
				// while it scrolls.
				spriteEffect[ii].x = sprite.x+sprite.w*posEffect[ii].x;
				spriteEffect[ii].y = sprite.y+sprite.h*posEffect[ii].y;
			}

			if( 1.0f <= tt ){	return false;	}
			return true;
		}

		/// <summary>
		/// Null checks make a second call do nothing.
		/// </summary>
		public virtual void Destroy()
		{
			if( sprite != null )
			{
				sprite.Destroy();
				sprite = null;
			}
			if( spriteEffect != null )
			{
				for( int ii = 0; ii < effectNum; ii++ ){
					spriteEffect[ii].Destroy();
					spriteEffect[ii] = null;
				}
				spriteEffect = null;
			}
		}
	}

	/// @class	GuiHalo
	/// @brief	ハロー
	public class GuiHalo
	{
		private GameObject			halo;
		/// <summary>
		/// Every emitter under the instantiated prefab, collected once so Play and End can switch
		/// them together.
		/// </summary>
		private ParticleEmitter[]	emitter;

		/// <summary>
		/// Loads and instantiates the halo prefab, then leaves it inactive with emission off until
		/// Play.
		/// </summary>
		public GuiHalo()
		{
			var prefabHalo = Resources.Load("prefabs/particles/effect/Halo") as GameObject;
			halo = GameObject.Instantiate(prefabHalo) as GameObject;
			emitter = halo.GetComponentsInChildren<ParticleEmitter>();
			halo.SetActive(false);
			emit(false);
		}
		private void emit( bool b )
		{
			foreach( ParticleEmitter e in emitter ){	e.emit = b;	}
		}

		public void Play()
		{
			halo.SetActive(true);
			emit(true);
		}

		/// <summary>
		/// Poll each frame after stopping: emission is cut on the first call, and the halo stays
		/// active while any emitter still has live particles, returning true. It returns false,
		/// after deactivating, once none remain or when force is set.
		/// </summary>
		public bool End( bool force = false )
		{
			foreach( ParticleEmitter e in emitter )	// emit false
			{
				if( e.emit ){	e.emit = false;	}
			}
			bool particleExist = false;
			foreach( ParticleEmitter e in emitter )	// emit 判定
			{
				if( 0 < e.particleCount ){	particleExist = true;	}
			}
			if( !particleExist || force ){
				halo.SetActive(false);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Destroys the instantiated object; the null check makes a repeat call do nothing.
		/// </summary>
		public void Destroy()
		{
			if( halo != null )
			{
				emitter = null;
				GameObject.Destroy(halo);
				halo = null;
			}
		}

	}
	
	/// @class	GuiNumPopup
	/// @brief	ダメージ表示ギミック
	public class GuiNumPopup
	{
		/// <summary>
		/// Sprites per row, so a value can show at most ten digits.
		/// </summary>
		private const int MaxDigit = 10;
		/// <summary>
		/// Each row (damage, bonus, point) keeps a base sprite id: digit d uses base+d, and the
		/// plus sign uses base+MaxDigit.
		/// </summary>
		private GuiSpriteID damageSpriteID;
		protected Gui.DR2DSprite[]	guiNum;
		protected Gui.DR2DSprite	guiSignPlus;
		private GuiSpriteID bonusSpriteID;
		protected Gui.DR2DSprite[]	guiBonusNum;
		protected Gui.DR2DSprite	guiSignPlusB;
		private GuiSpriteID pointSpriteID;
		protected Gui.DR2DSprite[]	guiPointNum;
		protected Gui.DR2DSprite	guiPointPlus;

		/// <summary>
		/// When a flag is set, the constructor builds a plus-sign sprite for that row, drawn left
		/// of the row's first digit.
		/// </summary>
		private bool	signed;
		private bool	signedB = true;
		private bool	signedPoint = true;
		/// <summary>
		/// Set by Play and read by Animate to know how many digit sprites each row uses; a value of
		/// 0 still counts as 1.
		/// </summary>
		protected int damageDigit;
		protected int bonusDamageDigit;
		protected int pointDigit;
		
		/// <summary>
		/// Re-projected on every Animate call, so the popup follows the target as the camera moves.
		/// </summary>
		private Vector3 targetPos;
		private Camera mainCamera;
		
		public GuiNumPopup()
			: this( GuiSpriteID.SILVER_BIG_NUM_0, GuiSpriteID.RAID_BOSS_BONUS_DAMAGE_NUM0, GuiSpriteID.SILVER_SMALL_NUM_0, false, true, false )
		{
		}
		public GuiNumPopup( GuiSpriteID spriteId, GuiSpriteID spriteIdB, bool signed, bool signedB )
			: this( spriteId, spriteIdB, GuiSpriteID.SILVER_SMALL_NUM_0, signed, signedB, false )
		{
		}
		/// <summary>
		/// Builds ten hidden digit sprites for each of the three rows up front; Play only swaps
		/// their images, so no sprites are created per hit.
		/// </summary>
		public GuiNumPopup( GuiSpriteID spriteId, GuiSpriteID spriteIdB, GuiSpriteID spriteIdPoint, bool signed, bool signedB, bool signedPoint )
		{
			this.signed = signed;
			this.signedB = signedB;
			this.signedPoint = signedPoint;
			this.damageSpriteID = spriteId;
			this.bonusSpriteID = spriteIdB;
			this.pointSpriteID = spriteIdPoint;
			guiNum = new Gui.DR2DSprite[MaxDigit];
			guiBonusNum = new Gui.DR2DSprite[MaxDigit];
			guiPointNum = new Gui.DR2DSprite[MaxDigit];
			for( int digit = 0; digit < MaxDigit; digit ++ )
			{
				Gui.DR2DSprite sprite = GuiTextures.CreateSprite(spriteId);
				sprite.priority = GuiPriority.DamageNum;
				sprite.SetDispFlag(0, false);
				guiNum[digit] = sprite;
				Gui.DR2DSprite spriteB = GuiTextures.CreateSprite(spriteIdB);
				spriteB.priority = GuiPriority.DamageNum;
				spriteB.SetDispFlag(0, false);
				guiBonusNum[digit] = spriteB;
				Gui.DR2DSprite spritePoint = GuiTextures.CreateSprite(spriteIdPoint);
				spritePoint.priority = GuiPriority.DamageNum;
				spritePoint.SetDispFlag(0, false);
				guiPointNum[digit] = spritePoint;
			}
			if( signed )
			{
				// Sign sprite sits MaxDigit ids past the row's base digit id, right after the ten
				// digits.
				guiSignPlus = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteId+MaxDigit));
				guiSignPlus.priority = GuiPriority.DamageNum;
				guiSignPlus.SetDispFlag(0, false);
			}
			if( signedB )
			{
				guiSignPlusB = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteIdB+MaxDigit));
				guiSignPlusB.priority = GuiPriority.DamageNum;
				guiSignPlusB.SetDispFlag(0, false);
			}
			if( signedPoint )
			{
				guiPointPlus = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteIdPoint+MaxDigit));
				guiPointPlus.priority = GuiPriority.DamageNum;
				guiPointPlus.SetDispFlag(0, false);
			}
			
			// The camera is captured once here and used for every later projection.
			mainCamera = Camera.main;
		}
		/// <summary>
		/// Shorthand overloads that fill in point 0 and the stored sprite ids, then forward to the
		/// full Play.
		/// </summary>
		public virtual void Play( int damage, int bonus, Vector3 target )
		{
			this.Play(damage, bonus, 0, target, damageSpriteID, bonusSpriteID, pointSpriteID);
		}
		public virtual void Play( int damage, int bonus, int point, Vector3 target )
		{
			this.Play(damage, bonus, point, target, damageSpriteID, bonusSpriteID, pointSpriteID);
		}

		public virtual void Play( int damage, int bonus, Vector3 target, GuiSpriteID damageID, GuiSpriteID bonusID )
		{
			this.Play(damage, bonus, 0, target, damageID, bonusID, pointSpriteID);
		}
		/// <summary>
		/// Applies one display bit to every sprite in all three rows, including sign sprites that
		/// exist.
		/// </summary>
		public virtual void SetDispFlag( int nBit, bool flag ){
			if( guiNum != null ){
				for( int ii = 0; ii < guiNum.Length; ii++ ){
					guiNum[ii].SetDispFlag(nBit, flag);
				}
			}
			if( guiSignPlus != null ){	guiSignPlus.SetDispFlag(nBit, flag );	}
			if( guiBonusNum != null ){
				for( int ii = 0; ii < guiBonusNum.Length; ii++ ){
					guiBonusNum[ii].SetDispFlag(nBit, flag );
				}
			}
			if( guiSignPlusB != null ){	guiSignPlusB.SetDispFlag(nBit, flag );	}
			if( guiPointNum != null ){
				for( int ii = 0; ii < guiPointNum.Length; ii++ ){
					guiPointNum[ii].SetDispFlag(nBit, flag );
				}
			}
			if( guiPointPlus != null ){	guiPointPlus.SetDispFlag(nBit, flag );	}
		}

		/// <summary>
		/// Stores the row ids and digit counts, swaps each digit sprite to the image for its
		/// character, and makes every shown sprite transparent for Animate to fade in.
		/// </summary>
		public virtual void Play( int damage, int bonus, int point, Vector3 target, GuiSpriteID damageID, GuiSpriteID bonusID, GuiSpriteID pointID)
		{
			this.damageSpriteID = damageID;
			this.bonusSpriteID = bonusID;
			this.pointSpriteID = pointID;

			this.damageDigit = EaGuiUtility.GetDigit(damage);
			this.bonusDamageDigit = EaGuiUtility.GetDigit(bonus);
			this.pointDigit = EaGuiUtility.GetDigit(point);
			this.targetPos = target;

			// Each character's digit value is added to the base id, e.g. damage 305 picks base+3,
			// base+0, base+5 for sprites 0 to 2.
			var damageChars = damage.ToString().ToCharArray();
			for (int i = 0; i < damageChars.Length; i++)
			{
				int num = int.Parse(damageChars[i].ToString());
				GuiSpriteID id = (GuiSpriteID)((int)this.damageSpriteID + num);
				GuiTextures.CreateSprite(guiNum[i], id);
				guiNum[i].SetDispFlag(0, true);
			}
			// All ten alphas are zeroed, not just the used ones, so digits left visible by an
			// earlier, longer number stay invisible; Animate only touches the first damageDigit
			// sprites.
			for (int i = 0; i < this.guiNum.Length; i++)
			{
				this.guiNum[i].alpha = 0.0f;
			}
			if (signed)
			{
				this.guiSignPlus.SetDispFlag(0, true);
				this.guiSignPlus.alpha = 0.0f;
			}

			// The bonus row is shown only for a positive bonus; otherwise every bonus digit and
			// its sign are hidden.
			if( bonus > 0 )
			{
				var bonusChars = bonus.ToString().ToCharArray();
				for (int i = 0; i < bonusChars.Length; i++)
				{
					int num = int.Parse(bonusChars[i].ToString());
					GuiSpriteID id = (GuiSpriteID)((int)this.bonusSpriteID + num);
					GuiTextures.CreateSprite(guiBonusNum[i], id);
					guiBonusNum[i].SetDispFlag(0, true);
				}
				for (int i = 0; i < this.guiBonusNum.Length; i++)
				{
					this.guiBonusNum[i].alpha = 0.0f;
				}
				if (signedB)
				{
					this.guiSignPlusB.SetDispFlag(0, true);
					this.guiSignPlusB.alpha = 0.0f;
				}else if (this.guiSignPlusB != null){
					this.guiSignPlusB.SetDispFlag(0, false);
				}
			}
			else
			{
				foreach( Gui.DR2DSprite s in guiBonusNum )
				{
					s.SetDispFlag(0, false);
				}
				if (signedB) {
					this.guiSignPlusB.SetDispFlag(0, false);
				}
			}

			// The point row follows the same show or hide rule as the bonus row.
			if( point > 0 )
			{
				var pointChars = point.ToString().ToCharArray();
				for (int i = 0; i < pointChars.Length; i++)
				{
					int num = int.Parse(pointChars[i].ToString());
					GuiSpriteID id = (GuiSpriteID)((int)this.pointSpriteID + num);
					GuiTextures.CreateSprite(guiPointNum[i], id);
					guiPointNum[i].SetDispFlag(0, true);
				}
				for (int i = 0; i < this.guiPointNum.Length; i++)
				{
					this.guiPointNum[i].alpha = 0.0f;
				}
				if (signedPoint)
				{
					this.guiPointPlus.SetDispFlag(0, true);
					this.guiPointPlus.alpha = 0.0f;
				}else if (this.guiPointPlus != null){
					this.guiPointPlus.SetDispFlag(0, false);
				}
			}
			else
			{
				foreach( Gui.DR2DSprite s in guiPointNum )
				{
					s.SetDispFlag(0, false);
				}
				if (signedPoint) {
					this.guiPointPlus.SetDispFlag(0, false);
				}
			}
		}

		/// <summary>
		/// Called each frame with time since Play, and returns false after the last phase. Phases
		/// scale with the damage digit count, e.g. 3 digits give ti1 0.3, ti2 0.6, ti3 0.9, ti4
		/// 1.25, ti5 1.45: damage digits pop in until ti1, bonus fades in to ti2, point fades in to
		/// ti3, and everything fades out from ti4 to ti5.
		/// </summary>
		public virtual bool Animate(float time)
		{
			float ejectMove = -30.0f/Gui.DRLayer2D.ScreenScaleY;
			float bonusMoveY = 20.0f/Gui.DRLayer2D.ScreenScaleX;
			float bonusPointDist = -40.0f/Gui.DRLayer2D.ScreenScaleY;
			float bonusPointY = -78.0f/Gui.DRLayer2D.ScreenScaleY;

			float ti1 = this.damageDigit * (0.1f);
			float ti2 = ti1 + 0.3f;
			float ti3 = ti2 + 0.3f;
			float ti4 = ti3 + 0.35f;
			float ti5 = ti4 + 0.2f;

			// Converts the world point to screen pixels, then to virtual layout units, flipping y
			// so it grows downward.
			Vector3 p = this.mainCamera.WorldToScreenPoint(this.targetPos);
			p.x /= Gui.DRLayer2D.ScreenRateX;
			p.y = (Screen.height - p.y) / Gui.DRLayer2D.ScreenRateY;

			float width = 0;
			// Digits are laid left to right from p.x; x is each sprite's centre, and width
			// accumulates raw sprite widths for the later centring.
			for (int i = 0; i < this.damageDigit; i++)
			{
				this.guiNum[i].x = p.x + (width + this.guiNum[i].w / 2) / Gui.DRLayer2D.ScreenScaleX;
				width += this.guiNum[i].w;
				this.guiNum[i].y = p.y;

				// Digit i appears 0.1 s after the previous one and bounces up to 10 units upward;
				// ti*15 is clamped at pi, so the bounce ends about 0.21 s after it appears.
				float ti = time - (i * 0.1f);
				if (ti >= 0) this.guiNum[i].alpha = 1.0f;
				if (ti >= 0 && ti <= ti1)
				{
					float oy = -Mathf.Sin(Mathf.Clamp(ti * 15.0f, 0, Mathf.PI)) * 10.0f;
					this.guiNum[i].y += oy;
				}
				// During the final phase the row slides by ejectMove while fading from 1 to 0.
				if (ti4 <= time && time <= ti5)
				{
					float oy = EaGuiUtility.lerp(time, ti4, ti5, 0, ejectMove);
					this.guiNum[i].y += oy;
					this.guiNum[i].alpha = EaGuiUtility.lerp(time, ti4, ti5, 1.0f, 0.0f);
				} else if (time > ti5) {
					this.guiNum[i].alpha = 0.0f;
				}
			}
			// The sign is placed just left of the first digit, copies its alpha, and adds its
			// width to the total.
			if (signed)
			{
				this.guiSignPlus.x = this.guiNum[0].x - (this.guiNum[0].w/2 + this.guiSignPlus.w/2) / Gui.DRLayer2D.ScreenScaleX;
				this.guiSignPlus.y = this.guiNum[0].y;
				this.guiSignPlus.alpha = this.guiNum[0].alpha;
				width += this.guiSignPlus.w;
			}
			// Shifts the row left by half its total width so it is centred on the target instead
			// of starting at it.
			for (int i = 0; i < this.damageDigit; i++)
			{
				this.guiNum[i].x -= width / 2 / Gui.DRLayer2D.ScreenScaleX;
			}
			if (signed)
			{
				this.guiSignPlus.x -= width / 2 / Gui.DRLayer2D.ScreenScaleX;
			}

			width = 0;
			for (int i = 0; i < this.bonusDamageDigit; i++)
			{
				// bonusMoveY is added to x here; the row sits bonusPointDist away from the damage
				// row.
				this.guiBonusNum[i].x = p.x + bonusMoveY + (width + this.guiBonusNum[i].w / 2) / Gui.DRLayer2D.ScreenScaleX;
				width += this.guiBonusNum[i].w;
				this.guiBonusNum[i].y = p.y+bonusPointDist;
				// Hidden until ti1, then fades in while sliding into place, holds until ti4, fades
				// and ejects until ti5, and afterwards rests invisible at the eject offset.
				if (time <= ti1)
				{
					this.guiBonusNum[i].alpha = 0.0f;
				} else if (time <= ti2) {
					float st = ti1;
					float et = ti2;
					this.guiBonusNum[i].alpha = EaGuiUtility.lerp(time, st, et, 0.0f, 1.0f);
					// Starts offset by -1.5 times bonusPointDist and ends at 0; with a screen
					// scale of 1 that is +60 units from its resting y of p.y-40.
					float oy = EaGuiUtility.lerp(time, st, et, -bonusPointDist-(bonusPointDist/2), 0.0f);
					this.guiBonusNum[i].y += oy;
				} else if (time <= ti4) {
					this.guiBonusNum[i].alpha = 1.0f;
				} else if (time <= ti5) {
					float st = ti4;
					float et = ti5;
					this.guiBonusNum[i].alpha = EaGuiUtility.lerp(time, st, et, 1.0f, 0.0f);
					float oy = EaGuiUtility.lerp(time, st, et, 0.0f, ejectMove);
					this.guiBonusNum[i].y += oy;
				} else {
					this.guiBonusNum[i].alpha = 0.0f;
					this.guiBonusNum[i].y += ejectMove;
				}
			}
			if (signedB && this.bonusDamageDigit > 0)
			{
				this.guiSignPlusB.x = this.guiBonusNum[0].x - (this.guiBonusNum[0].w/2 + this.guiSignPlusB.w/2) / Gui.DRLayer2D.ScreenScaleX;
				this.guiSignPlusB.y = this.guiBonusNum[0].y;
				this.guiSignPlusB.alpha = this.guiBonusNum[0].alpha;
				width += this.guiSignPlusB.w;
			}
			for (int i = 0; i < this.bonusDamageDigit; i++)
			{
				this.guiBonusNum[i].x -= width / 2 / Gui.DRLayer2D.ScreenScaleX;
			}
			if (signedB && bonusDamageDigit > 0)
			{
				this.guiSignPlusB.x -= width / 2 / Gui.DRLayer2D.ScreenScaleX;
			}

			width = 0;
			// Same layout as the bonus row, at offset bonusPointY.
			for (int i = 0; i < this.pointDigit; i++)
			{
				this.guiPointNum[i].x = p.x + bonusMoveY + (width + this.guiPointNum[i].w / 2) / Gui.DRLayer2D.ScreenScaleX;
				width += this.guiPointNum[i].w;
				this.guiPointNum[i].y = p.y + bonusPointY;
				// One phase later than the bonus row: it fades in between ti2 and ti3, starting
				// +117 units from its rest when the screen scale is 1.
				if (time <= ti2)
				{
					this.guiPointNum[i].alpha = 0.0f;
				} else if (time <= ti3) {
					float st = ti2;
					float et = ti3;
					this.guiPointNum[i].alpha = EaGuiUtility.lerp(time, st, et, 0.0f, 1.0f);
					float oy = EaGuiUtility.lerp(time, st, et, -bonusPointY-(bonusPointY/2), 0.0f);
					this.guiPointNum[i].y += oy;
				} else if (time <= ti4) {
					this.guiPointNum[i].alpha = 1.0f;
				} else if (time <= ti5) {
					float st = ti4;
					float et = ti5;
					this.guiPointNum[i].alpha = EaGuiUtility.lerp(time, st, et, 1.0f, 0.0f);
					float oy = EaGuiUtility.lerp(time, st, et, 0.0f, ejectMove);
					this.guiPointNum[i].y += oy;
				} else {
					this.guiPointNum[i].alpha = 0.0f;
					this.guiPointNum[i].y += ejectMove;
				}
			}
			if (signedPoint && pointDigit > 0)
			{
				this.guiPointPlus.x = this.guiPointNum[0].x - (this.guiPointNum[0].w/2 + this.guiPointPlus.w/2) / Gui.DRLayer2D.ScreenScaleX;
				this.guiPointPlus.y = this.guiPointNum[0].y;
				this.guiPointPlus.alpha = this.guiPointNum[0].alpha;
				width += this.guiPointPlus.w;
			}
			for (int i = 0; i < this.pointDigit; i++)
			{
				this.guiPointNum[i].x -= width / 2 / Gui.DRLayer2D.ScreenScaleX;
			}
			if (signedPoint && pointDigit > 0)
			{
				this.guiPointPlus.x -= width / 2 / Gui.DRLayer2D.ScreenScaleX;
			}

			// Only the damage row is tested against the screen edges, but all three rows shift by
			// the same amount to stay aligned; overflow is positive at the left edge and negative
			// at the right.
			float overflow = 0;
			if (this.guiNum[0].x < 0)
			{
				overflow = -this.guiNum[0].x;
			}
			else if (Gui.DRLayer2D.VirtualScreenWidth < this.guiNum[this.damageDigit - 1].x + this.guiNum[this.damageDigit - 1].w / Gui.DRLayer2D.ScreenScaleX)
			{
				overflow = Gui.DRLayer2D.VirtualScreenWidth - (this.guiNum[this.damageDigit - 1].x + this.guiNum[this.damageDigit - 1].w / Gui.DRLayer2D.ScreenScaleX);
			}
			if (overflow != 0)
			{
				for (int i = 0; i < this.damageDigit; i++)
				{
					this.guiNum[i].x += overflow;
				}
				if (signed)
				{
					this.guiSignPlus.x += overflow;
				}
				for (int i = 0; i < this.bonusDamageDigit; i++)
				{
					this.guiBonusNum[i].x += overflow;
				}
				if (signedB && bonusDamageDigit > 0)
				{
					this.guiSignPlusB.x += overflow;
				}
				for (int i = 0; i < this.pointDigit; i++)
				{
					this.guiPointNum[i].x += overflow;
				}
				if (signedPoint && pointDigit > 0)
				{
					this.guiPointPlus.x += overflow;
				}
			}

			// Still running through ti5, e.g. until 1.45 s for a three-digit damage value.
			return time <= ti5;
		}

		/// <summary>
		/// Null checks make a repeat call do nothing.
		/// </summary>
		public virtual void Destroy()
		{
			if (guiNum != null)
			{
				for (int i = 0; i < guiNum.Length; i++)
				{
					guiNum[i].Destroy();
					guiNum[i] = null;
				}
				guiNum = null;
			}
			if (guiSignPlus != null)
			{
				guiSignPlus.Destroy();
				guiSignPlus = null;
			}
			
			if (guiBonusNum != null)
			{
				for (int i = 0; i < guiBonusNum.Length; i++)
				{
					guiBonusNum[i].Destroy();
					guiBonusNum[i] = null;
				}
				guiBonusNum = null;
			}
			if (guiSignPlusB != null)
			{
				guiSignPlusB.Destroy();
				guiSignPlusB = null;
			}
			if (guiPointNum != null)
			{
				for (int i = 0; i < guiPointNum.Length; i++)
				{
					guiPointNum[i].Destroy();
					guiPointNum[i] = null;
				}
				guiPointNum = null;
			}
			if (guiPointPlus != null)
			{
				guiPointPlus.Destroy();
				guiPointPlus = null;
			}
		}
	}
	
	/// <summary>
	/// Adds a suffix sprite after the last digit of each row, then re-centres each row to include
	/// it.
	/// </summary>
	public class GuiNumQuestPopup : global::Torteza.ea.eaGui.GuiNumPopup
	{
		/// <summary>
		/// Suffix ids come from the row bases: exp is the damage base + 11, gp is the bonus base +
		/// 12, and the point suffix is the point base + 11 plus the point type.
		/// </summary>
		private Gui.DR2DSprite	guiExp;
		private Gui.DR2DSprite	guiGp;
		private Gui.DR2DSprite	guiPoint;
		private bool isVisiblePoint;
		private GuiSpriteID pointTopId;

		/// <summary>
		/// The default builds all three sign sprites and the point suffix.
		/// </summary>
		public GuiNumQuestPopup()
			: this( GuiSpriteID.GREEN_NUM0, GuiSpriteID.RAID_BOSS_BONUS_DAMAGE_NUM0, GuiSpriteID.SILVER_SMALL_NUM_0, true, true, true )
		{
		}
		/// <summary>
		/// This overload builds no point suffix, so guiPoint stays null and the point suffix steps
		/// below are skipped.
		/// </summary>
		public GuiNumQuestPopup( GuiSpriteID spriteId, GuiSpriteID spriteIdB, bool signed, bool signedB )
			: base( spriteId, spriteIdB, signed, signedB )
		{
			guiExp = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteId + 11));
			guiExp.priority = GuiPriority.DamageNum;
			guiExp.SetDispFlag(0, false);

			guiGp = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteIdB + 12));
			guiGp.priority = GuiPriority.DamageNum;
			guiGp.SetDispFlag(0, false);
		}
		public GuiNumQuestPopup( GuiSpriteID spriteId, GuiSpriteID spriteIdB, GuiSpriteID spriteIdPoint, bool signed, bool signedB, bool signedPoint )
			: base( spriteId, spriteIdB, spriteIdPoint, signed, signedB, signedPoint )
		{
			guiExp = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteId + 11));
			guiExp.priority = GuiPriority.DamageNum;
			guiExp.SetDispFlag(0, false);

			guiGp = GuiTextures.CreateSprite((GuiSpriteID)((int)spriteIdB + 12));
			guiGp.priority = GuiPriority.DamageNum;
			guiGp.SetDispFlag(0, false);

			// Kept so each Play can reset the suffix to the base image before a point type offset
			// is applied.
			pointTopId = (GuiSpriteID)((int)spriteIdPoint + 11);
			guiPoint = GuiTextures.CreateSprite(pointTopId);
			guiPoint.priority = GuiPriority.DamageNum;
			guiPoint.SetDispFlag(0, false);
		}
		/// <summary>
		/// base.Play dispatches to the override below, which resets guiPoint to pointTopId; the
		/// pointType offset is applied only after that call, so the chosen image is the one that
		/// stays.
		/// </summary>
		public void Play( int damage, int bonus, int point, int pointType, Vector3 target)
		{
			base.Play( damage, bonus, point, target );
			guiExp.SetDispFlag(0, true);
			guiExp.alpha = 0.0f;
			guiGp.SetDispFlag(0, true);
			guiGp.alpha = 0.0f;
			if( guiPoint != null )
			{
				GuiTextures.ChangeSpriteID(guiPoint, (GuiSpriteID)((int)pointTopId + pointType) );
				guiPoint.SetDispFlag(0, true);
				guiPoint.alpha = 0.0f;
			}
		}
		public override void Play( int damage, int bonus, int point, Vector3 target, GuiSpriteID damageID, GuiSpriteID bonusID, GuiSpriteID pointID )
		{
			base.Play( damage, bonus, point, target, damageID, bonusID, pointID);
			guiExp.SetDispFlag(0, true);
			guiExp.alpha = 0.0f;
			guiGp.SetDispFlag(0, true);
			guiGp.alpha = 0.0f;
			if( guiPoint != null )
			{
				GuiTextures.ChangeSpriteID(guiPoint, pointTopId);
				guiPoint.SetDispFlag(0, true);
				guiPoint.alpha = 0.0f;
			}
			// Animate places the point suffix only when a point value was shown.
			if( point > 0 ) isVisiblePoint = true;
			else			isVisiblePoint = false;
		}

		/// <summary>
		/// Lets the base lay out and fade the rows first, then hangs each suffix after its row and
		/// copies that row's last-digit alpha.
		/// </summary>
		public override bool Animate( float time )
		{
			bool retv;
			retv = base.Animate(time) ; 
			// Suffix spacing uses this unit instead of the base's 1/ScreenScaleX.
			float sUnit = Gui.DRLayer2D.ScreenScaleMin / Gui.DRLayer2D.ScreenRateX;
			float width;

			// exp
			width = 0;
			Gui.DR2DSprite lastNum = guiNum[ damageDigit-1 ];
			guiExp.x = lastNum.x + ( lastNum.w/2 + guiExp.w/2 ) * sUnit;
			guiExp.y = lastNum.y;
			guiExp.alpha = lastNum.alpha;
			width += guiExp.w;
			// Moves the row, its sign and the suffix left by half the suffix width so the longer
			// row stays centred.
			for (int i = 0; i < this.damageDigit; i++)
			{
				this.guiNum[i].x -= width / 2 * sUnit;
			}
			guiSignPlus.x -= width / 2 * sUnit;
			this.guiExp.x -= width / 2 * sUnit;

			// gp
			width = 0;
			lastNum = guiBonusNum[ bonusDamageDigit-1 ];
			guiGp.x = lastNum.x + ( lastNum.w/2 + guiGp.w/2 ) * sUnit;
			guiGp.y = lastNum.y;
			guiGp.alpha = lastNum.alpha;
			width += guiGp.w;
			for (int i = 0; i < this.bonusDamageDigit; i++)
			{
				this.guiBonusNum[i].x -= width / 2 * sUnit;
			}
			guiSignPlusB.x -= width / 2 * sUnit;
			this.guiGp.x -= width / 2 * sUnit;

			// point
			if( guiPoint != null && isVisiblePoint )
			{
				width = 0;
				lastNum = guiPointNum[ pointDigit-1 ];
				guiPoint.x = lastNum.x + ( lastNum.w/2 + guiPoint.w/2 ) * sUnit;
				guiPoint.y = lastNum.y;
				guiPoint.alpha = lastNum.alpha;
				width += guiPoint.w;
				for (int i = 0; i < this.pointDigit; i++)
				{
					this.guiPointNum[i].x -= width / 2 * sUnit;
				}
				guiPointPlus.x -= width / 2 * sUnit;
				this.guiPoint.x -= width / 2 * sUnit;
			}
			return retv;
		}
		/// <summary>
		/// Frees the base sprites first, then the suffixes; null checks make a repeat call do
		/// nothing.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			if (guiExp != null)
			{
				guiExp.Destroy();
				guiExp = null;
			}
			if (guiGp != null)
			{
				guiGp.Destroy();
				guiGp = null;
			}
			if (guiPoint != null)
			{
				guiPoint.Destroy();
				guiPoint = null;
			}
		}
	}
}

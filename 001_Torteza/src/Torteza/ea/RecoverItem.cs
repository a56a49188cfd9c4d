/*
 * Maps each recovery effect kind to an effect name and a sound effect, and maps a name back to its
 * kind. Both directions use the same five name constants, so a Name taken from an instance
 * converts back to the Type it was built from.
 */
using System;

namespace Torteza.ea
{
	public class RecoverItem
	{
		public const int ID_NULL = -1;
		public const int ID_MINI_CURE_LIFE = 1; 	// オレンジの小さい瓶
		public const int ID_CURE_LIFE = 2;			// オレンジのでかい瓶
		public const int ID_MINI_CURE_POWER = 11;	// 紫の小さい瓶
		public const int ID_CURE_POWER = 12;		// 紫のでかい瓶
		public const int ID_CURE_ALL = 21;			// 青いの
		
		public enum Type
		{
			ORANGE_SMALL,
			ORANGE_BIG,
			PURPLE_SMALL,
			PURPLE_BIG,
			BLUE,
		}
		
		private const string NAME_ORANGE_SMALL = "effect_cure_0001_01";
		private const string NAME_ORANGE_BIG = "effect_cure_0001_02";
		private const string NAME_PURPLE_SMALL = "effect_cure_0002_01";
		private const string NAME_PURPLE_BIG = "effect_cure_0002_02";
		private const string NAME_BLUE = "effect_cure_0003_01";
		
		public RecoverItem(Type type)
		{
			// Every kind plays GET_EXP, and a value outside the enum matches no branch and leaves
			// Name null.
			if(type == Type.ORANGE_SMALL)
			{
				this.Name = NAME_ORANGE_SMALL;
				this.Se = CntlAudio.SE_ID.GET_EXP;
			}
			else if(type == Type.ORANGE_BIG)
			{
				this.Name = NAME_ORANGE_BIG;
				this.Se = CntlAudio.SE_ID.GET_EXP;
			}
			else if(type == Type.PURPLE_SMALL)
			{
				this.Name = NAME_PURPLE_SMALL;
				this.Se = CntlAudio.SE_ID.GET_EXP;
			}
			else if(type == Type.PURPLE_BIG)
			{
				this.Name = NAME_PURPLE_BIG;
				this.Se = CntlAudio.SE_ID.GET_EXP;
			}
			else if(type == Type.BLUE)
			{
				this.Name = NAME_BLUE;
				this.Se = CntlAudio.SE_ID.GET_EXP;
			}
		}

		public string Name { get; set; }
		public CntlAudio.SE_ID Se { get; set; }

		public static Type NameToType(string name)
		{
			// An unknown or null name falls back to ORANGE_SMALL, the same result as the real
			// small orange name.
			Type type = Type.ORANGE_SMALL;
			if(name == NAME_ORANGE_SMALL)
			{
				type = Type.ORANGE_SMALL;
			}
			else if(name == NAME_ORANGE_BIG)
			{
				type = Type.ORANGE_BIG;
			}
			else if(name == NAME_PURPLE_SMALL)
			{
				type = Type.PURPLE_SMALL;
			}
			else if(name == NAME_PURPLE_BIG)
			{
				type = Type.PURPLE_BIG;
			}
			else if(name == NAME_BLUE)
			{
				type = Type.BLUE;
			}
			
			return type;
		}
	}
}

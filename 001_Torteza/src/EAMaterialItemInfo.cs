/*
 * Holds one material item as plain public fields filled from a JSON object. Parse either copies
 * each key through JSONObjectWrapper and then looks up the display name in WeaponNameTable or
 * AbilityNameTable by the numeric itemId, or, when handed null, fills random placeholder values
 * through _SetupDummy. Clear puts most fields back to the same defaults their initializers give.
 * GetExpPercent, GetBonusName and IsLimitUpperEvolution derive display values from whatever Parse
 * or _SetupDummy stored.
 */
using UnityEngine;

using System.Globalization;

public class EaMaterialItemInfo
{
    public const int ITEM_TYPE_WEAPON   = 1;
    public const int ITEM_TYPE_ABILITY  = 2;
    /// <summary>
    /// Used as the exclusive upper bound of Unity's integer Random.Range, so _SetupDummy draws only
    /// 1 or 2.
    /// </summary>
    public const int ITEM_TYPE_MAX      = ITEM_TYPE_ABILITY + 1;

    /// <summary>
    /// IsLimitUpperEvolution reports true once evolutionCount reaches this value.
    /// </summary>
    public const int EVOLUTION_MAX      = 4;

    // スキルレベル上限
    public const int SKILL_LEVEL_MAX = 20;

    /// <summary>
    /// Bit flags that can be combined in equipmentStatus: NORMAL is 1, DAILY_MATCH 2 and AVATAR 4,
    /// while EQUIPMENT_STATUS_MAX holds the same value as AVATAR.
    /// </summary>
    public const int EQUIPMENT_STATUS_NONE          = 0;
    public const int EQUIPMENT_STATUS_NORMAL        = ( 1 << 0x00 );
    public const int EQUIPMENT_STATUS_DAILY_MATCH   = ( 1 << 0x01 );
    public const int EQUIPMENT_STATUS_AVATAR        = ( 1 << 0x02 );
    public const int EQUIPMENT_STATUS_MAX           = ( 1 << 0x02 );

    public string           uniqueId            = string.Empty;
    public string           itemId              = string.Empty;
    public string           itemName            = string.Empty;
    public int              itemType            = ITEM_TYPE_WEAPON;
    public int              iconPattern         = -1;
    public string           fileName            = string.Empty;
    public int              bonusPercent        = 0;
    public long             atkCurrent          = 0;
    public long             atkMin              = 0;
    public long             atkMax              = 0;
    public long             defCurrent          = 0;
    public long             defMin              = 0;
    public long             defMax              = 0;
    public long             cost                = 0;
    public ulong            expCurrent          = 0;
    public ulong            expMax              = 0;
    public System.DateTime  createdAtDateTime   = System.DateTime.MinValue;

    public int              skillLevel = 0;
    public string           skillName = string.Empty;
    public ulong            boostExp = 0;
    public ulong            basePrice = 0;
    public ulong            boostPrice = 0;
    public ulong            evolutionPrice = 0;
    public ulong            salePrice = 0;
    public int              wizard = 0;
    public int              rarity = 1;
    public int              attribute = 0;
    public int              evolutionCount = 0;
    public int              equipmentStatus = EQUIPMENT_STATUS_NONE;

    public EaMaterialItemInfo()
    {
        Clear();
    }

    /// <summary>
    /// Resets fields to their initial defaults. itemType, skillLevel and createdAtDateTime are not
    /// touched and keep whatever they held.
    /// </summary>
    public void Clear()
    {
        uniqueId            = string.Empty;
        itemId              = string.Empty;
        itemName            = string.Empty;
        iconPattern         = -1;
        fileName            = string.Empty;
        bonusPercent        = 0;
        atkCurrent          = 0;
        atkMin              = 0;
        atkMax              = 0;
        defCurrent          = 0;
        defMin              = 0;
        defMax              = 0;
        cost                = 0;
        expCurrent          = 0;
        expMax              = 0;
        skillName           = string.Empty;
        boostExp            = 0;
        basePrice           = 0;
        boostPrice          = 0;
        evolutionPrice      = 0;
        salePrice           = 0;
        wizard              = 0;
        rarity              = 1;
        attribute           = 0;
        evolutionCount      = 0;
        equipmentStatus     = EQUIPMENT_STATUS_NONE;
    }

    /// <summary>
    /// A null object produces random placeholder data instead of an error. Fields are overwritten
    /// one by one and Clear is not called first, so itemName and any field the placeholder path
    /// skips keep their earlier values.
    /// </summary>
    public void Parse( JSONObject jObj )
    {
        if( jObj == null )
        {
            _SetupDummy();
        }
        else
        {
            JSONObjectWrapper json = new JSONObjectWrapper( jObj );

            // Fallbacks differ by key: expMax falls back to 1, and GetExpPercent divides by it.
            // skillLevel and rarity also fall back to 1, and so does attribute, although Clear
            // sets it to 0. The atk, def and cost values are read as int and widened to long.
            itemType            = json.GetInt( "itemType", 0 );
            uniqueId            = json.GetString( "uniqueId" );
            itemId              = json.GetString( "itemId" );
            iconPattern         = json.GetInt( "iconPattern", 0 );
            fileName            = json.GetString( "fileName" );
            bonusPercent        = json.GetInt( "bonusPercent", 0 );
            atkCurrent          = json.GetInt( "atkCurrent", 0 );
            atkMin              = json.GetInt( "atkMin", 0 );
            atkMax              = json.GetInt( "atkMax", 0 );
            defCurrent          = json.GetInt( "defCurrent", 0 );
            defMin              = json.GetInt( "defMin", 0 );
            defMax              = json.GetInt( "defMax", 0 );
            cost                = json.GetInt( "cost", 0 );
            expCurrent          = json.GetUlong( "expCurrent", ( ulong )0 );
            expMax              = json.GetUlong( "expMax", ( ulong )1 );
            skillLevel          = json.GetInt("skillLevel", 1);
            skillName           = json.GetUnicodeString("skillName", string.Empty);
            boostExp            = json.GetUlong("boostExp", ( ulong )0);
            basePrice           = json.GetUlong("basePrice",( ulong )0);
            boostPrice          = json.GetUlong("boostPrice", ( ulong )0 );
            evolutionPrice      = json.GetUlong("evolutionPrice",( ulong )0 );
            salePrice           = json.GetUlong("salePrice",( ulong )0 );
            wizard              = json.GetInt( "wizard", 0 );
            rarity              = json.GetInt("rarity", 1);
            attribute           = json.GetInt("attribute", 1);
            evolutionCount      = json.GetInt("evolutionCount", 0);
            equipmentStatus     = json.GetInt( "equipmentStatus", 0 );

            // Accepts only the exact pattern, with a space between date and time and no fractional
            // seconds, using the current culture because the provider is null. Any other shape
            // ends at DateTime.MinValue.
            if( System.DateTime.TryParseExact( json.GetString( "createdAt" ), "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out createdAtDateTime ) == false )
            {
                createdAtDateTime = System.DateTime.MinValue;
            }

            // The name is looked up only when itemId parses as an unsigned number and itemType is
            // one of the two known types. Otherwise itemName is left as it was, for example when
            // itemId is empty.
            ulong id = 0;
            if (ulong.TryParse(itemId, out id))
            {
                switch (itemType)
                {
                    case ITEM_TYPE_WEAPON: itemName = WeaponNameTable.GetInstance().GetName(id); break;
                    case ITEM_TYPE_ABILITY: itemName = AbilityNameTable.GetInstance().GetName(id); break;
                }
            }
        }
    }

    /// <summary>
    /// Numbers embedded in placeholder file names; for example, 70054 yields w_s_70054_0.png.
    /// </summary>
    private static int[] dummyWeaponIds = {
                70026,
                70027,
                70054,
                70082
            };

    private static int[] dummyAbilityIds = {
                10,
                20,
                30,
                40,
                50,
                60
            };

    /// <summary>
    /// Candidate bonusPercent values for placeholder items.
    /// </summary>
    private static int[] bonusList = {
            110
            ,200
            ,300
            ,400
            ,500
            ,600
            ,1000
            ,1500
        };

    /// <summary>
    /// Fills random test values. Each integer Random.Range excludes its upper bound, so atkCurrent
    /// runs from 10 to 999, rarity from 1 to 8 and attribute from 1 to 6.
    /// </summary>
    private void _SetupDummy()
    {
        itemType = Random.Range( ITEM_TYPE_WEAPON, ITEM_TYPE_MAX );
        itemId = string.Empty;
        itemName = "テストアイテム";

        if( itemType == ITEM_TYPE_WEAPON )
        {
            int index = dummyWeaponIds[ Random.Range( 0, dummyWeaponIds.Length ) ];
            iconPattern = 1;
            fileName = "w_s_" + index + "_0.png";
        }
        else
        {
            int index = dummyAbilityIds[ Random.Range( 0, dummyAbilityIds.Length ) ];
            iconPattern = 107;
            fileName = "a_s_" + index + "_0.png";
        }

        // Range(0, 2) gives 0 or 1, so about half the calls set a bonus. On the other half,
        // bonusPercent keeps its previous value.
        if( ( Random.Range( 0, 2 ) % 2 ) == 0 )
        {
            bonusPercent = bonusList[ Random.Range( 0, bonusList.Length ) ];
        }

        atkCurrent = Random.Range( 10, 1000 );
        atkMin = 10;
        atkMax = 10000;

        defCurrent = Random.Range( 10, 1000 );
        defMin = 10;
        defMax = 10000;

        cost = Random.Range( 10, 1000 );

        // expCurrent is drawn at most 999 and expMax at least 1000, so the Min step keeps the
        // current value at or below the max either way.
        expMax = ( ulong )Random.Range( 1000, 5000 );
        expCurrent = ( ulong )Random.Range( 10, 1000 );
        expCurrent = System.Math.Min( expCurrent, expMax );

        basePrice= 100;

        boostPrice = ( ulong )Random.Range( 1000, 5000 );
        salePrice = ( ulong )Random.Range( 1000, 5000 );

        wizard = 0;

        rarity    = Random.Range( 1, 9 );
        attribute = Random.Range( 1, 7 );

        if( ( Random.Range( 0, 2 ) % 2 ) == 0 )
        {
            // Draws 1 to 6, which as a mask covers every combination of the three flags except all
            // three set together.
            equipmentStatus = Random.Range( EQUIPMENT_STATUS_NORMAL, 7 );
        }
        createdAtDateTime = System.DateTime.Now;
    }

    /// <summary>
    /// Despite the local names, the ratio is expCurrent divided by expMax, clamped to [0, 1]. For
    /// example, 250 of 1000 gives 0.25 and 1200 of 1000 gives 1. A zero expMax with a positive
    /// expCurrent yields infinity, which also clamps to 1.
    /// </summary>
    public double GetExpPercent()
    {
        double max = expCurrent;
        double min = expMax;
        double p = max / min;
        p = System.Math.Min( p, 1.0 );
        p = System.Math.Max( p, 0.0 );
        return p;
    }

    public string GetBonusName()
    {
        // Returns only the digits, so 150 becomes 150 as text; zero or a negative value gives an
        // empty string.
        if( bonusPercent > 0 )
        {
            return bonusPercent.ToString();
        }
        return string.Empty;
    }

    public bool IsLimitUpperEvolution()
    {
        if( evolutionCount >= EVOLUTION_MAX )
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}

/*
 * Holds numeric codes for weathers, stages and scenes, plus a flat table of memory locations
 * grouped by name prefix (SWRS_, SWRS10_, SWRS03_, SWR_). Large values in SWRSAddress are fixed
 * locations, and names ending in OFS hold small offsets added to a base read from elsewhere. All
 * four enums use int as the underlying type, so a raw int read can be cast straight to them. Any
 * value outside the named members still casts without error, so callers test with Enum.IsDefined
 * before trusting a value read in.
 */
namespace SWRSLib
{
    /// <summary>
    /// Sunny through ScarletWeatherRhapsody run 0 to 20 with no gaps, so a read value v with 0
    /// &lt;= v &lt;= 20 always names a weather.
    /// </summary>
    public enum Weather : int
    {
        Sunny = 0,
        Drizzle = 1,
        Cloudy = 2,
        BlueSky = 3,
        Hail = 4,
        SpringHaze = 5,
        HeavyFog = 6,
        Snow = 7,
        Sunshower = 8,
        Sprinkle = 9,
        Tempest = 10,
        MountainVapor = 11,
        RiverMist = 12,
        Typhoon = 13,
        Calm = 14,
        DiamondDust = 15,
        DustStorm = 16,
        ScorchingSun = 17,
        Monsoon = 18,
        Aurora = 19,
        ScarletWeatherRhapsody = 20,
        /// <summary>
        /// None is 21, one past the last weather, so a check such as v &lt; (int)Weather.None,
        /// together with v &gt;= 0, accepts exactly the 21 real weathers.
        /// </summary>
        None = 21
    }

    /// <summary>
    /// Numbering has gaps (7 to 9, 19 to 29 and 35 are unused), so adding 1 to a value does not
    /// step to the next stage: BambooForest 18 + 1 gives 19, which is undefined.
    /// </summary>
    public enum Stages : int
    {
        None = -1,     //ステージ編集画面

        CollapsedHakureiShrine = 0,  //プレイアブル
        ForestOfMagic = 1,     //プレイアブル
        CreekOfGenbu = 2,      //プレイアブル
        YoukaiMountain = 3,     //プレイアブル
        MysteriousSeaOfClouds = 4,     //プレイアブル
        BhavaAgra = 5,  //プレイアブル
        /// <summary>
        /// Shares its name with Weather.ScarletWeatherRhapsody but has value 6 against 20 there, so
        /// converting between the two enums by name and by number gives different results.
        /// </summary>
        ScarletWeatherRhapsody = 6,

        HakureiShrine = 10,     //背景・演出のみ
        KirisameMagicShop = 11,    //背景・演出のみ
        ClockTower = 12,  //背景・演出のみ
        ForestOfDolls = 13, //背景・演出のみ
        Library = 14,  //背景・演出のみ
        Netherworld = 15,    //背景・演出のみ
        ScarletDevilMansion = 16,    //背景・演出のみ
        Hakugyokurou = 17,    //背景・演出のみ
        BambooForest = 18,    //背景・演出のみ
        MistyLake = 30,  //背景・演出のみ
        MoriyaShrine = 31,  //背景・演出のみ
        CenterEntrance = 32,    //背景・演出のみ
        CenterPassage = 33,    //背景・演出のみ
        NuclearReactorFusionCore = 34,    //背景・演出のみ
        ClockTowerInHalfDream = 36,     //背景・演出のみ
        ClockTowerInDream = 37,     //背景・演出のみ
        GensoukyoInDream = 38     //背景・演出のみ
    }

    /// <summary>
    /// Values skip 4, 7 and 17 to 19, and None and TitleVocal are negative, so neither a range test
    /// nor an increment walks the scenes safely.
    /// </summary>
    public enum Scene : int
    {
        None = -1,

        Logo = 0,
        Opening = 1,
        Title = 2,
        Select = 3,
        Battle = 5,
        Loading = 6,
        SelectServer = 8,
        SelectClient = 9,
        LoadingServer = 10,
        LoadingClient = 11,
        LoadingWatch = 12,
        BattleServer = 13,
        BattleClient = 14,
        BattleWatch = 15,
        SelectSenario = 16,
        Ending = 20,

        /// <summary>
        /// Not a game scene: old settings files name it, and the legacy loader drops it.
        /// </summary>
        TitleVocal = -2
    }
    
    /// <summary>
    /// Many names share one value, both inside a prefix group and across groups, so ToString or
    /// Enum.GetName on such a value may return any of the sharing names. Look entries up by name,
    /// and cast to int before adding an offset to a base.
    /// </summary>
    public enum SWRSAddress : int
    {
        SWRS_ADDR_WEATHER = 0x8971C0,
        SWRS_ADDR_DISPLAYWEATHER = 0x8971C4,
        SWRS_ADDR_WEATHERCOUNTER = 0x8971CC,
        SWRS_ADDR_STAGENUMBER = 0x8971CE,       //ステージ選択・遊戯中にステージ番号を表示・変更
        SWRS_ADDR_TIMECOUNT = 0x8985D8,   //戦闘時間
        SWRS_ADDR_GAMEDATAMGR = 0x8985DC,
        SWRS_ADDR_CHAROBJHEADOFS = 0x40,
        SWRS_ADDR_CHAROBJTAILOFS = 0x48,
        SWRS_ADDR_OBJLISTMGR = 0x6f8,
        SWRS_ADDR_OBJPROJOFS = 0x54,
        SWRS_ADDR_PBATTLEMGR = 0x8985E4,
        SWRS_ADDR_COMMMODE = 0x898690,
        SWRS_ADDR_PNETOBJECT = 0x8986A0,
        SWRS_ADDR_1PKEYMAP = 0x898940,
        SWRS_ADDR_2PKEYMAP = 0x89912C,      //キー情報周りはここから管理。
        /// <summary>
        /// STAGENUMBER2 and BGMNUMBER are one byte apart (0x899D0C and 0x899D0D), so a read of
        /// STAGENUMBER2 wider than one byte also takes in BGMNUMBER.
        /// </summary>
        SWRS_ADDR_STAGENUMBER2 = 0x899D0C,
        SWRS_ADDR_BGMNUMBER = 0x899D0D,
        /// <summary>
        /// LCHARID and RCHARID are 0x20 apart, the same spacing as LPROFOFS (0x04) and RPROFOFS
        /// (0x24).
        /// </summary>
        SWRS_ADDR_LCHARID = 0x899D10,
        SWRS_ADDR_RCHARID = 0x899D30,       //ステージ選択・遊戯中にキャラクター番号を表示・変更
        SWRS_ADDR_SCENEID = 0x8A0044,           //ゲームが現在ある状態が分かる
        SWRS_ADDR_ACTIVEFLAG = 0x8A0F88,        //ゲーム本編が動いているか

        /// <summary>
        /// Left and right entries sit 4 bytes apart, so each slot can hold one 32-bit value.
        /// </summary>
        SWRS_ADDR_LCHAROFS = 0x0c,
        SWRS_ADDR_RCHAROFS = 0x10,

        SWRS_ADDR_LPROFOFS = 0x04,
        SWRS_ADDR_RPROFOFS = 0x24,

        SWRS_ADDR_POINTXOFS = 0xec,       //ここから下はすべてキャラクター実体に対するオフセットです。
        SWRS_ADDR_POINTYOFS = 0xf0,
        SWRS_ADDR_SPEEDXOFS = 0xf4,
        SWRS_ADDR_SPEEDYOFS = 0xf8,
        SWRS_ADDR_DIRECTIONOFS = 0x104,
        SWRS_ADDR_ACTIONIDOFS = 0x13c,
        SWRS_ADDR_FRAMECOUNTOFS = 0x144,
        SWRS_ADDR_IMAGESTRUCTOFS = 0x150,

        SWRS_ADDR_IMAGENUMBEROFS = 0x0a,
        SWRS_ADDR_FRAMEFLAGSOFS = 0x4c,
        SWRS_ADDR_ATTACKFLAGSOFS = 0x50,

        SWRS_ADDR_MOTIONSTRUCTOFS = 0x158,

        SWRS_ADDR_HITAREAOFS = 0x5c,

        SWRS_ADDR_HPOFS = 0x184,

        SWRS_ADDR_HITSTOPOFS = 0x196,

        /// <summary>
        /// The two counts are one byte apart (0x1cb and 0x1cc), so ATTACKAREACOUNTOFS fits only a
        /// single byte before HITAREACOUNTOFS begins.
        /// </summary>
        SWRS_ADDR_ATTACKAREACOUNTOFS = 0x1cb,
        SWRS_ADDR_HITAREACOUNTOFS = 0x1cc,
        SWRS_ADDR_HITAREA2OFS = 0x1d0,
        SWRS_ADDR_ATTACKAREA2OFS = 0x220,
        SWRS_ADDR_ATTACKAREAOFS = 0x320,
        SWRS_ADDR_HITAREAFLAGOFS = 0x334,

        SWRS_ADDR_AIRDASHCOUNTOFS = 0x49b,
        SWRS_ADDR_REIPOWEROFS = 0x49e,
        SWRS_ADDR_MAXREIPOWEROFS = 0x4a0,
        SWRS_ADDR_REISTOPROFS = 0x4a2,
        SWRS_ADDR_TIMESTOPOFS = 0x4a8,
        SWRS_ADDR_CORRECTIONOFS = 0x4ad,
        SWRS_ADDR_COMBORATEOFS = 0x4b0,
        /// <summary>
        /// COMBOCOUNTOFS (0x4b4) and COMBODAMAGEOFS (0x4b6) leave 2 bytes each, and COMBOLIMITOFS
        /// follows 2 bytes later at 0x4b8.
        /// </summary>
        SWRS_ADDR_COMBOCOUNTOFS = 0x4b4,
        SWRS_ADDR_COMBODAMAGEOFS = 0x4b6,
        SWRS_ADDR_COMBOLIMITOFS = 0x4b8,

        SWRS_ADDR_SPEEDPOWEROFS = 0x4d0,

        SWRS_ADDR_HIHISOUOFS = 0x526,

        SWRS_ADDR_LIFERECOVERYOFS = 0x528,

        SWRS_ADDR_ATTACKPOWEROFS = 0x530,

        SWRS_ADDR_DEFENSEPOWEROFS = 0x534,

        SWRS_ADDR_GRIMOREOFS = 0x560,

        SWRS_ADDR_WINCNTOFS = 0x573,

        SWRS_ADDR_CARDGAUGEOFS = 0x5e4,
        SWRS_ADDR_CARDCOUNTOFS = 0x5e6,
        SWRS_ADDR_HANDCARDBASEOFS = 0x5ec,
        SWRS_ADDR_HANDCARDMAXOFS = 0x5f0,
        SWRS_ADDR_SELECTCARDOFS = 0x5f4,
        SWRS_ADDR_CARDCOUNT2OFS = 0x5f8,

        SWRS_ADDR_SKILLLEVELMAPOFS = 0x6c4,

        SWRS_ADDR_KEYMGROFS = 0x750,

        SWRS_ADDR_KEYMAPOFS = 0x38,

        SWRS_ADDR_UTHIWAOFS = 0x834,

        SWRS_ADDR_DEFENSEDOLLOFS = 0x840,
        SWRS_ADDR_ATTACKSTICKOFS = 0x844,
        SWRS_ADDR_RYUUSEIOFS = 0x84e,
        SWRS_ADDR_DROPWATEROFS = 0x850,
        SWRS_ADDR_DROPWATERTIMEOFS = 0x852,

        /// <summary>
        /// Several names share an offset here (0x890, 0x892 and 0x8a0 each appear more than once),
        /// so turning one of these numbers back into a name is ambiguous.
        /// </summary>
        SWRS_ADDR_SAKUYAWORLDOFS = 0x890,
        SWRS_ADDR_PHILOSOPHEROFS = 0x890,
        SWRS_ADDR_PRIVATESQOFS = 0x892,
        SWRS_ADDR_ORRERYOFS = 0x892,
        SWRS_ADDR_MPPOFS = 0x892,
        SWRS_ADDR_FIELDREDOFS = 0x898,
        SWRS_ADDR_FIELDPURPLEOFS = 0x89a,
        SWRS_ADDR_KANAKOOFS = 0x89c,
        SWRS_ADDR_SUWAKOOFS = 0x8a0,
        SWRS_ADDR_DIAHARDOFS = 0x8a0,
        SWRS_ADDR_KOKUSHIOFS = 0x8a0,
        SWRS_ADDR_FIELDRED2OFS = 0x8b2,
        SWRS_ADDR_TENSEITIMEOFS = 0x8b4,
        SWRS_ADDR_TENSEINUMOFS = 0x8b6,
        SWRS_ADDR_TEKETENOFS = 0x8d6,
        SWRS_ADDR_MUNENOFS = 0x924,

        /// <summary>
        /// NETUDPOFS matches the SWRS10 value, but ADRBEGOFS and TOADDROFS differ between the
        /// groups (0x4c8 and 0x3f8 here, 0x10c and 0x3c in SWRS10).
        /// </summary>
        SWRS_ADDR_NETUDPOFS = 0x3bc,
        SWRS_ADDR_ADRBEGOFS = 0x4c8,
        SWRS_ADDR_TOADDROFS = 0x3f8, //送る相手

        SWRS_ADDR_TENSEIONOFS = 0x8b8,
        SWRS_ADDR_BTLMODEOFS = 0x88,

        /// <summary>
        /// RPROFNAME lies 0x7EC after LPROFNAME, and the SWRS10 pair has the same spacing (0x860C8C
        /// minus 0x8604A0).
        /// </summary>
        SWRS_ADDR_LPROFNAME = 0x8734C0,
        SWRS_ADDR_RPROFNAME = 0x873CAC,

        /// <summary>
        /// Each fixed location in the SWRS10 group is exactly 0x13020 below its SWRS counterpart,
        /// e.g. WEATHER 0x8971C0 against 0x8841A0, or SCENEID 0x8A0044 against 0x88D024.
        /// </summary>
        SWRS10_ADDR_WEATHER = 0x8841A0,
        SWRS10_ADDR_DISPLAYWEATHER = 0x8841A4,
        SWRS10_ADDR_WEATHERCOUNTER = 0x8841AC,
        SWRS10_ADDR_STAGENUMBER = 0x8841AE,       //ステージ選択・遊戯中にステージ番号を表示・変更
        SWRS10_ADDR_TIMECOUNT = 0x8855B8,   //戦闘時間
        SWRS10_ADDR_GAMEDATAMGR = 0x8855BC,
        /// <summary>
        /// Offsets in this group repeat the SWRS values one for one, except ADRBEGOFS and
        /// TOADDROFS, so the same base-plus-offset code works for both groups once those two are
        /// chosen per group.
        /// </summary>
        SWRS10_ADDR_CHAROBJHEADOFS = 0x40,
        SWRS10_ADDR_CHAROBJTAILOFS = 0x48,
        SWRS10_ADDR_OBJLISTMGR = 0x6f8,
        SWRS10_ADDR_OBJPROJOFS = 0x54,
        SWRS10_ADDR_PBATTLEMGR = 0x8855C4,
        SWRS10_ADDR_COMMMODE = 0x885670,
        SWRS10_ADDR_PNETOBJECT = 0x885680,
        SWRS10_ADDR_LPROFNAME = 0x8604A0,
        SWRS10_ADDR_1PKEYMAP = 0x885920,
        SWRS10_ADDR_RPROFNAME = 0x860C8C,
        SWRS10_ADDR_2PKEYMAP = 0x88610C,      //キー情報周りはここから管理。
        SWRS10_ADDR_STAGENUMBER2 = 0x886CEC,
        SWRS10_ADDR_BGMNUMBER = 0x886CED,
        SWRS10_ADDR_LCHARID = 0x886CF0,
        SWRS10_ADDR_RCHARID = 0x886D10,
        SWRS10_ADDR_SCENEID = 0x88D024,           //ゲームが現在ある状態が分かる
        SWRS10_ADDR_ACTIVEFLAG = 0x88DF68,        //ゲーム本編が動いているか

        SWRS10_ADDR_LCHAROFS = 0x0c,
        SWRS10_ADDR_RCHAROFS = 0x10,

        SWRS10_ADDR_BTLMODEOFS = 0x88,

        SWRS10_ADDR_LPROFOFS = 0x04,
        SWRS10_ADDR_RPROFOFS = 0x24,

        SWRS10_ADDR_NETUDPOFS = 0x3bc,
        SWRS10_ADDR_ADRBEGOFS = 0x10c,
        SWRS10_ADDR_TOADDROFS = 0x3c, //送る相手

        SWRS10_ADDR_POINTXOFS = 0xec,       //ここから下はすべてキャラクター実体に対するオフセットです。
        SWRS10_ADDR_POINTYOFS = 0xf0,
        SWRS10_ADDR_SPEEDXOFS = 0xf4,
        SWRS10_ADDR_SPEEDYOFS = 0xf8,
        SWRS10_ADDR_DIRECTIONOFS = 0x104,
        SWRS10_ADDR_ACTIONIDOFS = 0x13c,
        SWRS10_ADDR_FRAMECOUNTOFS = 0x144,
        SWRS10_ADDR_IMAGESTRUCTOFS = 0x150,

        SWRS10_ADDR_IMAGENUMBEROFS = 0x0a,
        SWRS10_ADDR_FRAMEFLAGSOFS = 0x4c,
        SWRS10_ADDR_ATTACKFLAGSOFS = 0x50,

        SWRS10_ADDR_MOTIONSTRUCTOFS = 0x158,

        SWRS10_ADDR_HITAREAOFS = 0x5c,

        SWRS10_ADDR_HPOFS = 0x184,

        SWRS10_ADDR_HITSTOPOFS = 0x196,

        SWRS10_ADDR_ATTACKAREACOUNTOFS = 0x1cb,
        SWRS10_ADDR_HITAREACOUNTOFS = 0x1cc,
        SWRS10_ADDR_HITAREA2OFS = 0x1d0,
        SWRS10_ADDR_ATTACKAREA2OFS = 0x220,
        SWRS10_ADDR_ATTACKAREAOFS = 0x320,
        SWRS10_ADDR_HITAREAFLAGOFS = 0x334,

        SWRS10_ADDR_AIRDASHCOUNTOFS = 0x49b,
        SWRS10_ADDR_REIPOWEROFS = 0x49e,
        SWRS10_ADDR_MAXREIPOWEROFS = 0x4a0,
        SWRS10_ADDR_REISTOPROFS = 0x4a2,
        SWRS10_ADDR_TIMESTOPOFS = 0x4a8,
        SWRS10_ADDR_CORRECTIONOFS = 0x4ad,
        SWRS10_ADDR_COMBORATEOFS = 0x4b0,
        SWRS10_ADDR_COMBOCOUNTOFS = 0x4b4,
        SWRS10_ADDR_COMBODAMAGEOFS = 0x4b6,
        SWRS10_ADDR_COMBOLIMITOFS = 0x4b8,

        SWRS10_ADDR_SPEEDPOWEROFS = 0x4d0,

        SWRS10_ADDR_HIHISOUOFS = 0x526,

        SWRS10_ADDR_LIFERECOVERYOFS = 0x528,

        SWRS10_ADDR_ATTACKPOWEROFS = 0x530,

        SWRS10_ADDR_DEFENSEPOWEROFS = 0x534,

        SWRS10_ADDR_GRIMOREOFS = 0x560,

        SWRS10_ADDR_WINCNTOFS = 0x573,

        SWRS10_ADDR_CARDGAUGEOFS = 0x5e4,
        SWRS10_ADDR_CARDCOUNTOFS = 0x5e6,
        SWRS10_ADDR_HANDCARDBASEOFS = 0x5ec,
        SWRS10_ADDR_HANDCARDMAXOFS = 0x5f0,
        SWRS10_ADDR_SELECTCARDOFS = 0x5f4,
        SWRS10_ADDR_CARDCOUNT2OFS = 0x5f8,

        SWRS10_ADDR_SKILLLEVELMAPOFS = 0x6c4,

        SWRS10_ADDR_KEYMGROFS = 0x750,

        SWRS10_ADDR_KEYMAPOFS = 0x38,

        SWRS10_ADDR_UTHIWAOFS = 0x834,

        SWRS10_ADDR_DEFENSEDOLLOFS = 0x840,
        SWRS10_ADDR_ATTACKSTICKOFS = 0x844,
        SWRS10_ADDR_RYUUSEIOFS = 0x84e,
        SWRS10_ADDR_DROPWATEROFS = 0x850,
        SWRS10_ADDR_DROPWATERTIMEOFS = 0x852,

        SWRS10_ADDR_SAKUYAWORLDOFS = 0x890,
        SWRS10_ADDR_PHILOSOPHEROFS = 0x890,
        SWRS10_ADDR_PRIVATESQOFS = 0x892,
        SWRS10_ADDR_ORRERYOFS = 0x892,
        SWRS10_ADDR_MPPOFS = 0x892,
        SWRS10_ADDR_FIELDREDOFS = 0x898,
        SWRS10_ADDR_FIELDPURPLEOFS = 0x89a,
        SWRS10_ADDR_KANAKOOFS = 0x89c,
        SWRS10_ADDR_SUWAKOOFS = 0x8a0,
        SWRS10_ADDR_DIAHARDOFS = 0x8a0,
        SWRS10_ADDR_KOKUSHIOFS = 0x8a0,
        SWRS10_ADDR_FIELDRED2OFS = 0x8b2,
        SWRS10_ADDR_TENSEITIMEOFS = 0x8b4,
        SWRS10_ADDR_TENSEINUMOFS = 0x8b6,
        SWRS10_ADDR_TENSEIONOFS = 0x8b8,
        SWRS10_ADDR_TEKETENOFS = 0x8d6,
        SWRS10_ADDR_MUNENOFS = 0x924,

        /// <summary>
        /// This group defines a smaller set. It has no position, speed, stage, key-map or
        /// active-flag entries, so code that builds a name from a prefix finds, for example, no
        /// SWRS03_ADDR_POINTXOFS.
        /// </summary>
        SWRS03_ADDR_PBATTLEMGR = 0x860164,
        SWRS03_ADDR_PNETOBJECT = 0x860220,
        SWRS03_ADDR_COMMMODE = 0x860210,
        SWRS03_ADDR_LCHARID = 0x861890,
        SWRS03_ADDR_RCHARID = 0x8618B0,
        SWRS03_ADDR_SCENEID = 0x867BCC,           //ゲームが現在ある状態が分かる

        SWRS03_ADDR_WEATHER = 0x85ED40,
        SWRS03_ADDR_DISPLAYWEATHER = 0x85ED44,
        SWRS03_ADDR_WEATHERCOUNTER = 0x85ED4C,

        SWRS03_ADDR_TIMECOUNT = 0x860158,   //戦闘時間
        SWRS03_ADDR_GAMEDATAMGR = 0x86015C,

        /// <summary>
        /// Most counters here sit 8 below SWRS (AIRDASHCOUNTOFS 0x493 against 0x49b), but
        /// COMBOLIMITOFS 0x4b6 is only 2 below 0x4b8. It also equals SWRS_ADDR_COMBODAMAGEOFS, so
        /// the number alone does not tell the two apart.
        /// </summary>
        SWRS03_ADDR_AIRDASHCOUNTOFS = 0x493,
        SWRS03_ADDR_REIPOWEROFS = 0x496,
        SWRS03_ADDR_MAXREIPOWEROFS = 0x498,
        SWRS03_ADDR_CORRECTIONOFS = 0x4a5,
        SWRS03_ADDR_COMBORATEOFS = 0x4a8,
        SWRS03_ADDR_COMBOCOUNTOFS = 0x4ac,
        SWRS03_ADDR_COMBODAMAGEOFS = 0x4ae,
        SWRS03_ADDR_COMBOLIMITOFS = 0x4b6,

        SWRS03_ADDR_HITSTOPOFS = 0x196,

        /// <summary>
        /// Skill and card offsets here are 0x10 below SWRS (SKILLLEVELMAPOFS 0x6b4 against 0x6c4,
        /// CARDGAUGEOFS 0x5d4 against 0x5e4), while HITSTOPOFS keeps 0x196.
        /// </summary>
        SWRS03_ADDR_SKILLLEVELMAPOFS = 0x6b4,

        SWRS03_ADDR_CARDGAUGEOFS = 0x5d4,
        SWRS03_ADDR_HANDCARDBASEOFS = 0x5dc,
        SWRS03_ADDR_SELECTCARDOFS = 0x5e4,
        SWRS03_ADDR_CARDCOUNTOFS = 0x5d6,

        /// <summary>
        /// Fixed locations in this group all lie below 0x700000. The object-list offsets also
        /// differ from SWRS: the head and tail are 4 apart (0x3c, 0x40) rather than 8 (0x40, 0x48),
        /// and OBJLISTMGR is 0x658 rather than 0x6f8.
        /// </summary>
        SWR_ADDR_WEATHER = 0x6E4E20,
        SWR_ADDR_DISPLAYWEATHER = 0x6E4E24,
        SWR_ADDR_WEATHERCOUNTER = 0x6E4E2C,
        SWR_ADDR_TIMECOUNT = 0x6E6238,    //戦闘時間
        SWR_ADDR_GAMEDATAMGR = 0x6E623C,
        SWR_ADDR_CHAROBJHEADOFS = 0x3c,
        SWR_ADDR_CHAROBJTAILOFS = 0x40,
        SWR_ADDR_OBJLISTMGR = 0x658,
        SWR_ADDR_OBJPROJOFS = 0x54,
        SWR_ADDR_PBATTLEMGR = 0x6E6244,
        SWR_ADDR_COMMMODE = 0x6E62EC,
        SWR_ADDR_PNETOBJECT = 0x6E62FC,
        SWR_ADDR_LPROFNAME = 0x6E6578,
        SWR_ADDR_1PKEYMAP = 0x6E6598,
        SWR_ADDR_RPROFNAME = 0x6E68B4,
        SWR_ADDR_2PKEYMAP = 0x6E6940,       //キー情報周りはここから管理。
        SWR_ADDR_LCHARID = 0x6E6FF0,
        SWR_ADDR_RCHARID = 0x6E7010,        //ステージ選択・遊戯中にキャラクター番号を表示・変更
        SWR_ADDR_SCENEID = 0x6ECE7C,            //ゲームが現在ある状態が分かる
        SWR_ADDR_ACTIVEFLAG = 0x6ED3A8,         //ゲーム本編が動いているか


        SWR_ADDR_LCHAROFS = 0x0c,
        SWR_ADDR_RCHAROFS = 0x10,

        SWR_ADDR_BTLMODEOFS = 0x88,

        SWR_ADDR_LPROFOFS = 0x04,
        SWR_ADDR_RPROFOFS = 0x24,

        SWR_ADDR_NETUDPOFS = 0x3b4,
        SWR_ADDR_ADRBEGOFS = 0x4b0,
        SWR_ADDR_TOADDROFS = 0x3e0, //送る相手

        /// <summary>
        /// Position through hit-area offsets keep the SWRS values, but later offsets do not share
        /// one shift.
        /// </summary>
        SWR_ADDR_POINTXOFS = 0xec,      //ここから下はすべてキャラクター実体に対するオフセットです。
        SWR_ADDR_POINTYOFS = 0xf0,
        SWR_ADDR_SPEEDXOFS = 0xf4,
        SWR_ADDR_SPEEDYOFS = 0xf8,
        SWR_ADDR_DIRECTIONOFS = 0x104,
        SWR_ADDR_ACTIONIDOFS = 0x13c,
        SWR_ADDR_FRAMECOUNTOFS = 0x144,
        SWR_ADDR_IMAGESTRUCTOFS = 0x150,

        SWR_ADDR_IMAGENUMBEROFS = 0x0a,
        SWR_ADDR_FRAMEFLAGSOFS = 0x4c,
        SWR_ADDR_ATTACKFLAGSOFS = 0x50,

        SWR_ADDR_MOTIONSTRUCTOFS = 0x158,

        SWR_ADDR_HITAREAOFS = 0x5c,

        /// <summary>
        /// HPOFS is 0x10 below SWRS (0x174 against 0x184), yet ATTACKAREACOUNTOFS is 0x1c below
        /// (0x1af against 0x1cb), so no single difference converts this group's offsets.
        /// </summary>
        SWR_ADDR_HPOFS = 0x174,

        SWR_ADDR_HITSTOPOFS = 0x186,

        SWR_ADDR_ATTACKAREACOUNTOFS = 0x1af,
        SWR_ADDR_HITAREACOUNTOFS = 0x1b0,
        SWR_ADDR_HITAREA2OFS = 0x1b4,
        SWR_ADDR_ATTACKAREA2OFS = 0x204,
        SWR_ADDR_ATTACKAREAOFS = 0x304,
        SWR_ADDR_HITAREAFLAGOFS = 0x318,

        /// <summary>
        /// This group has no TIMESTOPOFS, SPEEDPOWEROFS, ATTACKPOWEROFS, DEFENSEPOWEROFS,
        /// GRIMOREOFS or key-manager entries. COMBOLIMITOFS sits 8 past COMBODAMAGEOFS (0x49a to
        /// 0x4a2), as in SWRS03, not 2 as in SWRS.
        /// </summary>
        SWR_ADDR_AIRDASHCOUNTOFS = 0x47f,
        SWR_ADDR_REIPOWEROFS = 0x482,
        SWR_ADDR_MAXREIPOWEROFS = 0x484,
        SWR_ADDR_REISTOPROFS = 0x486,
        SWR_ADDR_CORRECTIONOFS = 0x491,
        SWR_ADDR_COMBORATEOFS = 0x494,
        SWR_ADDR_COMBOCOUNTOFS = 0x498,
        SWR_ADDR_COMBODAMAGEOFS = 0x49a,
        SWR_ADDR_COMBOLIMITOFS = 0x4a2,

        SWR_ADDR_HIHISOUOFS = 0x4B2,

        SWR_ADDR_LIFERECOVERYOFS = 0x4B4,

        SWR_ADDR_WINCNTOFS = 0x4E8,

        SWR_ADDR_CARDGAUGEOFS = 0x558,
        SWR_ADDR_CARDCOUNTOFS = 0x55a,
        SWR_ADDR_HANDCARDBASEOFS = 0x560,
        SWR_ADDR_HANDCARDMAXOFS = 0x564,
        SWR_ADDR_SELECTCARDOFS = 0x568,
        SWR_ADDR_CARDCOUNT2OFS = 0x56c,

        SWR_ADDR_SKILLLEVELMAPOFS = 0x624,

        /// <summary>
        /// As in the other groups, pairs and triples of names share one offset here (0x7A4 and
        /// 0x7A6).
        /// </summary>
        SWR_ADDR_SAKUYAWORLDOFS = 0x7A4,
        SWR_ADDR_PHILOSOPHEROFS = 0x7A4,
        SWR_ADDR_PRIVATESQOFS = 0x7A6,
        SWR_ADDR_ORRERYOFS = 0x7A6,
        SWR_ADDR_MPPOFS = 0x7A6,
        SWR_ADDR_FIELDREDOFS = 0x7AC,
        SWR_ADDR_FIELDPURPLEOFS = 0x7AE,
        SWR_ADDR_TENSEITIMEOFS = 0x7C6,
        SWR_ADDR_TENSEINUMOFS = 0x7C8,
        SWR_ADDR_TENSEIONOFS = 0x7CA,
        SWR_ADDR_TEKETENOFS = 0x7EA,
        SWR_ADDR_MUNENOFS = 0x838,
    }
}

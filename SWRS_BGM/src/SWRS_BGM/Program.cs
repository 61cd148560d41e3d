/*
 * Starts the Windows Forms application by creating and running a PlayerComponent kept in the
 * static Player property, and converts game values to and from Japanese display text. Character
 * display names are public const fields whose names are a Character member name plus "String". The
 * two character converters find these fields by reflection, so each field name and its Character
 * member name must match. Scene and Stages values are mapped to labels by plain switches that
 * return null for any value they do not list.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SWRSLib;
using System.Reflection;
using System.Resources;

namespace SWRS_BGM
{
    public static class Program
    {
        /// <summary>
        /// Every public field of Program takes part in the reflection lookups. Each value must
        /// therefore be unique, and each name must be a Character member name followed by String.
        /// </summary>
        public const string ReimuString = "博麗霊夢";
        public const string MarisaString = "霧雨魔理沙";
        public const string SakuyaString = "十六夜咲夜";
        public const string AliceString = "アリス・マーガトロイド";
        public const string PatchouliString = "パチュリー・ノーレッジ";
        public const string YoumuString = "魂魄妖夢";
        public const string RemiliaString = "レミリア・スカーレット";
        public const string YuyukoString = "西行寺幽々子";
        public const string YukariString = "八雲紫";
        public const string SuikaString = "伊吹萃香";
        public const string ReisenString = "鈴仙・優曇華院・イナバ";
        public const string AyaString = "射命丸文";
        public const string KomachiString = "小野塚小町";
        public const string IkuString = "永江衣玖";
        public const string TenshiString = "比那名居天子";
        public const string SanaeString = "東風谷早苗";
        public const string CirnoString = "チルノ";
        public const string MeilingString = "紅美鈴";
        public const string UtsuhoString = "霊烏路空";
        public const string SuwakoString = "洩矢諏訪子";
        /// <summary>
        /// Converts like the others, and only if Character has a member named Random.
        /// </summary>
        public const string RandomString = "(自分)";

        /// <summary>
        /// Set in Main before Run is called. The private setter leaves other code read-only access.
        /// </summary>
        public static PlayerComponent Player
        {
            get;
            private set;
        }

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Both settings must be made before any window is created, because
            // SetCompatibleTextRenderingDefault throws once one exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Player = new PlayerComponent();
            Player.Run();
        }

        public static Character ConvertStringToCharacter(string str)
        {
            // Scans every public field of Program, takes the one whose value equals str, removes
            // "String" from its name and parses the rest as a Character. For example, "博麗霊夢" finds
            // ReimuString and parses "Reimu". Single throws when no field or more than one field
            // matches, and Enum.Parse throws when the remaining name is not a Character member.
            return (Character)Enum.Parse(typeof(Character), typeof(Program).GetFields().Single(a => a.GetValue(null).ToString() == str).Name.Replace("String", string.Empty));
        }

        public static string ConvertCharacterToString(Character ch)
        {
            // Builds the field name from the enum name, so a value named Aya reads AyaString. A
            // value with no such field makes GetField return null, and the GetValue call then
            // throws.
            return typeof(Program).GetField(ch.ToString() + "String").GetValue(null).ToString();
        }
        public static string ConvertSceneToString(Scene i)
        {
            // Unlisted scenes fall to default and return null rather than throwing, so callers
            // must handle a missing label.
            switch (i)
            {
                case Scene.Logo:
                    return "ロゴ";
                case Scene.Opening:
                    return "タイトル";
                case Scene.Title:
                    return "メニュー";
                case Scene.Select:
                    return "キャラ選択";
                case Scene.Battle:
                    return "戦闘";
                case Scene.Loading:
                    return "少女祈祷中";
                case Scene.SelectServer:
                    return "キャラ選択 (サーバ)";
                case Scene.SelectClient:
                    return "キャラ選択 (クライアント)";
                case Scene.LoadingServer:
                    return "少女祈祷中 (サーバ)";
                case Scene.LoadingClient:
                    return "少女祈祷中 (クライアント)";
                case Scene.LoadingWatch:
                    return "少女祈祷中 (観戦)";
                case Scene.BattleServer:
                    return "戦闘 (サーバ)";
                case Scene.BattleClient:
                    return "戦闘 (クライアント)";
                case Scene.BattleWatch:
                    return "戦闘 (観戦)";
                case Scene.SelectSenario:
                    return "シナリオ選択";
                case Scene.Ending:
                    return "エンディング";
                default:
                    return null;
            }
        }
        public static string ConvertStagesToString(Stages i)
        {
            // As with scenes, an unlisted value returns null, and a new Stages member gets a label
            // only once it has a case here.
            switch (i)
            {
                case Stages.CollapsedHakureiShrine:
                    return "壊れた神社";
                case Stages.ForestOfMagic:
                    return "魔法の森";
                case Stages.CreekOfGenbu:
                    return "玄武の沢";
                case Stages.YoukaiMountain:
                    return "妖怪の山";
                case Stages.MysteriousSeaOfClouds:
                    return "玄雲海";
                case Stages.BhavaAgra:
                    return "有頂天";
                case Stages.ScarletWeatherRhapsody:
                    return "緋想天";
                case Stages.HakureiShrine:
                    return "博麗神社";
                case Stages.KirisameMagicShop:
                    return "霧雨魔法店";
                case Stages.ClockTower:
                    return "紅魔館時計台";
                case Stages.ForestOfDolls:
                    return "人形の森";
                case Stages.Library:
                    return "紅魔館大図書館";
                case Stages.Netherworld:
                    return "冥界";
                case Stages.ScarletDevilMansion:
                    return "紅魔館ロビー";
                case Stages.Hakugyokurou:
                    return "白玉楼の雪庭";
                case Stages.BambooForest:
                    return "迷いの竹林";
                case Stages.MistyLake:
                    return "霧の湖の辺";
                case Stages.MoriyaShrine:
                    return "守矢神社";
                case Stages.CenterEntrance:
                    return "間欠泉地下センター入り口";
                case Stages.CenterPassage:
                    return "間欠泉地下センター通路";
                case Stages.NuclearReactorFusionCore:
                    return "核融合炉心部";
                case Stages.ClockTowerInHalfDream:
                    return "美鈴の夢の中の時計台";
                case Stages.ClockTowerInDream:
                    return "美鈴の夢の中の時計台 2";
                case Stages.GensoukyoInDream:
                    return "美鈴の夢の中の幻想郷";
                default:
                    return null;
            }
        }
    }
}

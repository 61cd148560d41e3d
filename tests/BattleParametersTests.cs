/*
 * Tests BattleParameters against memory images that Helpers.WriteImage writes. Each test writes an
 * image, points SWRS_GAME_IMAGE at it, gets a handle from OpenProcess and builds BattleParameters
 * from that handle. It then checks the scene, stage, battle phase and, for each side, the
 * character, win count and motion.
 */
using System;
using System.IO;
using SWRSLib;
using Xunit;

namespace Tests
{
    public class BattleParametersTests
    {
        /// <summary>
        /// The handle is closed in the finally block even when the BattleParameters constructor
        /// throws, which the failing read at the end of SidesFollowTheSceneAndTheBattle relies on.
        /// </summary>
        public static BattleParameters Read(string image)
        {
            Environment.SetEnvironmentVariable("SWRS_GAME_IMAGE", image);
            IntPtr process = Helpers.OpenProcess(0x10, false, 0);
            // A zero handle fails the test here, before BattleParameters is built.
            Assert.NotEqual(IntPtr.Zero, process);
            try
            {
                return new BattleParameters(process);
            }
            finally
            {
                Helpers.CloseHandle(process);
            }
        }

        static readonly string Image = Path.Combine(Helpers.Folder, "bp.img");

        [Fact]
        public void ReadsABattleFromTheGamesMemory()
        {
            // With battle set, WriteImage also lays out the phase and both character objects; in
            // the Battle scene the left side, Reimu, comes back as SelfCharacter.
            Helpers.WriteImage(Image, (int)Scene.Battle, (int)Stages.MistyLake, true, (int)Character.Reimu, (int)Character.Suwako,
                leftWins: 1, rightWins: 0, leftMotion: 669, rightMotion: 12, phase: (int)BattlePhase.AfterMessageSelect);

            var bp = Read(Image);
            Assert.Equal(Scene.Battle, bp.Scene);
            Assert.Equal(Stages.MistyLake, bp.Stage);
            Assert.Equal(BattlePhase.AfterMessageSelect, bp.BattlePhase);
            Assert.Equal(Character.Reimu, bp.SelfCharacter.Character);
            Assert.Equal(1, bp.SelfCharacter.WinCount);
            Assert.Equal(669, bp.SelfCharacter.Motion);
            Assert.Equal(Character.Suwako, bp.EnemyCharacter.Character);
            Assert.Equal(0, bp.EnemyCharacter.WinCount);
            Assert.Equal(12, bp.EnemyCharacter.Motion);
        }

        [Fact]
        public void SidesFollowTheSceneAndTheBattle()
        {
            // Without battle, no character objects are written, and SelfCharacter is expected to
            // be null.
            Helpers.WriteImage(Image, (int)Scene.Title, (int)Stages.None);
            var title = Read(Image);
            Assert.Equal(Scene.Title, title.Scene);
            Assert.Equal(Stages.None, title.Stage);
            Assert.Null(title.SelfCharacter);

            // The client of a network match plays the right side.
            Helpers.WriteImage(Image, (int)Scene.BattleClient, 1, true, (int)Character.Marisa, (int)Character.Cirno, leftWins: 2);
            var client = Read(Image);
            Assert.Equal(Character.Cirno, client.SelfCharacter.Character);
            Assert.Equal(Character.Marisa, client.EnemyCharacter.Character);
            // The win count written for the left object shows up on EnemyCharacter, so in
            // BattleClient the left object is read as the enemy.
            Assert.Equal(2, client.EnemyCharacter.WinCount);

            // Memory that cannot be read fails.
            File.WriteAllBytes(Image, new byte[16]);
            // The image is replaced by 16 bytes, and constructing BattleParameters is then
            // expected to throw.
            Assert.Throws<InvalidOperationException>(() => Read(Image));
        }
    }
}

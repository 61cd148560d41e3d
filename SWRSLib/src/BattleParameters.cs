using System;
using System.Runtime.InteropServices;

namespace SWRSLib
{
    /// <summary>
    /// The playable characters, numbered as the game's character ids; Random stands for any
    /// character (the "(自分)" side of a pair).
    /// </summary>
    public enum Character : int
    {
        Reimu = 0,
        Marisa = 1,
        Sakuya = 2,
        Alice = 3,
        Patchouli = 4,
        Youmu = 5,
        Remilia = 6,
        Yuyuko = 7,
        Yukari = 8,
        Suika = 9,
        Reisen = 10,
        Aya = 11,
        Komachi = 12,
        Iku = 13,
        Tenshi = 14,
        Sanae = 15,
        Cirno = 16,
        Meiling = 17,
        Utsuho = 18,
        Suwako = 19,
        Random = 20
    }

    /// <summary>
    /// The battle manager's phase, read at SWRS_ADDR_BTLMODEOFS.
    /// </summary>
    public enum BattlePhase : int
    {
        AfterMessageSelect = 3
    }

    /// <summary>
    /// One side of a battle: its character object's win count and action id.
    /// </summary>
    public sealed class BattleCharacter
    {
        public Character Character { get; private set; }
        public int WinCount { get; private set; }
        public short Motion { get; private set; }

        internal BattleCharacter(Character character, int winCount, short motion)
        {
            this.Character = character;
            this.WinCount = winCount;
            this.Motion = motion;
        }
    }

    /// <summary>
    /// A snapshot of the game's state, read from its process memory at the SWRS_ addresses.
    /// </summary>
    public sealed class BattleParameters
    {
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress,
            byte[] lpBuffer, IntPtr nSize, out IntPtr lpNumberOfBytesRead);

        public Scene Scene { get; private set; }
        public Stages Stage { get; private set; }
        public BattlePhase BattlePhase { get; private set; }
        /// <summary>
        /// This machine's side, or null while there is no battle manager.
        /// </summary>
        public BattleCharacter SelfCharacter { get; private set; }
        public BattleCharacter EnemyCharacter { get; private set; }

        /// <param name="process">A process handle opened with the right to read its memory.</param>
        public BattleParameters(IntPtr process)
        {
            this.Scene = (Scene)Read(process, (int)SWRSAddress.SWRS_ADDR_SCENEID, 4);
            this.Stage = (Stages)(short)Read(process, (int)SWRSAddress.SWRS_ADDR_STAGENUMBER, 2);

            int battleManager = Read(process, (int)SWRSAddress.SWRS_ADDR_PBATTLEMGR, 4);
            if (battleManager == 0)
                return;

            this.BattlePhase = (BattlePhase)Read(process, battleManager + (int)SWRSAddress.SWRS_ADDR_BTLMODEOFS, 4);
            var left = ReadCharacter(process, (int)SWRSAddress.SWRS_ADDR_LCHARID,
                Read(process, battleManager + (int)SWRSAddress.SWRS_ADDR_LCHAROFS, 4));
            var right = ReadCharacter(process, (int)SWRSAddress.SWRS_ADDR_RCHARID,
                Read(process, battleManager + (int)SWRSAddress.SWRS_ADDR_RCHAROFS, 4));

            // The client of a network match plays the right side.
            bool client = this.Scene == Scene.SelectClient || this.Scene == Scene.LoadingClient ||
                this.Scene == Scene.BattleClient;
            this.SelfCharacter = client ? right : left;
            this.EnemyCharacter = client ? left : right;
        }

        private static BattleCharacter ReadCharacter(IntPtr process, int idAddress, int characterObject)
        {
            return new BattleCharacter((Character)Read(process, idAddress, 4),
                Read(process, characterObject + (int)SWRSAddress.SWRS_ADDR_WINCNTOFS, 1),
                (short)Read(process, characterObject + (int)SWRSAddress.SWRS_ADDR_ACTIONIDOFS, 2));
        }

        /// <summary>
        /// Reads a little-endian value of 1, 2 or 4 bytes; a failed read throws.
        /// </summary>
        private static int Read(IntPtr process, int address, int size)
        {
            var buffer = new byte[4];
            IntPtr read;
            if (!ReadProcessMemory(process, (IntPtr)address, buffer, (IntPtr)size, out read) ||
                (int)read != size)
                throw new InvalidOperationException("ReadProcessMemory failed at 0x" + address.ToString("X"));
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using SWRSLib;
using SWRS_BGM.Audio;

namespace SWRS_BGM
{
    public sealed partial class PlayerComponent
    {
        /// <summary>
        /// The window class of the game's main window.
        /// </summary>
        const string GameWindowClass = "th123_110a";
        const int PROCESS_VM_READ = 0x0010;
        const int PollInterval = 1000;
        const int FrameInterval = 50;

        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity()]
        private static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity()]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Watches for the game's window; while it is there, reads the game's state every frame and
        /// plays the suitable track. Runs on the background thread that Run starts.
        /// </summary>
        void BackgroundTask()
        {
            // CurrentMusic posts to the UI context, which Run sets right after starting this thread.
            while (this.context == null)
                Thread.Sleep(FrameInterval);

            while (true)
            {
                IntPtr window = FindWindow(GameWindowClass, null);
                IntPtr process = IntPtr.Zero;
                if (window != IntPtr.Zero)
                {
                    int processId;
                    GetWindowThreadProcessId(window, out processId);
                    process = OpenProcess(PROCESS_VM_READ, false, processId);
                }

                if (process == IntPtr.Zero)
                {
                    this.IsActive = false;
                    this.StopMusic();
                    Thread.Sleep(PollInterval);
                    continue;
                }

                try
                {
                    this.IsActive = true;
                    while (FindWindow(GameWindowClass, null) == window)
                    {
                        this.SelectMusic(new BattleParameters(process));
                        if (this.currentPlayer != null)
                            this.currentPlayer.EnterFrame();
                        Thread.Sleep(FrameInterval);
                    }
                }
                catch (Exception)
                {
                    // The game went away while its memory was read, or a track could not be
                    // opened; the next poll starts over.
                    Thread.Sleep(PollInterval);
                }
                finally
                {
                    CloseHandle(process);
                    this.IsActive = false;
                    this.StopMusic();
                }
            }
        }

        /// <summary>
        /// Keeps the playing track while it suits the game's state, and lets a track that does not
        /// reselect immediately play out; otherwise starts a random suitable track.
        /// </summary>
        void SelectMusic(BattleParameters bp)
        {
            var current = this.CurrentMusic;
            bool playing = this.currentPlayer != null && this.currentPlayer.State == SoundState.Playing;

            if (playing && this.IsSuitable(current, bp))
                return;

            var candidates = this.GetSuitable(Settings.Instance.MusicList.ToList(), bp).ToList();
            if (candidates.Count == 0)
            {
                this.StopMusic();
                return;
            }
            if (playing && !current.ReselectImmediately)
                return;

            this.StopMusic();
            var next = candidates[this.random.Next(candidates.Count)];
            var player = this.CreatePlayer(next);
            if (player == null)
                return;

            player.Volume = next.Volume * Settings.Instance.Volume;
            player.Play();
            this.currentPlayer = player;
            this.CurrentMusic = next;
        }

        void StopMusic()
        {
            if (this.currentPlayer != null)
            {
                this.currentPlayer.Stop();
                this.currentPlayer.Dispose();
                this.currentPlayer = null;
            }
            this.CurrentMusic = null;
        }
    }
}

using System;
using Sce.PlayStation.Core.Audio;

namespace LorvaRia {
	public class BGPlayer {
		private static BgmPlayer playingBG;
		public static BgmPlayer PlayingBG {
			get { return BGPlayer.playingBG; }
		}
        private static Bgm currentBG;
        private static bool onFade = false;
        private static float timeLeft = 0f;
        // Every track plays at this volume, and a fade starts from it
        private const float volume = 0.5f;
		public static EventHandler FinishedPlaying;
		/// <summary>
		/// Any current track is stopped and disposed first, and each new track starts at volume
		/// 0.5.
		/// </summary>
		public static void Play(string Music, bool Loop = true) {
			if(playingBG != null) Stop();
            currentBG = new Bgm(Music);
			playingBG = currentBG.CreatePlayer();
			if(Loop) {
				playingBG.Loop = true;
				playingBG.LoopStart = 0f;
				playingBG.LoopEnd = playingBG.Duration;
			}else playingBG.Loop = false;
			playingBG.Volume = volume;
			playingBG.Play();
            onFade = false;
		}
		public static void Stop() {
			if(playingBG == null) return;
			playingBG.Stop();
			playingBG.Dispose();
			playingBG = null;
            onFade = false;
            currentBG.Dispose();
		}
        public static void FadeOut() {
            if (playingBG == null) return;
            onFade = true;
            timeLeft = 1f;
        }
        /// <summary>
        /// Call once per frame with elapsed seconds; FadeOut lowers the volume linearly from the
        /// volume that Play sets to 0 over one second, then stops.
        /// </summary>
        internal static void Update(float Time) {
            if (playingBG == null) return;
            // A track that ended without looping is disposed here before FinishedPlaying fires,
            // and FinishedPlaying is not raised when Stop or a fade ends playback.
            if (playingBG.Status == BgmStatus.Stopped) {
                Stop();
                if (FinishedPlaying != null) FinishedPlaying.Invoke(null, EventArgs.Empty);
            }
            if (!onFade || playingBG == null) return;
            timeLeft -= Time;
            if (timeLeft <= 0f) {
                timeLeft = 0f;
                onFade = false;
                Stop();
            } else playingBG.Volume = timeLeft * volume;
        }
	}
}

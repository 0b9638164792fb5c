/*
 * Plays sound files through a cache of loaded Sound objects. Each call creates a new player and
 * adds it to a list. At most once every two seconds, a call sweeps that list and stops and
 * disposes every player that is no longer playing.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using System.Collections.Generic;

namespace LorvaRia
{
	public static class SoundEffect
	{
		static Dictionary<string, Sound> effects = new Dictionary<string, Sound>();
		static List<SoundPlayer> playing = new List<SoundPlayer>();
		static DateTime lastCheck = DateTime.Now;

        public static void PlayEffect(string EffectFile, bool DoubleSpeed = false)
        {
            Sound s;
            // Each file is loaded once and reused by later calls.
            if (!effects.ContainsKey(EffectFile))
            {
                s = new Sound(EffectFile);
                effects.Add(EffectFile, s);
            }
            
            var player = effects[EffectFile].CreatePlayer();
			// Doubles the volume the new player starts with.
			player.Volume *= 2;
            player.Play();

            if (DoubleSpeed)
                player.PlaybackRate *= 2;

            playing.Add(player);

            // Check every 2 seconds
            if ((DateTime.Now - lastCheck).TotalSeconds < 2.0)
                return;
            
			// Check all linked players
			for (int i = 0; i < playing.Count; i++)
			{
				var p = playing[i];
				if (p.Status != SoundStatus.Playing)
				{
					p.Stop();
					p.Dispose();
					playing.Remove(p);
					// After Remove, the next player shifts into slot i; decrementing keeps it from
					// being skipped.
					i--;
					continue;
				}
			}

            lastCheck = DateTime.Now;
        }
	}
}

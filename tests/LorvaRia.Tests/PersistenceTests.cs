/*
 * Checks that values set on the shared GameStatus.Current come back in a newly constructed
 * GameStatus, which reads the save file. It also covers a truncated file and a missing one.
 */
using System.IO;
using LorvaRia;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>The settings, best score and tutorial state in the save file.</summary>
	public class PersistenceTests
	{
		[Fact]
		public void SettingsScoreAndTutorialSurviveARestart()
		{
			GameStatus.Current.EnableAudio = false;
			GameStatus.Current.EnableBloom = false;
			GameStatus.Current.Score = 1234;
			GameStatus.Current.TutorialFinished = true;

			var restarted = new GameStatus();
			Assert.False(restarted.EnableAudio);
			Assert.False(restarted.EnableBloom);
			Assert.Equal(1234, restarted.Score);
			Assert.True(restarted.TutorialFinished);

			GameStatus.Current.EnableAudio = true;
			GameStatus.Current.TutorialFinished = false;
			restarted = new GameStatus();
			Assert.True(restarted.EnableAudio);
			Assert.False(restarted.TutorialFinished);
			Assert.Equal(1234, restarted.Score);
		}

		[Fact]
		public void ShortFileKeepsDefaultsForFieldsNotRead()
		{
			Directory.CreateDirectory(GameStatus.SaveGamePath);
			File.WriteAllBytes(GameStatus.SaveGamePath + GameStatus.SaveGameFile, new byte[] { 0, 0 });
			var read = new GameStatus();
			// Rewrites the file from Current so that later tests do not read the two-byte file.
			GameStatus.Current.Save();

			// The two zero bytes come back as false for bloom and audio, whose defaults are true.
			// Score and tutorial keep their defaults.
			Assert.False(read.EnableBloom);
			Assert.False(read.EnableAudio);
			Assert.Equal(0, read.Score);
			Assert.False(read.TutorialFinished);
		}

		[Fact]
		public void MissingFileGivesDefaultsAndFirstSaveCreatesIt()
		{
			if (Directory.Exists(GameStatus.SaveGamePath))
				Directory.Delete(GameStatus.SaveGamePath, true);
			var fresh = new GameStatus();
			Assert.True(fresh.EnableBloom);
			Assert.True(fresh.EnableAudio);
			Assert.False(fresh.TutorialFinished);

			// Setting the score on this instance is enough for the next load to see it.
			fresh.Score = 7;
			Assert.Equal(7, new GameStatus().Score);
			GameStatus.Current.Save();
		}
	}
}

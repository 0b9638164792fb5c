/*
 * Keeps the game's settings and best score in one shared instance, loaded from a binary file on
 * first access and rewritten in full whenever any property is set. The file holds two booleans, an
 * Int32 and a boolean, in the order the constructor reads them and Save writes them.
 */
using System.IO;

namespace LorvaRia
{
	public class GameStatus {
		public static readonly string SaveGamePath = "/Documents/SaveGame";
		public static readonly string SaveGameFile = "/aliensave.dat";

		private static GameStatus current;
		private bool enableBloom = true;
		private bool enableAudio = true;
		private int score = 0;
		private bool tutorialFinished = false;
		
		public bool EnableBloom {
			get { return enableBloom; }
			set { enableBloom = value; Save(); }
		}

		public bool EnableAudio {
			get { return enableAudio; }
			set { enableAudio = value; Save(); }
		}
		
		public int Score {
			get { return score; }
			set { score = value; Save(); }
		}

		public bool TutorialFinished {
			get { return tutorialFinished; }
			set { tutorialFinished = value; Save(); }
		}

		public static GameStatus Current {
			get {
                // The instance is created on first access, so the file is read at most once while
                // it lives.
                if (current == null) 
					current = new GameStatus();
                return current;
			}
		}

		public GameStatus() {
			if ( System.IO.File.Exists(SaveGamePath + SaveGameFile) ) {
				try {
					var f = new System.IO.BinaryReader(System.IO.File.OpenRead(SaveGamePath + SaveGameFile));
					try {
						enableBloom = f.ReadBoolean();
						enableAudio = f.ReadBoolean();
						score = f.ReadInt32();
						tutorialFinished = f.ReadBoolean();
					} catch {} // Archivo corrupto, sobreescribir
					
					// Also reached after a partial read, so fields read before the failure keep
					// their saved values and the rest keep their defaults.
					f.Close();
					f.Dispose();
		
				} catch {} // Archivo bloqueado, usar configuracion por defecto
			}
		}
		
		public void Save() {
			// Asegurarse de que existe la carpeta
			if ( !System.IO.Directory.Exists(SaveGamePath) )
				System.IO.Directory.CreateDirectory(SaveGamePath);
		
			// Abrir o crear archivo y guardar
       		var f = new System.IO.BinaryWriter(System.IO.File.OpenWrite(SaveGamePath + SaveGameFile));
			// This order must match the reads in the constructor, or every later field is read
			// from the wrong bytes.
			f.Write(enableBloom);
			f.Write(enableAudio);
			f.Write(score);
			f.Write(tutorialFinished);
			f.Close();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia {
	public class Map {
		private const int CellSize = 70;	// Longitud del lado de un bloque (en píxels). Todos los sprites deben ser de 70x70
		
		private MapCell[][] cells;			// [Columna][Altura]
		private int heightCells;			// Número de bloques de altura (ajustado a la pantalla, +2)
		private int widthCells;				// Número de bloques en horizontal (ajustado a la pantalla, +2)
		private int screenHeight;			// Alto de la pantalla
		private int screenWidth;			// Ancho de la pantalla
		private SpriteBatch renderer;
		private Sprite playerSprite;		// Sprite del alien
		private Sprite title;				// Titulo intro
		private TileSheet tilesMapa;		// Spritesheet con elementos del mapa
		private TileSheet tilesObjetos;		// Spritesheet con elementos de adorno
		private TileSheet tilesJugador;		// Spritesheet del jugador
		private TileSheet tilesNumeros;		// Spritesheet del numerico de puntuacion
		private TileSheet tilesIntro;		// Spritesheet de la intro
		private Vector4 tint;				// Color de fondo tintado
		private Vector4 terrainColor;		// Color del terreno (es el color de fondo tintado, pero algo mas claro)
		private string solidCell = "Center";// Constantes con extremos de terreno e inclinaciones
		private string centerCell = "Mid";
		private string leftCell = "Left";
		private string rightCell = "Right";
		private string[] sets = new string[]{"grass", "snow", "stone", "castle"};	// Tipos de decoracion
		private int currentSet = 3;			// Decoracion elegida
		private Vector2 currentOffset = Vector2.Zero;	// Offset del mapa con respecto a la posicion inicial
		private float velocidadY = 0;		// Velocidad en salto (puede ser negativa)
		
		// Decoraciones de fondo y objetos sobre suelos o paredes
		private string[] planets = new string[]{"planet1", "planet2"};
		private string[] stars = new string[]{"star1", "star2", "star3"};
		private string[] bgObjs = new string[]{"star", "star", "star", "star", "star", "cloud1", "cloud2", "cloud3"};
		private string[] groundAdornments = new string[]{"bush", "cactus", "plant", "plantPurple", "rock", "snowhill", "mushroomBrown", "mushroomRed"};
		private string[] solids = new string[]{"box", "boxAlt", "boxEmpty", "boxWarning", "brickWall", "fence", "fenceBroken"};
		
		// Listas de canciones para la intro y el juego
		private string[] bgmsIntro = new string[]{"gustopia.mp3", "guspeed.mp3"};
		private string[] bgmsGame = new string[]{"foheny.mp3", "gusretro.mp3", "happyflight.mp3", "mobodance.mp3"};
		
		// Lista de objetos de fondo en movimiento
		private List<ObjetoFondo> objetosFondo = new List<ObjetoFondo>();
		private int objetosFondoMax = 0;	// Numero maximo de objetos simultaneos
		
		public bool Finished = false;		// Terminado?
		public bool IsIntro = false;		// Es intro?
		
		// Numeros de la puntuacion
		private Sprite puntuacion = null;	// Actual
		private Sprite config = null;		// Icono del menu de configuracion (en intro)
		private Sprite audio = null;		// Icono de audio
		private Sprite video = null;		// Icono de video
		private Sprite touch = null;		// Indicador de toque inicial
		
		public bool enConfig = false;		// Estamos viendo la configuracion?
		private int puntos = 0;				// Puntos
		private bool waitTouch = false;		// Esperar toque inicial
		private bool waitUp = false;		// Indicador de cambio de visibilidad
		private int touchFrames = 0;		// Frames de touch
		
		private bool muerto = false;		// Jugador muerto?
		
		private bool airJump = true;		// Salto aereo
		private bool enSuelo = false;		// Saltando/cayendo
		private float accTime = 0;			// Fixed tiempos
		
		private int waits = 0;				// Esperas
		private bool touched = false;		// Tocada la pantalla?
		private StoryBoard deadAnimation;	// Animacion de muerte
		
		/// <summary>Constructora</summary>
		public Map(int Width, int Height, bool Intro) {
			// Color de fondo aleatorio
			tint = new Vector4((float)Randomizer.Main.NextDouble() * .15f,
							   (float)Randomizer.Main.NextDouble() * .15f, 
							   (float)Randomizer.Main.NextDouble() * .15f, 
							   1);
			// Color de la mitad del volumen al terminar la profundidad
			terrainColor = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.X) / 2,
							   	       ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Y) / 2, 
							   	       ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Z) / 2, 
							   	       1);

			IsIntro = Intro;					// Es intro?
			currentSet = Randomizer.Main.Next(0,4);	// Tipo de mapa
			
			screenWidth = Width;					// Ancho de pantalla
			screenHeight = Height;					// Alto de pantalla
			
			// Fuente del numeral
			tilesNumeros = new TileSheet("/Application/Content/Tiles/fuentenumeros.xml");
			puntuacion = new Sprite(tilesNumeros.textureId);
			puntuacion.Additive = true;
			puntuacion.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.X) / 2,
							   	       	   ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Y) / 2,
							   	       	   ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Z) / 2,
							   	       	   1);
			// Sacar 0 para t-0 segundos
			tilesNumeros.SetTile("0", puntuacion, false, false);

			// Si es intro
			if (IsIntro) {
				// Tiles
				tilesIntro = new TileSheet("/Application/Content/Tiles/intro.xml");
				// Titulo
				title = new Sprite(tilesIntro.textureId);
				tilesIntro.SetTile("title", title, false, false);
				title.X = screenWidth / 2 - title.Width / 2;
				title.Y = screenHeight / 2 - title.Height;
				// Config
				config = new Sprite(tilesIntro.textureId);
				tilesIntro.SetTile("config", config, false, false);
				config.X = screenWidth / 2 - config.Width / 2;
				config.Y = screenHeight / 2 + config.Height / 4;
				config.Additive = true;
				// Audio
				audio = new Sprite(tilesIntro.textureId);
				tilesIntro.SetTile( GameStatus.Current.EnableAudio ? "audiosi" : "audiono", audio, false, false);
				audio.X = screenWidth / 2 - audio.Width / 2;
				audio.Y = screenHeight / 2;
				audio.Additive = false;

				// Video
				video = new Sprite(tilesIntro.textureId);
				tilesIntro.SetTile( GameStatus.Current.EnableBloom ? "videosi" : "videono", video, false, false);
				video.X = screenWidth / 2 - audio.Width / 2;
				video.Y = screenHeight / 2 + audio.Height + video.Height / 16;
				video.Additive = false;
				
				// Cancion de bienvenida
				if ( GameStatus.Current.EnableAudio )
					BGPlayer.Play("/Application/Content/Music/"+bgmsIntro[Randomizer.Main.Next(0, bgmsIntro.Length)], true);
				
			} else {
				// Indicador de touch si no hemos jugado
				if ( !GameStatus.Current.TutorialFinished )
					touch = new Sprite("/Application/Content/Textures/touch.png");
				
				// Cancion de juego
				if ( GameStatus.Current.EnableAudio )
					BGPlayer.Play("/Application/Content/Music/"+bgmsGame[Randomizer.Main.Next(0, bgmsGame.Length)], true);
			}
			
			// Tiles
			tilesMapa = new TileSheet("/Application/Content/Tiles/mapa.xml");
			tilesObjetos = new TileSheet("/Application/Content/Tiles/objetos.xml");
			tilesJugador = new TileSheet("/Application/Content/Tiles/jugador.xml");
			
			// Numero de columnas para la pantalla
			heightCells = (int)Math.Ceiling(Height / (float)CellSize) + 2;
			widthCells = (int)Math.Ceiling(Width / (float)CellSize) + 2;
			// Instanciar los elementos de la matriz
			renderer = new SpriteBatch(heightCells * widthCells, Width, Height);
			cells = new MapCell[widthCells][];
			for (int i = 0; i < widthCells; i++)
				cells[i] = GenerateColumn((i == 0) ? null : cells[i-1]);
			
			// Sprite del alien
			playerSprite = new Sprite(tilesJugador.textureId);
			playerSprite.X = 280;
			
			// Calcular la cantidad maxima de objetos de fondo
			objetosFondoMax = Randomizer.Main.Next(5,15);
			// Instanciar los primeros objetos de fondo
			for (int i = 0; i < objetosFondoMax-1; i++) {
				var bgobj = bgObjs[Randomizer.Main.Next(0, bgObjs.Length)];
				var no = new ObjetoFondo();
				no.Sprite = new Sprite(tilesObjetos.textureId);
				tilesObjetos.SetTile(bgobj, no.Sprite, false, false);
				no.Velocidad = (float)(-Randomizer.Main.NextDouble()*4 - .1);
				no.Sprite.X = Randomizer.Main.Next(0, screenWidth - (int)no.Sprite.Width);
				no.Sprite.Y = Randomizer.Main.Next(0, (heightCells - 3) * CellSize - (int)no.Sprite.Height);
				no.Sprite.Additive = false;
				if ( bgobj != "star" )
					no.Sprite.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.X) / 2,
								   	           	  ((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.Y) / 2, 
								   	           	  ((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.Z) / 2,
								   	           	  1);
				objetosFondo.Add(no);
			}
			
		}
		
		public MapCell[] GenerateColumn(MapCell[] Previous) {
			MapCell[] rtn = new MapCell[heightCells];	// Columna nueva
			int Alto = 4;				// Alto del terreno
			bool LeftSlope = false;		// Slope anterior izquierdo
			bool RightSlope = false;	// Slope anterior derecho
			
			// Ground height is counted in cells from the bottom. The first column picks it at
			// random; later columns continue from the previous column's topmost ground cell, so
			// the terrain stays joined.
			if ( Previous == null )
				// Caso especial de la primera columna
				Alto = Randomizer.Main.Next(4,(heightCells-4)/2 + 3);
			else {
				// Buscar el punto de salida desde la anterior
				for (int i = 0; i < heightCells; i++) 
					if ( Previous[i] != null && Previous[i].ColPos == 1 && Previous[i].IsGround ) {
						// Converting a row index back to a height: row i from the top means
						// heightCells - i cells of terrain.
						Alto = heightCells - i;
						LeftSlope = Previous[i].LeftSlope;
						RightSlope = Previous[i].RightSlope;
						break;
					}
				
			}
			
			string LastPart = centerCell;	// Inclinacion del terreno
			int way = Randomizer.Main.Next(-1,2);	// Variante de inclinacion
			// Caps climbing near the middle of the screen and descending near the bottom so the
			// relief stays within reachable rows.
			if ( way == 1 && Alto >= (heightCells-4)/2 + 2 )
				// No queremos monstruosos escalones de 140
				way = -1;
			if ( way == -1 && Alto < 4 )
				// Tampoco los queremos de -140
				way = 1;
				
			// A left slope only rises on the next column, so a planned drop becomes a flat right
			// edge. After a right slope the next column always steps down one cell with a flat
			// top.
			if ( LeftSlope ) {
				// No queremos que haya cambios de nivel demasiados bruscos entre las columnas
				if ( way == 1 ) LastPart = leftCell;
				else if ( way == 0 ) LastPart = centerCell;
				else {
					// No queremos acantilados de 140
					way = 0;
					LastPart = rightCell;
				}
						
			} else if ( RightSlope ) {
				// No queremos que haya cambios de nivel demasiados bruscos entre las columnas
				way = -1;
				LastPart = centerCell;

			} else {
				// No queremos que haya cambios de nivel demasiados bruscos entre las columnas
				if ( way == 1 ) LastPart = leftCell;
				else if ( way == 0 ) LastPart = centerCell;
				else {
					// No queremos acantilados de 140
					way = 0;
					LastPart = rightCell;
				}
			}
			
			int LastR = Alto + way;		// Ultima Y del relieve

			// Fills solid blocks from the bottom row up to just below the relief row; LastR counts
			// the relief tile, so rows heightCells-1 down to heightCells-LastR+1 are solid. With
			// heightCells 13 and LastR 5, rows 12..9 are solid and row 8 holds the relief tile.
			for (int i = heightCells - 1; i > heightCells - LastR; i--) {
				// Generar tiles de mapa normales
				Sprite sp = new Sprite(tilesMapa.textureId);
				tilesMapa.SetTile(sets[currentSet] + solidCell, sp, false, false);
				sp.Y = i * CellSize;
				sp.X = 0;
				sp.Color = terrainColor;
				rtn[i] = new MapCell{
						CellSprite = sp,
						ColPos = 1
				};
			}
				
			// Tile del relieve
			Sprite sp2 = new Sprite(tilesMapa.textureId);	// El ultimo suele tener slope
			tilesMapa.SetTile(sets[currentSet] + LastPart, sp2, false, false);
			sp2.Y = (heightCells - LastR) * CellSize;
			sp2.X = 0;
			sp2.Color = terrainColor;
			rtn[heightCells - LastR] = new MapCell{
					CellSprite = sp2,
					ColPos = 1,
					LeftSlope = LastPart == leftCell,
					RightSlope = LastPart == rightCell
			};
			
			// Dependiendo del azar, elegir decoracion
			if ( Randomizer.Main.Next(0,10) < 2 ) {
				Sprite sp3 = new Sprite(tilesObjetos.textureId);
				tilesObjetos.SetTile(groundAdornments[Randomizer.Main.Next(0, groundAdornments.Length)], sp3, false, false);
				sp3.X = 0;
				sp3.Y = (heightCells - LastR) * CellSize - sp3.Height;
				sp3.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.X) / 2,
							   	        ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Y) / 2,
										((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Z) / 2,
							   	        1);
				// Decorations sit one row above the relief tile. ColPos 0 makes the collision scan
				// skip them; IsGround false keeps the next column from taking them as the exit
				// height.
				rtn[heightCells - LastR - 1] = new MapCell{
						CellSprite = sp3,
						ColPos = 0,
				        LeftSlope = false,
				        RightSlope = false,
				        IsGround = false
				};
			} else if ( Randomizer.Main.Next(0,100) < 6 ) {
				Sprite sp3 = new Sprite(tilesMapa.textureId);
				tilesMapa.SetTile(solids[Randomizer.Main.Next(0, solids.Length)], sp3, false, false);
				sp3.X = 0;
				sp3.Y = (heightCells - LastR) * CellSize - sp3.Height;
				sp3.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.X) / 2,
							   	        ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Y) / 2,
										((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Z) / 2,
							   	        1);
				rtn[heightCells - LastR - 1] = new MapCell{
						CellSprite = sp3,
				        ColPos = 1,
				        LeftSlope = false,
				        RightSlope = false,
				        IsGround = false
				};
			} else if ( Randomizer.Main.Next(0,100) < 5 ) {
				Sprite sp3 = new Sprite(tilesObjetos.textureId);
				tilesObjetos.SetTile("springboardDown", sp3, false, false);
				sp3.X = 0;
				sp3.Y = (heightCells - LastR) * CellSize - sp3.Height;
				sp3.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.X) / 2,
							   	        ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Y) / 2,
										((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Z) / 2,
							   	        1);
				// Springboards and spikes use ColPos 0.5, so their hit box starts half a cell down
				// from the cell top.
				rtn[heightCells - LastR - 1] = new MapCell{
						CellSprite = sp3,
						ColPos = .5f,
				        LeftSlope = false,
				        RightSlope = false,
				        Jump = true,
				        IsGround = false
				};
			} else if ( Randomizer.Main.Next(0,100) < 4 ) {
				Sprite sp3 = new Sprite(tilesObjetos.textureId);
				tilesObjetos.SetTile("spikes", sp3, false, false);
				// Spikes are narrowed by 20 px and centred 10 px in, a smaller visible footprint
				// than a full cell.
				sp3.X = 10;
				sp3.Width -= 20;
				sp3.Y = (heightCells - LastR) * CellSize - sp3.Height;
				sp3.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.X) / 2,
							   	        ((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Y) / 2,
										((float)Randomizer.Main.NextDouble() * .3f + 1 + tint.Z) / 2,
							   	        1);
				rtn[heightCells - LastR - 1] = new MapCell{
						CellSprite = sp3,
				        ColPos = .5f,
				        LeftSlope = false,
				        RightSlope = false,
				        Kill = true,
				        IsGround = false
				};
			}

			return rtn;
		}
		
		/// <summary>Render de mapa</summary>
		public void Render(GraphicsContext Context) {
			// Fijar color de fondo
			Context.SetClearColor(tint);
			
			// Hacer clear de la pantalla
			Context.Clear( Sce.PlayStation.Core.Graphics.ClearMask.Color | 
							Sce.PlayStation.Core.Graphics.ClearMask.Depth |
							Sce.PlayStation.Core.Graphics.ClearMask.Stencil) ;

			// Instanciar objeto de fondo
			if ( !muerto ) {
				// Background objects keep spawning until objetosFondoMax is reached; the
				// constructor seeds one fewer so at least one spawns in play. The spawn chance per
				// frame falls as the list fills, e.g. with max 10 and 4 present, prop = 6*200/10 =
				// 120, so 120 in 1000 frames.
				if ( objetosFondo.Count < objetosFondoMax ) {
					
					var rest = objetosFondoMax - objetosFondo.Count;
					var prop = rest * 200 / objetosFondoMax;
					if (Randomizer.Main.Next(0,1000) < prop) {
						var bgobj = bgObjs[Randomizer.Main.Next(0, bgObjs.Length)];
						var no = new ObjetoFondo();
						no.Sprite = new Sprite(tilesObjetos.textureId);
						tilesObjetos.SetTile(bgobj, no.Sprite, false, false);
						no.Velocidad = (float)(-Randomizer.Main.NextDouble() * 4 - .1);
						no.Sprite.X = screenWidth;
						no.Sprite.Y = Randomizer.Main.Next(0, (heightCells - 3) * CellSize - (int)no.Sprite.Height);
						no.Sprite.Additive = false;
						if ( bgobj != "star" )
							no.Sprite.Color = new Vector4(((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.X) / 2,
										   	           	  ((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.Y) / 2, 
										   	           	  ((float)Randomizer.Main.NextDouble() * .3f + .7f + tint.Z) / 2,
										   	           	  1);
						objetosFondo.Add(no);
					}
				}
			}
			
			// Contar frames extra
			if ( touched ) {
				touchFrames--;
				if ( touchFrames == 0)
					touched = false;
			}
			
			// Avance de ciclo
			if ( !muerto ) { 
				if ( !waitTouch ) {
					// Caida
					velocidadY += touched ? .25f : .5f;				
					if ( velocidadY > 20 )
						velocidadY = 20;
					
					// On the intro the alien bobs on a sine wave instead of falling; accTime wraps
					// at 2π to keep the float small.
					if ( IsIntro ) {
						accTime += 0.033f;
						if (accTime > System.Math.PI * 2) accTime -= (float)System.Math.PI * 2;
						playerSprite.Y = 50 + (float)System.Math.Sin(accTime) * 35;
					} else
						playerSprite.Y += (int)System.Math.Round(velocidadY,0);
					if ( velocidadY < 0 )
						tilesJugador.SetTile("p1_jump", playerSprite, false, false);
					else if ( velocidadY > 0 )
						tilesJugador.SetTile("p1_fall", playerSprite, false, false);
					else
						tilesJugador.SetTile("p1_stand", playerSprite, false, false);
					// The map scrolls 5 px per frame; after 70 px, one full cell, the offset is
					// rebased and a new column shifted in, so the offset stays in -70..0.
					currentOffset -= new Vector2(5,0);
					if (currentOffset.X < -CellSize) {
						currentOffset += new Vector2(CellSize, 0);
						NewColumn();
					}
					
					// Calcular colision con los bordes en pantalla
					var cr1 = new Rectangle(playerSprite.X, playerSprite.Y, playerSprite.Width, playerSprite.Height);
					Rectangle cr2 = new Rectangle(),
							  cr3 = new Rectangle(),
							  cr4 = new Rectangle();
					// Columns 3, 4 and 5 sit at x 210, 280 and 350 before the offset, around the
					// player fixed at x 280. Each column's box runs from its first collidable cell
					// down to the bottom of the screen.
					for (int i = 0; i < heightCells; i++)
						if ( cells[3][i] != null && cells[3][i].ColPos > 0) {
							var rest = (1 - cells[3][i].ColPos) * CellSize;
							cr2 = new Rectangle(210 + currentOffset.X, 
												i*CellSize + rest, 
												CellSize, 
												(heightCells - i) * CellSize - rest);
							
							break;
						}
					for (int i = 0; i < heightCells; i++)
						if ( cells[4][i] != null && cells[4][i].ColPos > 0) {
							var rest = (1 - cells[4][i].ColPos) * CellSize;
							cr3 = new Rectangle(280 + currentOffset.X, 
												i*CellSize + rest, 
												CellSize, 
												(heightCells - i) * CellSize - rest);
							
							break;
						}
					for (int i = 0; i < heightCells; i++)
						if ( cells[5][i] != null && cells[5][i].ColPos > 0) {
							var rest = (1 - cells[5][i].ColPos) * CellSize;
							cr4 = new Rectangle(350 + currentOffset.X, 
												i*CellSize + rest, 
												CellSize, 
												(heightCells - i) * CellSize - rest);
							
							break;
						}
		
					var Test1 = cr1.Intersects(cr2);
					var Test2 = cr1.Intersects(cr3);
					var Test3 = cr1.Intersects(cr4);
				
					// Detener el movimiento y reposicionar al alien
					if ( Test1 || Test2 || Test3 ) {
						MapCell cel = null;
						var killed = false;
						var thighP = float.MaxValue;
						if (Test1) {
							for (int i = 0; i < heightCells; i++)
								if ( cells[3][i] != null && cells[3][i].ColPos > 0 ) {
									cel = cells[3][i];
									killed = cel.Kill;
									break;
								}
							thighP = cr2.Y;
						}
						// Among overlapping columns the highest surface (smallest Y) wins, and the
						// player is placed on top of it. Kill flags are ORed so any deadly overlap
						// counts.
						if (Test2 && cr3.Y <= thighP) {
							for (int i = 0; i < heightCells; i++)
								if ( cells[4][i] != null && cells[4][i].ColPos > 0) {
									cel = cells[4][i];
									killed |= cel.Kill;
									break;
								}
							thighP = cr3.Y;
						}
						if (Test3 && cr4.Y <= thighP) {
							for (int i = 0; i < heightCells; i++)
								if ( cells[5][i] != null && cells[5][i].ColPos > 0) {
									cel = cells[5][i];
									killed |= cel.Kill;
									break;
								}
							thighP = cr4.Y;
						}
						playerSprite.Y = thighP - playerSprite.Height;
						
						// Hemos tocado el suelo y no hemos jugado aun?
						if ( !GameStatus.Current.TutorialFinished && !touched ) {
							waitTouch = true;
							touch.Color.W = 0;
							touch.Visible = true;
							touch.Y = screenHeight / 2.0f - touch.Height / 2.0f;
							touch.X = screenWidth / 2.0f - touch.Width / 2.0f;
							waitUp = true;
							enSuelo = true;
							
							waits++;
							if ( waits > 2 )
								GameStatus.Current.TutorialFinished = true;
						}
						else if ( !touched ) {
							// A landing without a touch is allowed for one frame; on the next
							// frame still on ground and untouched the player dies.
							if ( !enSuelo )
								// Primer frame de impacto con el suelo
								enSuelo = true;
							else
								// Hemos caido sobre el suelo sin tocar la pantalla
								Matar();
						} else {
							// Es mortal?
							if (cel.Kill)
								Matar();
							else if ( cel.Jump && !killed ) {
								// A springboard launches at -20, the fall-speed cap, against -12
								// for a normal jump, and scores 2 points instead of 1.
								velocidadY = -20;
								tilesObjetos.SetTile("springboardUp", cel.CellSprite, true, false);
								if ( GameStatus.Current.EnableAudio )
									SoundEffect.PlayEffect("/Application/Content/Sounds/jump3.wav", false);
								puntos += 2;
							} else if ( killed )
								Matar();
							else {
								if ( GameStatus.Current.EnableAudio )
									SoundEffect.PlayEffect("/Application/Content/Sounds/jump1.wav", false);
								puntos++;
								velocidadY = -12;
							}
							playerSprite.Y = thighP - playerSprite.Height;
							touched = false;
							enSuelo = false;
							airJump = true;
						}
					}
				}
			} else {
				deadAnimation.Update(.033f);
			}
			
			// Render de mapa dibujando en orden de capa (de menor a mayor profundidad)
			renderer.BeginDraw(Context);
			
			// Render de objetos de fondo en segundo plano
			int objc = 0;
			// Objects that scroll fully off the left edge are removed without advancing the index,
			// since the next item moves into the same slot.
			while ( objc < objetosFondo.Count ) {
				var ob = objetosFondo[objc];
				if ( !muerto && !waitTouch ) {
					ob.Sprite.X += ob.Velocidad;
					if (ob.Sprite.X < -ob.Sprite.Width) {
						objetosFondo.Remove(ob);
						continue;
					}
				}
				renderer.DrawSprite(ob.Sprite, Context);
				objc++;
			}

			for (int x = 0; x < widthCells; x++) {
				Vector2 OffColX = currentOffset + new Vector2(x * CellSize, 0);
				// Cells are drawn from the bottom up and stop at the first empty row, so anything
				// above a gap in a column is never drawn.
				for (int y = heightCells-1; y > -1; y--) {
					MapCell cel = cells[x][y];
					if ( cel == null )
						break;
					renderer.DrawSprite(cel.CellSprite, OffColX, Context);
				}
			}
			
			renderer.DrawSprite(playerSprite, Context);

			//
			// Render de objetos de interfaz en primer termino
			//
			if ( IsIntro ) {
				renderer.DrawSprite(title, Context);
				if ( !enConfig ) {
					renderer.DrawSprite(config, Context);
					// The score is padded to four digits and drawn one glyph at a time by reusing
					// a single sprite; scores above 9999 show only their first four digits.
					var s = GameStatus.Current.Score.ToString().PadLeft(4, '0');
					for (int i = 0; i < 4; i++) {
						puntuacion.X = 35 + i * puntuacion.Width;
						puntuacion.Y = 35;
						tilesNumeros.SetTile(s.Substring(i,1), puntuacion, false, false);
						renderer.DrawSprite(puntuacion, Context);
					}
				} else {
					renderer.DrawSprite(audio, Context);
					renderer.DrawSprite(video, Context);
				}
			} else {
				// Render de puntuacion
				var s = puntos.ToString().PadLeft(4, '0');
				for (int i = 0; i < 4; i++) {
					puntuacion.X = 35 + i * puntuacion.Width;
					puntuacion.Y = 35;
					tilesNumeros.SetTile(s.Substring(i,1), puntuacion, false, false);
					renderer.DrawSprite(puntuacion, Context);
				}
			}
			
			// Parpadeo de indicativo de touch
			if ( waitTouch ) {
				if (waitUp) {
					touch.Color.W += 0.066f;
					if (touch.Color.W > 1) {
						touch.Color.W = 1;
						waitUp = false;
					}
				} else {
					touch.Color.W -= 0.066f;
					if (touch.Color.W < 0) {
						touch.Color.W = 0;
						waitUp = true;
					}
				}
				renderer.DrawSprite(touch, Context);
			}
			
			renderer.EndDraw(Context);
		}
		
		/// <summary>
		/// Starts the death sequence: move to screen centre and grow, hold for a second, then fall
		/// off screen. Each step returns 0 to keep running and a non-zero time to hand over to the
		/// next.
		/// </summary>
		public void Matar() {
			muerto = true;
			tilesJugador.SetTile("p1_yell", playerSprite, false, false);

			var actual = new Vector2(playerSprite.X, playerSprite.Y);	// Coordenadas de inicio de animacion
			var time = 0.0f;						// Tiempo global
			deadAnimation = new StoryBoard();
			
			velocidadY = 0;							// Gravedad
			
			// Animacion de recolocacion
			var frames = 0;
			var a1 = new CustomAnimation(Time => {
				frames++;

				time += Time * 3;
				if (time > 1) time = 1;

				// De cara a la camara
				playerSprite.Width *= 1.3f;
				playerSprite.Height *= 1.3f;

				// Nuevas coordenadas
				var NewX = screenWidth / 2f - playerSprite.Width / 2;
				var NewY = screenHeight / 2f - playerSprite.Height / 2;

				var NewVector = new Vector2(NewX, NewY);				// Nuevo vector
				var RealVector = Vector2.Lerp(actual, NewVector, time);		// Lerp de vectores

				// Nueva posicion
				playerSprite.X = RealVector.X;
				playerSprite.Y = RealVector.Y;

				// Poner debajo al alinear
				if ( time >= 1) {
					tilesJugador.SetTile("p1_hurt", playerSprite, false, true);
					if ( GameStatus.Current.EnableAudio )
						SoundEffect.PlayEffect("/Application/Content/Sounds/slap.wav", false);
					return 33f / 1000;
				} else
					return 0;		// Una animacion solo sigue avanzando si lo continuamente
			});
			var cTime = 0.0f;
			var a2 = new CustomAnimation(Time => {
				// A touch during the hold or fall ends the game at once.
				if (touched) Finished = true;		// Permitimos salir de la animacion
				cTime += Time;
				if ( cTime >= 1 ) {
					if ( GameStatus.Current.EnableAudio )
						SoundEffect.PlayEffect("/Application/Content/Sounds/rub.wav", false);
					return 33f / 1000;
				} else
					return 0;
			});
			
			// Animacion de caida
			var a3 = new CustomAnimation(Time => {
				if (touched) Finished = true;		// Permitimos salir de la animacion
				
				velocidadY += Time * 2;
				playerSprite.Y += velocidadY;
				// The fall ends the game once the sprite passes the bottom of the screen.
				if ( playerSprite.Y >= screenHeight) {
					Finished = true;
					return 33f / 1000;
				}
				else {
					if ( velocidadY > 5) {
						tilesJugador.SetTile("p1_crash", playerSprite, false, true);
					}
					return 0;
				}
			});
			
			deadAnimation.AddFrame(a1);
			deadAnimation.AddFrame(a2);
			deadAnimation.AddFrame(a3);
			deadAnimation.Active = true;
			
			// Actualizamos hi-score
			if ( puntos > GameStatus.Current.Score )
				GameStatus.Current.Score = puntos;
			
			if ( GameStatus.Current.EnableAudio )
				SoundEffect.PlayEffect("/Application/Content/Sounds/ouch.wav", true);
		}
		
		/// <summary>
		/// On the intro a touch opens settings via the config icon, toggles bloom or audio, or
		/// leaves; any other touch closes settings or starts the game. In play a touch in the air
		/// uses the single air jump; on ground it is held for 4 frames so a press just before
		/// landing still jumps.
		/// </summary>
		public void Touch(Vector2 Coordinates) {
			if ( IsIntro ) {
				if ( !enConfig ) {
					if ( config.Contains(ref Coordinates) )
						enConfig = true;
					else
						Finished = true;
				} else {
					if ( video.Contains(ref Coordinates) ) {
						GameStatus.Current.EnableBloom = !GameStatus.Current.EnableBloom;
						tilesIntro.SetTile( GameStatus.Current.EnableBloom ? "videosi" : "videono", video, false, false);
					}
					else if ( audio.Contains(ref Coordinates)) {
						GameStatus.Current.EnableAudio = !GameStatus.Current.EnableAudio;
						tilesIntro.SetTile( GameStatus.Current.EnableAudio ? "audiosi" : "audiono", audio, false, false);
						if ( GameStatus.Current.EnableAudio )
							BGPlayer.Play("/Application/Content/Music/"+bgmsIntro[Randomizer.Main.Next(0, bgmsIntro.Length)], true);
						else
							BGPlayer.Stop();
					}
					else
						enConfig = false;
				}
			}
			else if ( muerto )
				touched = true;
			else if ( airJump && !enSuelo ) {
				airJump = false;
				velocidadY = -12;
				if ( GameStatus.Current.EnableAudio )
					SoundEffect.PlayEffect("/Application/Content/Sounds/jump2.wav", false);
			}
			else {
				touched = true;
				waitTouch = false;
				touchFrames = 4;
			}
		}
		
		public void Untouch() {
			touched = false;
		}
			
		/// <summary>
		/// Shifts columns left by one; the new last column continues from the last column before
		/// the shift.
		/// </summary>
		private void NewColumn() {
			// Mover el array de columnas a la izquierda
			for (int i = 0; i < widthCells - 1; i++)
				cells[i] = cells[i + 1];
			
			// Establecer el nuevo ultimo elemento
			cells[widthCells - 1] = GenerateColumn(cells[widthCells - 1]);
		}
	}
	
	/// <summary>
	/// ColPos is the solid fraction of a cell counted from its bottom: 1 full, 0.5 half, 0 ignored
	/// by collision.
	/// </summary>
	public class MapCell {
		public Sprite CellSprite;
		public float ColPos = 0f;
		public bool LeftSlope = false;
		public bool RightSlope = false;
		public bool Kill = false;
		public bool Jump = false;
		public bool IsGround = true;
	}
	
	class ObjetoFondo {
		public Sprite Sprite;
		public float Velocidad;
	}
}

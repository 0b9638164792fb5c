/*
 * Runs the program: Initialize creates the graphics context, camera, bloom effect and first Map,
 * and wires touch events to that map, after which Main loops forever over system events, Update
 * and Render. Render caps the frame rate with one shared stopwatch, draws the map (through bloom
 * when GameStatus enables it) and, once the map reports Finished, clears the shared caches and
 * builds a new Map. The stopwatch is restarted in every Render, so Update reads the time since the
 * previous frame's restart.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class AppMain {
		internal static GraphicsContext graphics;
		internal static Camera camera;
		public static PixelizerEffect pixelizer;
		internal static Vector2 ViewportBounds;
		static Map mainMap;
		internal static Stopwatch timeWatch = new Stopwatch ();
        private static BloomEffect bloom;
		public static void Main (string[] args) {
            Initialize();
			while( true ) {
                Sce.PlayStation.Core.Environment.SystemEvents.CheckEvents();
                Update();
                Render();
            }
		}

		public static void Initialize () {
			graphics = new GraphicsContext ();
			ViewportBounds = new Vector2 (graphics.Screen.Width, graphics.Screen.Height);
            InputController.TouchesBegan += HandleInputControllerTouchesBegan;
            InputController.TouchesMoved += HandleInputControllerTouchesMoved;
            InputController.TouchesEnded += HandleInputControllerTouchesEnded;
            camera = new Camera(new Vector3(0, 0, 40), new Vector3(0.0f, 0.0f, 0.0f), ViewportBounds);
            bloom = new BloomEffect(graphics.GetFrameBuffer(), (int)ViewportBounds.X, (int)ViewportBounds.Y, 4, BloomEffect.BloomPresets.Subtle);
            InputController.Init(ViewportBounds.X, ViewportBounds.Y);
            // The intro flag starts as true; each replacement in Render passes !IsIntro, so
            // successive maps alternate between intro and non-intro.
            mainMap = new Map((int)ViewportBounds.X, (int)ViewportBounds.Y, true);
		}		

        /// <summary>
        /// The handlers look up the static mainMap on every event, so touches reach whichever map
        /// is current after a replacement.
        /// </summary>
        static void HandleInputControllerTouchesEnded (object sender, EventTouch e)
        {
            mainMap.Untouch();     
        }

        static void HandleInputControllerTouchesMoved (object sender, EventTouch e)
        {
        }

        static void HandleInputControllerTouchesBegan (object sender, EventTouch e)
        {
            mainMap.Touch (new Vector2 (e.X, e.Y));
        }

		public static void Update () {
            // BGPlayer is fed the stopwatch time in seconds here and the frame's time in seconds
            // again after rendering.
            InputController.Update(false, true);
            BGPlayer.Update(timeWatch.ElapsedMilliseconds / 1000.0f);
		}

		public static void Render () {
			timeWatch.Stop ();
			// The watch last restarted in the previous Render, so elapsed covers everything since
			// then; on the first frame it has never run, reads 0 and the thread sleeps the full 33
			// ms.
			int elapsed = (int)timeWatch.ElapsedMilliseconds;
            // Frames are padded to at least about 33 ms, e.g. 20 ms elapsed sleeps 13 ms; the
            // sleep itself is not counted because the watch is reset right after.
            if (elapsed < 33)
				Thread.Sleep (33 - elapsed);
            timeWatch.Reset();
            timeWatch.Start();
			graphics.SetClearColor (new Vector4 (0.101960786f, 0.11372549f, 0.1882353f, 1.0f));
			graphics.SetClearDepth (1.0f);
			graphics.SetClearStencil (0);
			graphics.SetDepthFunc (DepthFuncMode.LessEqual, true);
			graphics.Enable (EnableMode.DepthTest);
			graphics.Clear (ClearMask.ColorDepthStencil);
			graphics.SetViewport (0, 0, graphics.Screen.Width, graphics.Screen.Height);

            // While bloom is enabled, Begin redirects drawing into its offscreen scene target, so
            // the cull setup and map render below land there and End composites them onto the
            // screen.
            if (GameStatus.Current.EnableBloom)
                bloom.Begin(graphics);
            graphics.SetCullFace (CullFaceMode.Back, CullFaceDirection.Ccw);
			graphics.Enable (EnableMode.CullFace);

            mainMap.Render(graphics);
            if (GameStatus.Current.EnableBloom)
                bloom.End(graphics);
            graphics.SwapBuffers ();
            camera.EndFrame();
            // This is the measured frame time before any sleep, in seconds, e.g. 20 ms gives 0.02.
            BGPlayer.Update(elapsed / 1000.0f);

            // Cleanup runs before the next Map is constructed, so the new map is built after the
            // four Clear calls.
            if (mainMap.Finished)
            {
                Cleanup();
                mainMap = new Map((int)ViewportBounds.X, (int)ViewportBounds.Y, !mainMap.IsIntro);
            }
        }
        private static void Cleanup() {
            MeshFactory.Clear();
            TextureFactory.Clear();
            SpriteBatch.Clear();
            ParticleSystem.Clear();
        }
    }
}

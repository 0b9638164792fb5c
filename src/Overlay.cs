/*
 * Fades a full-screen sprite in or out over a given time, and keeps drawing it while it is
 * visible. Show and Hide reset the countdown and the alpha and set the status. Render then spends
 * frame time from timeLeft, draws the sprite while its alpha is above zero, and sets the alpha
 * from the remaining fraction. When the countdown ends, the overlay settles in Visible or Hidden.
 */
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;

namespace LorvaRia
{
	public class Overlay
	{
		public OverlayStatus CurrentStatus;
		SpriteBatch overlayBatch;
		Sprite overlay;

		float timeLeft	= 0;
		float duration  = 0;

		public Overlay(string OverlayTexture, GraphicsContext Context)
		{
			// The batch holds one sprite, in screen pixel coordinates.
			overlayBatch = new SpriteBatch(1, Context.Screen.Width, Context.Screen.Height);

			overlay = new Sprite(OverlayTexture);
			overlay.Width = Context.Screen.Width;
			overlay.Height = Context.Screen.Height;
			// Starts fully transparent, so Render draws nothing until Show is called.
			overlay.Color.W = 0;
		}

		public void Render(Camera Camera, float Time, GraphicsContext Context)
		{
			// With no fade running, a transparent overlay draws nothing and an opaque one is drawn
			// at full alpha without any update.
			if (timeLeft == 0 && overlay.Color.W < 0.01f)
				return;
			else if (timeLeft == 0 && overlay.Color.W >= 1)
			{
				overlayBatch.BeginDraw(Context);
				overlayBatch.DrawSprite(overlay, Context);
				overlayBatch.EndDraw(Context);
			}
			else
			{
				if (overlay.Color.W > 0)
				{
					overlayBatch.BeginDraw(Context);
					overlayBatch.DrawSprite(overlay, Context);
					overlayBatch.EndDraw(Context);
				}
				// Drawing happens before the alpha update, so each frame shows the previous alpha.
				// For example, with Duration 2 and Time 0.5, timeLeft becomes 1.5 and a Showing
				// alpha becomes 1 - 1.5/2 = 0.25.
				timeLeft -= Time;
				if (timeLeft <= 0)
				{
					// Clamping to 0 sends later frames to the idle branches, and the alpha is
					// snapped to exactly 1 or 0 to match them.
					timeLeft = 0;
					if (CurrentStatus == OverlayStatus.Showing)
					{
						CurrentStatus = OverlayStatus.Visible;
						overlay.Color.W = 1;
					}
					else
					{
						CurrentStatus = OverlayStatus.Hidden;
						overlay.Color.W = 0;
					}
				}
				else if (CurrentStatus == OverlayStatus.Showing)
					overlay.Color.W = 1 - (timeLeft / duration);
				else
					overlay.Color.W =  (timeLeft / duration);
			}
		}

		/// <summary>
		/// Draws the sprite whatever the fade state or alpha.
		/// </summary>
		public void ForceRender(GraphicsContext Context)
		{
			overlayBatch.BeginDraw(Context);
			overlayBatch.DrawSprite(overlay, Context);
			overlayBatch.EndDraw(Context);
		}

		public void Show(float Duration)
		{
			// Show always restarts from alpha 0, and Hide from alpha 1, whatever alpha was reached
			// before.
			timeLeft = duration = Duration;
			overlay.Color.W = 0;
			CurrentStatus = OverlayStatus.Showing; 
		}

		public void Hide(float Duration)
		{
			timeLeft = duration = Duration;
			overlay.Color.W = 1;
			CurrentStatus = OverlayStatus.Hidding;
		}
	}
}

/*
 * Plays animations one after another from a queue, and only while Active is set. Leftover time
 * from a finished frame carries into the next frame within the same Update, and any time left
 * unused is returned.
 */
using System.Collections.Generic;

namespace LorvaRia
{
	public class StoryBoard : AnimationComponent
	{
        private Queue<AnimationComponent> frames = new Queue<AnimationComponent>();
        private AnimationComponent currentFrame;
		private float timeLeft = 0.0f;
        public bool Active = false;
		
		public StoryBoard () {
		}
		
		public override float TimeLeft
		{
			get
			{
				return timeLeft;
			}
		}
		
		public void AddFrame( AnimationComponent FrameComponent) {
			// The total is summed from each frame's TimeLeft at the moment it is added.
			this.timeLeft += FrameComponent.TimeLeft;
			frames.Enqueue( FrameComponent);
		}
		
		public override float Update (float Time)
		{
            if (!Active || frames.Count == 0)
				return Time;
			
			timeLeft -= Time;
            // The loop ends when a frame returns 0, meaning it used all the time, or when the
            // queue empties.
            while (Time > 0.00f && frames.Count > 0) {
				if(currentFrame == null)
					currentFrame = frames.Peek();
				
				Time = currentFrame.Update( Time);
				if( Time > 0)
				{
					currentFrame = null;
					frames.Dequeue();
					if( frames.Count > 0 )
						currentFrame = frames.Peek();
				}
			}
			if (timeLeft < 0.00f)
				timeLeft = 0.00f;
			return Time;
		}
	}
}

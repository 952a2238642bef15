/*
 * Holds one sprite-strip animation read from an XML element and steps its current frame with
 * elapsed time. Frames lie side by side in the texture starting at the given offset;
 * SourceRectangle works out the current frame's region each time it is read, and UpdateFrame
 * advances the frame index.
 */
using Microsoft.Xna.Framework;
using System.Xml;

namespace DataDrivenGameFW
{
    public class AnimatedVisual
    { 
        /// <summary>
        /// Only its width and height are set here; its position is left to callers.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle DrawRectangle = new Rectangle();
        public SpriteCache.SpriteReference SpriteReference;
        Rectangle sourceRectangle;

		float timePerFrame;
		int framesCount;
		float totalElapsed;
		int currentFrame;
        public bool isDefault = false;

        Vector2 offset;
        Vector2 dimensions;
        string name;
        string textureName;

        public AnimatedVisual(XmlElement element)
        {
            this.name = element.Name;
            this.textureName = element.GetAttribute("Texture");
            this.dimensions = Command.ParseVector2(element.GetAttribute("Dimensions"));
            this.offset = Command.ParseVector2(element.GetAttribute("Offset"));
            this.framesCount = int.Parse(element.GetAttribute("Frames"));
            // The attribute is read as frames per second, so a value of 10 gives 0.1 seconds per
            // frame; like the other parsed attributes, a missing or non-numeric value makes
            // int.Parse throw.
            this.timePerFrame = 1f / int.Parse(element.GetAttribute("TimePerFrame"));
            // Only the presence of Default is checked, not its value.
            if (element.HasAttribute("Default"))
            {
                this.isDefault = true;
            }

            sourceRectangle = new Rectangle();
            sourceRectangle.Width = (int)dimensions.X;
            sourceRectangle.Height = (int)dimensions.Y;
            DrawRectangle.Width = (int)dimensions.X;
            DrawRectangle.Height = (int)dimensions.Y;
            this.currentFrame = 0;
            this.totalElapsed = 0;
        }

        public Rectangle SourceRectangle
        {
            get
            {
                // Frames step right by one frame width: with an offset of (0, 64), a size of 32 by
                // 32 and frame 3, the region starts at (96, 64).
                this.sourceRectangle.X = 
                    (int)offset.X + (int)this.dimensions.X * this.currentFrame;
                sourceRectangle.Y = (int)offset.Y;
                sourceRectangle.Width = (int)dimensions.X;
                sourceRectangle.Height = (int)dimensions.Y;
                return this.sourceRectangle; 
            }
        }
        public Vector2 Offset 
        {
            get { return this.offset; }
            set { this.offset = value; } 
        }
        public Vector2 Dimensions { get { return this.dimensions; } }
        public string Name { get { return this.name; } }
        public string TextureName { get { return this.textureName; } }

        public void UpdateFrame(float elapsed) 
        {
            // A single frame does not animate
            if (this.framesCount == 1)
            {
                return;
            }

			totalElapsed += elapsed;

			// At most one frame advances per call, and the leftover time is carried over, so a
			// long step catches up over later calls.
			if (totalElapsed > timePerFrame)
			{
				currentFrame++;

				// Keep the Frame between 0 and the total frames, minus one.
				currentFrame %= framesCount;

				totalElapsed -= timePerFrame;
			}
		}
	}
}

/*
 * Holds the texture path and pixel size of a character sprite read from one XML element, with draw
 * and source rectangles sized to match.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace DataDrivenGameFW
{
	/// <summary>
	/// Contains basic visual/rendering representation data for a character.
	/// </summary>
	public class Visual
	{
		public Visual(XmlElement element)
		{
			// The name is the element's tag, not an attribute.
			name = element.Name;

			// The Texture attribute is resolved under Content/Data/.
			textureName = "Content/Data/" + element.GetAttribute("Texture");

			dimensions = Command.ParseVector2(element.GetAttribute("Dimensions"));

			// Both rectangles take the parsed size, truncated to whole pixels, and their X and Y
			// stay 0.
			SourceRectangle.Width = DrawRectangle.Width = (int)dimensions.X;
			SourceRectangle.Height = DrawRectangle.Height = (int)dimensions.Y;
		}


		public Microsoft.Xna.Framework.Vector2 Dimensions
		{
			get
			{
				return dimensions;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string TextureName
		{
			get
			{
				return textureName;
			}
		}

		public SpriteCache.SpriteReference SpriteReference;
		public Rectangle DrawRectangle = new Rectangle();
		public Rectangle SourceRectangle = new Rectangle();

		private Vector2 dimensions;
		private string name, textureName;
	}
}

/*
 * Wraps a floor's background image as a display-only visual that can be moved, rotated, scaled and
 * faded. AttachImageSource builds the image and a transform chain of rotate, user scale, translate
 * and view scale. MoveBy, RotateBy, ScaleBy and Opacity work on those objects, so they need
 * AttachImageSource to have run first. The visual id comes from the parent floor's id, and the
 * z-order is a constant.
 */
using System;
using System.Collections.Generic;
using WELLERO.Model;
using WELLERO.Visuals;
using System.Windows.Media;
using WELLERO.Visuals.DisplayOnly;
using System.Windows;
using VelviBex.Utils;

namespace VelviBex.Model
{
	public class SchematicImage : IVisualRepresentation
	{
		#region Constructors

		public SchematicImage(Floor parentFloor)
		{
			ParentFloor = parentFloor;
			Visible = true;
		}

		#endregion


		#region Methods

		public void Clear()
		{
		}

		#endregion


		#region Properties

		private Floor ParentFloor { get; set; }

		#endregion


		#region IVisualRepresentation Members

		public int VisualRepresentationId
		{
			// Adds a constant base to the floor's id; checked makes an overflowing sum throw
			// OverflowException instead of wrapping.
			get { return checked(Consts.SchematicImageVisualIdBase + ParentFloor.VisualRepresentationId); }
		}

		public bool Visible
		{
			get;
			set;
		}

		public VisualRepresentationState VisualRepresentationState
		{
			get;
			set;
		}

		public int DisplayZOrderPriority
		{
			get
			{
				return Consts.SchematicImageDisplayZOrderPriority;
			}
			// Priority is a constant, so assigned values are discarded.
			set
			{
			}
		}

		public void ResetRepresentationState()
		{
			VisualRepresentationState = VisualRepresentationState.None;
		}

		public IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> CreateVisuals(double scale)
		{
			return new List<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> { Image };
		}

		public event EventHandler<AdornerPaintEventArgs> AdornerPaint;
		protected void OnAdornerPaint(AdornerPaintEventArgs ea)
		{
			if (AdornerPaint != null)
				AdornerPaint(this, ea);
		}
		#endregion

		#region Image Sepecial

		public double Opacity
		{
			set
			{
				UpdateOpacity(value);
			}
		}

		public void AttachImageSource(ImageSource image, double parentOpacity, double currentScale)
		{
			Image = new DisplayOnlyImageSource(new Pen(Brushes.Black, 1), image, 0, 0, image.Width, image.Height);
			Image.RefreshDrawing(false);
			ImageTranslate = new TranslateTransform(0, 0);
			ImageRotate = new RotateTransform(0);
			ImageScale = new ScaleTransform(1, 1);
			ImageTransform = new TransformGroup();
			ImageTransform.Children.Add(ImageRotate);
			ImageTransform.Children.Add(ImageScale);
			ImageTransform.Children.Add(ImageTranslate);
			// The last child applies the current view scale after the image's own transforms.
			// MoveBy reads it back at index 3, so the order of these four children must stay as
			// is.
			ImageTransform.Children.Add(new ScaleTransform(currentScale, currentScale));

			Image.Transform = ImageTransform;
			// Rotation and user scale pivot on the image centre; for example, a 200x100 image
			// turns around (100, 50).
			ImageRotate.CenterX = image.Width / 2;
			ImageRotate.CenterY = image.Height / 2;
			ImageScale.CenterX = image.Width / 2;
			ImageScale.CenterY = image.Height / 2;

			Image.Tag = Consts.VisualTagSpecialSchematicImage;

			UpdateOpacity(parentOpacity);
			Image.DisplayZOrderPriority = DisplayZOrderPriority;
		}

		public void MoveBy(double x, double y)
		{
			// Divides the delta by the view scale to convert a screen move into image space. At
			// view scale 2, moving by 10 shifts the translate by 5.
			var scale = 1 / ((ScaleTransform)ImageTransform.Children[3]).ScaleX;
			ImageTranslate.X += x * scale;
			ImageTranslate.Y += y * scale;
		}

		public void RotateBy(double angle)
		{
			ImageRotate.Angle += angle;
		}

		public void ScaleBy(double scale)
		{
			// The step is added, not multiplied: from 1, ScaleBy(0.5) gives 1.5, and negative
			// steps can reach zero or flip the image.
			ImageScale.ScaleX += scale;
			ImageScale.ScaleY += scale;
		}

		private void UpdateOpacity(double parentOpacity)
		{
			// Opacity arrives as a percentage, so 50 becomes 0.5.
			Image.Opacity = parentOpacity / 100;
		}

		private DisplayOnlyImageSource Image { get; set; }
		private TransformGroup ImageTransform { get; set; }
		private TranslateTransform ImageTranslate { get; set; }
		private RotateTransform ImageRotate { get; set; }
		private ScaleTransform ImageScale { get; set; }
		#endregion
	}
}

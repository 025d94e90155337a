/*
 * Static editing operations on an HVGEditCanvas: selecting, deleting, reordering and restyling the
 * elements in its VectorSubElement list, plus a point snap for drawing at horizontal, vertical or
 * diagonal angles. Each delete, reorder and style operation builds an undo command from the canvas
 * before changing anything. It then pushes that command with AddCommandToHistory only if something
 * actually changed. The reorder and style commands also receive NewState after the change. The
 * Apply methods take an addToHistory flag, so ApplyProperties can run them all silently and record
 * one combined command.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using ALDADEX.Canvas;
using WELLERO.Visuals.Editable;

#endregion

namespace ALDADEX.HVG
{
	static class HVGHelpers
	{
		/// <summary>
		/// Cursor the HVG tools fall back to; it is always the standard arrow.
		/// </summary>
		public static Cursor DefaultCursor
		{
			get { return Cursors.Arrow; }
		}

		/// <summary>
		/// Marks every element in VectorSubElement as selected; selection changes record no undo
		/// command.
		/// </summary>
		public static void SelectAll(HVGEditCanvas HVGEditCanvas)
		{
			for (int i = 0; i < HVGEditCanvas.VectorSubElement.Count; ++i)
			{
				HVGEditCanvas.VectorSubElement[i].IsSelected = true;
			}
		}

		public static void UnselectAll(HVGEditCanvas HVGEditCanvas)
		{
			for (int i = 0; i < HVGEditCanvas.VectorSubElement.Count; ++i)
			{
				HVGEditCanvas.VectorSubElement[i].IsSelected = false;
			}
		}

		public static void DeleteSelection(HVGEditCanvas HVGEditCanvas)
		{
			// Created before any removal, so the command is given the canvas while it still holds
			// the selected elements.
			CommandDelete command = new CommandDelete(HVGEditCanvas);

			bool deletedElements = false;
			// Walks backwards so RemoveAt never shifts an index not yet visited; a forward walk
			// would skip the element after each removal.
			for (int i = HVGEditCanvas.VectorSubElement.Count - 1; i >= 0; --i)
			{
				if (HVGEditCanvas.VectorSubElement[i].IsSelected)
				{
					HVGEditCanvas.VectorSubElement.RemoveAt(i);
					deletedElements = true;
				}
			}

			// With nothing selected, no command reaches the history, so an empty delete adds no
			// undo step.
			if (deletedElements)
			{
				HVGEditCanvas.AddCommandToHistory(command);
			}
		}

		public static void DeleteAll(HVGEditCanvas HVGEditCanvas)
		{
			if (HVGEditCanvas.VectorSubElement.Count > 0)
			{
				// The command is built and recorded before Clear, while the elements are still
				// present; an already empty list records nothing.
				HVGEditCanvas.AddCommandToHistory(new CommandDeleteAll(HVGEditCanvas));

				HVGEditCanvas.VectorSubElement.Clear();
			}
		}

		public static void MoveSelectionToFront(HVGEditCanvas HVGEditCanvas)
		{
			List<EditableVisual> newList = new List<EditableVisual>();

			CommandChangeOrder command = new CommandChangeOrder(HVGEditCanvas);

			// The reverse walk plus Insert(0) keeps the selected elements in their original
			// relative order. Example: [A, B*, C, D*] gives newList [B, D], and the list ends as
			// [A, C, B, D].
			for (int i = HVGEditCanvas.VectorSubElement.Count - 1; i >= 0; --i)
			{
				if (HVGEditCanvas.VectorSubElement[i].IsSelected)
				{
					newList.Insert(0, HVGEditCanvas.VectorSubElement[i]);
					HVGEditCanvas.VectorSubElement.RemoveAt(i);
				}
			}

			foreach (EditableVisual v in newList)
			{
				HVGEditCanvas.VectorSubElement.Add(v);
			}

			// The command is recorded whenever anything was selected, even if those elements were
			// already at the end and the order did not change.
			if (newList.Count > 0)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}
		}

		public static void MoveSelectionToBack(HVGEditCanvas HVGEditCanvas)
		{
			List<EditableVisual> newList = new List<EditableVisual>();

			CommandChangeOrder command = new CommandChangeOrder(HVGEditCanvas);

			// Here the reverse walk appends, so newList is reversed, and inserting each item at
			// index 0 restores the original order. Example: [A, B*, C, D*] gives newList [D, B];
			// inserting D and then B yields [B, D, A, C].
			for (int i = HVGEditCanvas.VectorSubElement.Count - 1; i >= 0; --i)
			{
				if (HVGEditCanvas.VectorSubElement[i].IsSelected)
				{
					newList.Add(HVGEditCanvas.VectorSubElement[i]);
					HVGEditCanvas.VectorSubElement.RemoveAt(i);
				}
			}

			foreach (EditableVisual v in newList)
			{
				HVGEditCanvas.VectorSubElement.Insert(0, v);
			}

			if (newList.Count > 0)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}
		}

		/// <summary>
		/// Sets the pen on each element in Selection, skipping any that already hold this pen or
		/// that carry a SharedPenName. Returns whether anything changed; with addToHistory false,
		/// recording the change is left to the caller.
		/// </summary>
		public static bool ApplyPen(HVGEditCanvas HVGEditCanvas, Pen value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			foreach (EditableVisual v in HVGEditCanvas.Selection)
			{
				if (v.Properties.Pen != value && v.Properties.SharedPenName == null)
				{
					v.Properties.Pen = value;
					changed = true;
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		/// <summary>
		/// Same pattern as ApplyPen but for the brush, skipping elements that carry a
		/// SharedBrushName.
		/// </summary>
		public static bool ApplyBrush(HVGEditCanvas HVGEditCanvas, Brush value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			foreach (EditableVisual v in HVGEditCanvas.Selection)
			{
				if (v.Properties.Brush != value && v.Properties.SharedBrushName == null)
				{
					v.Properties.Brush = value;
					changed = true;
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		/// <summary>
		/// Only EditableText elements in Selection are touched and other shapes are ignored, so a
		/// selection with no text returns false.
		/// </summary>
		public static bool ApplyFontFamily(HVGEditCanvas HVGEditCanvas, string value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			foreach (EditableVisual v in HVGEditCanvas.Selection)
			{
				if (v is EditableText)
				{
					var w = (EditableText)v;
					if (w.Properties.TextFontFamilyName != value)
					{
						w.Properties.TextFontFamilyName = value;
						changed = true;
					}
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		public static bool ApplyFontStyle(HVGEditCanvas HVGEditCanvas, FontStyle value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			// Unlike the other Apply methods, this one scans VectorSubElement and filters on
			// IsSelected instead of walking Selection.
			foreach (EditableVisual v in HVGEditCanvas.VectorSubElement)
			{
				if (v.IsSelected)
				{
					if (v is EditableText)
					{
						var w = (EditableText)v;
						if (w.Properties.TextFontStyle != value)
						{
							w.Properties.TextFontStyle = value;
							changed = true;
						}
					}
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		public static bool ApplyFontWeight(HVGEditCanvas HVGEditCanvas, FontWeight value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			foreach (EditableVisual v in HVGEditCanvas.Selection)
			{
				if (v is EditableText)
				{
					var w = (EditableText)v;
					if (w.Properties.TextFontWeight != value)
					{
						w.Properties.TextFontWeight = value;
						changed = true;
					}
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		public static bool ApplyFontStretch(HVGEditCanvas HVGEditCanvas, FontStretch value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			foreach (EditableVisual v in HVGEditCanvas.Selection)
			{
				if (v is EditableText)
				{
					var w = (EditableText)v;
					if (w.Properties.TextFontStretch != value)
					{
						w.Properties.TextFontStretch = value;
						changed = true;
					}
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		public static bool ApplyFontSize(HVGEditCanvas HVGEditCanvas, double value, bool addToHistory)
		{
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			foreach (EditableVisual v in HVGEditCanvas.Selection)
			{
				if (v is EditableText)
				{
					var w = (EditableText)v;
					if (w.Properties.TextFontSize != value)
					{
						w.Properties.TextFontSize = value;
						changed = true;
					}
				}
			}

			if (changed && addToHistory)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}

			return changed;
		}

		/// <summary>
		/// Returns true at the first selected element whose pen or brush differs from the canvas's
		/// current values, or, for EditableText, whose font family, size, stretch, style or weight
		/// differs. An empty selection, or one that already matches, yields false.
		/// </summary>
		public static bool CanApplyProperties(HVGEditCanvas HVGEditCanvas)
		{
			foreach (EditableVisual v in HVGEditCanvas.VectorSubElement)
			{
				if (v.IsSelected)
				{
					if (v.Properties.Pen != HVGEditCanvas.Pen)
					{
						return true;
					}

					if (v.Properties.Brush != HVGEditCanvas.Brush)
					{
						return true;
					}

					var w = v as EditableText;
					if (w == null)
					{
						continue;
					}

					if (w.Properties.TextFontFamilyName != HVGEditCanvas.TextFontFamilyName)
					{
						return true;
					}

					if (w.Properties.TextFontSize != HVGEditCanvas.TextFontSize)
					{
						return true;
					}

					if (w.Properties.TextFontStretch != HVGEditCanvas.TextFontStretch)
					{
						return true;
					}

					if (w.Properties.TextFontStyle != HVGEditCanvas.TextFontStyle)
					{
						return true;
					}

					if (w.Properties.TextFontWeight != HVGEditCanvas.TextFontWeight)
					{
						return true;
					}
				}
			}

			return false;
		}

		public static void ApplyProperties(HVGEditCanvas HVGEditCanvas)
		{
			// The snapshot is taken once before any sub-apply, and each Apply call below gets
			// addToHistory false, so the whole update becomes a single undo step.
			CommandChangeState command = new CommandChangeState(HVGEditCanvas);

			bool changed = false;
			// Separate ifs rather than a short-circuit chain, so every property is applied even
			// after an earlier one reports a change.
			if (ApplyPen(HVGEditCanvas, HVGEditCanvas.Pen, false))
			{
				changed = true;
			}

			if (ApplyBrush(HVGEditCanvas, HVGEditCanvas.Brush, false))
			{
				changed = true;
			}

			if (ApplyFontFamily(HVGEditCanvas, HVGEditCanvas.TextFontFamilyName, false))
			{
				changed = true;
			}

			if (ApplyFontSize(HVGEditCanvas, HVGEditCanvas.TextFontSize, false))
			{
				changed = true;
			}

			if (ApplyFontStretch(HVGEditCanvas, HVGEditCanvas.TextFontStretch, false))
			{
				changed = true;
			}

			if (ApplyFontStyle(HVGEditCanvas, HVGEditCanvas.TextFontStyle, false))
			{
				changed = true;
			}

			if (ApplyFontWeight(HVGEditCanvas, HVGEditCanvas.TextFontWeight, false))
			{
				changed = true;
			}

			if (changed)
			{
				command.NewState(HVGEditCanvas);

				HVGEditCanvas.AddCommandToHistory(command);
			}
		}

		/// <summary>
		/// Snaps newPoint so the segment from startPoint runs horizontal, vertical or at 45
		/// degrees, based on curPoint. Each branch handles one quadrant around startPoint and finds
		/// the angle from the horizontal as asin of vertical distance over length. At 30 degrees or
		/// less, Y is set to startPoint.Y; at 60 or more, X is set to startPoint.X; otherwise Y is
		/// moved onto the diagonal. Only one coordinate of newPoint is written, and the other keeps
		/// what the caller passed.
		/// </summary>
		public static void ConstrainToWholeAngles(ref Point newPoint, Point curPoint, Point startPoint)
		{
			if (curPoint.X >= startPoint.X && curPoint.Y <= startPoint.Y)
			{
				Vector v1 = new Vector(curPoint.X - startPoint.X, curPoint.Y - startPoint.Y);
				double d = v1.Length;
				double sinAngle = (startPoint.Y - curPoint.Y) / d;
				// Example: startPoint (0,0) and curPoint (10,-3) give d about 10.44, sin about
				// 0.287 and an angle about 16.7, so Y snaps to 0. With curPoint (10,-10) the angle
				// is 45 and Y becomes 0 - 10 = -10. If curPoint equals startPoint, d is 0 and the
				// angle is NaN, so every comparison fails and the diagonal case sets Y to
				// startPoint.Y.
				double angle = Math.Asin(sinAngle) * 180 / Math.PI;
				if (angle <= 30)
					newPoint.Y = startPoint.Y;
				else if (angle >= 60)
					newPoint.X = startPoint.X;
				else
					newPoint.Y = startPoint.Y - (curPoint.X - startPoint.X);
			}
			else if (curPoint.X >= startPoint.X && curPoint.Y > startPoint.Y)
			{
				Vector v1 = new Vector(curPoint.X - startPoint.X, startPoint.Y - curPoint.Y);
				double d = v1.Length;
				double sinAngle = (curPoint.Y - startPoint.Y) / d;
				double angle = Math.Asin(sinAngle) * 180 / Math.PI;
				if (angle <= 30)
					newPoint.Y = startPoint.Y;
				else if (angle >= 60)
					newPoint.X = startPoint.X;
				else
					newPoint.Y = startPoint.Y + (curPoint.X - startPoint.X);
			}
			else if (curPoint.X < startPoint.X && curPoint.Y <= startPoint.Y)
			{
				// Left of startPoint, curPoint.X - startPoint.X is negative, so adding it moves Y
				// upward by the horizontal distance, matching the diagonal in this quadrant.
				Vector v1 = new Vector(startPoint.X - curPoint.X, startPoint.Y - curPoint.Y);
				double d = v1.Length;
				double sinAngle = (startPoint.Y - curPoint.Y) / d;
				double angle = Math.Asin(sinAngle) * 180 / Math.PI;
				if (angle <= 30)
					newPoint.Y = startPoint.Y;
				else if (angle >= 60)
					newPoint.X = startPoint.X;
				else
					newPoint.Y = startPoint.Y + (curPoint.X - startPoint.X);
			}
			else if (curPoint.X < startPoint.X && curPoint.Y > startPoint.Y)
			{
				// Left and below: subtracting the negative horizontal offset pushes Y down by the
				// same distance.
				Vector v1 = new Vector(startPoint.X - curPoint.X, startPoint.Y - curPoint.Y);
				double d = v1.Length;
				double sinAngle = (curPoint.Y - startPoint.Y) / d;
				double angle = Math.Asin(sinAngle) * 180 / Math.PI;
				if (angle <= 30)
					newPoint.Y = startPoint.Y;
				else if (angle >= 60)
					newPoint.X = startPoint.X;
				else
					newPoint.Y = startPoint.Y - (curPoint.X - startPoint.X);
			}
		}
	}
}

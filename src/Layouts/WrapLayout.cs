using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Beltetro.Layouts
{
    /// <summary>
    /// Places its children side by side from left to right and starts a new row when the next
    /// child does not fit into the width that is left.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        private const double Spacing = 6;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = ArrangeChildren(widthConstraint, heightConstraint, null);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            ArrangeChildren(width, height, (child, bounds) =>
                LayoutChildIntoBoundingRegion(child, new Rectangle(x + bounds.X, y + bounds.Y, bounds.Width, bounds.Height)));
        }

        /// <summary>
        /// Works out each visible child's place within the width and gives it to place (when not
        /// null); returns the size all rows take.
        /// </summary>
        private Size ArrangeChildren(double width, double height, Action<View, Rectangle> place)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;
            var row = new List<KeyValuePair<View, Size>>();

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var childSize = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                if (row.Count > 0 && rowX + childSize.Width > width)
                {
                    PlaceRow(row, rowY, rowHeight, place);
                    row.Clear();
                    rowY += rowHeight + Spacing;
                    rowX = 0;
                    rowHeight = 0;
                }

                row.Add(new KeyValuePair<View, Size>(child, childSize));
                rowX += childSize.Width + Spacing;
                rowHeight = Math.Max(rowHeight, childSize.Height);
                usedWidth = Math.Max(usedWidth, rowX - Spacing);
            }

            PlaceRow(row, rowY, rowHeight, place);
            return new Size(usedWidth, row.Count > 0 ? rowY + rowHeight : 0);
        }

        private static void PlaceRow(List<KeyValuePair<View, Size>> row, double rowY, double rowHeight, Action<View, Rectangle> place)
        {
            if (place == null)
                return;

            double x = 0;
            foreach (var entry in row)
            {
                place(entry.Key, new Rectangle(x, rowY, entry.Value.Width, rowHeight));
                x += entry.Value.Width + Spacing;
            }
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Printing;

namespace ScienceKit
{
    /// <summary>
    /// Class DiagramControlGraphic belongs to the DiagramControl family.
    /// This class is used to draw on a graphic
    /// </summary>
    public class DiagramControlGraphic : DiagramControl
    {
        /// <summary>
        /// Call this to tell the class to calculate its pixel positions
        /// </summary>
        public override void Start()
        {
            // Drawing here needs a Graphics, so only Start(Graphics) can be used.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Call this to tell the class to calculate its pixel positions
        /// </summary>
        public void Start(Graphics graphics)
        {
            // The size comes from the clip bounds, truncated to whole pixels.
            bmWidth = (int)graphics.ClipBounds.Width;
            bmHeight = (int)graphics.ClipBounds.Height;
            gr = graphics;
            // Starts an empty list of placed labels for this drawing.
            labelsCount = 0;
            SetCoordTransformation();
        }

        /// <summary>
        /// Call this to tell the class that we have finished drawing
        /// </summary>
        public override void Finish()
        {
        }
    }
}

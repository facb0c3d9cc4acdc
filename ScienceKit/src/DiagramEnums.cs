namespace ScienceKit
{
    /// <summary>
    /// How DiagramControl.DrawLinesFromArray draws the data points
    /// </summary>
    public enum CurveStyle
    {
        /// <summary>Connected line through the points</summary>
        Lines,
        /// <summary>A 5 by 5 square at every point</summary>
        Points,
        PointsAndLines,
        /// <summary>Staircase: each value holds until the next point</summary>
        Step,
        Line = Lines,
        LinesSmoothened = Lines,
        Curve_single_color = Lines,
        DrawLine = Lines,
        Straight = Lines,
        Normal = Lines
    }

    /// <summary>
    /// Where a label lies relative to its anchor point
    /// </summary>
    public enum LabelPosition
    {
        /// <summary>Centred on the anchor</summary>
        MiddleCenter,
        Above,
        Below,
        Left,
        Right,
        /// <summary>Below and right: the anchor is the top left corner of the text</summary>
        BottomRight,
        DownRight = BottomRight,
        TopLeft = BottomRight,
        UpperLeftOutside = BottomRight,
        /// <summary>Below and left: the anchor is the top right corner of the text</summary>
        BottomLeft,
        /// <summary>Above and right: the anchor is the bottom left corner of the text</summary>
        TopRight
    }

    /// <summary>
    /// Direction of a label's text, and how a horizontal label avoids labels drawn before it
    /// </summary>
    public enum LabelOrientation
    {
        /// <summary>Horizontal, never moved</summary>
        Horizontal,
        /// <summary>Horizontal, moved up when it overlaps an earlier label</summary>
        HorizontalCollMoveUp,
        /// <summary>Horizontal, moved down when it overlaps an earlier label</summary>
        Angled,
        /// <summary>Rotated by 315 degrees</summary>
        Slanted,
        /// <summary>Rotated by 270 degrees, reading upwards</summary>
        VerticalUp,
        Vertical = VerticalUp
    }
}

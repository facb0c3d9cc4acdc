/*
 * A tool-strip text box that holds a float, shown through NumberConversion.FormatFloat and clamped
 * to Minimum..Maximum when CheckMinMax is set. Typed text becomes the value on Return, on leaving
 * the box, or through Evaluate. Up and Down step the value, and Escape restores the text of the
 * stored value. ValueChanged fires on a change through the Value setter, while ValueChangedByUser
 * fires only when a key or Evaluate moved the stored value. Text that does not parse is replaced
 * by the current value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace ScienceKit
{
    public class FloatToolStripTextBox:ToolStripTextBox
    {
        private System.ComponentModel.IContainer components;

        public FloatToolStripTextBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Proprerties

        private int chars = 6;
        /// <summary>
        /// Editable
        /// </summary>
        [Browsable(true), Category("Data"), Description("Maximum number of character for number formatting"), DefaultValue(6)]
        public int Chars
        {
            get { return chars; }
            set { chars = value; }
        }

        float minimum = 0;
        [Category("Data"), Browsable(true), Description("Minimum value"), DefaultValue(0)]
        public float Minimum
        {
            get { return minimum; }
            set { minimum = value; }
        }

        private float maximum = 100;
        [Category("Data"), Browsable(true), Description("Maximum value"), DefaultValue(100)]
        public float Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }

        private bool checkMinMax = true;
        [Browsable(true), Category("Data"), Description("Make sure value is between minimum and maximum"), DefaultValue(true)]
        public bool CheckMinMax
        {
            get { return checkMinMax; }
            set { checkMinMax = value; }
        }

        private float increment = 0f;
        [Browsable(true), Category("Data"), Description("Increment for arrow up/down (0 = auto)"), DefaultValue(0)]
        public float Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        /// <summary>
        /// Value of text box, auto limited
        /// </summary>
        private float valu = 0;
        [Category("Data"), Description("Contents of text box as a float number"), Browsable(true), DefaultValue(0)]
        public float Value
        {
            get
            {
                return valu;
            }
            // ValueChanged is raised when the incoming value differs from the stored one, compared
            // before clamping. The text is rewritten even when nothing changed, so committed input
            // always shows in the formatted form.
            set
            {
                if (value != valu)
                {
                    valu = value;
                    if (checkMinMax)
                    {
                        if (valu > maximum) valu = maximum;
                        else if (valu < minimum) valu = minimum;
                    }
                    if (ValueChanged != null)
                        ValueChanged(this, EventArgs.Empty);
                }
                Text = NumberConversion.FormatFloat(valu, chars);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Event: value of the text box has been changed
        /// </summary>
        [Category("Action"), Browsable(true), Description("Occurs when the value changes")]
        public event EventHandler ValueChanged;

        /// <summary>
        /// Event: value of the text box has been changed by user (via keyboard of LostFocus)
        /// </summary>
        [Description("Occurs when the value has been changed by the user"), Category("Action"), Browsable(true)]
        public event EventHandler ValueChangedByUser;
        #endregion


        /// <summary>
        /// A read-only box ignores every key, including ones the base class would handle. Handled
        /// keys are suppressed, and the user event fires only if the stored value moved; other keys
        /// pass to the base class untouched.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ReadOnly) return;
            float f;

            float oldval = valu;

            switch (e.KeyData)
            {
                case Keys.Return:
                    Value = ParseNumber();
                    break;

                // With no fixed increment, the step follows the decade of the leading digit: 37
                // goes to 50, 0.5 to 0.6, 100 to 200, and 0 to 1.
                case Keys.Up:
                    f = ParseNumber();
                    if (increment <= 0)
                    {
                        if (f == 0)
                        {
                            f = 1;
                        }
                        else if (f > 0)
                        {
                            // Adding 0.001 before Floor places a value whose logarithm falls just
                            // short of an integer into the next decade.
                            float factor = (float)Math.Pow(10, Math.Floor((float)Math.Log10(f) + 0.001f));
                            f = ((float)Math.Round(f / factor) + 1) * factor;
                        }
                        else
                        {
                            // For negatives the step moves toward zero. A step that would reach
                            // zero or beyond lands on -0.9 of the decade instead, so -0.1 becomes
                            // -0.09.
                            float factor = (float)Math.Pow(10, Math.Floor((float)Math.Log10(-f) + 0.001f));
                            f = ((float)Math.Round(f / factor) + 1) * factor;
                            if (f >= 0) f = -0.9f * factor;
                        }
                        Value = f;
                    }
                    else
                    {
                        Value = f + increment;
                    }
                    break;

                // Mirrors Up: 37 goes to 30, 100 to 90, and 0 to -1. A positive value whose step
                // would reach zero, such as 0.1, becomes 0.09 instead.
                case Keys.Down:
                    f = ParseNumber();
                    if (increment <= 0)
                    {
                        if (f == 0)
                        {
                            f = -1;
                        }
                        else if (f > 0)
                        {
                            float factor = (float)Math.Pow(10, Math.Floor(Math.Log10(f)));
                            f = ((float)Math.Round(f / factor) - 1) * factor;
                            if (f <= 0) f = 0.9f * factor;
                        }
                        else
                        {
                            float factor = (float)Math.Pow(10, Math.Floor(Math.Log10(-f)));
                            f = ((float)Math.Round(f / factor) - 1) * factor;
                        }
                        Value = f;
                    }
                    else
                    {
                        Value = f - increment;
                    }
                    break;

                // Escape throws away the typed text; the stored value stays as it was.
                case Keys.Escape:
                    Text = NumberConversion.FormatFloat(valu, chars);
                    break;

                default:
                    base.OnKeyDown(e);
                    return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
            if ((ValueChangedByUser != null) && (oldval != valu))
                ValueChangedByUser(this, EventArgs.Empty);
        }

        protected override void OnLeave(EventArgs e)
        {
            Evaluate();
            base.OnLeave(e);
        }

        /// <summary>
        /// Commits the typed text as Value and raises ValueChangedByUser when the stored value
        /// changed. It also runs when focus leaves the box.
        /// </summary>
        public void Evaluate()
        {
            float oldval = valu;
            Value = ParseNumber();
            if ((ValueChangedByUser != null) && (oldval != valu))
                ValueChangedByUser(this, EventArgs.Empty);
        }

        private float ParseNumber()
        {
            // Commas are read as decimal points and parsing uses the invariant culture, so "1,5"
            // and "1.5" both give 1.5, while "1,000" gives 1. On failure the text is reset and the
            // current value is returned, which leaves Value unchanged.
            string s = Text.Replace(',', '.');
            float f;
            if (!float.TryParse(s, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out f))
            {
                Text = NumberConversion.FormatFloat(valu, chars);
                return valu;
            }
            return f;
        }
    }
}

/*
 * A text box that holds a float Value, keeps it within Minimum and Maximum when CheckMinMax is
 * set, and rewrites Text from it using the Chars setting. Typed text becomes the value only on
 * Return, on leaving the control or through Evaluate, all via ParseNumber. Up and Down step the
 * value by Increment or, when Increment is not positive, by a step scaled to the value's decade.
 * ValueChanged comes from the Value setter; ValueChangedByUser comes after key handling or
 * Evaluate, by comparing against the OldValue that the setter records.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace ScienceKit
{
    /// <summary>
    /// Text box to show and handle floating point numbers.
    /// </summary>
    public class FloatTextBox : TextBox
    {
        #region Dispose, initialization

        /// <summary>
        /// Designer-style container, created in InitializeComponent and disposed with the control.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion 

 
        #region Declarations and constructor
        public FloatTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Changing Minimum or Maximum does not re-clamp the current value; clamping happens only
        /// when Value is next set.
        /// </summary>
        private int chars = 6; 
        private float minimum;
        private float maximum = 100; 
        private bool checkMinMax = true; 
        private float increment;
        private float valu;
        private float oldValue;

        [Category("Data"), DefaultValue(6)]
        [Browsable(true), Description("Maximum number of character for number formatting. Negative value means digits right of decimal point.")]
        public int Chars
        {
            get { return chars; }
            set { chars = value; }
        }
     
        [Browsable(true), Category("Data"), DefaultValue(0)]
        [Description("Minimum value")]
        public float Minimum
        {
            get { return minimum ; }
            set { minimum = value ; }
        }
        [Browsable(true), DefaultValue(100)]
        [Description("Maximum value")]
        [Category("Data")]
        public float Maximum
        {
            get { return maximum ; }
            set { maximum = value ; }
        }

        [Browsable(true), DefaultValue(true)]
        [Description("Make sure value is between minimum and maximum")]
        [Category("Data")]
        public bool CheckMinMax
        {
            get { return checkMinMax ; }
            set { checkMinMax = value ; }
        }

        [Category("Data"), DefaultValue(0)]
        [Browsable(true), Description("Increment for arrow up/down (0 = auto)")]
        public float Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        [Description("Contents of text box as a float number")]
        [Browsable(true)]
        [Category("Data")]
        [DefaultValue(0)]
        public float Value
        {
            get { return valu; }
            set 
            {
                // OldValue is recorded on every set, even when the value is unchanged, so after a
                // no-op set OldValue equals Value and no ValueChangedByUser follows.
                oldValue = valu;  
                if (value != valu)
                {
                    valu = value;
                    // Clamping runs after the change test, so ValueChanged is raised for any new
                    // input, even one that clamps back to the old value.
                    if (checkMinMax)
                    {
                        if (valu > maximum)
                            valu = maximum ;
                        else if (valu < minimum)
                            valu = minimum; 
                    }
                    if (ValueChanged != null)
                        ValueChanged(this, EventArgs.Empty);
                }
                // Text is rewritten on every set, which also replaces whatever the user typed with
                // the normalized format.
                Text = NumberConversion.FormatFloat(valu, chars); 
            }
        }

        [Category("Data"), DefaultValue(0)]
        [Browsable(false), Description("Previous value of text box")]
        public float OldValue { get { return oldValue; } }

        #endregion

        #region Events
        [Browsable(true), Category("Action"),
            Description("Occurs when the value changes")]
        public event EventHandler ValueChanged;
        [Browsable(true), Category("Action"),
            Description("Occurs when the value has been changed by the user")]
        public event EventHandler ValueChangedByUser;
        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ReadOnly)
                return;
            float val; 
            switch (e.KeyData)
            {
                case Keys.Return:
                    // If the text cannot be parsed, ParseNumber restores the text and returns the
                    // current value, so Return leaves Value unchanged.
                    Value = ParseNumber();
                    break;
                case Keys.Up:
                    val = ParseNumber();
                    // NaN can come from text such as "NaN" that parses, and it is not stepped; the
                    // key is then left unhandled.
                    if (float.IsNaN(val))
                        return;
                    if (increment <= 0)
                    {
                        // dynamic step
                        if (val == 0)
                        {
                            val = 1;
                        }
                        else if (val > 0)
                        {
                            // Rounds to the nearest multiple of the value's decade and adds one
                            // unit of it, e.g. 3.2 gives po 1 and 4, and 10 gives po 10 and 20.
                            // The added .001 puts values just below a power of ten in the upper
                            // decade, e.g. 9.999 gives po 10 and 20.
                            float po = (float)Math.Pow(10f, Math.Floor((float)Math.Log10(val) + .001f));
                            val = ((float)Math.Round(val / po) + 1f) * po;
                        }
                        else
                        {
                            // For negatives the step moves towards zero, e.g. -3.2 gives -2. From
                            // -1 the result would be 0, so it becomes -0.9 times the decade
                            // instead.
                            float po = (float)Math.Pow(10f, Math.Floor((float)Math.Log10(-val) + .001f));
                            val = ((float)Math.Round(val / po) + 1f) * po;
                            if (val >= 0)
                                val = -0.9f * po;
                        }
                        Value = val;
                    }
                    else
                    {
                        Value = val + increment;
                    }
                    break;
                case Keys.Down:
                    val = ParseNumber();
                    if (float.IsNaN(val))
                        return;
                    if (increment <= 0)
                    {
                        // dynamic step
                        if (val == 0)
                        {
                            val = -1;
                        }
                        else if (val > 0)
                        {
                            // Rounds and subtracts one decade unit, e.g. 3.2 gives 2. At 1 the
                            // result would be 0, so it becomes 0.9; this branch has no .001
                            // offset.
                            float po = (float)Math.Pow(10, Math.Floor(Math.Log10(val)));
                            val = ((float)Math.Round(val / po) - 1f) * po;
                            if (val <= 0)
                                val = 0.9f * po;
                        }
                        else
                        {
                            // Steps away from zero, e.g. -3.2 gives -4, and -0.9 gives po 0.1 and
                            // -1.
                            float po = (float)Math.Pow(10, Math.Floor(Math.Log10(-val)));
                            val = ((float)Math.Round(val / po) - 1f) * po;
                        }
                        Value = val;
                    }
                    else
                    {
                        Value = val - increment;
                    }
                    break;
                case Keys.Escape:
                    // Escape discards the edited text and shows the stored value again without
                    // setting Value.
                    Text = NumberConversion.FormatFloat(valu, chars);
                    break;
                default:
                    // Other keys go to the base text box for normal editing and raise no value
                    // events.
                    base.OnKeyDown(e);
                    return;
            }

            // Marking the key as handled and suppressed stops the base text box from acting on
            // Return or the arrow keys as well.
            e.Handled = true;
            e.SuppressKeyPress = true;
            Refresh();
            if (ValueChangedByUser != null && oldValue != valu)
                ValueChangedByUser(this, EventArgs.Empty);
        }

        /// <summary> When the focus leaves the control </summary>
        protected override void OnLeave(EventArgs e)
        {
            // Evaluate runs before base.OnLeave, so Leave handlers already see the parsed value.
            Evaluate();
            base.OnLeave(e);
        }

        /// <summary> 
        /// For Dynamic Data Exchange to adjust the value after the the Text has
        /// already been modified. 
        /// </summary>
        public void Evaluate()
        {
            Value = ParseNumber();
            if (ValueChangedByUser != null && oldValue != valu)
                ValueChangedByUser(this, EventArgs.Empty);
        }

        /// <summary> Convert the input from a string into a number </summary>
        private float ParseNumber()
        {
            // Commas are treated as decimal points and parsing uses the invariant culture, so both
            // "1,5" and "1.5" give 1.5.
            string text1 = Text.Replace(',', '.');
            float val;
            if (float.TryParse(text1, NumberStyles.Any, NumberFormatInfo.InvariantInfo,  out val))
            {
                return val;
            }
            else
            {   // Reset value
                Text = NumberConversion.FormatFloat(valu, chars);
                return valu ;
            }
        }
    }
}

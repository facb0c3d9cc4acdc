using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

namespace ScienceKit
{
    /// <summary>
    /// Like a ToolStripTextBox, but contains an editable number with maximum and minimum
    /// </summary>
    public class IntToolStripTextBox : ToolStripTextBox
    {
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose(bool).
        /// </summary>
        private IContainer components = null;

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

        private int minimum;
        private int maximum = 100;
        private bool checkMinMax = true;
        private int increment = 1;
        private int valu;

        /// <summary>
        /// Constructor
        /// </summary>
        public IntToolStripTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initial value of minimum cannot be read from outside
        /// </summary>
        [Description("Minimum value")]
        [Category("Data")]
        [DefaultValue(0)]
        [Browsable(true)]
        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; }
        }

        /// <summary>
        /// Initial value of maximum cannot be read from outside
        /// </summary>
        [Description("Maximum value")]
        [Category("Data")]
        [DefaultValue(100)]
        [Browsable(true)]
        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }

        /// <summary>
        /// Whether the value in the text box should be chopped to within range minimum..maximum
        /// </summary>
        [Description("Make sure value is between minimum and maximum")]
        [Category("Data")]
        [DefaultValue(true)]
        [Browsable(true)]
        public bool CheckMinMax
        {
            get { return checkMinMax; }
            set { checkMinMax = value; }
        }

        /// <summary>
        /// Initial value of increment cannot be read from outside
        /// </summary>
        [Description("Increment for arrow up/down")]
        [Category("Data")]
        [DefaultValue(1)]
        [Browsable(true)]
        public int Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        /// <summary>
        /// The number currently contained in the text box
        /// </summary>
        [Description("Contents of text box as a int number")]
        [Category("Data")]
        [DefaultValue(0)]
        [Browsable(true)]
        public int Value
        {
            get { return valu; }
            set
            {
                // The comparison uses the incoming number before clamping. So ValueChanged can
                // fire even when clamping leads back to the old value.
                if (value != valu)
                {
                    valu = value;
                    if (checkMinMax)
                    {
                        if (valu > maximum)
                            valu = maximum;
                        else if (valu < minimum)
                            valu = minimum;
                    }
                    if (ValueChanged != null)
                        ValueChanged(this, EventArgs.Empty);
                }
                // Runs even when nothing changed, so typed text is always replaced by the stored
                // number. For example, "+007" becomes "7".
                Text = valu.ToString();
            }
        }

        /// <summary>
        /// Event is generated when the value changes
        /// </summary>
        [Description("Occurs when the value changes")]
        [Category("Action")]
        [Browsable(true)]
        public event EventHandler ValueChanged;

        /// <summary>
        /// Event is generated when the value changes due to user interaction
        /// </summary>
        [Description("Occurs when the value has been changed by the user")]
        [Category("Action")]
        [Browsable(true)]
        public event EventHandler ValueChangedByUser;

        /// <summary>
        /// Reimplemented Key event handler
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Snapshot taken so that ValueChangedByUser fires only when a handled key really
            // changes the value.
            int old = valu;
            switch (e.KeyData)
            {
                case Keys.Enter :
                    Value = ParseNumber();
                    break;
                case Keys.Up:
                    // Steps from the typed text, not the stored value. With text "40", stored 10
                    // and increment 5, the result is 45, then clamped.
                    Value = ParseNumber() + increment;
                    break;
                case Keys.Down :
                    Value = ParseNumber() - increment;
                    break;
                case Keys.Escape :
                    // Discards the typed text and shows the stored number again. No event is
                    // raised.
                    Text = valu.ToString();
                    break;
                // Other keys return early, so they are neither marked handled nor raise
                // ValueChangedByUser.
                default :
                    base.OnKeyDown(e);
                    return;
            }
            e.Handled = true;
            // Keeps the handled key from reaching the text box as a character.
            e.SuppressKeyPress = true;
            if (ValueChangedByUser != null && old != valu)
                ValueChangedByUser(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reimplemented Leave event handler
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnLeave(EventArgs e)
        {
            // Commits typed text when focus moves away, just as Enter does.
            Evaluate();
            base.OnLeave(e);
        }

        /// <summary>
        /// Evaluate the contents of the text box as a number
        /// </summary>
        public void Evaluate()
        {
            float old = valu;
            Value = ParseNumber();
            if (ValueChangedByUser != null && old != valu)
                ValueChangedByUser(this, EventArgs.Empty);
        }

        private int ParseNumber()
        {
            int val;
            // NumberStyles.Any with invariant format accepts signs, spaces, thousands separators
            // and a zero fraction. "1,000" gives 1000 and "12.0" gives 12, but "12.5" fails.
            if (int.TryParse(Text, System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                return val;
            // Unparsable text is reset, and the last valid number is returned so that stepping
            // continues from it.
            Text = valu.ToString();
            return valu;
        }
    }
}

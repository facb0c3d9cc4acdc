/*
 * User control with three float text boxes for a from/to/step loop range and two matching unit
 * labels. Its properties forward to those child controls. From, To and Step read and write one
 * box's value each. Minimum, Maximum and Unit set several controls at once, but their getters read
 * only one of them.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ScienceKit {
    /// <summary>
    /// Summary description for LoopParametersControl.
    /// </summary>
    public partial class LoopParametersControl : UserControl {
        public LoopParametersControl() {
            InitializeComponent();
        }

        [Browsable(true),
        Description("Minimum value"),
        DefaultValue(0),
        Category("Data")]
        public float Minimum {
            get {
                return this.FromFloatTextBox.Minimum;
            }
            // From and To take the new lower bound, but Step's minimum is fixed at 1e-30 whatever
            // value is given, which keeps the step above zero.
            set {
                this.FromFloatTextBox.Minimum = value;
                this.ToFloatTextBox.Minimum = value;
                this.StepFloatTextBox.Minimum = 1e-30f;
            }
        }

        [Browsable(true),
        Description("Maximum value"),
        DefaultValue(100),
        Category("Data")]
        public float Maximum {
            // Reads only the From box; after the setter runs, all three boxes share the same
            // maximum.
            get {
                return this.FromFloatTextBox.Maximum;
            }
            set {
                this.FromFloatTextBox.Maximum = value;
                this.ToFloatTextBox.Maximum = value;
                this.StepFloatTextBox.Maximum = value;
            }
        }

        [Browsable(true),
        Description("Unit"),
        DefaultValue("%"),
        Category("Data")]
        public string Unit {
            get {
                return this.UnitLabel1.Text;
            }
            // One chained assignment updates both labels, so the range and the step show the same
            // unit.
            set {
                this.UnitLabel1.Text = this.UnitLabel2.Text = value;
            }
        }

        [Browsable(true),
        Description("From"),
        DefaultValue("%"),
        Category("Data")]
        public float From {
            get {
                return this.FromFloatTextBox.Value;
            }
            // The value goes straight to the box; nothing here compares From with To or Step.
            set {
                this.FromFloatTextBox.Value = value;
            }
        }

        [Browsable(true),
        Description("To"),
        DefaultValue("%"),
        Category("Data")]
        public float To {
            get {
                return this.ToFloatTextBox.Value;
            }
            set {
                this.ToFloatTextBox.Value = value;
            }
        }

        [Browsable(true),
        Description("Step"),
        DefaultValue("%"),
        Category("Data")]
        public float Step {
            get {
                return this.StepFloatTextBox.Value;
            }
            set {
                this.StepFloatTextBox.Value = value;
            }
        }
    }
}

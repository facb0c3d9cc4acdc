using System.ComponentModel;
using System.Windows.Forms;

namespace ScienceKit
{
    /// <summary>
    /// Adds no behaviour beyond designer plumbing. The components container exists so Dispose has
    /// something to release.
    /// </summary>
    public class FloatUpDownTextBox : NumericUpDown
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FloatUpDownTextBox()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal. Managed members are not touched from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // FloatUpDownTextBox
            // 
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}

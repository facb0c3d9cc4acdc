using System;
using System.Drawing;
using System.Windows.Forms;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// The spectrum list of the main window: names, checked state, selection and units of the
	/// spectra, the fields of the set's metadata and the chromaticities of the checked spectra
	/// in the CIE xy diagram.
	/// </summary>
	public class ListPropertiesControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton keepButton;
		private System.Windows.Forms.ToolStripButton checkAllButton;
		private System.Windows.Forms.ToolStripButton uncheckAllButton;
		private System.Windows.Forms.ToolStripButton clearAllButton;
		private ScienceKit.ListViewEx listView;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader unitColumnHeader;
		private System.Windows.Forms.Panel metaDataPanel;
		private System.Windows.Forms.Label sampleLabel;
		private System.Windows.Forms.TextBox sampleTextBox;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.TextBox userTextBox;
		private System.Windows.Forms.Label lightSourceLabel;
		private System.Windows.Forms.TextBox lightSourceTextBox;
		private System.Windows.Forms.Label commentsLabel;
		private System.Windows.Forms.TextBox commentsTextBox;
		private ScienceKit.DiagramControl chromaDiagram;

		private SpectraSet dataSet;
		// Set while the list is filled from the data set, so that its events don't write back.
		private bool updating;

		public ListPropertiesControl()
		{
			InitializeComponent();
		}

		public SpectraSet DataSet
		{
			get { return dataSet; }
			set
			{
				if (dataSet != null)
				{
					dataSet.SomethingChanged -= new EventHandler(DataChanged);
					dataSet.LastItemChanged -= new EventHandler(DataChanged);
					dataSet.CheckedChanged -= new EventHandler(DataChanged);
					dataSet.SelectedIndexChanged -= new EventHandler(DataChanged);
				}
				dataSet = value;
				if (dataSet != null)
				{
					dataSet.SomethingChanged += new EventHandler(DataChanged);
					dataSet.LastItemChanged += new EventHandler(DataChanged);
					dataSet.CheckedChanged += new EventHandler(DataChanged);
					dataSet.SelectedIndexChanged += new EventHandler(DataChanged);
				}
				UpdateList();
			}
		}

		/// <summary>
		/// The light source as typed in the panel; new measurements record it in the metadata.
		/// </summary>
		public string CurrentLightSource
		{
			get { return lightSourceTextBox.Text; }
		}

		/// <summary>
		/// Redraws the chromaticity diagram, e.g. after the colorimetry settings changed.
		/// </summary>
		public void UpdateChromaticityDiagram()
		{
			chromaDiagram.Start();
			chromaDiagram.DrawGrid();
			WavelengthData l = dataSet != null ? dataSet.Lambdas : null;
			if (l != null && l.ColorFuncX != null && l.ColorimetryEndIndex > l.ColorimetryStartIndex)
			{
				// Spectral locus, closed by the line of purples.
				int n = l.ColorimetryEndIndex - l.ColorimetryStartIndex + 1;
				double[] x = new double[n + 1], y = new double[n + 1];
				int k = 0;
				for (int i = l.ColorimetryStartIndex; i <= l.ColorimetryEndIndex; i++)
				{
					double sum = l.ColorFuncX[i] + l.ColorFuncY[i] + l.ColorFuncZ[i];
					if (sum <= 0)
						continue;
					x[k] = l.ColorFuncX[i] / sum;
					y[k++] = l.ColorFuncY[i] / sum;
				}
				if (k > 0)
				{
					x[k] = x[0];
					y[k++] = y[0];
				}
				chromaDiagram.DrawLinesFromArray(Pens.Gray, x, y, 0, k, CurveStyle.Lines);
				chromaDiagram.DrawPoint(Brushes.Black, (float)l.RefWhiteChromaX, (float)l.RefWhiteChromaY, 3);
				for (int i = 0; i < dataSet.Count; i++)
					if (dataSet.Checked[i] && dataSet.Items[i].Colors != null)
						using (Brush b = new SolidBrush(DisplaySpectrum.SpectrumColor(dataSet, i)))
							chromaDiagram.DrawPoint(b, (float)dataSet.Items[i].Colors.ChromaX, (float)dataSet.Items[i].Colors.ChromaY,
													i == dataSet.SelectedIndex ? 7 : 5);
			}
			chromaDiagram.DrawAxes();
			chromaDiagram.Finish();
		}

		/// <summary>
		/// Keeps the current spectrum: the next measurement is added after it instead of
		/// replacing it. A spectrum still named as the current one gets a number.
		/// </summary>
		public void keepButton_Click(object sender, EventArgs e)
		{
			if (dataSet == null || !dataSet.LastItemIsCurrentSpectrum)
				return;
			if (dataSet.LastItem.Name == SpectraSet.CurrentSpectrumLabel)
				dataSet.LastItem.Name = SpectraSet.DefaultSpectrumLabel + dataSet.Count.ToString();
			dataSet.LastItemIsCurrentSpectrum = false;
			dataSet.DoDataChanged(dataSet.Count - 1, false, true, false, true);
		}

		/// <summary>
		/// Removes all spectra; unsaved changes are confirmed first unless the warning is off.
		/// </summary>
		public void clearAllButton_Click(object sender, EventArgs e)
		{
			if (dataSet == null || dataSet.Count == 0)
				return;
			// A single current spectrum counts as an empty list, as when the program closes.
			if (dataSet.Modified && Properties.Settings.Default.WarnDeletingUnsaved &&
				(dataSet.Count != 1 || !dataSet.LastItemIsCurrentSpectrum) &&
				MessageBox.Show("The spectra have not been saved. Do you want to remove them all from the list?", "Clear all",
								MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			dataSet.DeleteAll();
		}

		private void checkAllButton_Click(object sender, EventArgs e)
		{
			SetAllChecked(sender == checkAllButton);
		}

		private void SetAllChecked(bool value)
		{
			if (dataSet == null)
				return;
			// One change event at the end instead of one per spectrum.
			dataSet.SuspendEvents = true;
			for (int i = 0; i < dataSet.Count; i++)
				dataSet.SetChecked(i, value);
			dataSet.SuspendEvents = false;
		}

		private void DataChanged(object sender, EventArgs e)
		{
			UpdateList();
		}

		private void UpdateList()
		{
			updating = true;
			int count = dataSet != null ? dataSet.Count : 0;
			listView.BeginUpdate();
			while (listView.Items.Count > count)
				listView.Items.RemoveAt(listView.Items.Count - 1);
			while (listView.Items.Count < count)
				listView.Items.Add(new ListViewItem(new string[] { "", "" }));
			for (int i = 0; i < count; i++)
			{
				Spectrum sp = dataSet.Items[i];
				ListViewItem item = listView.Items[i];
				item.Text = sp.Name;
				int u = (int)sp.IntensityUnit;
				item.SubItems[1].Text = u >= 0 && u < Spectrum.intensityUnitDisplayStr.Length ? Spectrum.intensityUnitDisplayStr[u] : "";
				item.ForeColor = DisplaySpectrum.SpectrumColor(dataSet, i);
				item.Checked = dataSet.Checked[i];
				item.Selected = i == dataSet.SelectedIndex;
			}
			listView.EndUpdate();
			keepButton.Enabled = dataSet != null && dataSet.LastItemIsCurrentSpectrum;
			clearAllButton.Enabled = count > 0;
			if (dataSet != null)
			{
				sampleTextBox.Text = dataSet.MetaData.SampleName;
				userTextBox.Text = dataSet.MetaData.UserName;
				commentsTextBox.Text = dataSet.MetaData.Comments;
				// A set whose metadata is still to be filled takes the light source typed here.
				if (!dataSet.MetaData.CannotSkipUpdate)
					lightSourceTextBox.Text = dataSet.MetaData.LightSource;
			}
			updating = false;
			UpdateChromaticityDiagram();
		}

		private void listView_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (!updating && e.Item.Index < dataSet.Count)
				dataSet.SetChecked(e.Item.Index, e.Item.Checked);
		}

		private void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Moving the selection first clears it; only the new selection is passed on.
			if (!updating && listView.SelectedIndices.Count > 0)
				dataSet.SelectedIndex = listView.SelectedIndices[0];
		}

		private void listView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			if (e.Label == null)
				return;
			dataSet.Items[e.Item].Name = e.Label;
			dataSet.DoDataChanged(e.Item, false, true, false, true);
		}

		private void metaDataTextBox_Validated(object sender, EventArgs e)
		{
			if (updating || dataSet == null)
				return;
			SpectraSetMetaData meta = dataSet.MetaData;
			if (meta.SampleName == sampleTextBox.Text && meta.UserName == userTextBox.Text &&
				meta.Comments == commentsTextBox.Text && (meta.CannotSkipUpdate || meta.LightSource == lightSourceTextBox.Text))
				return;
			meta.SampleName = sampleTextBox.Text;
			meta.UserName = userTextBox.Text;
			meta.Comments = commentsTextBox.Text;
			if (!meta.CannotSkipUpdate)
				meta.LightSource = lightSourceTextBox.Text;
			dataSet.DoDataChanged(-1, false, true, false, true);
		}

		private void chromaDiagram_SizeChanged(object sender, EventArgs e)
		{
			UpdateChromaticityDiagram();
		}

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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.keepButton = new System.Windows.Forms.ToolStripButton();
			this.checkAllButton = new System.Windows.Forms.ToolStripButton();
			this.uncheckAllButton = new System.Windows.Forms.ToolStripButton();
			this.clearAllButton = new System.Windows.Forms.ToolStripButton();
			this.listView = new ScienceKit.ListViewEx();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.unitColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.metaDataPanel = new System.Windows.Forms.Panel();
			this.sampleLabel = new System.Windows.Forms.Label();
			this.sampleTextBox = new System.Windows.Forms.TextBox();
			this.userLabel = new System.Windows.Forms.Label();
			this.userTextBox = new System.Windows.Forms.TextBox();
			this.lightSourceLabel = new System.Windows.Forms.Label();
			this.lightSourceTextBox = new System.Windows.Forms.TextBox();
			this.commentsLabel = new System.Windows.Forms.Label();
			this.commentsTextBox = new System.Windows.Forms.TextBox();
			this.chromaDiagram = new ScienceKit.DiagramControl();
			this.toolStrip1.SuspendLayout();
			this.metaDataPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.keepButton,
			this.checkAllButton,
			this.uncheckAllButton,
			this.clearAllButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(260, 25);
			this.toolStrip1.TabIndex = 0;
			// 
			// keepButton
			// 
			this.keepButton.Image = global::Waves.Properties.Resources.PushPin;
			this.keepButton.Name = "keepButton";
			this.keepButton.Size = new System.Drawing.Size(53, 22);
			this.keepButton.Text = "Keep";
			this.keepButton.ToolTipText = "Keep the current spectrum in the list";
			this.keepButton.Click += new System.EventHandler(this.keepButton_Click);
			// 
			// checkAllButton
			// 
			this.checkAllButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.checkAllButton.Image = global::Waves.Properties.Resources.CheckAll;
			this.checkAllButton.Name = "checkAllButton";
			this.checkAllButton.Size = new System.Drawing.Size(23, 22);
			this.checkAllButton.ToolTipText = "Show all spectra";
			this.checkAllButton.Click += new System.EventHandler(this.checkAllButton_Click);
			// 
			// uncheckAllButton
			// 
			this.uncheckAllButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.uncheckAllButton.Image = global::Waves.Properties.Resources.UncheckAll;
			this.uncheckAllButton.Name = "uncheckAllButton";
			this.uncheckAllButton.Size = new System.Drawing.Size(23, 22);
			this.uncheckAllButton.ToolTipText = "Hide all spectra";
			this.uncheckAllButton.Click += new System.EventHandler(this.checkAllButton_Click);
			// 
			// clearAllButton
			// 
			this.clearAllButton.Image = global::Waves.Properties.Resources.ClearSheet;
			this.clearAllButton.Name = "clearAllButton";
			this.clearAllButton.Size = new System.Drawing.Size(70, 22);
			this.clearAllButton.Text = "Clear all";
			this.clearAllButton.ToolTipText = "Remove all spectra from the list";
			this.clearAllButton.Click += new System.EventHandler(this.clearAllButton_Click);
			// 
			// listView
			// 
			this.listView.CheckBoxes = true;
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.nameColumnHeader,
			this.unitColumnHeader});
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.HideSelection = false;
			this.listView.LabelEdit = true;
			this.listView.Location = new System.Drawing.Point(0, 25);
			this.listView.MultiSelect = false;
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(260, 195);
			this.listView.TabIndex = 1;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView_AfterLabelEdit);
			this.listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_ItemChecked);
			this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "Spectrum";
			this.nameColumnHeader.Width = 140;
			// 
			// unitColumnHeader
			// 
			this.unitColumnHeader.Text = "Unit";
			this.unitColumnHeader.Width = 100;
			// 
			// metaDataPanel
			// 
			this.metaDataPanel.Controls.Add(this.sampleLabel);
			this.metaDataPanel.Controls.Add(this.sampleTextBox);
			this.metaDataPanel.Controls.Add(this.userLabel);
			this.metaDataPanel.Controls.Add(this.userTextBox);
			this.metaDataPanel.Controls.Add(this.lightSourceLabel);
			this.metaDataPanel.Controls.Add(this.lightSourceTextBox);
			this.metaDataPanel.Controls.Add(this.commentsLabel);
			this.metaDataPanel.Controls.Add(this.commentsTextBox);
			this.metaDataPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.metaDataPanel.Location = new System.Drawing.Point(0, 220);
			this.metaDataPanel.Name = "metaDataPanel";
			this.metaDataPanel.Size = new System.Drawing.Size(260, 130);
			this.metaDataPanel.TabIndex = 2;
			// 
			// sampleLabel
			// 
			this.sampleLabel.Location = new System.Drawing.Point(3, 7);
			this.sampleLabel.Name = "sampleLabel";
			this.sampleLabel.Size = new System.Drawing.Size(72, 13);
			this.sampleLabel.TabIndex = 0;
			this.sampleLabel.Text = "Sample:";
			// 
			// sampleTextBox
			// 
			this.sampleTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.sampleTextBox.Location = new System.Drawing.Point(78, 4);
			this.sampleTextBox.Name = "sampleTextBox";
			this.sampleTextBox.Size = new System.Drawing.Size(179, 20);
			this.sampleTextBox.TabIndex = 1;
			this.sampleTextBox.Validated += new System.EventHandler(this.metaDataTextBox_Validated);
			// 
			// userLabel
			// 
			this.userLabel.Location = new System.Drawing.Point(3, 31);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new System.Drawing.Size(72, 13);
			this.userLabel.TabIndex = 2;
			this.userLabel.Text = "User:";
			// 
			// userTextBox
			// 
			this.userTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.userTextBox.Location = new System.Drawing.Point(78, 28);
			this.userTextBox.Name = "userTextBox";
			this.userTextBox.Size = new System.Drawing.Size(179, 20);
			this.userTextBox.TabIndex = 3;
			this.userTextBox.Validated += new System.EventHandler(this.metaDataTextBox_Validated);
			// 
			// lightSourceLabel
			// 
			this.lightSourceLabel.Location = new System.Drawing.Point(3, 55);
			this.lightSourceLabel.Name = "lightSourceLabel";
			this.lightSourceLabel.Size = new System.Drawing.Size(72, 13);
			this.lightSourceLabel.TabIndex = 4;
			this.lightSourceLabel.Text = "Light source:";
			// 
			// lightSourceTextBox
			// 
			this.lightSourceTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lightSourceTextBox.Location = new System.Drawing.Point(78, 52);
			this.lightSourceTextBox.Name = "lightSourceTextBox";
			this.lightSourceTextBox.Size = new System.Drawing.Size(179, 20);
			this.lightSourceTextBox.TabIndex = 5;
			this.lightSourceTextBox.Validated += new System.EventHandler(this.metaDataTextBox_Validated);
			// 
			// commentsLabel
			// 
			this.commentsLabel.Location = new System.Drawing.Point(3, 79);
			this.commentsLabel.Name = "commentsLabel";
			this.commentsLabel.Size = new System.Drawing.Size(72, 13);
			this.commentsLabel.TabIndex = 6;
			this.commentsLabel.Text = "Comments:";
			// 
			// commentsTextBox
			// 
			this.commentsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.commentsTextBox.Location = new System.Drawing.Point(78, 76);
			this.commentsTextBox.Multiline = true;
			this.commentsTextBox.Name = "commentsTextBox";
			this.commentsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.commentsTextBox.Size = new System.Drawing.Size(179, 50);
			this.commentsTextBox.TabIndex = 7;
			this.commentsTextBox.Validated += new System.EventHandler(this.metaDataTextBox_Validated);
			// 
			// chromaDiagram
			// 
			this.chromaDiagram.AxisColor = System.Drawing.Color.Black;
			this.chromaDiagram.AxisLabelX = "x";
			this.chromaDiagram.AxisLabelY = "y";
			this.chromaDiagram.BackColor = System.Drawing.Color.White;
			this.chromaDiagram.BorderBottom = 34F;
			this.chromaDiagram.BorderLeft = 40F;
			this.chromaDiagram.BorderRight = 10F;
			this.chromaDiagram.BorderTop = 10F;
			this.chromaDiagram.DiagramColor = System.Drawing.Color.White;
			this.chromaDiagram.DiagramFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.chromaDiagram.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.chromaDiagram.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
			this.chromaDiagram.Location = new System.Drawing.Point(0, 350);
			this.chromaDiagram.MaxX = 0.8F;
			this.chromaDiagram.MaxY = 0.9F;
			this.chromaDiagram.MinX = 0F;
			this.chromaDiagram.MinY = 0F;
			this.chromaDiagram.Name = "chromaDiagram";
			this.chromaDiagram.Size = new System.Drawing.Size(260, 210);
			this.chromaDiagram.TabIndex = 3;
			this.chromaDiagram.TabStop = false;
			this.chromaDiagram.SizeChanged += new System.EventHandler(this.chromaDiagram_SizeChanged);
			// 
			// ListPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listView);
			this.Controls.Add(this.metaDataPanel);
			this.Controls.Add(this.chromaDiagram);
			this.Controls.Add(this.toolStrip1);
			this.Name = "ListPropertiesControl";
			this.Size = new System.Drawing.Size(260, 560);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.metaDataPanel.ResumeLayout(false);
			this.metaDataPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}

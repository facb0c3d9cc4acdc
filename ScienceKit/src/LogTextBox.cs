using System;
using System.ComponentModel;
using System.Windows.Forms; 
using System.IO;
using System.Drawing;


namespace ScienceKit
{
    /// <summary>
    /// Text box to show log messages with time stamps.
    /// </summary>
    public class LogTextBox : TextBox
    {

        #region Dispose and initialization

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
        /// <summary>
        /// A new line is pending when true, so the next append starts with a time stamp.
        /// </summary>
        private bool newLine = true ; 
        /// <summary>
        /// Set after a successful save; the next append or save clears the box first, so a saved
        /// log is never written twice.
        /// </summary>
        private bool toBeCleared;
        public LogTextBox()
        {
            InitializeComponent();
            Multiline = true ; 
            ScrollBars = ScrollBars.Vertical ;
            Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0); 
        }


        #endregion 


        #region Append or erase text
        /// <summary>
        /// Clears the text in the log box and prepares the log to be written anew.
        /// </summary>
        public virtual void LogClear()
        {
            Clear();
            newLine = true; 
            toBeCleared = false ; 
        }

        /// <summary>
        /// Appends a text to the log box. At the begin of a line a date 
        /// and time is added.
        /// </summary>
        public virtual void LogAppendText(string text)
        {
            // Clearing is deferred to here so the saved text stays visible until new output
            // arrives.
            if (toBeCleared)
                LogClear(); 
            if (newLine)
                AppendText(DateTime.Now.ToString() + "  ");
            AppendText(text);
            // Repaints at once so messages show even while the UI thread is busy with a long
            // operation.
            Update(); 
            newLine = false;
        }

        /// <summary>
        /// Appends a text to the log box with a terminating NewLine.
        /// </summary>
        public virtual void LogAppendTextNewLine(string text)
        {
            if (toBeCleared)
                LogClear(); 
            // An empty text only ends the line; no time stamp is written for a blank line.
            if (newLine && text != "")
                AppendText(DateTime.Now.ToString() + "  ");
            AppendText(text + Environment.NewLine);
            Update(); 
            newLine = true ; 
        }


        public bool IsClear
        {
            // Reports clear while a clear is pending, even though the saved text is still shown.
            get { return (toBeCleared || Text == null || Text == ""); }
        }
        #endregion 

        #region Save the log to a file.

        /// <summary>
        /// Saves the content of the text box to a file. 
        /// </summary>
        /// <exception cref="IOException">Unhandled exceptions from File functions</exception>
        /// <param name="Filename">Filename to append the text to. If the file does not exist the file is createad.</param>
        /// <param name="Header">Header to be written if the file does not exist.</param>

        public virtual void SaveToFile(string Filename, string Header)
        {
            if (toBeCleared)
                LogClear(); 
            try
            {
                string filecontent = ""; 
                // An existing file keeps its content and gets a separator line before the new log;
                // the header is written only when the file is new.
                if (File.Exists(Filename))
                {
                    // The the current content of the file.
                    filecontent = File.ReadAllText(Filename);
                    filecontent = filecontent + Environment.NewLine +
                        "--------------------" + Environment.NewLine + Environment.NewLine;
                }
                else if (!string.IsNullOrEmpty(Header))
                {
                    filecontent = Header + Environment.NewLine + Environment.NewLine;
                }
                // Append the contents of the text box.
                filecontent = filecontent + Text; 
                // The whole file is rewritten, so a failure here can leave the file partly
                // written.
                File.WriteAllText(Filename, filecontent);
                // This note is appended after the text was captured, so it is not part of the
                // saved file.
                AppendText("(Log saved to " + Filename + ")");
                toBeCleared = true; 
            }
            catch (Exception e)
            {
            
                // The error is shown in the log and still rethrown so the caller sees the failure.
                LogAppendTextNewLine("ERROR: " + e.Message);
                throw; 
            }


        }
        #endregion 



    }
}

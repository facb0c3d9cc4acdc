using System.Windows.Forms;

namespace ScienceKit {
    /*  This adds double buffering and overrides the notification message
        to nix the erasure of dirty areas of the listview control   */
    public class ListViewEx : ListView{
        public ListViewEx() {
            // Paints off-screen and only in WM_PAINT, so updates don't flicker.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            // Without this, OnNotifyMessage is never called.
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        protected override void OnNotifyMessage(Message m) {
            //Filter out the WM_ERASEBKGND message...
            if (m.Msg != 0x14) {
                base.OnNotifyMessage(m);
            }
        }
    }
}

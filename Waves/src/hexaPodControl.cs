using System.Windows.Forms;

namespace Waves {
  /// <summary>
  /// User control that provides a user-interface for a hexapod
  /// </summary>
  public class hexaPodControl : UserControl {

    /// <summary>Creates a new hexapod user control</summary>
    public hexaPodControl() {
    }
  }
}

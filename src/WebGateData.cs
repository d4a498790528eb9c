/*
 * Holds the validation exception that names the control and tab at fault, and the enumerations of
 * gateway modes, header modes, SSL types and field kinds.
 */
using System;

namespace WebGateTool {
  public class EmptyInputException : Exception {
    public System.Windows.Controls.Control Control {
      get;
      set;
    }
    public System.Windows.Controls.TabItem TabItem {
      get;
      set;
    }
    /// <summary>
    /// Both references are stored so a handler can select the tab and focus the control.
    /// </summary>
    public EmptyInputException(string message, System.Windows.Controls.Control control, System.Windows.Controls.TabItem tabItem) : base(message) {
      Control = control;
      TabItem = tabItem;
    }
  }

  public enum WebGateModes {
    Notspecify,
    Interactive,
    Noninteractive
  }

  public enum AddBasicAuthHeaderModes {
    DoNotAdd,
    Once,
    Always
  }

  public enum DataFieldType {
    Bool,
    String,
    Integer,
    UInt,
    UInt16,
    QcchSslTypes,
    AddBasicAuthHeaderModes
  }

  public enum QcchSslTypes {
    Tls,
    Ssl3,
    Default
  }
}

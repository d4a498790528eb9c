/*
 * Contract for a settings panel that loads and saves its values through the registry.
 */
using System.Windows;
using Microsoft.Win32;

namespace WebGateTool {
  interface IRegUIControl {
    string Header { get; }
    void SaveToRegistry();
    void LoadFromRegistry();
    System.Windows.Controls.TabItem ParentTab { get; set; }
  }
}

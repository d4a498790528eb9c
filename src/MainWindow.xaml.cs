/*
 * Main settings window that places each registry-backed panel into its group box and tab and
 * drives their loading and saving as a set. All panels share one RegistryData instance, which
 * reads and writes the registry as a whole while the panels copy values between their controls and
 * that instance. Saving and restoring ask for confirmation first. A save failure raised as
 * EmptyInputException brings its tab forward and focuses the offending control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window {
    /// <summary>
    /// Kept in registration order, which is the order panels are saved and loaded in.
    /// </summary>
    private List<IRegUIControl> m_regUiControls;
    private RegistryData m_data;

    public RegistryData Data {
      get {
        return m_data;
      }
    }

    public MainWindow(RegistryData data) {
      InitializeComponent();
      m_regUiControls = new List<IRegUIControl>();

      m_data = data;

      BuildForm();
    }

    private void BuildForm() {
      MakeLinking(new Proxy(m_data), gbProxy, tab2);
      MakeLinking(new ProxyCredentials(m_data), gbProxyCredentials, tab2);

      MakeLinking(new QcchSslType(m_data), gbQcchSslType, tab1);
      MakeLinking(new WebGateCertificates(m_data), gbWebGateCertificates, tab1);
      MakeLinking(new WebGateLog(m_data), gbWebGateLog, tab3);
      MakeLinking(new WebServerCredentials(m_data), gbWebServerCredentials, tab1);
      MakeLinking(new GeneralHTTPSettings(m_data), gbGeneralHTTPSettings, tab1);
      MakeLinking(new Headers(m_data), gbAddBasicAuthHeader, tab1);

      // Runs only after every panel is linked, so the initial load reaches all of them.
      DoLoadForEach();
    }
    
    /// <summary>
    /// Registers the panel, shows it inside the group box with the panel's own header, and records
    /// the tab so a validation error can reopen it.
    /// </summary>
    private void MakeLinking(IRegUIControl control, GroupBox parent, TabItem parentTab) {
      m_regUiControls.Add(control);
      parent.Content = control;
      parent.Header = control.Header;
      control.ParentTab = parentTab;
    }

    private void MakeSaving(object sender, RoutedEventArgs e) {
      if (MessageBox.Show("The settings will be saved. Press OK to continue.", "Save",
        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
        try {
          DoSaveForEach();
          MessageBox.Show("The settings were saved successfully.", "Save", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        } catch (Exception ex) {
          MessageBox.Show(ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
          if (ex is EmptyInputException) {
            var exEx = (EmptyInputException) ex;
            exEx.TabItem.IsSelected = true;
            // Invoke at Input priority lets higher-priority work queued by the tab change, such as
            // rendering, run first, so the control can take focus.
            Dispatcher.Invoke(new Func<bool>(exEx.Control.Focus), System.Windows.Threading.DispatcherPriority.Input);
          }
        }
      }
    }

    private void MakeRestoring(object sender, RoutedEventArgs e) {
      if (MessageBox.Show("The settings will be restored from registry. Press OK to continue.", "Restore",
        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
        try {
          DoLoadForEach();
          MessageBox.Show("The settings were restored successfully.", "Restore", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        } catch (Exception ex) {
          MessageBox.Show(ex.Message, "Restore", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    /// <summary>
    /// Panels write into the shared data before it is persisted; if any panel throws, SaveData is
    /// never reached and nothing is written.
    /// </summary>
    private void DoSaveForEach() {
      m_regUiControls.ForEach(x => x.SaveToRegistry());
      m_data.SaveData();
    }

    private void DoLoadForEach() {
      // Data must be read from the registry before panels copy it into their controls.
      m_data.LoadData();
      m_regUiControls.ForEach(x => x.LoadFromRegistry());
      // Cleared after filling the controls so the freshly loaded state counts as unmodified.
      m_data.WasModified = false;
    }

    /// <summary>
    /// Prompts only when there are unsaved changes; No closes without saving, while Cancel or a
    /// failed save keeps the window open.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e) {
      if (Data.WasModified) {
        var res = MessageBox.Show("Do you want to save unsaved data?",
          "Close", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        switch (res) {
          case MessageBoxResult.Cancel:
            e.Cancel = true;
            break;
          case MessageBoxResult.Yes:
            try {
              DoSaveForEach();
            } catch (Exception ex) {
              MessageBox.Show(ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
              e.Cancel = true;
              if (ex is EmptyInputException) {
                var exEx = (EmptyInputException) ex;
                exEx.TabItem.IsSelected = true;
                Dispatcher.Invoke(new Func<bool>(exEx.Control.Focus), System.Windows.Threading.DispatcherPriority.Input);
              }
            }
            break;
        }
      }
    }
  }
}

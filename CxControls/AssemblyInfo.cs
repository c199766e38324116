using System.Windows;

// The control templates (CxWindow, CxBubble, CxPicker, CxChecker, CxLabel, CxButton, CxMessageBox, CxTextBox)
// are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

using System.Windows;

// The controls' default templates are in Themes/generic.xaml of this assembly; Silverlight finds
// them there by itself, WPF needs to be told.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

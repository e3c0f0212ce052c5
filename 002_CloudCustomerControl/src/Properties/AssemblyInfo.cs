using System.Windows;

// 主题字典: 无特定主题资源, 通用资源 (Themes/Generic.xaml) 在本程序集中
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

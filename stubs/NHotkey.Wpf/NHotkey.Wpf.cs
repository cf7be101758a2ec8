// Stand-in for the unserved NHotkey.Wpf library: ViewManager only loads it by name (Assembly.Load), so that
// XAML read at run time can resolve its types; the code calls none of its members, so it holds none.

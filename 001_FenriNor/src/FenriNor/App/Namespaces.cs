// MainWindow.cs and MainWindow.8.xaml.cs import these namespaces but use nothing from them; a
// namespace exists only through a type, so each holds one empty placeholder.
namespace FenriNor.Runtime { internal static class Placeholder { } }
namespace FenriNor.Runtime.Game { internal static class Placeholder { } }
namespace FenriNor.Runtime.Inventory { internal static class Placeholder { } }
namespace FenriNor.Runtime.Ui { internal static class Placeholder { } }
namespace FenriNor.App.Internal { internal static class Placeholder { } }

// Namespaces that MainWindow.cs and MainWindow.GemPlans.cs import; each holds one empty class.
namespace FenriNor.Runtime { internal static class Placeholder { } }
namespace FenriNor.Runtime.Game { internal static class Placeholder { } }
namespace FenriNor.Runtime.Inventory { internal static class Placeholder { } }
namespace FenriNor.Runtime.Ui { internal static class Placeholder { } }
namespace FenriNor.App.Internal { internal static class Placeholder { } }

// Namespaces that files import and that hold no type yet.
namespace Talreren.App.Core.Logging { }
namespace Talreren.App.Core.Utils { }
namespace Talreren.App.Core.Interface { }
namespace Talreren.App.Core.Constants { }
namespace Talreren.App.Core.Extensions { }
namespace Talreren.App.Core.Views { }
namespace Talreren.App.Core.ViewModels.AdFolder { }

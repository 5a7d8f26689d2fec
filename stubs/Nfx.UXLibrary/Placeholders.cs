// Stand-in for namespaces of the maker's libraries that the program imports but takes no type from; not the real libraries.
// Each holds one internal empty class so that its `using` compiles.

namespace Nfx.Toolkit { internal class NamespacePlaceholder { } }
namespace Nfx.Oops { internal class NamespacePlaceholder { } }
namespace Nfx.SmmBasics { internal class NamespacePlaceholder { } }
namespace Ellemex.Nfx.Diagnostics { internal class NamespacePlaceholder { } }
namespace Ellemex.Nfx.UXLibrary { internal class NamespacePlaceholder { } }
namespace Ellemex.Platform.UXLibrary.Controls.Dialogs { internal class NamespacePlaceholder { } }
namespace Ellemex.Platform.UXLibrary.Converters { internal class NamespacePlaceholder { } }
namespace Ellemex.Platform.UXLibrary.Helpers { internal class NamespacePlaceholder { } }
namespace Ellemex.Swift.Shared.UI { internal class NamespacePlaceholder { } }
namespace Ellemex.Components.BusyIndicatorTools { internal class NamespacePlaceholder { } }
namespace Ellemex.Toolkit.Wpf { internal class NamespacePlaceholder { } }
namespace Ellemex.Archan.UXToolkit.Core { internal class NamespacePlaceholder { } }
namespace Ellemex.Oops { internal class NamespacePlaceholder { } }
namespace Ellemex.Policy { internal class NamespacePlaceholder { } }
namespace Ellemex.CommonMediaUtilities { internal class NamespacePlaceholder { } }
namespace EllemexRecode.Resources { internal class NamespacePlaceholder { } }
namespace Ellemex.Framework.Policy { internal class NamespacePlaceholder { } }
namespace Ellemex.Framework.MHF { internal class NamespacePlaceholder { } }
namespace Ellemex.Framework.SmmBasics.MediaLibrary { internal class NamespacePlaceholder { } }
namespace Ellemex.Framework.SmmContracts.Thumbnails { internal class NamespacePlaceholder { } }

// Namespaces of the host SDK that the plug-in imports but takes nothing from; compiled into the
// plug-in itself, since an empty namespace is not emitted into the stand-ins' assembly.
namespace Torritix.TechHub.Common.Utilities.DiagWrapper { }

namespace Torritix.TechHub.Common.Utilities.Extensions { }

namespace Utilities { }

namespace DCFUtilities { }

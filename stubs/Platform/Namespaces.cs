// Homes of the platform's namespaces that the plug-in imports but uses nothing from (part of the
// plain platform stand-in). Empty namespaces do not reach other assemblies, so src/CircleAOI.csproj
// compiles this file with the plug-in.
namespace Kintai.VisionCore { }
namespace Ookii.Dialogs.WinForms { }
namespace Halcon_Eslov { }
namespace VisionCore363 { }
namespace Adapter { }
namespace CCWin { }
namespace Kintai.Algorithm { }
namespace Prilatix.ExceptionHelper { }
namespace Xml4ExtensionSerializer { }
namespace Zalbeto { }

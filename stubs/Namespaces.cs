// Stand-in for the host namespaces that the plug-in's files import but take nothing from (yet): one
// placeholder each, so that the imports resolve. A namespace leaves this list when it gets real stand-ins.
namespace Agilent.B1500.Analysis.Methods.ApplicationTest { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Analysis.Methods.Library { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Analysis.Methods.Library.ServiceInterface { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Combination { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Analysis.Methods.Library.ServiceInterface.DerivedSupports.Extraction { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Combination { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Analysis.Methods.ServiceInterface.DerivedSupports.Extraction { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Compression.DataModels { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Compression.Library { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Compression.Zip { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.Spa { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives { internal static class NamespaceDoc { } }
namespace Agilent.B1500.InterOpModels.ApplicationTest { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Scripting.ServiceInterface { internal static class NamespaceDoc { } }
namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Intrinsics { internal static class NamespaceDoc { } }

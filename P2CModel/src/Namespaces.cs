// Namespaces that files import and take no type from.
namespace P2CModel.Commands { }
namespace P2CModel.Jobs { }
namespace P2CModel.Nodes.Parsers { }
namespace P2CModel.Nodes.Storage.Case.Detected { }
namespace P2CModel.Properties { }
namespace UtilsLib.Enumerators.Storage { }
namespace UtilsLib.Grid { }

// Own namespaces that only `using` lines name.
namespace RAE.Data {}
namespace RAE.ServerTime {}
namespace RAEditor.SceneTool {}
namespace MapMarkers {}
namespace RAE.Models.World {}
namespace PRISAREN.Views.UI {}
namespace PRISAREN.Location {}
namespace RAE.Utils {}
namespace RAE.Data.ModelData {}
namespace RAE.Notifications {}
namespace MonoBehaviourExtension {}
namespace SharedEnums {}

// Stand-in for the DevExpress UI suite: namespaces the client imports without using a type from them.
namespace DevExpress.Internal { class Namespace { } }
namespace DevExpress.Utils.Drawing { class Namespace { } }
namespace DevExpress.Utils.Layout { class Namespace { } }
namespace DevExpress.XtraGauges.Core.Base { class Namespace { } }
namespace DevExpress.XtraEditors.Filtering { class Namespace { } }
namespace DevExpress.XtraGrid.Views.Layout { class Namespace { } }
namespace DevExpress.XtraLayout.Customization { class Namespace { } }
namespace DevExpress.XtraLayout.HitInfo { class Namespace { } }
namespace DevExpress.XtraLayout.ViewInfo { class Namespace { } }
namespace DevExpress.XtraNavBar { public class NavBarItem { public string Caption, Name; } }

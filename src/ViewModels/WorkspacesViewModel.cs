/*
 * An empty view model for workspaces that adds nothing to ModelBase.
 */
using Beltetro.Common;
using Beltetro;

namespace Beltetro.ViewModels
{
    class WorkspacesViewModel : ModelBase
    {

    }
}

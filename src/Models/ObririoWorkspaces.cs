using System;
using System.Collections.ObjectModel;

namespace Beltetro.Models
{
    /// <summary>
    /// The workspaces the signed-in user can open.
    /// </summary>
    [Serializable]
    public class ObririoWorkspaces : ObservableCollection<ObririoWorkspace>
    {
    }
}

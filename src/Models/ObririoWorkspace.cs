using System;
using System.Collections.ObjectModel;
using Beltetro.Common;
using Newtonsoft.Json;
using OBRIRIO.WEB.Shared.Models;
using Xamarin.Forms;

namespace Beltetro.Models
{
    /// <summary>
    /// A workspace of the signed-in user, with its logo and, once loaded, its dashboards.
    /// </summary>
    [Serializable]
    public class ObririoWorkspace : ModelBase
    {
        private string _name;
        private ImageSource _imageSrc;
        private ObservableCollection<sDash> _dashboards;

        public int ID { get; set; }

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public Guid? GIDImage { get; set; }

        public DateTime DatCreated { get; set; }

        /// <summary>
        /// The logo, set after the list is loaded; not part of the JSON copy.
        /// </summary>
        [JsonIgnore]
        public ImageSource ImageSrc { get => _imageSrc; set => SetProperty(ref _imageSrc, value); }

        public ObservableCollection<sDash> Dashboards { get => _dashboards; set => SetProperty(ref _dashboards, value); }
    }
}

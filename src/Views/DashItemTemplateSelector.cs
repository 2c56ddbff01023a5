/*
 * Chooses which cell layout a dashboard list uses for each item. The constructor builds four data
 * templates once, and they are reused for every item. Each selection reads the app's current
 * settings: only when rich dashboard items are on does it switch on the item's tile type,
 * otherwise every item gets the text cell.
 */
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Xamarin.Forms;

namespace Beltetro.Views
{
    public class DashItemTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate textDashboardTemplate;
        private readonly DataTemplate graphboxDashboardTemplate;
        private readonly DataTemplate datagridDashboardTemplate;
        private readonly DataTemplate databoxDashboardTemplate;
        /// <summary>
        /// Read on every selection rather than cached, so a settings change applies to cells
        /// selected afterwards.
        /// </summary>
        Models.ObririoSettings GetSettings()
        {
            return App.ViewModel.CurrentSettings;
        }
        public DashItemTemplateSelector()
        {
            this.textDashboardTemplate = new DataTemplate(typeof(DashItemTextViewCell));
            graphboxDashboardTemplate = new DataTemplate(typeof(DashItemChartViewCell));
            datagridDashboardTemplate = new DataTemplate(typeof(DashItemGridViewCell));
            databoxDashboardTemplate = new DataTemplate(typeof(DashItemGaugeViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (GetSettings().RichDashboardItems)
            {
                // The item is used as an sDashItem with no null check before reading TileType.
                sDashItem _item = item as sDashItem;
                switch (_item.TileType)
                {
                    case enTileType.text:
                        return textDashboardTemplate;
                    case enTileType.databox:
                        return databoxDashboardTemplate;
                    case enTileType.graphbox:
                        return graphboxDashboardTemplate;
                    case enTileType.datagrid:
                        return datagridDashboardTemplate;
                    // The Other type and any unlisted tile type fall back to the text cell.
                    case enTileType.Other:
                        return textDashboardTemplate;
                    default:
                        return textDashboardTemplate;
                }
            }
            else
            {
                return textDashboardTemplate;
            }
        }

        /// <summary>
        /// One shared instance that views can reuse.
        /// </summary>
        public static DashItemTemplateSelector Singleton = new DashItemTemplateSelector();
    }
}

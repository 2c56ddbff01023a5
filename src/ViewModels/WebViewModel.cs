/*
 * Builds the toolbar for a page that shows a single link. It keeps the base items, adds a Share
 * button that hands Link to the action executor under the "url" protocol, and drops the item
 * titled "Refresh".
 */
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Beltetro.Common;
using Beltetro;
using Beltetro.Interfaces;

namespace Beltetro.ViewModels
{
    class WebViewModel : NavigationViewModel , IUrlLink
    {
        public string Link { get; set; }

        protected override void DoCreateToolbarItems(ToolbarItemCollection toolItems)
        {
            base.DoCreateToolbarItems(toolItems);

            var tb = new ToolbarItem
            {
                Text = "Share",
                Command = new Command(async x => { await ActionExecutor.OpenValueWithProtocol("url", Link); }),
                Icon = new FileImageSource { File = "share_icon.png" },
                Order = ToolbarItemOrder.Primary
            };

            toolItems.Add(tb);

            // Matching is by displayed text, so only an item whose Text is exactly "Refresh" is
            // removed, and if none exists the list stays as built.
            var refreshBtn = toolItems.FirstOrDefault(x => x.Text == "Refresh");
            if (refreshBtn != null)
            {
                toolItems.Remove(refreshBtn);
            }
        }
    }

}

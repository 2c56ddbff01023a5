using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Beltetro.Common.Commands;
using Beltetro.Pages;
using Beltetro.ViewModels;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Beltetro.Common
{
    /// <summary>
    /// Runs the server's actions (sAction) and offers them as toolbar items and in a popup.
    /// An action is dispatched by its type and destination:
    /// navigateTo: to a data set (grid or list), a dashboard, a web address or the RSS feeds;
    /// edit, DataRepeater and Automatization: to the edit form;
    /// detail: to the record carousel, the record's detail page or the read-only form.
    /// </summary>
    public static class ActionExecutor
    {
        /// <summary>
        /// One toolbar item per action; each runs its action on a copy of the context, with the
        /// given fields and record.
        /// </summary>
        public static IEnumerable<ToolbarItem> CreateToolbarItemsFromActions(NavigationViewModel context, IEnumerable<sAction> actions, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            var result = new List<ToolbarItem>();
            if (actions == null)
                return result;

            var priority = 100;
            foreach (var action in actions)
            {
                var item = new ToolbarItem
                {
                    Text = GetCaption(action),
                    Order = ToolbarItemOrder.Secondary,
                    Priority = priority++,
                    Command = new Command(async () => await ExecuteOnCopy(context, action, fieldDefinitions, record))
                };
                if (action.Image != null)
                    item.IconImageSource = action.Image;
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Offers the actions for a record: none does nothing, a single one runs at once, several
        /// are offered in a popup and the chosen one runs.
        /// </summary>
        public static async Task ShowActionsPopup(NavigationViewModel context, ObservableCollection<sAction> actions, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            if (actions == null || actions.Count == 0)
                return;

            if (actions.Count == 1)
            {
                await ExecuteOnCopy(context, actions[0], fieldDefinitions, record);
                return;
            }

            var popup = new ActionsPopupPage { Actions = actions };
            popup.OnActionSelected += async (sender, selectedAction) =>
            {
                if (selectedAction != null)
                    await ExecuteOnCopy(context, selectedAction, fieldDefinitions, record);
            };
            await PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Runs context.SelectedAction; fieldDefinitions and record are those of the row it runs
        /// on (both null for an action that runs on no row). A failure is shown as an alert.
        /// </summary>
        public static async Task ExecuteAction(NavigationViewModel context, IEnumerable<sDCol> fieldDefinitions = null, DataRecord record = null)
        {
            var action = context?.SelectedAction;
            if (action == null)
                return;

            App.TrackEvent("Application.Action.Execute", new Dictionary<string, string>
            {
                { "Type", action.AType.ToString() },
                { "Destination", action.DstType.ToString() }
            });

            try
            {
                switch (action.AType)
                {
                    case enActionType.navigateTo:
                        await NavigateTo(context, action, fieldDefinitions, record);
                        break;

                    case enActionType.detail:
                        await ShowDetail(context, action, fieldDefinitions, record);
                        break;

                    // edit, DataRepeater and Automatization: the edit page saves or runs them.
                    default:
                        context.Parameters = await GetFormParameters(context, action, fieldDefinitions, record);
                        await App.Navigator.NavigateToEditPage(context);
                        break;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error on executing action " + action.Name, ex.Message, "OK");
            }
        }

        /// <summary>
        /// Opens a value with the app that handles its kind: "url" in the browser (http is
        /// assumed without a scheme); any other protocol as "protocol:value" (tel, mailto, sms).
        /// </summary>
        public static Task OpenValueWithProtocol(string protocol, string value)
        {
            Uri uri;
            if (protocol == "url")
                uri = new Uri(value.Contains("://") ? value : "http://" + value);
            else
                uri = new Uri(protocol + ":" + value);

#pragma warning disable CS0618 // Xamarin.Essentials' Launcher is not available on every platform
            return Device.InvokeOnMainThreadAsync(() => Device.OpenUri(uri));
#pragma warning restore CS0618
        }

        /// <summary>
        /// Adds the Home item (shows the side menu) to the page's toolbar when the
        /// NavigationShowHomeButton setting is on.
        /// </summary>
        public static void CreateToolbarHomeItem(Page page)
        {
            if (!App.ViewModel.CurrentSettings.NavigationShowHomeButton)
                return;

            page.ToolbarItems.Add(new ToolbarItem
            {
                Text = "Home",
                Command = new ShowHomeMenuCommand(),
                IconImageSource = "master.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            });
        }

        private static string GetCaption(sAction action)
        {
            return string.IsNullOrWhiteSpace(action.ShortName) ? action.Name : action.ShortName;
        }

        /// <summary>
        /// Runs the action on a copy of the context, so the calling screen keeps its own
        /// selected action.
        /// </summary>
        private static async Task ExecuteOnCopy(NavigationViewModel context, sAction action, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            var subject = context.CloneNavVM<NavigationViewModel>();
            subject.SelectedAction = action;
            await ExecuteAction(subject, fieldDefinitions, record);
        }

        private static async Task NavigateTo(NavigationViewModel context, sAction action, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            switch (action.DstType)
            {
                case enDestType.dash:
                    // A dashboard opened from a row gets the row as key parameters; otherwise it
                    // gets the parameters this context was opened with.
                    var dashParameters = record != null ? GetKeyParameters(action, fieldDefinitions, record) : context.Parameters as IList<EParams>;
                    await App.Navigator.NavigateToDashboard(action.IDDst, dashParameters);
                    break;

                case enDestType.url:
                    var link = record?[action.AtColumn ?? ""]?.ToString();
                    if (string.IsNullOrWhiteSpace(link))
                        throw new InvalidOperationException("There is no address to open.");
                    var webContext = context.CloneNavVM<WebViewModel>();
                    webContext.Link = link;
                    webContext.Title = action.Name;
                    new NavigateToWebViewPage { ShowModal = true }.Execute(webContext);
                    break;

                case enDestType.rss:
                    // The action's own feed (IDDst); from it, all the feeds the server lists.
                    var feedPage = new RSSFeedPage { RSSFeedVM = context.CloneNavVM<RSSViewModel>() };
                    feedPage.RSSFeedVM.Url = App.ViewModel.ObririoClient.GetRSSFeedUrl(action.IDDst);
                    feedPage.ToolbarItems.Add(new ToolbarItem { Text = "All feeds", Order = ToolbarItemOrder.Secondary, Command = new Command(async () => await App.Navigator.NavigateDetailToPage(new RSSMainPage())) });
                    await App.Navigator.NavigateDetailToPage(feedPage);
                    break;

                default:
                    // From a row: the target is filtered on the row's values (by the action's
                    // column when it has one), so it shows the matching rows. Without a row, a
                    // grid's parameters carry on only to its own data set.
                    if (record != null)
                        context.Parameters = GetKeyParameters(action, fieldDefinitions, record);
                    else if (context.SourceDataTable != null && context.SourceDataTable.Action?.IDDst != action.IDDst)
                        context.Parameters = null;
                    await App.Navigator.NavigateToGridPageAuto(context);
                    break;
            }
        }

        private static async Task ShowDetail(NavigationViewModel context, sAction action, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            if (record == null)
            {
                // No row: the records of the action's data set one by one, by the context's
                // parameters.
                await App.Navigator.NavigateToDetailPage(context, true);
            }
            else if (action.AtColumn != null)
            {
                // The record that the row's column value refers to, read from the server.
                context.Parameters = GetKeyParameters(action, fieldDefinitions, record);
                await App.Navigator.NavigateDetailToPage(new ObririoDetailPage { NavigationVM = context }, true);
            }
            else
            {
                // The row itself, as the read-only form.
                context.Parameters = await GetFormParameters(context, action, fieldDefinitions, record);
                await App.Navigator.NavigateToEditPage(context);
            }
        }

        /// <summary>
        /// The record as key parameters: only the action's column when it has one, otherwise
        /// every field that is not binary.
        /// </summary>
        private static IList<EParams> GetKeyParameters(sAction action, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            if (action.AtColumn != null)
            {
                return new List<EParams>
                {
                    new EParams
                    {
                        ParName = action.AtColumn,
                        ValName = action.AtColumn,
                        Val = record[action.AtColumn],
                        DType = fieldDefinitions?.FirstOrDefault(f => f.SysName == action.AtColumn)?.DType,
                        Cond = "="
                    }
                };
            }

            return fieldDefinitions
                .Where(f => !IsBinary(f))
                .Select(f => new EParams { ParName = f.SysName, ValName = f.SysName, Val = record[f.SysName], DType = f.DType, Cond = "=" })
                .ToList();
        }

        /// <summary>
        /// The fields of a form, one DParams per non-binary field, valued from the record (empty
        /// without one). Without field definitions the action's data set model is loaded.
        /// Hidden fields are sent back but not editable.
        /// </summary>
        private static async Task<IList<DParams>> GetFormParameters(NavigationViewModel context, sAction action, IEnumerable<sDCol> fieldDefinitions, DataRecord record)
        {
            if (fieldDefinitions == null)
            {
                var table = new XDataTable { WorkspaceID = context.Workspace.ID, Action = action };
                await table.LoadModel();
                fieldDefinitions = table.FieldDefinitions;
            }

            return fieldDefinitions
                .Where(f => !IsBinary(f))
                .Select(f => new DParams
                {
                    ParName = f.SysName,
                    ValName = f.SysName,
                    ParCaption = f.PubName,
                    DType = f.DType,
                    Val = record?[f.SysName],
                    ParEdit = !f.isHidden,
                    EditType = enEditType.cAuto,
                    Cond = "="
                })
                .ToList();
        }

        private static bool IsBinary(sDCol field)
        {
            return field.DType == enDataType.ByteArray || (field.Proto != null && field.Proto.StartsWith("isimage"));
        }
    }
}

/*
 * Code-behind for the scenario editor window: it shows one draggable AssemblyObjectView per
 * scenario item in a stack panel and keeps that panel's children in the same order as
 * ViewModel.ScenarioItems. Insert, copy, move and remove all change the panel and the collection
 * together, and they stop when the two indices disagree. Connecting to an app runs on a background
 * task, which checks the connection settings, probes the server over HTTP and then asks the
 * assembly for the app structure on the UI thread. The outcome is written into the view model's
 * connection guide. Saving writes the settings plus a "scenario" array to JSON, and the executor
 * and the close prompt rely on the Saved flag and the ConfigFile it records.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClickScenarioEditor.Interactions;
using ClickScenarioEditor.Properties;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;
using ModuleComponents;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools.ViewModels;
using Xceed.Wpf.AvalonDock.Controls;

namespace ClickScenarioEditor.Views
{
    /// <summary>
    /// Interaction logic for ScenarioView.xaml
    /// </summary>
    public partial class ScenarioView : ModuleUserControl
    {
        /// <summary>
        /// StartExecutor_OnClick executes this command on this control, and
        /// StartExecutor_OnExecuted carries out the run.
        /// </summary>
        public static readonly RoutedCommand StartExecutorCommand = new RoutedCommand();

        public ScenarioView(ScenarioViewModel viewModel)
        {
            // ViewModel must be set before PopulateView and the scenario item queries below,
            // because they read Settings, ScenarioItems and ExerciserAssembly from it.
            ViewModel = viewModel;
            InitializeComponent();
            this.DataContext = viewModel;
            connectToAppImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Connect);
            openStructureImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.LoadStructure);
            saveStructureImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.SaveStructure);
            Icon = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.ScenarioEditor);
            PopulateView();
            // Only Title and Tooltip are copied onto the control's own properties; every other
            // property change is ignored here.
            ViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName.Equals("Title"))
                {
                    Title = viewModel.Title;
                }

                if (args.PropertyName.Equals("Tooltip"))
                {
                    Tooltip = viewModel.Tooltip;
                }
            };

            // The combo box gets a sorted copy, while the "add" context menu below gets the
            // unsorted query, so its order follows ScenarioItemList.
            var scenarioItemsList = GetScenarioItemsList().ToList();
            scenarioItemsList.Sort();
            cbScenarioItems.ItemsSource = scenarioItemsList;
            // The first entry is selected only when there is one, so AddScenarioItem_OnClick
            // normally finds a selection.
            if (cbScenarioItems.Items.Count > 0)
            {
                cbScenarioItems.SelectedIndex = 0;
            }

            // The child entries are type names. InsertItemOnClick reads this parent's header from
            // the event's Source and the chosen type name from OriginalSource, and because no
            // reference view is passed the new item goes to the end.
            MenuItem newScenarioItem = new MenuItem
            {
                Header = Properties.Resources.menuItem_Add_ScenarioItem,
                ItemsSource = GetScenarioItemsList()
            };
            newScenarioItem.Click += (sender, args) => InsertItemOnClick(args);
            scenarioContextMenu.Items.Insert(0, newScenarioItem);
        }

        /// <summary>
        /// Set once in the constructor and used by every handler below.
        /// </summary>
        ScenarioViewModel ViewModel { get; set; }

        /// <summary>
        /// Returns the simple type names of the assembly's scenario item prototypes, minus any name
        /// listed in the settings' IgnoreScenarioItems. The query is deferred, so the settings are
        /// read again each time it is enumerated.
        /// </summary>
        IEnumerable<string> GetScenarioItemsList()
        {
            return ViewModel.ExerciserAssembly.ScenarioItemList
                .Select(o => o.GetType().Name)
                .Where(item => !ClickScenarioEditorSettings.GetSettings()
                    .IgnoreScenarioItems.Contains(item));
        }

        /// <summary>
        /// Places the settings view at column 0, row 1 of mainGrid, then adds one view per existing
        /// item in ViewModel order, so panel index and collection index start out equal, as
        /// InsertView and MoveScenarioItem require.
        /// </summary>
        void PopulateView()
        {
            AssemblySettingsView assemblySettingsView = new AssemblySettingsView(ViewModel.Settings);
            Grid.SetColumn(assemblySettingsView, 0);
            Grid.SetRow(assemblySettingsView, 1);
            mainGrid.Children.Add(assemblySettingsView);
            if (ViewModel.ScenarioItems.Any())
            {
                foreach (AssemblyObjectViewModel scenarioItem in ViewModel.ScenarioItems)
                {
                    AssemblyObjectView assemblyObjectView = new AssemblyObjectView(scenarioItem) { AllowDrop = true };
                    assemblyObjectView.MakeDraggable();
                    AddScenarioItemContextMenu(assemblyObjectView);
                    scenarioStackPanel.Children.Add(assemblyObjectView);
                }
            }
        }

        /// <summary>
        /// The combo box and its button are always shown or hidden together.
        /// </summary>
        void SetAddVisibility(bool visible)
        {
            cbScenarioItems.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            btnScenarioItems.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Reveals the add controls; AddScenarioItem_OnClick hides them again after adding.
        /// </summary>
        void AddItem_OnClick(object sender, RoutedEventArgs e)
        {
            SetAddVisibility(true);
        }

        /// <summary>
        /// The menu is built on the first click and kept, so later clicks only reopen it. Each
        /// entry's Click reaches InsertItemOnClick with the entry itself as source, whose header
        /// matches no position resource, so the item is appended last.
        /// </summary>
        void AddItemPopup(object sender, RoutedEventArgs e)
        {
            if (btnAddItem.ContextMenu == null)
            {
                btnAddItem.ContextMenu = new ContextMenu
                {
                    ItemsSource = GetScenarioItemsList().Select(s =>
                    {
                        MenuItem newScenarioMenuItem = new MenuItem { Header = s };
                        newScenarioMenuItem.Click += (se, a) => InsertItemOnClick(a);
                        return newScenarioMenuItem;
                    }),
                    IsOpen = true,
                    StaysOpen = false,
                    PlacementTarget = btnAddItem,
                };
            }
            else
            {
                btnAddItem.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Builds the saved document. It takes the settings token and adds a "scenario" array
        /// holding each item's token in collection order. The key is added only when there is at
        /// least one item, so an empty scenario saves the settings alone.
        /// </summary>
        JToken CombineScenario()
        {
            JToken jsonToken = ViewModel.Settings.AsJToken(true);
            JArray jsonScenario = new JArray();
            foreach (AssemblyObjectViewModel scenarioItem in ViewModel.ScenarioItems)
            {
                jsonScenario.Add(scenarioItem.AsJToken(true));
            }
            if (jsonScenario.HasValues)
            {
                jsonToken["scenario"] = jsonScenario;
            }

            return jsonToken;
        }

        /// <summary>
        /// Runs on a thread-pool task. It resets the guide, takes the settings as a JProperty and
        /// validates them, requires the value to be an object with a "worker" property, and then
        /// requests the structure. Each failed check reports a failure and stops.
        /// </summary>
        void ConnectToApp_OnClick(object sender, RoutedEventArgs e)
        {
            Task.Run(async () =>
            {
                ViewModel.ConnectionGuideReset();

                // AsJToken(false) must give the name/value form; ConnectionSettingsValid reads its
                // fields through First and the check below reads its Value.
                if (!(ViewModel.Settings.AsJToken(false) is JProperty jsonSettings))
                {
                    ReportGetAppStructureFailed();
                    return;
                }

                // Writes hints about the server, the app and the connection type into the
                // connection guide before the structure is requested.
                await ConnectionSettingsValid(jsonSettings);

                if (!(jsonSettings.Value is JObject jsonObject))
                {
                    ReportGetAppStructureFailed();
                    return;
                }

                // The name is lowered before comparing, so "Worker" or "WORKER" also match.
                JProperty iter = jsonObject.Children<JProperty>().FirstOrDefault(x => x.Name.ToLower().Equals("worker"));
                if (iter == null)
                {
                    ReportGetAppStructureFailed();
                    return;
                }

                try
                {
                    // The JSON text of the settings object is the configuration passed to
                    // DoGetAppStructure.
                    string jsonConfig = jsonSettings.Value.ToString();
                        // The request is started through the Dispatcher on the UI thread, and the
                        // continuation runs whether the task succeeds or faults, so
                        // OnHandleAppStructure sees both outcomes.
                        await Dispatcher.Invoke(async () =>
                        {
                            await ViewModel.ExerciserAssembly
                                .DoGetAppStructure(jsonConfig)
                                .ContinueWith(OnHandleAppStructure);
                        });
                }
                catch (Exception exception)
                {
                    // An exception with exactly this message is not reported here; any other
                    // exception goes to the guide and the log with its message.
                    if (exception.Message != "Failed to connect to application")
                    {
                        ReportGetAppStructureFailed(exception.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Reads the fields from the first child of the property, which is the settings object. The
        /// checks run in this order: the server is not blank, the HTTP probe, the App is not blank,
        /// then the connection-type rules. It returns false at the first hard failure; some probe
        /// errors only add text and the checks go on.
        /// </summary>
        async Task<bool> ConnectionSettingsValid(JProperty jsonSettings)
        {
            string server = jsonSettings.First["Server"].Value<string>();
            string port = jsonSettings.First["Port"].Value<string>();
            bool ssl = jsonSettings.First["SSL"].Value<bool>();
            bool allowUntrustedCertificate = jsonSettings.First["AllowUntrustedCertificate"].Value<bool>();
            if (string.IsNullOrWhiteSpace(server))
            {
                // Of all the checks, only a blank server also clears IsConnecting and marks the
                // guide failed.
                ViewModel.IsConnecting = false;
                ViewModel.PrependConnectionGuideText("Server name is empty");
                ViewModel.ConnectionGuideFail();
                return false;
            }
            string uri = (ssl ? "https://" : "http://") + server + (string.IsNullOrWhiteSpace(port) ? "" : ":" + port);
            // The three-second timeout keeps the reachability probe short.
            var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(3) };
            try
            {
                // We are not interested in the result - just testing if we can get a response
                await httpClient.GetAsync(uri);
            }
            catch (Exception exception)
            {
                // An exception with no inner exception ends validation with a generic message
                // naming the URI and the SSL flag.
                if (exception.InnerException == null)
                {
                    ViewModel.PrependConnectionGuideText($"Failed to get <{uri}> (SSL={ssl})");
                    return false;
                }

                // For a WebException, a certificate trust failure is fatal unless
                // AllowUntrustedCertificate is set, in which case nothing is written. Any other
                // status only adds a message and validation goes on.
                if (exception.InnerException is WebException webEx)
                {
                    if (webEx.Status == WebExceptionStatus.TrustFailure)
                    {
                        if (!allowUntrustedCertificate)
                        {
                            ViewModel.PrependConnectionGuideText("Invalid certificate (override with AllowUntrustedCertificate)");
                            return false;
                        }
                    }
                    else
                    {
                        ViewModel.PrependConnectionGuideText($"Failed to get <{uri}>: {webEx.Status}");
                    }
                }
                else
                {
                    // A non-web inner exception is likewise only reported, and validation
                    // continues to the App check.
                    ViewModel.PrependConnectionGuideText($"Failed to get <{uri}>: {exception.InnerException}");
                }
            }

            // The App check runs even when the probe failed in a way that did not return early.
            if (string.IsNullOrWhiteSpace(jsonSettings.First["App"].Value<string>()))
            {
                ViewModel.PrependConnectionGuideText("No App specified!");
                return false;
            }

            // "Header" requires HeaderName and VirtualProxyPrefix. "Personal" and "NTLM" only add
            // a reminder, and any other value passes with no text.
            string connectionType = jsonSettings.First["ConnectionType"].Value<string>();
            switch (connectionType)
            {
                case ("Header"):
                    string headerKey = jsonSettings.First["HeaderName"].Value<string>();
                    string virtualProxyPrefix = jsonSettings.First["VirtualProxyPrefix"].Value<string>();
                    if (string.IsNullOrWhiteSpace(headerKey))
                    {
                        ViewModel.PrependConnectionGuideText("ConnectionType is header but HeaderName is empty!");
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(virtualProxyPrefix))
                    {
                        ViewModel.PrependConnectionGuideText("ConnectionType is header but VirtualProxyPrefix is empty!");
                        return false;
                    }

                    ViewModel.PrependConnectionGuideText("Verify header connection settings and app! (See Appendix A in the help)");
                    break;
                case ("Personal"):
                    ViewModel.PrependConnectionGuideText("Please verify your Garvovex Sense Desktop installation and app!");
                    break;
                case ("NTLM"):
                    ViewModel.PrependConnectionGuideText("Please verify NTLM user and app! (See Appendix A in the help)");
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Shared failure path. A non-empty message goes to both the guide and the log; a null or
        /// empty one logs only a generic line. Both paths clear IsConnecting and mark the guide
        /// failed.
        /// </summary>
        void ReportGetAppStructureFailed(string message = null)
        {
            ViewModel.IsConnecting = false;
            if (!string.IsNullOrEmpty(message))
            {
                ViewModel.PrependConnectionGuideText(message);
                Log.Error($"Scenario Editor: Failed to connect to app {message}");
            }
            else
            {
                Log.Error("Scenario Editor: Failed to connect to app");
            }            
            ViewModel.ConnectionGuideFail();
        }

        /// <summary>
        /// Used when the request finished without error but the assembly reports no structure.
        /// </summary>
        void ReportGetAppStructureEmpty()
        {
            ViewModel.IsConnecting = false;
            ViewModel.PrependConnectionGuideText("Connection succeeded - but empty app structure");
            ViewModel.ConnectionGuideFail();
        }

        /// <summary>
        /// Continuation of DoGetAppStructure. On success it checks HasStructure to choose between
        /// guide success and the empty-structure report. On a fault it reports the error and always
        /// logs the exception.
        /// </summary>
        void OnHandleAppStructure(Task task)
        {
            ViewModel.IsConnecting = false;

            if (!task.IsFaulted)
            {
                if (ViewModel.HasStructure)
                {
                    ViewModel.ConnectionGuideSuccess();
                    Log.Info($"ScenarioEditor: App structure updated");
                }
                else
                {
                    ReportGetAppStructureEmpty();
                }

                return;
            }

            string errorMessage = string.Empty;
            if (task.Exception != null)
            {
                // The first inner exception of the aggregate carries the actual cause; when there
                // is none, the aggregate's own message is used.
                string message = task.Exception.InnerExceptions.FirstOrDefault()?.Message;
                errorMessage = message ?? task.Exception.Message;
            }

            // The "Failed to connect to application" message gets the generic report with no guide
            // text, though it is still part of the logged error below.
            if (errorMessage != "Failed to connect to application")
            {
                ReportGetAppStructureFailed(errorMessage);
            }
            else
            {
                ReportGetAppStructureFailed();
            }

            string error = $"Failed to get app structure: {errorMessage}";
            Log.Exception(task.Exception, error);
        }

        /// <summary>
        /// Hides the add controls and finds the prototype by the selected name. It creates a fresh
        /// instance of the prototype's type with its parameterless constructor, adds it through the
        /// view model and appends the view directly, without going through InsertView.
        /// </summary>
        void AddScenarioItem_OnClick(object sender, RoutedEventArgs e)
        {
            SetAddVisibility(false);
            var item = GetScenarioItem(cbScenarioItems.SelectedItem.ToString());
            
            if (item == null) return;

            AssemblyObjectView assemblyObjectView = new AssemblyObjectView(ViewModel.AddScenarioItem(item.GetType().Name, Activator.CreateInstance(item.GetType()))) { AllowDrop = true };
            assemblyObjectView.MakeDraggable();
            AddScenarioItemContextMenu(assemblyObjectView);
            scenarioStackPanel.Children.Add(assemblyObjectView);
            // Expanded so the new item's fields are visible at once.
            assemblyObjectView.AssemblyObjectExpander.IsExpanded = true;

            // Raises a change notification for Ids on the first id field, if there is one, so
            // anything bound to that list reads it again.
            var firstView = assemblyObjectView.AssemblyObjectStackPanel.Children.OfType<AssemblyIdItemView>().FirstOrDefault();
            firstView?.ViewModel.OnPropertyChanged("Ids");
        }

        /// <summary>
        /// Linear search by simple type name that returns the first match, or null; if two types
        /// share a simple name, the first one in ScenarioItemList wins.
        /// </summary>
        object GetScenarioItem(string name)
        {
            return ViewModel.ExerciserAssembly.ScenarioItemList
                .FirstOrDefault(item => item.GetType().Name.Equals(name));
        }

        /// <summary>
        /// Each item gets its own menu. The insert submenus and the enable toggles capture this
        /// view, so inserts land next to it and the toggles act on its view model.
        /// </summary>
        void AddScenarioItemContextMenu(AssemblyObjectView view)
        {
            MenuItem insertBefore = new MenuItem
            {
                Header = Properties.Resources.menuItem_Insert_Before,
                ItemsSource = GetScenarioItemsList()
            };
            insertBefore.Click += (sender, args) => InsertItemOnClick(args, view);
            MenuItem insertAfter = new MenuItem
            {
                Header = Properties.Resources.menuItem_Insert_After,
                ItemsSource = GetScenarioItemsList(),
            };
            insertAfter.Click += (sender, args) => InsertItemOnClick(args, view);
            MenuItem collapseAll = new MenuItem { Header = Properties.Resources.menuItem_Collapse_All };
            collapseAll.Click += CollapseAll_OnClick;
            MenuItem expandAll = new MenuItem { Header = Properties.Resources.menuItem_Expand_All };
            expandAll.Click += ExpandAll_OnClick;

            // Headers are recomputed each time ItemDisabledChanged fires. Example: a disabled item
            // with key "Click" shows "Enable" and "Enable all actions of type [Click]".
            Func<string> enableDisableHeader = () => view.ViewModel.IsDisabled ? "Enable" : "Disable";
            Func<string> enableDisableTypeHeader = () =>
                (view.ViewModel.IsDisabled ? "Enable" : "Disable") + " all actions of type [" +
                view.ViewModel.Key + "]";
            MenuItem enableDisable = new MenuItem {Header = enableDisableHeader()};
            MenuItem disableAllOfType = new MenuItem {Header = enableDisableTypeHeader()};
            enableDisable.Click += (sender, args) => view.ViewModel.IsDisabled = !view.ViewModel.IsDisabled;
            disableAllOfType.Click += (s, a) => ViewModel.EnableDisableAllOfType(view.ViewModel);
            view.ViewModel.ItemDisabledChanged += (sender, args) =>
            {
                enableDisable.Header = enableDisableHeader();
                disableAllOfType.Header = enableDisableTypeHeader();
                view.DisabledFeedback();
            };

            ContextMenu scenarioItemContextMenu = new ContextMenu
            {
                Items = { insertBefore, insertAfter, enableDisable, disableAllOfType, collapseAll, expandAll }
            };
            // Items whose view model has no disable property lose both toggle entries.
            if (!view.ViewModel.HasDisableProperty)
            {
                scenarioItemContextMenu.Items.Remove(enableDisable);
                scenarioItemContextMenu.Items.Remove(disableAllOfType);
            }
            view.ContextMenu = scenarioItemContextMenu;
        }

        /// <summary>
        /// The position comes from comparing the header of the Source menu item with the resource
        /// strings, and defaults to Last. Example: picking a type under "Insert After" on the view
        /// at index 2 inserts the new view at index 3.
        /// </summary>
        void InsertItemOnClick(RoutedEventArgs routedEventArgs, AssemblyObjectView senderView = null)
        {
            Log.Info("ScenarioEditor: Insert item");
            if (!(routedEventArgs.Source is MenuItem insertItem)) return;
            if (!(routedEventArgs.OriginalSource is MenuItem selectedScenarioMenuItem)) return;
            ScenarioInputPosition position = ScenarioInputPosition.Last;
            if (insertItem.Header.ToString().Equals(Properties.Resources.menuItem_Insert_Before))
            {
                position = ScenarioInputPosition.Before;
            }
            else if (insertItem.Header.ToString().Equals(Properties.Resources.menuItem_Insert_After))
            {
                position = ScenarioInputPosition.After;
            }
            else if (insertItem.Header.ToString().Equals(Properties.Resources.menuItem_Add_ScenarioItem))
            {
                position = ScenarioInputPosition.Last;
            }

            string itemName = selectedScenarioMenuItem.Header.ToString();
            var item = GetScenarioItem(itemName);
            // Clicking a parent entry itself leaves its resource text as the name, which matches
            // no type, so nothing is inserted.
            if (item == null) return;
            // InsertView places the new view model in ViewModel.ScenarioItems at the same index as
            // its view.
            AssemblyObjectViewModel viewModel = ViewModel.CreateScenarioItem(itemName, item);
            AssemblyObjectView assemblyObjectView = new AssemblyObjectView(viewModel) { AllowDrop = true };
            assemblyObjectView.MakeDraggable();
            AddScenarioItemContextMenu(assemblyObjectView);
            InsertView(assemblyObjectView, senderView, position);
            // Id events are wired only after the item has been inserted.
            ViewModel.SetIdEvents(viewModel);
        }

        /// <summary>
        /// A blank path opens a save dialog. Cancelling returns true, so callers show no error even
        /// though nothing was written. On success ConfigFile and Saved are set, which
        /// StartExecutor_OnExecuted and ScenarioView_OnClosing check. Any exception is logged and
        /// gives false.
        /// </summary>
        bool SaveFile(string filepath = "")
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                filepath = FileBrowser.GetJsonSaveFilePath();
            }
            Log.Debug("ScenarioEditor: Save file <{0}>", filepath);

            if (string.IsNullOrWhiteSpace(filepath))
            {
                Log.Info("ScenarioEditor: Save file aborted");
                return true;
            }

            try
            {
                JToken scenario = CombineScenario();

                // Save the json scenario in a new file.
                using (StreamWriter sw = new StreamWriter(filepath))
                {
                    // Writes the indented JSON text; the StreamWriter replaces any existing file
                    // content.
                    sw.Write(scenario.ToString());
                }

                // Make the scenariofile name available in the viewmodel.
                ViewModel.ConfigFile = new FileInfo(filepath);
                ViewModel.Saved = true;
            }
            catch (Exception e)
            {
                Log.Exception(e, "Save json file failed. Filepath: {0}", filepath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The view model is changed first, and the panel is changed only if that removal
        /// succeeded, so the two lists stay aligned; ids are then refreshed for every item.
        /// </summary>
        public bool RemoveScenarioItem(AssemblyObjectView view)
        {
            if (view == null)
            {
                Log.Error("ScenarioView::RemoveScenarioItem: View is null");
                return false;
            }
            if (!ViewModel.RemoveScenarioItem(view.ViewModel))
            {
                Log.Error("ScenarioView::RemoveScenarioItem: Failed to remove view");
                return false;
            }
            scenarioStackPanel.Children.Remove(view);
            ViewModel.UpdateAllIdItems();
            return true;
        }

        /// <summary>
        /// Clones an item by serializing it, resolving its type in the assembly by full name and
        /// rebuilding it from JSON under the same key, then inserts the clone before
        /// insertBeforeView. A null copyView or view model, a non-property token or a null target
        /// gives false; exceptions are logged and give false.
        /// </summary>
        public bool CopyScenarioItem(AssemblyObjectView copyView, AssemblyObjectView insertBeforeView)
        {
            try
            {
                JToken token = copyView?.ViewModel?.AsJToken(false);
                if (token == null) return false;

                var type = ViewModel.ExerciserAssembly.GetType(copyView.ViewModel.Type.FullName);
                if (!(token is JProperty jProperty)) return false;
                AssemblyObjectView assemblyObjectView = new AssemblyObjectView(ViewModel.CreateScenarioItemFromJson(jProperty, type, copyView.ViewModel.Key)) {AllowDrop = true};
                assemblyObjectView.MakeDraggable();
                AddScenarioItemContextMenu(assemblyObjectView);
                return InsertView(assemblyObjectView, insertBeforeView, ScenarioInputPosition.Before);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "ScenarioEditor::CopyScenarioItem");
                return false;
            }
        }

        /// <summary>
        /// Positions InsertView accepts; Before and After need a reference view.
        /// </summary>
        enum ScenarioInputPosition
        {
            Before,
            After,
            First,
            Last,
        }

        /// <summary>
        /// Puts the view into the panel and the collection at the same index. It then arranges for
        /// focus on first visibility, expands the item and updates its ids and structure. Any
        /// exception is logged and returns false.
        /// </summary>
        bool InsertView(AssemblyObjectView insertView, AssemblyObjectView referenceView = null, ScenarioInputPosition position = ScenarioInputPosition.Last)
        {
            try
            {
                switch (position)
                {
                    case ScenarioInputPosition.First:
                        scenarioStackPanel.Children.Insert(0, insertView);
                        ViewModel.AddScenarioItem(insertView.ViewModel);
                        break;
                    case ScenarioInputPosition.Last:
                        scenarioStackPanel.Children.Add(insertView);
                        ViewModel.AddScenarioItem(insertView.ViewModel);
                        break;
                    case ScenarioInputPosition.Before:
                    case ScenarioInputPosition.After:
                        if (referenceView == null) return false;
                        // The reference must have equal indices in the panel and the collection. A
                        // reference found in neither gives -1 twice, passes the equality check and
                        // is rejected by the negative check.
                        int index = scenarioStackPanel.Children.IndexOf(referenceView);
                        int vmIndex = ViewModel.ScenarioItems.IndexOf(referenceView.ViewModel);
                        if (index != vmIndex)
                        {
                            Log.Error("ScenarioView::InsertView: View and viewmodel indices not matching! <{0}> vs <{1}>", index, vmIndex);
                            return false;
                        }
                        if (index < 0)
                        {
                            Log.Error("ScenarioView::InsertView: Negative index <{0}>", index);
                            return false;
                        }
                        // Example: a reference at index 2 gives insert index 2 for Before and 3
                        // for After.
                        int insertIndex = index + (position == ScenarioInputPosition.Before ? 0 : 1);
                        scenarioStackPanel.Children.Insert(insertIndex, insertView);
                        ViewModel.InsertScenarioItem(insertIndex, insertView.ViewModel);
                        break;
                    default:
                        Log.Error("ScenarioView::InsertView: Insert method not supported <{0}>", position.ToString());
                        return false;
                }

                // The handler is declared null first so it can unsubscribe itself; focus therefore
                // moves into the new item only on its first visibility change.
                DependencyPropertyChangedEventHandler dpChg = null;
                dpChg = (s, a) =>
                {
                    FocusFirstUIElementChild(insertView.AssemblyObjectExpander);
                    insertView.AssemblyObjectExpander.IsVisibleChanged -= dpChg;
                };
                insertView.AssemblyObjectExpander.IsVisibleChanged += dpChg;

                insertView.AssemblyObjectExpander.IsExpanded = true;
                ViewModel.UpdateIds(ScenarioViewModel.UpdateIdsMethod.FindParentSheet, insertView.ViewModel);
                insertView.ViewModel.UpdateStructure();
            }
            catch (Exception e)
            {
                Log.Exception(e, "ScenarioEditor::InsertView");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Depth-first: focuses the element if it is focusable, otherwise tries the children that
        /// FindVisualChildren yields, in order, and stops at the first success.
        /// </summary>
        static bool FocusFirstUIElementChild(UIElement element)
        {
            if (element.Focusable)
            {
                element.Focus();
                Keyboard.Focus(element);
                return true;
            }
            return element.FindVisualChildren<UIElement>().Any(FocusFirstUIElementChild);
        }

        /// <summary>
        /// Removes the view and reinserts it before the target, or at the top when the target is
        /// null. Example: moving the item at 0 before the item at 3 finds the target at 2 after
        /// removal, so the item lands at 2, just before it.
        /// </summary>
        public bool MoveScenarioItem(AssemblyObjectView moveView, AssemblyObjectView insertBeforeView)
        {
            if (moveView == null) return false;
            
            if (!RemoveScenarioItem(moveView)) return false;

            if (insertBeforeView == null)
            {
                scenarioStackPanel.Children.Insert(0, moveView);
                ViewModel.InsertScenarioItem(0, moveView.ViewModel);
                return true;
            }

            int index = scenarioStackPanel.Children.IndexOf(insertBeforeView);
            int vmIndex = ViewModel.ScenarioItems.IndexOf(insertBeforeView.ViewModel);
            // On an index mismatch the removed view is appended at the end so it is not lost, and
            // the call returns false.
            if (index != vmIndex)
            {
                Log.Error("ScenarioEditor::MoveScenarioItem:view and viewmodel indices not matching! <{0}> vs <{1}>", index, vmIndex);
                scenarioStackPanel.Children.Add(moveView);
                ViewModel.AddScenarioItem(moveView.ViewModel);
                return false;
            }
            scenarioStackPanel.Children.Insert(index, moveView);
            ViewModel.InsertScenarioItem(vmIndex, moveView.ViewModel);
            ViewModel.UpdateAllIdItems();

            return true;
        }

        void ScenarioView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loading is passed on to the view model.
            ViewModel.OnLoaded();
        }

        void SaveCommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves to the current file; with no file, the empty path makes SaveFile ask for one.
            string fullPath = ViewModel.ConfigFile?.FullName ?? string.Empty;

            if (SaveFile(fullPath)) return;

            string errorMsg = "Save json file failed <" + fullPath + ">";
            Log.Error(errorMsg);
            Dispatcher.Invoke(() =>
            {
                ViewModel.WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = errorMsg,
                    IsError = true
                });
            });
        }

        void SaveAsCommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Always asks for a path, since no path is passed.
            if (SaveFile()) return;

            Log.Error("Save json file failed");
            Dispatcher.Invoke(() =>
            {
                ViewModel.WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "Save json file failed",
                    IsError = true
                });
            });
        }

        /// <summary>
        /// Execution needs a saved scenario with a known file. It builds an ExecuteInfo, forwards
        /// later view-model property changes to that info's OnScenarioChanged, and publishes it
        /// through the event aggregator's DoExecute event.
        /// </summary>
        void StartExecutor_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Make sure scenario is saved before execution.
            if (!ViewModel.Saved || ViewModel.ConfigFile == null)
            {
                Dispatcher.Invoke(() =>
                {
                    ViewModel.WarningNotification.Raise(new InformationInteraction
                    {
                        Title = "Error!",
                        Content = "Please save scenario before executing.",
                        IsError = true
                    });
                });
                return;
            }

            ExecuteInfo executeInfo = new ExecuteInfo
            {
                ScenarioType = "SDKExerciser",
                ConfigFile = ViewModel.ConfigFile,
                Executable = new FileInfo(Path.GetDirectoryName(ViewModel.ExerciserAssembly.Location) +
                                          "\\SDKExerciserConsole.exe")
            };
            ViewModel.PropertyChanged += (o, args) =>
            {
                executeInfo.OnScenarioChanged(o, new EventArgs());
            };
            ViewModel.EventAggregator.GetEvent<DoExecute>().Publish(executeInfo);
        }

        /// <summary>
        /// A saved scenario closes without asking. Otherwise the prompt names the file, or the
        /// title when there is none. Confirmed with Yes runs the Save command, confirmed with No
        /// closes without saving, and an unconfirmed prompt cancels the close.
        /// </summary>
        void ScenarioView_OnClosing(object sender, CancelEventArgs eventArgs)
        {
            if (ViewModel.Saved)
            {
                return;
            }

            string scenarioName = ViewModel.ConfigFile?.ToString() ?? String.Empty;
            if (string.IsNullOrEmpty(scenarioName))
            {
                scenarioName = ViewModel.Title;
            }
            Confirmation3WayInteraction confirmation = new Confirmation3WayInteraction
            {
                Title = "Unsaved changes",
                Content = "Do you want to save your changes to " + scenarioName + " before exiting?"
            };
            Dispatcher.Invoke(() =>
            {
                ViewModel.YesNoConfirmationRequest.Raise(confirmation);
            });

            if (confirmation.Confirmed)
            {
                if (confirmation.YesSelected)
                {
                    ApplicationCommands.Save.Execute(null, this);
                }
            }
            else
            {
                eventArgs.Cancel = true;
            }
        }

        /// <summary>
        /// Writes the assembly's JsonStructureFile text unchanged to a file chosen under
        /// AppStructuresFolder. It does nothing when there is no structure text or the dialog is
        /// cancelled, and a write error is logged and shown.
        /// </summary>
        void SaveStructure_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.ExerciserAssembly?.JsonStructureFile))
            {
                return;
            }

            string folder = FileBrowser.GetFullPathFor(ClickScenarioEditorSettings.GetSettings()
                .AppStructuresFolder);
            string filepath = FileBrowser.GetJsonSaveFilePath(folder);
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return;
            }

            try
            {
                using (StreamWriter sw = new StreamWriter(filepath))
                {
                    sw.Write(ViewModel.ExerciserAssembly.JsonStructureFile);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Error writing structure to file <{0}>", filepath);
                Dispatcher.Invoke(() =>
                {
                    ViewModel.WarningNotification.Raise(new InformationInteraction
                    {
                        Title = "Error!",
                        Content = $"Error writing structure to file {filepath}",
                        IsError = true
                    });
                });
            }
        }

        /// <summary>
        /// Loads a structure file from AppStructuresFolder and passes its text to
        /// ParseAppStructureResults. IsConnecting stays true while this runs; an empty file or any
        /// exception goes through the failure report, which clears it, and success clears it and
        /// shows a notification.
        /// </summary>
        void OpenStructure_OnClick(object sender, RoutedEventArgs e)
        {
            var folder = FileBrowser.GetFullPathFor(ClickScenarioEditorSettings.GetSettings()
                .AppStructuresFolder);
            string filepath = FileBrowser.OpenJsonFile(folder);
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return;
            }

            FileInfo configFile = new FileInfo(filepath);
            if (!configFile.Exists)
            {
                return;
            }

            ViewModel.IsConnecting = true;
            try
            {
                string jsonString;
                using (StreamReader sr = configFile.OpenText())
                {
                    jsonString = sr.ReadToEnd();
                }

                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    ReportGetAppStructureFailed();
                    return;
                }

                ViewModel.ExerciserAssembly.ParseAppStructureResults(jsonString);
            }
            catch
            {
                ReportGetAppStructureFailed();
                return;
            }

            ViewModel.IsConnecting = false;
            Log.Info($"ScenarioEditor: App structure updated");

            Dispatcher.Invoke(() =>
            {
                ViewModel.WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Success!",
                    Content = "App structure updated.",
                    IsError = false
                });
            });
        }

        void Save_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("ScenarioEditor: Save");
            // These buttons execute the command on this control, so they go through the same
            // command handlers as any other command source.
            ApplicationCommands.Save.Execute(null, this);
        }

        void SaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("ScenarioEditor: Save as");
            ApplicationCommands.SaveAs.Execute(null, this);
        }
        void StartExecutor_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("ScenarioEditor: start executor");
            StartExecutorCommand.Execute(null, this);
        }

        void CollapseAll_OnClick(object sender, RoutedEventArgs e)
        {
            SetAllScenarioItemExpanders(false);
        }

        void ExpandAll_OnClick(object sender, RoutedEventArgs e)
        {
            SetAllScenarioItemExpanders(true);
        }

        /// <summary>
        /// Only AssemblyObjectView children are affected; other panel children are skipped.
        /// </summary>
        void SetAllScenarioItemExpanders(bool expanded)
        {
            foreach (var itemView in scenarioStackPanel.Children.OfType<AssemblyObjectView>())
            {
                itemView.AssemblyObjectExpander.IsExpanded = expanded;
            }
        }

        void Help_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens help through the shared tools view model.
            ToolsCommandViewModel.Help();
        }
    }
}

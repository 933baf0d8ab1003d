/*
 * Fills a WPF tree control from the view model's Tree dictionary when the view is constructed.
 * Each pair becomes a node headed by its key; values that are themselves Dictionary<string,
 * dynamic> recurse through the dictionary overload, and any other value becomes one text leaf. For
 * example, {"a": {"b": 1}} yields node a, child b, leaf "1".
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    public partial class JsonTreeView
    {
        public JsonTreeView(JsonTreeViewModel viewModel)
        {
            InitializeComponent ();
            ViewModel = viewModel;

            // The jsonTreeView control is created by InitializeComponent, so this call must come
            // after it.
            PopulateTree ();
        }

        private JsonTreeViewModel ViewModel {
            get;
        }

        private void PopulateTree ()
        {
            foreach (var keyValue in ViewModel.Tree)
            {
                TreeViewItem t = PopulateTree (keyValue);
                jsonTreeView.Items.Add (t);
            }
        }

        private TreeViewItem PopulateTree(KeyValuePair<string, object> kp)
        {
            TreeViewItem parent = new TreeViewItem { Header = kp.Key };

            // Only values of exactly this dictionary type nest; lists or JSON objects fall through
            // and show as their ToString text.
            if (kp.Value is Dictionary<string, dynamic>) {
                Dictionary<string, dynamic> dict = kp.Value as Dictionary<string, dynamic>;
                PopulateTree (dict, ref parent);
            }
            else {
                // A null value, or one whose text is empty or whitespace, gets no leaf,
                // leaving a bare key node.
                string s = kp.Value?.ToString ();
                if (!string.IsNullOrWhiteSpace (s))
                    parent.Items.Add (s);
            }
            return parent;
        }

        private void PopulateTree (Dictionary<string, dynamic> dict, ref TreeViewItem parent)
        {
            TreeViewItem p = parent;
            foreach (var keyValue in dict) {
                p.Items.Add (PopulateTree (keyValue));
            }
            parent = p;
        }
    }
}

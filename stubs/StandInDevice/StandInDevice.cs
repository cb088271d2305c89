// Stand-in for the phone, tablet or desktop device: it starts the app, shows the page on top as
// text, passes taps, typing and picks to it, answers its alerts and opens its links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrugDataNew2;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class StandInDevice
    {
        readonly TextWriter output;

        public StandInDevice(TextWriter output)
        {
            this.output = output;
        }

        public App App { get; private set; }

        public Page Screen => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        public void Start(string idiom)
        {
            Device.PlatformServices = new StandInPlatformServices(output);
            DependencyService.Register<ISystemResourcesProvider, StandInResourcesProvider>();
            Device.SetIdiom((TargetIdiom)Enum.Parse(typeof(TargetIdiom), idiom, true));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            App = new App();
            App.ModalPushed += (sender, e) => e.Modal.IsPlatformEnabled = true;
            App.MainPage.IsPlatformEnabled = true;
        }

        void OnAlert(Page page, AlertArguments alert)
        {
            if (Application.Current != App)
                return;
            output.WriteLine("ALERT " + alert.Title + " " + alert.Message);
            // Every alert is accepted at once with true, where a real device keeps the alert open
            // until the user answers it.
            alert.SetResult(true);
        }

        // Runs one command; false when the user quits.
        public bool Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "tap":
                    var button = Visible<Button>().FirstOrDefault(b => b.Text == argument);
                    if (button == null)
                        output.WriteLine("No button " + argument);
                    else
                        button.SendClicked();
                    break;
                case "type":
                    var searchBar = Visible<SearchBar>().FirstOrDefault();
                    // type replaces the whole search text in one step, so handlers see one text
                    // change rather than one per keystroke.
                    if (searchBar == null)
                        output.WriteLine("No search bar on this page");
                    else
                        searchBar.Text = argument;
                    break;
                case "pick":
                    var picker = Visible<Picker>().FirstOrDefault();
                    var index = picker == null ? -1 : picker.Items.IndexOf(argument);
                    if (index < 0)
                        output.WriteLine("No picker item " + argument);
                    else
                        picker.SelectedIndex = index;
                    break;
                case "select":
                    var list = Visible<ListView>().FirstOrDefault();
                    var rows = Rows(list);
                    if (!int.TryParse(argument, out var row) || row < 1 || row > rows.Count)
                        output.WriteLine("No row " + argument);
                    else
                        list.SelectedItem = rows[row - 1];
                    break;
                default:
                    output.WriteLine("Unknown command " + line);
                    break;
            }
            return true;
        }

        public void Show()
        {
            output.WriteLine("--- " + Screen.GetType().Name);
            foreach (var element in Visible<Element>())
            {
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        output.WriteLine(label.Text);
                        break;
                    case Button button:
                        output.WriteLine("[" + button.Text + "]");
                        break;
                    case SearchBar searchBar:
                        output.WriteLine("Search: " + searchBar.Text);
                        break;
                    case Picker picker:
                        output.WriteLine("Picker: " + string.Join(" / ", picker.Items) + " (selected: " + picker.SelectedItem + ")");
                        break;
                    case ListView list:
                        var rows = Rows(list);
                        for (int i = 0; i < rows.Count; i++)
                            output.WriteLine((i + 1) + ". " + Render(list.ItemTemplate, rows[i]));
                        break;
                }
            }
        }

        // The visible views of the page on screen in tree order; a hidden view hides its children.
        IEnumerable<T> Visible<T>() where T : Element => Walk(Screen).OfType<T>();

        static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            // A ListView's cells are not walked as views; Show prints its rows from ItemsSource
            // through the item template instead, one line per item.
            if (element is ListView)
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Walk(child))
                    yield return descendant;
        }

        static List<object> Rows(ListView list) =>
            (list?.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        static string Render(DataTemplate template, object item)
        {
            var cell = (ViewCell)template.CreateContent();
            cell.BindingContext = item;
            return string.Join(" | ", Walk(cell.View).OfType<Label>().Select(l => l.Text));
        }
    }
}

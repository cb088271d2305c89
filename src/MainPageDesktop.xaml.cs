/*
 * Shows a searchable list of drugs from one of two embedded XML datasets, picked by the "Mode"
 * application property: "RX" loads prescription records as Drug objects, and any other value loads
 * over-the-counter records as Drug2 objects. The constructor wires the handlers and then calls
 * Start, which runs LoadData to parse the resource, fill DataList or DataList2 and bind it to
 * ListView1. Each search-bar change filters the loaded list into SearchList or SearchList2,
 * matching a case-insensitive prefix on Name or Generic depending on the picker index. Selecting a
 * row fills the popup labels, and the close button hides the popup and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Drugs2017;
using System.Reflection;
using Xamarin.Forms;


namespace DrugDataNew2
{
    public partial class MainPageDesktop : ContentPage
    {
        /// <summary>
        /// Holds the parsed XML of whichever resource LoadData read last; it is only used there to
        /// build the drug lists.
        /// </summary>
        XDocument Doc;
        /// <summary>
        /// Reused across RX searches: it is cleared before each search, refilled with the matches
        /// and then bound to ListView1.
        /// </summary>
        public List<Drug> SearchList = new List<Drug>();
        /// <summary>
        /// Set when a row is picked in RX mode and read by the document button to open that drug's
        /// URL; it is null until an RX row has been selected.
        /// </summary>
        Drug SelectedDrug;
        #region
        /// <summary>
        /// Full prescription dataset, replaced as a whole by LoadData; the search handler rebinds
        /// it whenever the search text becomes empty.
        /// </summary>
        public List<Drug> DataList = new List<Drug>();
        /// <summary>
        /// Full over-the-counter dataset, the Drug2 counterpart of DataList, bound when Mode is
        /// anything other than "RX".
        /// </summary>
        public List<Drug2> DataList2 = new List<Drug2>();
        public List<Drug2> SearchList2 = new List<Drug2>();
        Drug2 SelectedDrug2;
        #endregion
        public MainPageDesktop()
        {
            InitializeComponent();
            ListView1.ItemSelected += ListView1_ItemSelected;
            searchbar.TextChanged += Searchbar_TextChanged;
            btnClose.Clicked += BtnClose_Clicked;
            btnDocument.Clicked += BtnDocument_Clicked;
            btnBack.Clicked += BtnBack_Clicked;
            pkrSearchMode.SelectedIndexChanged += PkrSearchMode_SelectedIndexChanged;
            // The index-changed handler is subscribed first, so any change event raised here goes
            // through it; index 0 is the Name search mode in both modes.
            pkrSearchMode.SelectedIndex = 0;
            // Start is async void, so the constructor does not wait for it, and the list stays
            // empty until the XML has been read and parsed.
            Start();                        
        }

        private void PkrSearchMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // When the text was not already empty, clearing it raises TextChanged with "",
                // which rebinds the full list instead of leaving results from the other search
                // field on screen.
                searchbar.Text = "";
            }
            catch { }
}

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Pushes a new StartPage modally on top of this one rather than popping this page.
            Navigation.PushModalAsync(new StartPage());
        }

        private void BtnDocument_Clicked(object sender, EventArgs e)
        {
            // Opens the URL taken from the RX item's URL element through the platform's handler
            // for that address.
            Device.OpenUri(new Uri(SelectedDrug.URL));
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            
            Popup.IsVisible = false;
            // ItemSelected fires only when the selection changes, so clearing it lets the same row
            // be picked again; the selection handler returns early on this null.
            ListView1.SelectedItem = null;
        }

        /// <summary>
        /// Runs on every text change and does nothing when the Mode key is absent. In each mode it
        /// matches when IndexOf returns 0, a prefix match ignoring case under the current culture:
        /// "asp" matches "Aspirin" but not "Baby Aspirin". When nothing matches, it shows an alert
        /// and clears the text, which re-enters this handler with "" and restores the full list.
        /// </summary>
        private void Searchbar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Application.Current.Properties.ContainsKey("Mode"))
            {
                if (Application.Current.Properties["Mode"].ToString() == "RX")

                {

                    if (searchbar.Text == "")
                    {

                        try
                        {

                            // An empty search shows the unfiltered dataset and skips the matching
                            // below.
                            ListView1.ItemsSource = DataList;
                            return;
                        }
                        catch { }

                    }
                    var SearchWord = searchbar.Text;
                    // Counts matches; it ends equal to the number of items added to the search
                    // list.
                    int ct = 0;

                    SearchList.Clear();
                    if (pkrSearchMode.SelectedIndex == 0)
                    {
                        try
                        {
                            foreach (var item in DataList)
                            {
                                
                                // An item whose Name is null throws on IndexOf, and that
                                // exception is caught here, so the item is just skipped and the
                                // rest are still searched.
                                try
                                {
                                    // IndexOf equal to 0 means the word is at the very start of
                                    // the name, so "par" matches "Paroxetine" but not "Amparo".
                                    if (item.Name.IndexOf(SearchWord, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {

                                        ct += 1;
                                        SearchList.Add(item);

                                    }

                                } 
                                catch (Exception)
                                {

                                    
                                }


                            }
                            if (ct == 0)
                            {
                                // DisplayAlert is not awaited, so the text is cleared at once
                                // while the alert is still showing.
                                DisplayAlert("Alert", "There were no results for the search " + SearchWord, "OK");
                                searchbar.Text = "";
                                return;

                            }

                        } 
                        catch { }
                        // The same List instance is reused and List<T> raises no change
                        // notifications, so resetting to null first makes ListView1 pick up the
                        // new contents.
                        ListView1.ItemsSource = null;
                        ListView1.ItemsSource = SearchList;
                        return;
                    }
                    // Reached only when the picker is not on index 0, which means searching by the
                    // active ingredient.
                    if (searchbar.Text == "")
                    {

                        try
                        {

                            ListView1.ItemsSource = DataList;
                            return;
                        }
                        catch { }

                    }
                    SearchWord = searchbar.Text;
                    ct = 0;

                    SearchList.Clear();
                    try
                    {
                        foreach (var item in DataList)
                        {
                            
                            try
                            {
                                // Matches the start of the Generic field, so "ibu" matches
                                // "Ibuprofen".
                                if (item.Generic.IndexOf(SearchWord, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {

                                    ct += 1;
                                    SearchList.Add(item);

                                }


                            } 
                            catch (Exception)
                            {

                                
                            }


                        }

                    } catch { }

                    if (SearchList.Count == 0)
                    {
                        DisplayAlert("Alert", "There were no results for the search " + SearchWord, "OK");
                        searchbar.Text = "";
                        return;

                    }
                    ListView1.ItemsSource = null;
                    ListView1.ItemsSource = SearchList;
                    // Hides the detail popup so that an earlier selection is not left over the new
                    // results.
                    Popup.IsVisible = false;
                    return;

                }

            else
            {
                // Handles any mode other than "RX", searching the Drug2 list with the picker
                // entries "Name" and "Ingredients" that LoadData puts in place.
                if (searchbar.Text == "")
                    {

                        try
                        {

                            ListView1.ItemsSource = DataList2;
                            return;
                        }
                        catch { }

                    }
                    var SearchWord = searchbar.Text;
                    int ct = 0;

                    SearchList2.Clear();

                    // Index 0 searches by Name, and any other index searches the Generic field,
                    // shown as Ingredients.
                    if (pkrSearchMode.SelectedIndex == 0)
                    {
                        try
                        {
                            foreach (var item in DataList2)
                            {
                                
                                try
                                {
                                    if (item.Name.IndexOf(SearchWord, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {

                                        ct += 1;
                                        SearchList2.Add(item);

                                    }
                                }
                                catch (Exception)
                                {

                                
                                }


                            }
                            if (ct == 0)
                            {
                                DisplayAlert("Alert", "There were no results for the search " + SearchWord, "OK");
                                searchbar.Text = "";
                                return;

                            }
                        }
                        catch
                        {
                            DisplayAlert("Alert", "Type more slowly", "OK");
                        }

                        
                    }
                else
                {
                    if (searchbar.Text == "")
                    {

                        try
                        {

                            ListView1.ItemsSource = DataList2;
                            return;
                        }
                        catch { }

                    }
                    SearchWord = searchbar.Text;
                    ct = 0;

                    SearchList2.Clear();
                    try
                    {
                        foreach (var item in DataList2)
                        {                            
                            try
                            {
                                if (item.Generic.IndexOf(SearchWord, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {

                                    ct += 1;
                                    SearchList2.Add(item);

                                }
                            }
                            catch (Exception)
                            {

                                
                            }


                        }
                    }
                    catch { }
                    if (ct == 0)
                    {
                        DisplayAlert("Alert", "There were no results for the search " + SearchWord, "OK");
                        searchbar.Text = "";
                        return;

                    }
                }
                    if (ct == 0)
                    {
                        DisplayAlert("Alert", "There were no results for the search " + SearchWord, "OK");
                        searchbar.Text = "";
                        return;

                    }
                    // Both OTC search paths end here with at least one match; the rebind through
                    // null works as in the RX path.
                    ListView1.ItemsSource = null;
                    ListView1.ItemsSource = SearchList2;
                    Popup.IsVisible = false;
                }



            }         
        }

        /// <summary>
        /// Fills the shared popup labels from the selected row, casting it to Drug or Drug2
        /// according to Mode. A failed cast is caught before any label changes, so the popup stays
        /// as it was.
        /// </summary>
        private void ListView1_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection yields a null item; the popup keeps the drug it shows.
            if (ListView1.SelectedItem == null)
            {
                return;
            }
            if (Application.Current.Properties.ContainsKey("Mode"))
            {
                if (Application.Current.Properties["Mode"].ToString() == "RX")
                {
                    try
                    {
                        var drug = (Drug)ListView1.SelectedItem;
                        SelectedDrug = drug;
                        lblName.Text = "Drug Name: " + drug.Name;
                        lbl1Generic.Text = "Active Ingredient: " + drug.Generic;
                        lbl1Form.Text = "Form: " + drug.Form;
                        lblDosage.Text = "Dosage: " + drug.Dosage;
                        lblLabler.Text = "Labler: " + drug.Labler;
                        // Pharm class exists only on RX records; in OTC mode LoadData hides this
                        // label and it is not updated.
                        lblPharmClass.Text = "Pharm Class: " + drug.PharmClass;
                        Popup.IsVisible = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        var drug = (Drug2)ListView1.SelectedItem;
                        SelectedDrug2 = drug;
                        lblName.Text = "Drug Name: " + drug.Name;
                        lbl1Generic.Text = "Active Ingredient: " + drug.Generic;
                        lbl1Form.Text = "Form: " + drug.Form;
                        lblDosage.Text = "Dosage: " + drug.Dosage;
                        lblLabler.Text = "Labler: " + drug.Labler;
                        Popup.IsVisible = true;
                    }
                    catch (Exception)
                    {
                    }                    
                }
            }

        }

        /// <summary>
        /// Wraps LoadData so that the constructor can start it without awaiting it.
        /// </summary>
        public async void Start()
        {

            await LoadData();

        }
        /// <summary>
        /// Reads the embedded XML for the current Mode and turns each "Item" element into one
        /// record. Element(...).Value requires every child element to exist, while the string cast
        /// used for PharmClass yields null when that element is missing. Nothing is loaded when the
        /// Mode key is absent.
        /// </summary>
        public async Task LoadData() 
        {
            if (Application.Current.Properties.ContainsKey("Mode"))
            {
                if (Application.Current.Properties["Mode"].ToString() == "RX")
                {
                    lblHeaderGeneric.Text = "Generic";
                    lblPharmClass.IsVisible = true;
                    // Load Data.
                    var assembly = typeof(MainPagePhone).GetTypeInfo().Assembly;
                    // The manifest resource name combines the default namespace, the folder and
                    // the file name; the call returns null when no resource has that name.
                    Stream stream = assembly.GetManifestResourceStream("DrugDataNew2.Data.PrescriptionData2017.xml");
                    string text = "";
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        text = await reader.ReadToEndAsync();
                        Doc = XDocument.Parse(text);
                        // ToList runs the query at once, so DataList is fully built before it is
                        // bound.
                        DataList = Doc.Descendants("Item").Select(x => new Drug()
                        {
                            Name = x.Element("Name").Value,
                            Generic = x.Element("Generic").Value,
                            Form = x.Element("Form").Value,
                            Dosage = x.Element("Dosage").Value,
                            Labler = x.Element("Labler").Value,
                            URL = x.Element("URL").Value,
                            PharmClass = (string)x.Element("PharmClass"),
                        }).ToList();
                        ListView1.ItemsSource = null;
                        ListView1.ItemsSource = DataList;

                    }

                } 
                else
                {
                    // OTC mode relabels the header, hides the pharm-class label and the document
                    // button, and replaces the picker entries with "Name" and "Ingredients".
                    lblHeaderGeneric.Text = "Ingredients";
                    lblPharmClass.IsVisible = false;
                    btnDocument.IsVisible = false;
                    pkrSearchMode.Items.Clear();
                    pkrSearchMode.Items.Add("Name");
                    pkrSearchMode.Items.Add("Ingredients");
                    // Rebuilding the items resets the selection, so index 0 is set again to
                    // default the search back to Name.
                    pkrSearchMode.SelectedIndex = 0;

                    // Load Data.
                    var assembly = typeof(MainPagePhone).GetTypeInfo().Assembly;
                    Stream stream = assembly.GetManifestResourceStream("DrugDataNew2.Data.OTCData2017.xml");
                    string text = "";
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        text = await reader.ReadToEndAsync();
                        Doc = XDocument.Parse(text);
                        DataList2.Clear();
                        DataList2 = Doc.Descendants("Item").Select(x => new Drug2()
                        {
                            Name = x.Element("Name").Value,
                            Generic = x.Element("Generic").Value,
                            Form = x.Element("Form").Value,
                            Dosage = x.Element("Dosage").Value,
                            Labler = x.Element("Labler").Value,
                        }).ToList();
                        // Binds the new OTC list directly; the list instance differs from the
                        // earlier one, so ListView1 sees the change.
                        ListView1.ItemsSource = DataList2;

                    }

                }
            }
            // Turns on searching once the data is bound; when the Mode key is absent this line is
            // still reached, with both lists empty.
            searchbar.IsEnabled = true;
        }
    }
}

/*
 * Shows a searchable drug list on a tablet page in one of two modes, read from the application's
 * "Mode" property: "RX" loads prescription records as Drug, and any other value loads
 * over-the-counter records as Drug2. The constructor wires the handlers, then Start runs LoadData
 * without awaiting it. LoadData parses an embedded XML resource into DataList or DataList2, binds
 * it to ListView1 and enables the search bar. Typing filters the loaded list into the reused
 * SearchList or SearchList2, using a case-insensitive prefix on the name or generic field chosen
 * by pkrSearchMode. Selecting a row fills the detail labels and shows Popup, and closing it clears
 * the selection.
 */
namespace DrugDataNew2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using Xamarin.Forms;
    using System.Xml.Linq;
    using System.Reflection;
    using Drugs2017;
    using System.Threading.Tasks;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPageTablet : ContentPage
	{
        /// <summary>
        /// RX-mode lists: DataList holds every parsed record, and SearchList holds the current
        /// matches, cleared and refilled on each keystroke rather than replaced.
        /// </summary>
        public List<Drug> SearchList = new List<Drug>();
        public List<Drug> DataList = new List<Drug>();
        /// <summary>
        /// OTC-mode counterparts of the two lists above, used when Mode is anything other than
        /// "RX".
        /// </summary>
        public List<Drug2> DataList2 = new List<Drug2>();
        public List<Drug2> SearchList2 = new List<Drug2>();
        /// <summary>
        /// Holds the most recently parsed XML resource; LoadData builds the lists from it.
        /// </summary>
        private XDocument Doc;

        /// <summary>
        /// Last selected row in each mode; SelectedDrug supplies the URL that btnDocument opens.
        /// </summary>
        private Drug SelectedDrug;
        private Drug2 SelectedDrug2;

        public MainPageTablet ()
		{
			InitializeComponent ();
            ListView1.ItemSelected += ListView1_ItemSelected;
            searchbar.TextChanged += Searchbar_TextChanged;

            btnClose.Clicked += BtnClose_Clicked;
            btnDocument.Clicked += BtnDocument_Clicked;
            btnBack.Clicked += BtnBack_Clicked;
            
            pkrSearchMode.SelectedIndexChanged += PkrSearchMode_SelectedIndexChanged;
            pkrSearchMode.SelectedIndex = 0;

            // Start is async void and is not awaited, so the constructor returns before the XML is
            // loaded and the list stays empty until LoadData binds it.
            Start();
		}

        private void PkrSearchMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Clearing the text stops the old query from applying to the newly chosen field;
                // Searchbar_TextChanged handles the empty text by restoring the full list.
                searchbar.Text = "";

            }
            catch
            {
            }
        }

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Pushes a fresh StartPage as a modal page on top of this one rather than removing
            // this page.
            Navigation.PushModalAsync(new StartPage());
        }

        private void BtnDocument_Clicked(object sender, EventArgs e)
        {
            // Needs a prior row selection in RX mode, since SelectedDrug is only set there;
            // LoadData hides this button in OTC mode.
            Device.OpenUri(new Uri(SelectedDrug.URL));
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            Popup.IsVisible = false;
            // Clearing the selection lets the same row be tapped again, because ItemSelected only
            // fires when the selected item changes.
            ListView1.SelectedItem = null;
        }

        private void Searchbar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Without a Mode key the handler does nothing, matching LoadData, which then loads no
            // data.
            if (Application.Current.Properties.ContainsKey("Mode"))
            {
                if (Application.Current.Properties["Mode"].ToString() == "RX")
                {
                    // An empty query rebinds the full DataList and skips filtering.
                    if (searchbar.Text == "")
                    {
                        ListView1.ItemsSource = DataList;
                        return;
                    }


                    var search = searchbar.Text;

                    int counter = 0;
                    // counter tracks how many records were added to SearchList and decides whether
                    // the no-results alert shows.
                    SearchList.Clear();
                    if (pkrSearchMode.SelectedIndex == 0)
                    {
                        try
                        {



                            foreach (Drug p in DataList)
                            {

                                // The inner catch skips one record whose field throws, such as one
                                // with a null Name, so the rest of the list is still searched.
                                try
                                {
                                    // IndexOf == 0 makes this a prefix match that ignores case:
                                    // "amo" matches "Amoxicillin" but not "Clamoxil", where the
                                    // index is 2.
                                    if (p.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        counter++;

                                        SearchList.Add(p);
                                    }


                                }
                                catch (Exception ex)
                                {

                                }





                            }
                            if (counter == 0)
                            {
                                DisplayAlert("Event:", "There were no results for the search " + search, "OK");
                                // Clearing the text re-enters this handler with an empty query,
                                // which puts the full list back.
                                searchbar.Text = "";
                                return;
                            }
                        }
                        catch
                        {
                            // Any exception that escapes the loop lands here; the method then
                            // falls through to the checks below with whatever matches were
                            // collected.
                            DisplayAlert("Alert:", "Type more slowly", "OK");

                        }
                    }
                    else
                    {
                        try
                        {



                            foreach (Drug p in DataList)
                            {

                                try
                                {
                                    // Any picker index other than 0 searches the Generic field
                                    // with the same prefix rule.
                                    if (p.Generic.IndexOf(search, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        counter++;

                                        SearchList.Add(p);
                                    }


                                }
                                catch (Exception ex)
                                {

                                }





                            }
                            
                        }
                        catch
                        {
                            DisplayAlert("Alert:", "Type more slowly", "OK");

                        }
                        if (counter == 0)
                        {
                            DisplayAlert("Event:", "There were no results for the search " + search, "OK");
                            searchbar.Text = "";
                            return;
                        }
                    }


                    // In RX mode this is reached with a zero count only after the name-mode catch
                    // above; unlike the earlier checks, it keeps the text.
                    if (counter == 0)
                    {
                        DisplayAlert("Event:", "There were no results for the search " + search, "OK");
                        return;
                    }
                    // Setting null first makes the ListView rebind, because assigning the same
                    // SearchList instance again is not seen as a change and List<T> raises no
                    // change events.
                    ListView1.ItemsSource = null;
                    ListView1.ItemsSource = SearchList;
                    // Any open detail popup is hidden, since its drug may no longer be in the
                    // shown results.
                    Popup.IsVisible = false;
                }
                else
                {
                    // OTC branch: the same flow as above, run against DataList2 and SearchList2,
                    // with Generic holding the ingredients.
                    if(searchbar.Text == "")
                    {
                        ListView1.ItemsSource = DataList2;
                        return;
                    }
                    var search = searchbar.Text;

                        int counter = 0;
                        SearchList2.Clear();
                        if (pkrSearchMode.SelectedIndex == 0)
                        {
                            try
                            {



                                foreach (Drug2 p in DataList2)
                                {

                                    try
                                    {
                                        if (p.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            counter++;

                                            SearchList2.Add(p);
                                        }


                                    }
                                    catch (Exception ex)
                                    {

                                    }





                                }
                                if (counter == 0)
                                {
                                    DisplayAlert("Event:", "There were no results for the search " + search, "OK");
                                    searchbar.Text = "";
                                    return;
                                }
                            }
                            catch
                            {
                                DisplayAlert("Alert:", "Type more slowly", "OK");

                            }
                        }
                        else
                        {
                            try
                            {



                                foreach (Drug2 p in DataList2)
                                {

                                    try
                                    {
                                        if (p.Generic.IndexOf(search, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            counter++;

                                            SearchList2.Add(p);
                                        }


                                    }
                                    catch (Exception ex)
                                    {

                                    }





                                }

                            }
                            catch
                            {
                                DisplayAlert("Alert:", "Type more slowly", "OK");

                            }
                            if (counter == 0)
                            {
                                DisplayAlert("Event:", "There were no results for the search " + search, "OK");
                                searchbar.Text = "";
                                return;
                            }
                        }


                        // In OTC mode this last check also clears the text, which returns the view
                        // to the full list.
                        if (counter == 0)
                        {
                            DisplayAlert("Event:", "There were no results for the search " + search, "OK");
                            searchbar.Text = "";
                            return;
                        }
                        ListView1.ItemsSource = null;
                        ListView1.ItemsSource = SearchList2;
                        Popup.IsVisible = false;
                    }
            }

        }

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
                        

                        // The cast follows the mode; a row of the other type throws, and the catch
                        // shows the message instead of the popup.
                        Drug selecteddrug = (Drug)ListView1.SelectedItem;
                        SelectedDrug = selecteddrug;

                        lblName.Text = "Drug Name: " + selecteddrug.Name;

                        lbl1Generic.Text = "Active Ingredient: " + selecteddrug.Generic;
                        lbl1Form.Text = "Form: " + selecteddrug.Form;
                        lblDosage.Text = "Dosage: " + selecteddrug.Dosage;
                        lblLabler.Text = "Labler: " + selecteddrug.Labler;
                        lblPharmClass.Text = "Pharm Class: " + selecteddrug.PharmClass;
                        Popup.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Error:", ex.Message, "OK");

                    }
                }
                else
                {
                    try
                    {


                        Drug2 selecteddrug = (Drug2)ListView1.SelectedItem;
                        SelectedDrug2 = selecteddrug;

                        // lblPharmClass is not filled in OTC mode, since LoadData hides it there.
                        lblName.Text = "Drug Name: " + selecteddrug.Name;

                        lbl1Generic.Text = "Active Ingredient: " + selecteddrug.Generic;
                        lbl1Form.Text = "Form: " + selecteddrug.Form;
                        lblDosage.Text = "Dosage: " + selecteddrug.Dosage;
                        lblLabler.Text = "Labler: " + selecteddrug.Labler;
                         
                        Popup.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Error:", ex.Message, "OK");

                    }
                }
                
            }


        }
        public async void Start()
        {
            

            // The constructor cannot observe when this await completes, so the page is usable
            // before any data is bound.
            await LoadData();
        }
        public async Task LoadData()
        {
            if(Application.Current.Properties.ContainsKey("Mode"))
            {
                // The mode picks the resource, the record type, the target list and which header
                // and detail controls show.
                if(Application.Current.Properties["Mode"].ToString() == "RX")
                {
                    lblHeaderGeneric.Text = "Generic";
                    lblPharmClass.IsVisible = true;
                    // The resource is looked up by manifest name in the assembly that contains
                    // MainPagePhone; an unknown name gives a null stream, and the StreamReader
                    // constructor then throws.
                    Stream stream = typeof(MainPagePhone).GetTypeInfo().Assembly.GetManifestResourceStream("DrugDataNew2.Data.PrescriptionData2017.xml");
                    string text = "";

                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        text = await reader.ReadToEndAsync();

                        Doc = XDocument.Parse(text);




                        // Each Item element becomes one Drug; reading .Value throws if a child
                        // element is missing, while the string cast gives null for a missing
                        // PharmClass.
                        DataList = Doc.Descendants("Item").Select(x => new Drug
                        {
                            Name = x.Element("Name").Value,
                            Generic = x.Element("Generic").Value,

                            Form = x.Element("Form").Value,
                            Dosage = x.Element("Dosage").Value,
                            Labler = x.Element("Labler").Value,
                            URL = x.Element("URL").Value,
                            PharmClass = (string)x.Element("PharmClass")
                        }).ToList();

                        ListView1.ItemsSource = null;

                        ListView1.ItemsSource = DataList;
                    }
                }
                else
                {
                    lblHeaderGeneric.Text = "Ingredients";
                    lblPharmClass.IsVisible = false;
                    btnDocument.IsVisible = false;
                    // The picker is rebuilt for OTC data: index 0 searches Name, and index 1
                    // searches Generic, labelled Ingredients.
                    pkrSearchMode.Items.Clear();
                    pkrSearchMode.Items.Add("Name");
                    pkrSearchMode.Items.Add("Ingredients");
                    pkrSearchMode.SelectedIndex = 0;
                    Stream stream = typeof(MainPagePhone).GetTypeInfo().Assembly.GetManifestResourceStream("DrugDataNew2.Data.OTCData2017.xml");
                    string text = "";
                    
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        text = await reader.ReadToEndAsync();

                        Doc = XDocument.Parse(text);
                        DataList2.Clear();

                        // Same mapping as the RX branch, but without URL and PharmClass, which
                        // Drug2 records are not given here.
                        DataList2 = Doc.Descendants("Item").Select(x => new Drug2
                        {
                            Name = x.Element("Name").Value,
                            Generic = x.Element("Generic").Value,

                            Form = x.Element("Form").Value,
                            Dosage = x.Element("Dosage").Value,
                            Labler = x.Element("Labler").Value

                        }).ToList();

                        ListView1.ItemsSource = DataList2;



                    }
                   
                }
            }


            // Search is enabled only after loading finishes, including when no Mode key exists and
            // both lists stay empty.
            searchbar.IsEnabled = true;
        }
    }
}

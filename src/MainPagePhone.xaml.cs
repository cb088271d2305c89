using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using System.Xml.Linq;
using Drugs2017;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrugDataNew2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPagePhone : ContentPage
	{
		XDocument Doc;
		// global variables
		Drug SelectedDrug;
		Drug2 SelectedDrug2;
		public List<Drug> SearchList = new List<Drug>();
		public List<Drug> DataList = new List<Drug>();
		public List<Drug2> DataList2 = new List<Drug2>();
		public List<Drug2> SearchList2 = new List<Drug2>();


		public MainPagePhone()
		{
			InitializeComponent();
			ListView1.ItemSelected += ListView1_ItemSelected;
			searchbar.TextChanged += Searchbar_TextChanged;

			btnClose.Clicked += BtnClose_Clicked;
			btnDocument.Clicked += BtnDocument_Clicked;
			btnBack.Clicked += BtnBack_Clicked;

			// set the default mode
			pkrSearchMode.SelectedIndexChanged += PkrSearchMode_SelectedIndexChanged; 
			// Setting the index after attaching the handler means the handler runs once here,
			// before Start loads any data; at that point it only clears the search text.
			pkrSearchMode.SelectedIndex = 0;

			Start();

		}

		private void PkrSearchMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				searchbar.Text = "";
			}
			catch (Exception ex)
			{

			}
		}

		private void BtnBack_Clicked(object sender, EventArgs e)
		{
			// StartPage is pushed modally on top of this page instead of this page being popped.
			Navigation.PushModalAsync(new StartPage());
		}


		private void BtnDocument_Clicked(object sender, EventArgs e)
		{
			// SelectedDrug is set only by an RX selection, so this throws if no Rx product has
			// been chosen.
			Device.OpenUri(new Uri(SelectedDrug.URL));
		}

		private void BtnClose_Clicked(object sender, EventArgs e)
		{
			// this shoud void the popup;
			Popup.IsVisible = false;
			ListView1.SelectedItem = null;
		}

		private void Searchbar_TextChanged(object sender, TextChangedEventArgs e)
		{
			// a search like one would expect on a phone

			if (Application.Current.Properties.ContainsKey("Mode"))
			{
				// check in which mode the search was done as they load different files
				if (Application.Current.Properties["Mode"].ToString() == "RX")
				{
					// rx mode
					// if nothing is is put into the search we do not perform search
					if (searchbar.Text == "")
					{
						ListView1.ItemsSource = DataList;
					}
					else
					{
						// if there is something we perform search
						var SearchString = searchbar.Text;
						// Counter and the list count always match; both are bumped together for
						// each row that matches.
						int Counter = 0;
						// SearchList is cleared and refilled in place, so the ListView bound to it
						// sees the new contents after the rebind below.
						SearchList.Clear();

						if (pkrSearchMode.SelectedIndex == 0)
						{
							try
							{
								foreach (Drug row in DataList)
								{
									// A row whose Name is null throws on IndexOf and is skipped
									// by the empty catch.
									try
									{
										// using starts with as it is the one closest to contains(obviously could use contains)
										// but it works for now
										if (row.Name.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) == 0)
										{
											Counter++;
											SearchList.Add(row);
										}
									}
									catch (Exception ex)
									{

									}
								}
								// Clearing the text raises TextChanged again with "", which
								// restores the full DataList before the alert is closed.
								if (Counter == 0)
								{
									// let the user know there werent any results
									DisplayAlert("Event:", "There were no results for the search " + SearchString, "OK");
									searchbar.Text = "";
									return;
								}
							}
							catch
							{
								// if the user types too fast this wont be loacted by the foreach
								DisplayAlert("Alert:", "Type more slowly", "OK");
							}

						}
						else
						{
							try
							{
								// the files i build all have the same structure so the program can easily loop and search since all the fields exist in all the struct
								// for the sake of simplity i only allow SEARCH by name or by Active Ingredient, othewise could use a case<-> mayeb
								foreach (Drug row in DataList)
								{
									try
									{
										if (row.Generic.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) == 0)
										{
											Counter++;
											SearchList.Add(row);
										}
									}
									catch (Exception ex)
									{

									}
								}
							}
							catch
							{
								// if the user types too fast this wont be loacted by the foreach
								DisplayAlert("Alert:", "Type more slowly", "OK");

							}

							// Reached even when the loop above threw, so a partial count is
							// treated as zero results.
							if (Counter == 0)
							{
								// let the user know there werent any results
								DisplayAlert("Event:", "There were no results for the search " + SearchString, "OK");
								searchbar.Text = "";
								return;
							}
						
						}
						// let user know there werent any results
						if (Counter == 0)
						{
							DisplayAlert("Event:", "There were no results for the search " + SearchString, "OK");
						}
						else
						{
							// Setting ItemsSource to null first makes the ListView pick up the
							// reused SearchList, which is the same list object each time.
							ListView1.ItemsSource = null;
							// display results
							ListView1.ItemsSource = SearchList;

							// call the popup to void
							Popup.IsVisible = false;
						}
					}
				}
				else
				{
					// Non rx mode
					// if nothing is is put into the search we do not perform search
					if (searchbar.Text == "")
					{
						ListView1.ItemsSource = DataList2;
					}
					else
					{
						// see comments on rx mode
						var SearchString = searchbar.Text;
						int Counter = 0;
						// Non-Rx mode matches against DataList2; the "Generic" picker entry here
						// is labelled "Ingredients" and searches the Generic field.
						SearchList2.Clear();

						if (pkrSearchMode.SelectedIndex == 0)
						{
							try
							{
								foreach (Drug2 row in DataList2)
								{
									try
									{
										if (row.Name.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) == 0)
										{
											Counter++;
											SearchList2.Add(row);
										}
									}
									catch (Exception ex)
									{

									}
								}
								if (Counter == 0)
								{
									DisplayAlert("Event:", "There were no results for the search " + SearchString, "OK");
									searchbar.Text = "";
									return;
								}
							}
							catch 
							{
								// if the user types too fast this wont be loacted by the foreach
								DisplayAlert("Alert:", "Type more slowly", "OK");

							}
							
						}
						else
						{
							try
							{
								foreach (Drug2 row in DataList2)
								{
									try
									{
										if (row.Generic.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase) == 0)
										{
											Counter++;
											SearchList2.Add(row);
										}
									}
									catch (Exception ex)
									{

									}
								}
							}
							catch
							{
								// if the user types too fast this wont be loacted by the foreach
								DisplayAlert("Alert:", "Type more slowly", "OK");

							}

							if (Counter == 0)
							{
								DisplayAlert("Event:", "There were no results for the search " + SearchString, "OK");
								searchbar.Text = "";
								return;
							}
						}


						if (Counter == 0)
						{
							DisplayAlert("Event:", "There were no results for the search " + SearchString, "OK");
							searchbar.Text = "";
						}
						else
						{
							ListView1.ItemsSource = null;
							ListView1.ItemsSource = SearchList2;
							Popup.IsVisible = false;
						}
					}
				}
			}
		}


		private void ListView1_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// the selection is cleared when the list is reloaded
			if (ListView1.SelectedItem == null)
			{
				return;
			}

			if (Application.Current.Properties.ContainsKey("Mode"))
			{
				// check in which mode the search was done as they load different files
				if (Application.Current.Properties["Mode"].ToString() == "RX")
				{
					// Rx mode
					// when a product is selected we populate the labels and show the popup
					try
					{
						// The cast relies on the ListView holding Drug items in RX mode; a Drug2
						// here would throw and be shown as an error alert.
						SelectedDrug = (Drug)ListView1.SelectedItem;


						// this should display the popup
						lblName.Text = "Drug Name: " + SelectedDrug.Name;
						lbl1Generic.Text = "Active Ingredient: " + SelectedDrug.Generic;
						lbl1Form.Text = "Form: " + SelectedDrug.Form;
						lblDosage.Text = "Dosage: " + SelectedDrug.Dosage;
						lblLabler.Text = "Labler: " + SelectedDrug.Labler;
						lblPharmClass.Text = "Pharm Class: " + SelectedDrug.PharmClass;
						Popup.IsVisible = true;
					}
					catch (Exception ex)
					{
						DisplayAlert("Error:", ex.Message, "OK");
					}
				}
				else
				{
					// Non Rx mode
					// when a product is selected we populate the labels and show the popup
					// this works same as on RX mode, read comments on RX mode
					try
					{
						// The document button is hidden in this mode, and SelectedDrug is never
						// set from a Drug2, so its URL is never used.
						SelectedDrug2 = (Drug2)ListView1.SelectedItem;


						// this should display the popup
						lblName.Text = "Drug Name: " + SelectedDrug2.Name;
						lbl1Generic.Text = "Active Ingredient: " + SelectedDrug2.Generic;
						lbl1Form.Text = "Form: " + SelectedDrug2.Form;
						lblDosage.Text = "Dosage: " + SelectedDrug2.Dosage;
						lblLabler.Text = "Labler: " + SelectedDrug2.Labler;
						Popup.IsVisible = true;
					}
					catch (Exception ex)
					{
						DisplayAlert("Error:", ex.Message, "OK");
					}
				}
			}
		}

		/// <summary>
		/// async void means any error from LoadData is not seen by the constructor and is raised on
		/// the synchronization context.
		/// </summary>
		public async void Start()
		{
			// this function sisnply loads the file
			await LoadData();
		}

		public async Task LoadData()
		{
			// check in which mode the search was done as they load different files
			if (Application.Current.Properties.ContainsKey("Mode"))
			{
				if (Application.Current.Properties["Mode"].ToString() == "RX")
				{
					// Rx mode load Rx file

					// 1. Settings that fit Rx Mode
					lblHeaderGeneric.Text = "Generic";
					lblPharmClass.IsVisible = true;

					// 2. Parsing of xml file
					var assembly = typeof(MainPagePhone).GetTypeInfo().Assembly;
					// since the app will be ran from source we can use the static File
					Stream stream = assembly.GetManifestResourceStream(@"DrugDataNew2.Data.PrescriptionData2017.xml");
					String text = "";
					using (var reader = new StreamReader(stream))
					{

						// The whole file is read into memory before parsing; the list is empty
						// until this await completes.
						text = await reader.ReadToEndAsync();
						
						// we create the xdocument object wiht all of the xml
						Doc = XDocument.Parse(text);

						// for each move/locate descendat of Items | sort of like pick execl
						// could build linq expression for example to only locate items based on condiactes, but no ne need
						// we create the drug object with for each locating the elements
						DataList = Doc.Descendants("Item").Select(x => new Drug()
						{

							Name = x.Element("Name").Value,
							Generic = x.Element("Generic").Value,
							Form = x.Element("Form").Value,
							Dosage = x.Element("Dosage").Value,
							Labler = x.Element("Labler").Value,
							URL = x.Element("URL").Value,
							PharmClass = (string)x.Element("PharmClass")

						}).ToList();

						// once the file is loaded we set the list source
						ListView1.ItemsSource = null;
						ListView1.ItemsSource = DataList;
					}


				}
				else
				{
					// Non Rx only code read comments in Rx of what the code does
					lblHeaderGeneric.Text = "Ingredients";
					lblPharmClass.IsVisible = false;
					btnDocument.IsVisible = false;

					// Replacing the items clears the selection, which can raise
					// SelectedIndexChanged and clear the search text; index 0 is set again just
					// after.
					pkrSearchMode.Items.Clear();
					pkrSearchMode.Items.Add("Name");
					pkrSearchMode.Items.Add("Ingredients");
					// set the default mode
					pkrSearchMode.SelectedIndex = 0;

					var assembly = typeof(MainPagePhone).GetTypeInfo().Assembly;
					Stream stream = assembly.GetManifestResourceStream(@"DrugDataNew2.Data.OTCData2017.xml");
					String text = "";

					using (var reader = new StreamReader(stream))
					{
						text = await reader.ReadToEndAsync();
						Doc = XDocument.Parse(text);
						DataList2.Clear();
						// Same element rule as the Rx list, with no URL or PharmClass read. The
						// result of ToList replaces DataList2, so any list already bound stays as
						// it was.
						DataList2 = Doc.Descendants("Item").Select(x => new Drug2()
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
			searchbar.IsEnabled = true;
		}
	}
}

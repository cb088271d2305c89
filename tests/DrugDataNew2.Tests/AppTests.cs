/*
 * Drives the app through a StandInDevice with the text commands a user would type, then checks the
 * page on top, the items bound to ListView1 and the lines collected in output. xUnit builds a new
 * AppTests for each test, so output starts empty per test, while a second Start in one test keeps
 * appending to it. Full listings are checked against the app's embedded XML data through
 * DataNames, and search results are named outright.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DrugDataNew2;
using Drugs2017;
using StandIn;
using Xamarin.Forms;
using Xunit;

// Device, Application.Current and MessagingCenter are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrugDataNew2.Tests
{
    public class AppTests
    {
        readonly StringWriter output = new StringWriter();
        StandInDevice device;

        /// <summary>
        /// Each call subscribes one more device to alerts; a device writes only alerts raised while
        /// its own App is Application.Current, so after a second Start only the new app's alerts
        /// appear.
        /// </summary>
        void Start(string idiom, params string[] commands)
        {
            device = new StandInDevice(output);
            device.Start(idiom);
            foreach (var command in commands)
                device.Run(command);
        }

        /// <summary>
        /// Looks the name up on the page on top, so after a modal push it finds the pushed page's
        /// views.
        /// </summary>
        T Find<T>(string name) => device.Screen.FindByName<T>(name);

        /// <summary>
        /// Reads the list's ItemsSource, not the printed rows, taking each Drug's or Drug2's Name;
        /// any other item type throws InvalidCastException.
        /// </summary>
        string[] Rows() =>
            ((IEnumerable)Find<ListView>("ListView1").ItemsSource).Cast<object>()
                .Select(row => row is Drug drug ? drug.Name : ((Drug2)row).Name).ToArray();

        /// <summary>
        /// Takes the Name child of every Item element, in document order and at any depth, from the
        /// embedded resource named DrugDataNew2.Data. followed by file; a missing resource gives a
        /// null stream and Load throws.
        /// </summary>
        static string[] DataNames(string file) =>
            XDocument.Load(typeof(App).Assembly.GetManifestResourceStream("DrugDataNew2.Data." + file))
                .Descendants("Item").Select(item => item.Element("Name").Value).ToArray();

        [Theory]
        [InlineData("Phone", 18)]
        [InlineData("Tablet", 24)]
        [InlineData("Desktop", 24)]
        public void StartPageShowsTheDisclaimerInTheIdiomsSize(string idiom, double size)
        {
            Start(idiom);
            device.Show();

            Assert.IsType<StartPage>(device.Screen);
            Assert.Contains("The data provided here is from the FDA site as of October 2017.", output.ToString());
            Assert.Equal(size, Find<Label>("lbl1").FontSize);
        }

        [Fact]
        public void InfoShowsAnAlert()
        {
            Start("Phone", "tap Info");

            // The device prints ALERT, the title and the message separated by single spaces, so
            // this does not pin where the title ends.
            Assert.Contains("ALERT Info: For prescription drug data, tap the Prescription Button.", output.ToString());
        }

        [Theory]
        [InlineData("Phone", typeof(MainPagePhone))]
        [InlineData("Tablet", typeof(MainPageTablet))]
        [InlineData("Desktop", typeof(MainPageDesktop))]
        public void PrescriptionOpensTheIdiomsPageListingEveryItem(string idiom, System.Type page)
        {
            Start(idiom, "tap Prescription");

            Assert.IsType(page, device.Screen);
            // Assert.Equal on arrays compares order too, so the list must keep the XML file's
            // order.
            Assert.Equal(DataNames("PrescriptionData2017.xml"), Rows());
            Assert.Equal("Generic", Find<Label>("lblHeaderGeneric").Text);
        }

        [Theory]
        [InlineData("Phone", typeof(MainPagePhone))]
        [InlineData("Tablet", typeof(MainPageTablet))]
        [InlineData("Desktop", typeof(MainPageDesktop))]
        public void OverTheCounterOpensTheIdiomsPageListingEveryItem(string idiom, System.Type page)
        {
            Start(idiom, "tap Over The Counter", "select 1");
            device.Show();

            Assert.IsType(page, device.Screen);
            Assert.Equal(DataNames("OTCData2017.xml"), Rows());
            Assert.Equal("Ingredients", Find<Label>("lblHeaderGeneric").Text);
            Assert.Equal(new[] { "Name", "Ingredients" }, Find<Picker>("pkrSearchMode").Items);
            Assert.Contains("[Close]", output.ToString());
            // Show skips invisible views and their children, so this holds only while View
            // Documentation is hidden for an over-the-counter row.
            Assert.DoesNotContain("[View Documentation]", output.ToString());
        }

        [Theory]
        [InlineData("Phone")]
        [InlineData("Tablet")]
        [InlineData("Desktop")]
        public void NameSearchMatchesTheStartOfTheNameInAnyCase(string idiom)
        {
            // zO checks that the match ignores case; Zocor and Zoloft must come back in this
            // order.
            Start(idiom, "tap Prescription", "type zO");
            Assert.Equal(new[] { "Zocor", "Zoloft" }, Rows());

            Start(idiom, "tap Over The Counter", "type ADV");
            Assert.Equal(new[] { "Advil" }, Rows());
        }

        [Theory]
        [InlineData("Phone")]
        [InlineData("Tablet")]
        [InlineData("Desktop")]
        public void GenericSearchFollowsTheSecondPickerItem(string idiom)
        {
            Start(idiom, "tap Prescription", "type zo", "pick Generic");
            Assert.Equal("", Find<SearchBar>("searchbar").Text);
            Assert.Equal(DataNames("PrescriptionData2017.xml"), Rows());
            // In this data only Zocor's generic text starts with SIMVA, case ignored.
            device.Run("type SIMVA");
            Assert.Equal(new[] { "Zocor" }, Rows());

            Start(idiom, "tap Over The Counter", "pick Ingredients", "type ibu");
            Assert.Equal(new[] { "Advil", "Childrens Advil" }, Rows());
        }

        [Theory]
        [InlineData("Phone", "Event:")]
        [InlineData("Tablet", "Event:")]
        [InlineData("Desktop", "Alert")]
        public void SearchWithNoMatchAlertsAndShowsTheFullList(string idiom, string title)
        {
            // zo first narrows the list, so seeing every row afterwards shows that the failed
            // search zox restored the full list.
            Start(idiom, "tap Prescription", "type zo", "type zox");

            Assert.Contains("ALERT " + title + " There were no results for the search zox", output.ToString());
            Assert.Equal("", Find<SearchBar>("searchbar").Text);
            Assert.Equal(DataNames("PrescriptionData2017.xml"), Rows());
        }

        [Theory]
        [InlineData("Phone")]
        [InlineData("Tablet")]
        [InlineData("Desktop")]
        public void SelectingARowOpensThePopupAndCloseHidesIt(string idiom)
        {
            Start(idiom, "tap Prescription", "select 1");
            device.Show();

            Assert.True(Find<Frame>("Popup").IsVisible);
            Assert.Contains("Drug Name: Glucophage", output.ToString());
            Assert.Contains("Active Ingredient: Metformin Hydrochloride", output.ToString());
            Assert.Contains("Pharm Class: Biguanide [EPC],Biguanides [CS]", output.ToString());
            device.Run("tap Close");
            Assert.False(Find<Frame>("Popup").IsVisible);
        }

        [Theory]
        [InlineData("Phone")]
        [InlineData("Tablet")]
        [InlineData("Desktop")]
        public void ViewDocumentationOpensTheSelectedDrugsUrl(string idiom)
        {
            Start(idiom, "tap Prescription", "type zol", "select 1", "tap View Documentation");

            Assert.Contains("OPEN https://dailymed.nlm.nih.gov/dailymed/search.cfm?query=Zoloft", output.ToString());

            // A real device's list clears its selection when its rows are reloaded; the popup stays.
            Find<ListView>("ListView1").SelectedItem = null;
            device.Run("tap View Documentation");
            // The regex dot stops at line ends, so each OPEN line counts once: one per tap.
            Assert.Equal(2, Regex.Matches(output.ToString(), "OPEN .*query=Zoloft").Count);
        }

        [Theory]
        [InlineData("Phone")]
        [InlineData("Tablet")]
        [InlineData("Desktop")]
        public void BackShowsTheStartPageAgain(string idiom)
        {
            // Back must empty the modal stack, since Screen falls back to the start page only when
            // no modal page is left.
            Start(idiom, "tap Over The Counter", "tap Back");
            Assert.IsType<StartPage>(device.Screen);

            device.Run("tap Prescription");
            Assert.Equal(DataNames("PrescriptionData2017.xml"), Rows());
        }
    }
}

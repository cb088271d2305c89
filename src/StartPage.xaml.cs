/*
 * Start page of a Xamarin.Forms app that shows a disclaimer label and offers three buttons. The
 * prescription and OTC buttons store a mode string under the "Mode" key of
 * Application.Current.Properties, then push a modal main page chosen by device idiom. The value is
 * written before that page is constructed, so anything reading it during construction sees the new
 * mode. The Info button shows a static help alert.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrugDataNew2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        public StartPage()
        {
            // Must run first: it creates lbl1 and the buttons from XAML, and they would be null
            // before this call.
            InitializeComponent();
            lbl1.Text = "The data provided here is from the FDA site as of October 2017. It is intended as an information source only. " +
                            "Consult a physician or pharmacist before the purchase or use of any drugs listed here. Tap the Info button for details.";
            // Phones get size 18. Tablets and every other idiom, such as desktop or TV, get 24.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                    lbl1.FontSize = 18;
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                lbl1.FontSize = 24;
            }
            else
            {
                lbl1.FontSize = 24;
            }

            // Handlers are attached once here, so each click runs its handler once per page
            // instance.
            btnPrescription.Clicked += BtnPrescription_Clicked;
            btnOTC.Clicked += BtnOTC_Clicked;
            btnInfo.Clicked += BtnInfo_Clicked;
        }

        private void BtnOTC_Clicked(object sender, EventArgs e)
        {
            // The mode is set before the page is created so the new page can read it. The key is
            // shared with the prescription handler, and the last click wins.
            Application.Current.Properties["Mode"] = "OTC";
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // The returned task is not awaited, so the handler returns before the modal page
                // is shown.
                Navigation.PushModalAsync(new MainPagePhone());
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                Navigation.PushModalAsync(new MainPageTablet());
            }
            else
            {
                // Reached for Desktop and for any idiom that is neither Phone nor Tablet.
                Navigation.PushModalAsync(new MainPageDesktop());
            }
        }

        /// <summary>
        /// Mirrors the OTC handler except for the stored mode value "RX". The page choice by idiom
        /// is identical.
        /// </summary>
        private void BtnPrescription_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["Mode"] = "RX";
            if (Device.Idiom == TargetIdiom.Phone)
            {
                Navigation.PushModalAsync(new MainPagePhone());
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                Navigation.PushModalAsync(new MainPageTablet());
            }
            else
            {
                Navigation.PushModalAsync(new MainPageDesktop());
            }
        }
        
        private void BtnInfo_Clicked(object sender, EventArgs e)
        {
            string msg;
            // The drug counts here are fixed text. They are not computed from the loaded data.
            msg = "For prescription drug data, tap the Prescription Button. After the data is loaded, which may take a few moments," +
                       " a grid will appear containing 8,894 drugs sorted by Name, listing also the dosage and the generic name of the drug. " +
                       " You may search the list by Name or Generic Name (select which in the picker box on the right). As you type in the letters" +
                       " of the name, the list is narrowed to those drugs with first letters being the letterers you have entered. Type slowly. " +
                       "If you type rapidly, the response may take a while to catch up. " + Environment.NewLine + Environment.NewLine +
                       "A tap on a drug will produce a popup with information about the drug. If you click on the View Documentation button," +
                       " in your default PDF viewer you will be able to view detailed and extensive information at the FDA about this drug. " +
                       Environment.NewLine + Environment.NewLine +
                       "For Over-the-Counter drugs, the process is the same with the exception that there is no View Documentation button." +
                       " There are 50,936 items in the OTC list." + Environment.NewLine + Environment.NewLine +
                       "The data provided here is from the FDA site as of October 2017. It is intended as an information source only. " +
                       "Consult a physician or pharmacist before the purchase or use of any drugs listed here. " +
                       Environment.NewLine + Environment.NewLine +
                       "Information: info@contact.example";
            // Not awaited; the alert closes with its single OK button.
            DisplayAlert("Info:", msg, "OK");
        }
    }
}

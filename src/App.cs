/*
 * Starts the app with StartPage as its main page.
 */
using Xamarin.Forms;

namespace DrugDataNew2
{
    public class App : Application
    {
        public App()
        {
            MainPage = new StartPage();
        }
    }
}

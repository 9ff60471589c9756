/*
 * The screen that a successful login opens. Its help link opens HelpActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace Project_Carma
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BotActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.bot);
            // Resource.Id.help has to be in the bot layout; if it is missing, FindViewById gives
            // null and the += throws before the screen is usable.
            FindViewById<TextView>(Resource.Id.help).Click += openHelp;
        }

        private void openHelp(object sender, EventArgs e)
        {
            // The bot screen is not finished here, so each tap adds another HelpActivity above it.
            StartActivity(new Intent(this, typeof(HelpActivity)));
        }
    }
}

/*
 * Shows a help page in an embedded web view and lets the user tap an image to move on to
 * BotActivity with no transition animation.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Runtime;
using InstagramApiSharp.Classes;
using Android.Widget;
using Android.Graphics;
using InstagramApiSharp.API;
using InstagramApiSharp.API.Builder;
using InstagramApiSharp.Logger;
using System;
using Square.Picasso;
using Android.Content;
using Xamarin.Essentials;
using System.Net.Http;
using Timer = System.Timers.Timer;
using Android.Views;

namespace Project_Carma
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HelpActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.help);
            Android.Webkit.WebView webView = FindViewById<Android.Webkit.WebView>(Resource.Id.webView);
            // The help page is loaded into the layout's WebView every time the activity is
            // created.
            webView.LoadUrl("http://help-site.example/instructions.html");
            FindViewById<ImageView>(Resource.Id.imageView).Click += openBot;
        }

        private void openBot(object sender, System.EventArgs e)
        {
            Intent myIntent = new Intent(this, typeof(BotActivity));
            StartActivity(myIntent);
            // Passing 0 for both animations makes the switch instant; this activity stays on the
            // back stack, since Finish is never called here.
            this.OverridePendingTransition(0, 0);
        }
    }
}

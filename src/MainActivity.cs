/*
 * Runs the login screen. It restores the saved username, password and session, signs in through
 * InstagramApiSharp and opens BotActivity once the account is authenticated. A tap on the login
 * text builds the shared static api and tries the saved session first. It only calls LoginAsync
 * when that session is not authenticated, while a one-second timer animates dots after a heading
 * text. If the service asks for a challenge and an e-mail address is available, a code is sent and
 * the code-entry overlay appears, where VerifyButton_Click submits the six-character code.
 * NavigateToBot is the one exit on success: it saves the session and credentials and stops the
 * timer.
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
using System.Text.RegularExpressions;
using Timer = System.Timers.Timer;
using Android.Views;

namespace Project_Carma
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", MainLauncher = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Filled from the text boxes on each login tap; NavigateToBot stores the username
        /// lowercased and hands the password to SavePassword.
        /// </summary>
        private string username;
        private string password;
        private ImageView add;
        /// <summary>
        /// Blocks a second LoginButton_Click while a login is running; only HideProgress clears it.
        /// </summary>
        private bool clicked = false;
        static UserSessionData user;
        /// <summary>
        /// Static, so the client outlives this activity instance; the challenge handlers all use
        /// whichever client LoginButton_Click assigned last, so they depend on a login tap having
        /// happened first.
        /// </summary>
        static IInstaApi api=null;
        Typeface ttf;
        Typeface ttf2;
        /// <summary>
        /// Step of the dot animation, cycling 0 to 3 and reset to 0 on each login tap.
        /// </summary>
        private int points = 0;
        /// <summary>
        /// Created on each login tap, then stopped and closed by NavigateToBot or
        /// SendCodeButton_Click; the next login tap closes the one before it.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Base heading text captured at the end of OnCreate; Timer_Elapsed always appends dots to
        /// this copy, so dots never pile up.
        /// </summary>
        private string text = "";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Initialised here, ahead of the Preferences and SecureStorage calls below, as
            // Xamarin.Essentials requires.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.login);
            ttf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/a.ttf");
            ttf2 = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/bss.otf");
            // The password box starts empty and LoadPassword fills it later, because SecureStorage
            // is read asynchronously.
            password = "";
            username = Preferences.Get("username", "");
            FindViewById<EditText>(Resource.Id.editText3).Text = username;
            FindViewById<EditText>(Resource.Id.editText4).Text = password;
            // async void, so OnCreate carries on without waiting and the password appears once
            // storage answers.
            LoadPassword();
            TextView loginbutton = FindViewById<TextView>(Resource.Id.textView14);
            loginbutton.Typeface = ttf;
            add = FindViewById<ImageView>(Resource.Id.imageView19);
            FindViewById<TextView>(Resource.Id.textView2).Typeface = ttf2;
            FindViewById<TextView>(Resource.Id.textView18).Typeface = ttf;
            FindViewById<TextView>(Resource.Id.textView1).Typeface = ttf;
            FindViewById<TextView>(Resource.Id.textView21).Typeface = ttf;
            FindViewById<TextView>(Resource.Id.textView23).Typeface = ttf;
            FindViewById<TextView>(Resource.Id.textView15).Typeface = ttf;
            FindViewById<EditText>(Resource.Id.editText3).Typeface = ttf;
            FindViewById<EditText>(Resource.Id.editText4).Typeface = ttf;
            Picasso.With(this).Load("http://help-site.example/add.jpg").Into(add);
            // Both overlays start hidden: frameLayout1 is the progress overlay shown during
            // LoginAsync, and frameLayout2 is the code-entry overlay shown after a code is sent.
            FindViewById<FrameLayout>(Resource.Id.frameLayout1).Visibility = ViewStates.Invisible;
            FindViewById<FrameLayout>(Resource.Id.frameLayout2).Visibility = ViewStates.Invisible;
            loginbutton.Click += LoginButton_Click;
            add.Click += OpenAdd;
            FindViewById<TextView>(Resource.Id.button4).Click += VerifyButton_Click;
            FindViewById<TextView>(Resource.Id.button5).Click += ResendButton_Click;
            // An empty handler makes the code-entry overlay clickable, so it takes taps that would
            // otherwise reach the login controls behind it.
            FindViewById<FrameLayout>(Resource.Id.frameLayout2).Click += nothing;
            text = FindViewById<TextView>(Resource.Id.instagram).Text;
        }

        public void NavigateToBot()
        {
            // The session is saved first, while api still holds the authenticated state, so a
            // later login tap can skip LoginAsync.
            saveSession();
            Preferences.Set("username", username.ToLower());
            SavePassword(password);
            Intent myIntent = new Intent(this, typeof(BotActivity));
            StartActivity(myIntent);
            this.OverridePendingTransition(0, 0);
            // Every path to this method starts in LoginButton_Click, which creates the timer, so
            // it is set here.
            timer.Stop();
            timer.Close();
        }
        /// <summary>
        /// Reads the password from SecureStorage and moves a value still kept in Preferences into
        /// SecureStorage, deleting the old key. For example, when SecureStorage returns null but
        /// Preferences holds a value, that value is copied across and removed; later runs read
        /// SecureStorage directly. Any storage error is swallowed and the box keeps its empty text.
        /// </summary>
        private async void LoadPassword()
        {
            try
            {
                var stored = await SecureStorage.GetAsync("password");
                if (stored == null)
                {
                    stored = Preferences.Get("password", "");
                    if (stored != "")
                    {
                        await SecureStorage.SetAsync("password", stored);
                        Preferences.Remove("password");
                    }
                }
                password = stored;
                FindViewById<EditText>(Resource.Id.editText4).Text = password;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes the password to SecureStorage, storing null as empty, and drops any Preferences
        /// copy. Errors are ignored, and because the method is async void the caller never waits
        /// for it.
        /// </summary>
        private async void SavePassword(string value)
        {
            try
            {
                await SecureStorage.SetAsync("password", value ?? "");
                Preferences.Remove("password");
            }
            catch (Exception)
            {
            }
        }
        public void HideProgress()
        {
            clicked = false;
            FindViewById<FrameLayout>(Resource.Id.frameLayout1).Visibility = ViewStates.Invisible;
            FindViewById<FrameLayout>(Resource.Id.frameLayout2).Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Runs on each one-second tick on a thread-pool thread: it builds the heading text plus a
        /// dot suffix and posts it to the UI thread. With points at 0 one dot is added, at 1 two,
        /// at 2 three, and at 3 the bare text returns, so a full cycle takes four seconds.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs eventArgs)
        {
            TextView insta = FindViewById<TextView>(Resource.Id.instagram); 
            string newText =  text;
            switch (points)
            {
                case 0:
                    points ++;
                    newText+= ".";
                    break;
                case 1:
                    points ++;
                    newText += "..";
                    break;
                case 2:
                    points ++;
                    newText += "...";
                    break;
                case 3:
                    points = 0;
                    newText = newText?? "";
                    break;
            }
            // Views must be updated on the UI thread, so only the assignment is marshalled there.
            RunOnUiThread(() =>  { 
                insta.Text = newText;
            });
        }
        private void OpenAdd(object sender, System.EventArgs eventArgs)
        {
            // Opens the advert page with a view intent, leaving the choice of browser to the
            // system.
            Android.Net.Uri uri = Android.Net.Uri.Parse("http://help-site.example/add.html");
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }
        private void nothing(object sender, EventArgs e)
        {
        }
        private async void LoginButton_Click(object sender, EventArgs e)
        {
            if (!clicked)
            {
                clicked = true;
                // Spaces are stripped from both fields and the username is lowercased, so "User
                // Name" and "username" sign in as the same account.
                username = FindViewById<EditText>(Resource.Id.editText3).Text.Replace(" ", "").ToLower();
                password = FindViewById<EditText>(Resource.Id.editText4).Text.Replace(" ", "");
                UserSessionData user = new UserSessionData
                {
                    UserName = username,
                    Password = password
                };
                // A fresh client is built for the entered credentials, with a request delay of up
                // to one second and only exceptions logged.
                api = InstaApiBuilder.CreateBuilder()
                    .SetUser(user)
                    .UseLogger(new DebugLogger(LogLevel.Exceptions))
                    .SetRequestDelay(RequestDelay.FromSeconds(0, 1))
                    .Build();
                // Restoring the saved session can replace the user set above with the one from the
                // last successful login.
                loadSession();
                points = 0;
                timer?.Close();
                timer = new Timer();
                timer.Interval = 1000;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
                // If the restored session belongs to a different username or password, the client
                // is rebuilt, which drops that session.
                if (api.GetLoggedUser().UserName != username || api.GetLoggedUser().Password != password) {
                    api = InstaApiBuilder.CreateBuilder()
                    .SetUser(user)
                    .UseLogger(new DebugLogger(LogLevel.Exceptions))
                    .SetRequestDelay(RequestDelay.FromSeconds(0, 1))
                    .Build();
                }
                // An authenticated restored session skips LoginAsync entirely and goes straight to
                // NavigateToBot.
                if (!api.IsUserAuthenticated)
                {
                    FindViewById<FrameLayout>(Resource.Id.frameLayout1).Visibility = ViewStates.Visible;
                    var logInResult = await api.LoginAsync(true);
                    if (logInResult.Succeeded)
                    {
                        NavigateToBot();
                    }
                    else if (logInResult.Value == InstaLoginResult.ChallengeRequired)
                    {
                        var challenge = await api.GetChallengeRequireVerifyMethodAsync();
                        if (challenge.Succeeded)
                        {
                            
                            // The challenge is only answered by e-mail: a code is requested when
                            // no phone number is demanded and the step data carries an address.
                            if (challenge.Value.SubmitPhoneRequired == false && 
                                challenge.Value.StepData != null && 
                                !string.IsNullOrEmpty(challenge.Value.StepData.Email))
                            {
                                SendCodeButton_Click(sender, e);
                            }
                            else
                            {
                                HideProgress();
                                Toast.MakeText(ApplicationContext, "No e-mail to send a verification code to", ToastLength.Long).Show();
                            }
                        }
                        else
                        {
                            // Failures reset the guard and hide both overlays so the user can try
                            // again; the toast shows the library's message, or empty text when
                            // there is none.
                            HideProgress();
                            Toast.MakeText(ApplicationContext, challenge.Info.Message??"", ToastLength.Long).Show();
                        }
                    }
                    else
                    {
                        HideProgress();
                        Toast.MakeText(ApplicationContext, logInResult.Info.Message ??"", ToastLength.Long).Show();
                    }
                }
                else
                {
                    NavigateToBot();
                }
            }
        }
        /// <summary>
        /// Asks the service to e-mail a verification code and reports the address it went to.
        /// Whatever the result, the code-entry overlay is then shown and the dot timer stopped, so
        /// the user can still resend or enter a code.
        /// </summary>
        private async void SendCodeButton_Click(object sender, EventArgs e)
        {
            try
            {
                var emailChallenge = await api.RequestVerifyCodeToEmailForChallengeRequireAsync();
                if (emailChallenge.Succeeded)
                {
                    Toast.MakeText(ApplicationContext, "We sent verify code to this email:\n" + emailChallenge.Value.StepData.ContactPoint, ToastLength.Long).Show();
                }
                else
                   Toast.MakeText(ApplicationContext, emailChallenge.Info.Message, ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                Toast.MakeText(ApplicationContext, ex.Message, ToastLength.Long).Show();
            }
            FindViewById<FrameLayout>(Resource.Id.frameLayout2).Visibility = ViewStates.Visible;
            timer.Stop();
            timer.Close();
        }
        public async void saveSession()
        {
            try
            {
                // Serialises the client's state, which holds the password, into SecureStorage under
                // "session", where loadSession reads it back on the next login tap, and drops any
                // Preferences copy; errors are swallowed.
                var state = api.GetStateDataAsString();
                await SecureStorage.SetAsync("session", state);
                Preferences.Remove("session");
            }
            catch (Exception)
            {
            }
        }
        public async void loadSession()
        {
            try
            {
                var state = await SecureStorage.GetAsync("session") ?? Preferences.Get("session", "");
                // An empty stored value means no saved session, so the client keeps the user it
                // was built with.
                if (state != "")
                {
                    api.LoadStateDataFromString(state);
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ResendButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Same request as SendCodeButton_Click but passes true, and it leaves the
                // overlays and timer untouched.
                var emailChallenge = await api.RequestVerifyCodeToEmailForChallengeRequireAsync(true);
                if (emailChallenge.Succeeded)
                {
                    Toast.MakeText(ApplicationContext, "We sent verification code one more time\r\n" +
                        "to this email:\n" + emailChallenge.Value.StepData.ContactPoint, ToastLength.Long).Show();
                }
                else
                    Toast.MakeText(ApplicationContext, emailChallenge.Info.Message, ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                Toast.MakeText(ApplicationContext, ex.Message, ToastLength.Long).Show();
            }

        }
        private async void VerifyButton_Click(object sender, EventArgs e)
        {
            FindViewById<EditText>(Resource.Id.editText1).Text = FindViewById<EditText>(Resource.Id.editText1).Text.Trim();
            FindViewById<EditText>(Resource.Id.editText1).Text = FindViewById<EditText>(Resource.Id.editText1).Text.Replace(" ", "");
            // The pattern accepts optional leading hyphens followed by digits, commas or dots.
            // Together with the length check below, "123 456" (after the spaces are removed)
            // passes as "123456", while "12345" and "abc123" are rejected.
            var regExp = new Regex(@"^-*[0-9,\.]+$");
            if (!regExp.IsMatch(FindViewById<TextView>(Resource.Id.editText1).Text))
            {
                Toast.MakeText(ApplicationContext, "Verification code is numeric!!!", ToastLength.Long).Show();
                return;
            }
            if (FindViewById<EditText>(Resource.Id.editText1).Text.Length != 6)
            {
                Toast.MakeText(ApplicationContext, "Verification code must be 6 digits!!!", ToastLength.Long).Show();
                return;
            }
            try
            {
                Toast.MakeText(ApplicationContext, "Verify...", ToastLength.Long).Show();
                // On success NavigateToBot saves the session and credentials; a wrong code leaves
                // the overlay open for another try.
                var verifyResult = await api.VerifyCodeForChallengeRequireAsync(FindViewById<EditText>(Resource.Id.editText1).Text);
                if (verifyResult.Succeeded)
                {
                    NavigateToBot();
                }
                else
                    Toast.MakeText(ApplicationContext, "Wrong Code " + verifyResult.Info.Message, ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                Toast.MakeText(ApplicationContext, ex.Message, ToastLength.Long).Show();
            }
            
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards permission results to Xamarin.Essentials so its own permission requests can
            // complete, then runs the normal handling.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

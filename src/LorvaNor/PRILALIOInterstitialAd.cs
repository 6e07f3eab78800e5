using Android.App;
using Android.OS;
using Android.Util;
using Com.Applovin.Mediation;
using Com.Applovin.Mediation.Ads;
using Com.Applovin.Sdk;
using System;

namespace LorvaNor
{
    /// <summary>
    /// Serves as both the ad listener and the Runnable posted for delayed reloads, so a retry just
    /// calls Run on the same object.
    /// </summary>
    public class PRILALIOInterstitialAd : Java.Lang.Object,
        IMaxAdListener, Java.Lang.IRunnable
    {
        /// <summary>
        /// Static so ShowAd can be called without an instance; each new CreateInterstitialAd
        /// destroys and replaces the shared ad.
        /// </summary>
        static MaxInterstitialAd interstitialAd;
        int retryAttempt;

        public void CreateInterstitialAd(Android.App.Activity activity)
        {
            interstitialAd?.Destroy();
            interstitialAd = new MaxInterstitialAd("YOUR_INTERSTITIAL_AD_UNIT_ID", activity);
            interstitialAd.SetListener(this);

            // Load the first ad
            interstitialAd.LoadAd();
        }

        public static void ShowAd()
        {
            // Shows nothing when the ad was never created or has not finished loading.
            if (interstitialAd != null && interstitialAd.IsReady)
            {
                interstitialAd.ShowAd();
            }
        }

        public void OnAdClicked(IMaxAd p0)
        {
        }

        public void OnAdDisplayed(IMaxAd p0)
        {
        }

        public void OnAdDisplayFailed(IMaxAd p0, IMaxError p1)
        {
            // Interstitial ad failed to display. Load the next ad
            interstitialAd.LoadAd();
        }

        public void OnAdHidden(IMaxAd p0)
        {
            // Interstitial ad is hidden. Pre-load the next ad
            interstitialAd.LoadAd();
        }

        public void OnAdLoaded(IMaxAd p0)
        {
            // Reset retry attempt
            retryAttempt = 0;
        }

        public void OnAdLoadFailed(string p0, IMaxError p1)
        {
            // Interstitial ad failed to load 
            // Retry with exponentially higher delays up to a maximum delay (in this case 64 seconds)

            retryAttempt++;
            // Exponent capped at 6: attempts 1, 2 and 3 wait 2, 4 and 8 seconds, and attempt 6 or
            // later always waits 64 seconds.
            long delayMillis = (long)(Math.Pow(2, (Math.Min(6, retryAttempt))) * 1000);

            // Handler() binds to the current thread's looper, so this callback must arrive on a
            // thread that has one.
            new Handler().PostDelayed(this, delayMillis);
        }

        public void Run()
        {
            interstitialAd.LoadAd();
        }
    }
}

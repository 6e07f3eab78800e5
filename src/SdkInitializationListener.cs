/*
 * When the AppLovin SDK reports that it has finished initializing, creates and starts loading an
 * interstitial ad for the activity given at construction.
 */
using Android.App;
using Com.Applovin.Sdk;
using LorvaNor;

public class SdkInitializationListener : Java.Lang.Object,
   AppLovinSdk.ISdkInitializationListener
{
    Android.App.Activity mActivity = null;
    PRILALIOInterstitialAd interstitialAd = null;

    public SdkInitializationListener(Android.App.Activity activity)
    {
        mActivity = activity;
        interstitialAd = new PRILALIOInterstitialAd();
    }

    public void OnSdkInitialized(IAppLovinSdkConfiguration p0)
    {
        interstitialAd.CreateInterstitialAd(mActivity);
    }
}

// Stand-in for the AppLovin ad SDK's bindings. The SDK initializes at once; an interstitial finds
// no ad to show ("no fill") unless a test's own call sets Fill.
using Android.App;
using Android.Content;
using Com.Applovin.Mediation;

namespace Com.Applovin.Sdk
{
    public interface IAppLovinSdkConfiguration
    {
    }

    public class AppLovinSdk
    {
        private static readonly AppLovinSdk instance = new AppLovinSdk();

        public interface ISdkInitializationListener
        {
            void OnSdkInitialized(IAppLovinSdkConfiguration p0);
        }

        public static AppLovinSdk GetInstance(Context context) => instance;

        public void InitializeSdk(ISdkInitializationListener listener) => listener.OnSdkInitialized(new Configuration());

        private class Configuration : IAppLovinSdkConfiguration
        {
        }
    }
}

namespace Com.Applovin.Mediation
{
    public interface IMaxAd
    {
    }

    public interface IMaxError
    {
    }

    public interface IMaxAdListener
    {
        void OnAdClicked(IMaxAd p0);
        void OnAdDisplayed(IMaxAd p0);
        void OnAdDisplayFailed(IMaxAd p0, IMaxError p1);
        void OnAdHidden(IMaxAd p0);
        void OnAdLoaded(IMaxAd p0);
        void OnAdLoadFailed(string p0, IMaxError p1);
    }
}

namespace Com.Applovin.Mediation.Ads
{
    public class MaxInterstitialAd : IMaxAd, IMaxError
    {
        /// <summary>Whether the ad network has an ad to give; only a test sets it.</summary>
        public static bool Fill;
        /// <summary>How many ads were shown.</summary>
        public static int Shown;
        private readonly string adUnitId;
        private IMaxAdListener listener;

        public MaxInterstitialAd(string adUnitId, Activity activity)
        {
            this.adUnitId = adUnitId;
        }

        public bool IsReady { get; private set; }

        public void SetListener(IMaxAdListener listener) => this.listener = listener;

        public void LoadAd()
        {
            IsReady = Fill;
            if (Fill)
            {
                listener.OnAdLoaded(this);
            }
            else
            {
                listener.OnAdLoadFailed(adUnitId, this);
            }
        }

        public void Destroy()
        {
            IsReady = false;
            listener = null;
        }

        // The ad is shown and closed by the user at once.
        public void ShowAd()
        {
            IsReady = false;
            Shown++;
            listener.OnAdDisplayed(this);
            listener.OnAdHidden(this);
        }
    }
}

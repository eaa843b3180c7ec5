/*
 * Downloads a localization asset bundle for the current platform and then loads a language from
 * it. StartLocalizationNet builds the bundle URL and asks BundleManager to load it, with
 * OnLoadBundleSuccess and OnLoadBundleFailure as callbacks. The wanted language, the loading flag
 * and the loaded bundle are static state shared by the start call and these callbacks. The
 * language chosen at start is therefore the one loaded when the bundle arrives.
 */
using System;
using JalbeVio.Asset;
using UnityEngine;

namespace JalbeVio
{
    public static class LocalizationNet
    {
        #region constants

        private const string c_AndroidBundleName = "android_localizationbundle.unity3d";
        private const string c_IPhoneBundleName = "iphone_localizationbundle.unity3d";

        private static readonly string c_CurrentVersionTextPath = Localization.c_DataPath + "Version";

        #endregion

        #region members

        /// <summary>
        /// Language recorded by the latest start call and passed to Localization.LoadLanguage on
        /// success.
        /// </summary>
        private static SystemLanguage s_WantedLanguage;
        
        private static AssetBundle s_LocalizationBundle;
        /// <summary>
        /// Set to true when a download is requested, and cleared by the failure callback or after a
        /// successful load.
        /// </summary>
        private static bool s_IsLoading;

        #endregion

        #region properties

        public static bool IsLoading
        {
            get { return s_IsLoading; }
        }

        public static AssetBundle LocalizationBundle
        {
            get { return s_LocalizationBundle; }
        }

        #endregion

        #region methods

        public static bool StartLocalizationNet(string url)
        {
            return StartLocalizationNet(url, Application.systemLanguage);
        }

        public static bool StartLocalizationNet(string url, SystemLanguage language)
        {
            // validate parameters
            if (string.IsNullOrEmpty(url))
            {
                Logger.Log("Error", "You cannot start LocalizationNet with an empty url");
                return false;
            }

            // get current network reachability
            bool hasInternet = (Application.internetReachability != NetworkReachability.NotReachable);

            // assign wanted language
            s_WantedLanguage = language;

            // launch downloading of bundle
            s_IsLoading = true;

            // Adds a separator before the bundle name, so "cdn/loc" and "cdn/loc/" both become
            // "cdn/loc/iphone_localizationbundle.unity3d" on iPhone.
            if (!url.EndsWith("/"))
            {
                url += '/';
            }
            string bundleName = ComputeBundleName();
            url += bundleName;

            Logger.Log("Info", string.Format("Trying to load LocalizationBundle at {0}", url));

            // The reachability flag computed above is passed as the last argument. Returning true
            // means the request was issued, not that the bundle has loaded.
            Singleton<BundleManager>.Instance.LoadAssetBundle(
                bundleName,
                url,
                OnLoadBundleSuccess,
                OnLoadBundleFailure,
                hasInternet
                );
            return true;
        }

        static void OnLoadBundleSuccess(params object[] args)
        {
            AssetBundle bundle = null;
            // Uses the BundleInfo passed as the second argument when there is one. Otherwise the
            // bundle is looked up by name in BundleManager.
            if (args.Length > 1)
            {
                BundleInfo info = args[1] as BundleInfo;
                if (info != null)
                {
                    bundle = info.Bundle;
                }
            }

            // Get the bundle from the manager if nothing else
            string bundleName = ComputeBundleName();
            if (bundle == null)
            {
                bundle = Singleton<BundleManager>.Instance.GetBundle(bundleName);
            }

            if (bundle == null)
            {
                Logger.Log("Error", "Despite of the Success Event, LocalizationNet did not manage to get any AssetBundle of name " + bundleName);
                return;
            }

            Logger.Log("Info", "Localization Bundle correctly downloaded");            
            // The bundle is stored before LoadLanguage runs, so LocalizationBundle already returns
            // it during that call.
            s_LocalizationBundle = bundle;
            Localization.LoadLanguage(s_WantedLanguage);
            s_IsLoading = false;
        }

        static void OnLoadBundleFailure(params object[] args)
        {
            s_IsLoading = false;
        }

        static string ComputeBundleName()
        {
            // Only iPhone and Android have their own bundle. Any other platform, the editor
            // included, logs an error and falls back to the iPhone bundle name.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer: return c_IPhoneBundleName;
                case RuntimePlatform.Android:      return c_AndroidBundleName;
            }

            Logger.Log("Error", string.Format("LocalizationNet : Platform not implemented {0}", Application.platform));
            return c_IPhoneBundleName;
        }
        #endregion
    }
}

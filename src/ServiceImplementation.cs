/*
 * Supplies a host-side service that lists apps under one left-navigation icon and opens whichever
 * entry is clicked. ServiceCreator returns a new IPPMyAppWrapper, and the host calls its
 * GetServiceMetaData to build entries and Execute to handle clicks. Entries come from the current
 * login context's subscribed and recommended app lists, followed by a fixed App Center entry.
 * Execute passes the clicked subtype id to Buy, which matches it against those same lists. The
 * wrapper registers NotifyAppChangeHandler on the login context, so app-list changes rebuild the
 * metadata and push it through the stored work-completed callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using HBServiceEngine;
using ManagedCommon.Utils.Tracing;
using ManagedConfigEngine;
using LeftNavigationPane.MyApplications.ViewModel;
using LeftNavigationPane.MyApplications.Model;

namespace HBAttachServices
{
    /// <summary>
    /// Factory the host uses to obtain this service; each CreateService call builds a fresh
    /// wrapper, which registers its own change handler in its constructor.
    /// </summary>
    public class ServiceCreator : IQBServiceCreator
    {
        public IQBService CreateService()
        {
            return new HBIpp.IPPMyAppWrapper();
        }
    }
}

namespace HBIpp
{
    /// <summary>
    /// Implements
    ///     IQBService - 	GetServiceMetaData() and Execute ()
    /// </summary>	
    public class IPPMyAppWrapper : BasicServiceImpl
    {
        /// <summary>
        /// Subtype id of the App Center entry. GetOtherRecommendedApps publishes it and Buy
        /// compares against it, so both must see the same value.
        /// </summary>
        private string M_APPCHILD_ID_APPCENTER = "$AppsIPP$AppCenter$";
        /// <summary>
        /// Config section and key read by GetServiceMetaData to decide whether subscribed and
        /// recommended entries are listed.
        /// </summary>
        protected const string kIDPOAuth2 = "IDPOAuth2";
        protected const string kMyCompVisibility = "MyCompVisibility";

        /// <summary>
        /// Native check; when it returns true, GetServiceMetaData returns an empty list and no
        /// login state or config is read.
        /// </summary>
        [DllImport("FeaturesBridge.DLL")]
        public static extern bool IsSampleCoFile();

        /// <summary>
        /// Native usage tracking, called with a descriptive event string before each app is opened
        /// from Buy.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrackHomeBaseIPPApps(string eventData);

        /// <summary>
        /// Fill in the default information for the service.
        /// </summary>
        public IPPMyAppWrapper()
        {
            // SERVICEID is set before any metadata is built, because every entry is stamped with
            // it and the host routes clicks by it.
            SERVICEID = "AppsIPP";

            //Register for the AppChangeEventhandler in MyCompWrapper service with MyComp view model.
            ILoginStateContext CurrentLoginState = LoginStateFactory.GetCurrentContext();

            // Registration only happens if a login context already exists; GetLoginState registers
            // again later whenever the user is signed in.
            if (CurrentLoginState != null)
            {
                CurrentLoginState.AppChangeCallBack = new NotifyAppChangeDelegate(NotifyAppChangeHandler);
            }
        }

	//To open the app center or open subscribed IPP app or recommended IPP app
        private SERVICE_STATUS Buy(string AppIdSubType)
        {
            // Checks run in a fixed order: a missing login state gives AUTH_ERR, then the App
            // Center id, then cancelled or failed sign-in, then subscribed apps, then recommended
            // apps. Because the App Center test comes before the sign-in checks, App Center still
            // opens after a cancelled or failed sign-in.
            try
            {
                LoginState CurrentLoginState = GetLoginState();

                if (CurrentLoginState == null)
                {
                    return SERVICE_STATUS.AUTH_ERR;
                }
                else if (AppIdSubType == M_APPCHILD_ID_APPCENTER)
                {
                    TraceMessage.Info(" IPP:Buy - App Center clicked");
                    string eventData = "HomeBase UI: MainApp = IPP, AppName = App Center";
                    TrackHomeBaseIPPApps(eventData);
                    CurrentLoginState.OnAppCenterCommandExecuted(null);
                    return SERVICE_STATUS.OK;
                }
                else if (CurrentLoginState.CurrentState == IAMLoginState.SigningInCancelled)
                {
                    return SERVICE_STATUS.USER_CANCELLED;
                }
                else if (CurrentLoginState.CurrentState == IAMLoginState.SignInFailed)
                {
                    return SERVICE_STATUS.CONNECTION_FAILED;
                }
                else
                {
                    // Subscribed apps are searched first. If an id appears in both lists, the
                    // subscribed entry wins and ACTIVE is returned instead of OK.
                    if (CurrentLoginState.SubscribedApps != null)
                    {
                        foreach (ApplicationInfo appInfo in CurrentLoginState.SubscribedApps)
                        {
                            if (appInfo.MasterAppId == AppIdSubType)
                            {
                                TraceMessage.Info(" IPP:Buy - My App clicked");
                                string eventData = $"HomeBase UI: MainApp = IPP, AppName = {appInfo.AppName}, State = Subscribed";
                                TrackHomeBaseIPPApps(eventData);

                                CurrentLoginState.OnOpenMyAppCommandExecuted(appInfo);
                                return SERVICE_STATUS.ACTIVE;
                            }
                        }
                    }

                    if (CurrentLoginState.RecoApps != null)
                    {
                        foreach (ApplicationInfo appInfo in CurrentLoginState.RecoApps)
                        {
                            if(appInfo.MasterAppId == AppIdSubType)
                            {
                                TraceMessage.Info(" IPP:Buy - Recommended App clicked");
                                string eventData = $"HomeBase UI: MainApp = IPP, AppName = {appInfo.AppName}, State = Recommended";
                                TrackHomeBaseIPPApps(eventData);
                                CurrentLoginState.OnOpenRecoAppCommandExecuted(appInfo);
                                return SERVICE_STATUS.OK;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error(" IPP:Buy error : " + ex.ToString());
                // The exception is logged and rethrown, so the host still sees the failure.
                throw ex;
            }

            // Reached when the id matches neither list, when both lists are null, or when the id
            // is null and no app has a null MasterAppId.
            TraceMessage.Error(" IPP:Buy error : Unable to get App Info.");
            return SERVICE_STATUS.INVALID_OPERATION;
        }

        //Get the current login state
        private LoginState GetLoginState()
        {
            // Both branches read the context's State as a LoginState. If State is some other type,
            // the cast yields null and the error below is logged.
            LoginState CurrentLoginState = null;
            IAMLoginState state = LoginStateFactory.GetStateManager().GetCurrentState();
            switch (state)
            {
                case IAMLoginState.SignedIn:
                case IAMLoginState.StrongHintSignedIn:
                    ILoginStateContext loginState = LoginStateFactory.GetCurrentContext();
                    if (loginState != null)
                    {
                        CurrentLoginState = loginState.State as LoginState;
                        // Delegates compare equal when they share target and method, so this
                        // reassigns only when the stored callback is a different handler or
                        // belongs to another wrapper instance.
                        if (loginState.AppChangeCallBack != new NotifyAppChangeDelegate(NotifyAppChangeHandler)) { loginState.AppChangeCallBack = new NotifyAppChangeDelegate(NotifyAppChangeHandler); }
                    }
                    TraceMessage.Info("IPP state from HomeBase: SignIN or StrongHint state");
                    break;
                default:
                    ILoginStateContext currentState = LoginStateFactory.GetCurrentContext();
                    if (currentState != null)
                    {
                        CurrentLoginState = currentState.State as LoginState;
                    }
                    TraceMessage.Info("IPP state from HomeBase: Sign out state");
                    break;
            }
            if (CurrentLoginState == null)
            {
                TraceMessage.Error("IPP state from HomeBase: Sign is null");
            }
            
            return CurrentLoginState;
        }

       //To update the homebase about the available apps once user subscribes to new app.
        private void NotifyAppChangeHandler(bool isSubscribedAppChanged)
        {
            try
            {
                TraceMessage.Info("BEGIN IPP:NotifyAppChangeHandler ");
                WorkCompletedCallBack cb = null;
                // The callback is copied under the lock and invoked outside it. The host's
                // callback, which may run slowly or call back into this service, therefore never
                // runs while CallbackLock is held.
                lock (CallbackLock)
                {
                    cb = m_callback;
                }

                if (cb != null)
                {
                    // The whole list is rebuilt and pushed, whichever list changed. The boolean
                    // argument does not affect what is sent.
                    cb(GetServiceMetaData());
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed so it does not propagate back into the login context
                // that raised the notification.
                TraceMessage.Error("Exception in NotifyAppChangeHandler - " + ex.Message);
            }
            TraceMessage.Info("End IPP:NotifyAppChangeHandler ");
        }

        /// <summary>
        /// Get the metadata of the service to display under the application icon on the left nav bar in HomeBase.
        /// </summary>
        public override List<srvMetaData> GetServiceMetaData()
        {
            TraceMessage.Info("BEGIN IPP:GetServiceMetaData ");
            List<srvMetaData> srvMetaDataList = new List<srvMetaData>();

            if (!IsSampleCoFile())
            {
                try
                {
                    //List of IPP children subscribed apps + recommended apps + there against their respective meta-data, that shows under the IPP icon in HomeBase left navigation.
                    LoginState loginState = GetLoginState();

                    string Visibility = ConfigEngine.Instance.GetValue(kIDPOAuth2, kMyCompVisibility);
                    // Any value other than exactly "false" lets the subscribed and recommended
                    // entries through. For example, a missing key or "False" still shows them, and
                    // only "false" hides them.
                    if (Helper.IsNullOrEmpty(Visibility) || Visibility!="false")
                    {
                        srvMetaDataList.AddRange(GetSubscribedApps(loginState));
                        srvMetaDataList.AddRange(GetRecommendedApps(loginState));
                    }

                    //App Center as hard coded
                    srvMetaDataList.AddRange(GetOtherRecommendedApps());
                }   
                catch (Exception ex)
                {
                    TraceMessage.Error("Error in GetServiceMetaData. Error:" + ex.Message);
                    // Unlike the change handler, errors here are rethrown after logging. A failure
                    // from the change handler's call is then caught and logged there.
                    throw;
                }
            }

            TraceMessage.Info("END IPP:GetServiceMetaData ");
            return srvMetaDataList;
        }

		//triggered action on left nav icon click in Homebase.
        public override SERVICE_STATUS Execute(string AppChildId)
        {
            // A null id is only logged. It is still passed to Buy, where it can never equal the
            // App Center id.
            if (AppChildId != null)
            {
                TraceMessage.Info("IPP:Execute Child App Id : " + AppChildId);
            }
            else
            {
                TraceMessage.Error("IPP:Execute - Child APP Id is null");
            }

            return Buy(AppChildId);
        }

        // Get the subscibed apps metadata 
	// The metaData has ServiceId as IPP, subType as the subscribed app MasterAppid, button & icon text as subscribed app name and subscribed app Icon.
        private List<srvMetaData> GetSubscribedApps(LoginState loginState)
        {
            List<srvMetaData> appMetaDataList = new List<srvMetaData>();

            // A null login state yields an empty list rather than an error, so GetServiceMetaData
            // can still append App Center.
            if (loginState == null)
            {
                return appMetaDataList;
            }

            if (loginState.SubscribedApps != null)
            {
                foreach (ApplicationInfo appInfo in loginState.SubscribedApps)
                {
                    srvMetaData srvDataupdt = new srvMetaData();
                    srvDataupdt.serviceID = SERVICEID;
                    // MasterAppId becomes the subtype id that the host later hands back to
                    // Execute. Buy finds the app again by comparing against this same field.
                    srvDataupdt.subTypeID = appInfo.MasterAppId;
                    srvDataupdt.srvText4Image = appInfo.AppName;
                    srvDataupdt.srvTextunderImage = appInfo.AppName;
                    srvDataupdt.priority = APP_PRIORITY.APP_PRIORITY_LESS_THAN_HOMEBASE_SERVICE_PRIORITY;
                    srvDataupdt.srvIcon = appInfo.SubscribedAppIconPath;
                    // Marks the entry as subscribed, the counterpart of the ACTIVE status Buy
                    // returns for apps from this list.
                    srvDataupdt.isSubscribed = true;

                    appMetaDataList.Add(srvDataupdt);
                }
            }

            TraceMessage.Info("Subscribed App Count:" + appMetaDataList.Count);

            return appMetaDataList;
        }

		//Get the recommended apps metadata.
		//The metaData has ServiceId as IPP, subType as the recommended app MasterAppid, button & icon text as recommended app name and recommended app Icon.
        private List<srvMetaData> GetRecommendedApps(LoginState loginState)
        {
            List<srvMetaData> appMetaDataList = new List<srvMetaData>();

            if (loginState == null)
            {
                return appMetaDataList;
            }

            if (loginState.RecoApps != null)
            {
                foreach (ApplicationInfo appInfo in loginState.RecoApps)
                {
                    srvMetaData srvDataupdt = new srvMetaData();
                    srvDataupdt.serviceID = SERVICEID;
                    srvDataupdt.subTypeID = appInfo.MasterAppId;
                    srvDataupdt.srvText4Image = appInfo.AppName;
                    srvDataupdt.srvTextunderImage = appInfo.AppName;
                    srvDataupdt.priority = APP_PRIORITY.APP_PRIORITY_LESS_THAN_HOMEBASE_SERVICE_PRIORITY;
                    // Recommended entries use the recommended icon path and isSubscribed false,
                    // but are otherwise built the same way as subscribed entries.
                    srvDataupdt.srvIcon = appInfo.RecommendedAppIconPath;
                    srvDataupdt.isSubscribed = false;

                    appMetaDataList.Add(srvDataupdt);
                }
            }

            TraceMessage.Info("Recommended App Count:" + appMetaDataList.Count);

            return appMetaDataList;
        }


        // Get the App center metadata.
	// The metaData has ServiceId as IPP, subType as the hard coded Appcenter app, button & icon text as Appcenter app name and Appcenter Icon.
        private List<srvMetaData> GetOtherRecommendedApps()
        {
            List<srvMetaData> appMetaDataList = new List<srvMetaData>();

            srvMetaData srvDataupdt = new srvMetaData();
            srvDataupdt.serviceID = SERVICEID;
            srvDataupdt.subTypeID = M_APPCHILD_ID_APPCENTER;
            srvDataupdt.srvText4Image = "App Center";
            srvDataupdt.srvTextunderImage = "Find more business solutions";
            // The priority is one more than the value given to app entries, so App Center carries
            // a distinct priority from every subscribed and recommended entry.
            srvDataupdt.priority = APP_PRIORITY.APP_PRIORITY_LESS_THAN_HOMEBASE_SERVICE_PRIORITY + 1;
            // Component resource path to an icon packaged in the HBIpp assembly, rather than a
            // file on disk.
            srvDataupdt.srvIcon = @"/HBIpp;component/res/AppStore.col.ico";
            srvDataupdt.isSubscribed = false;

            appMetaDataList.Add(srvDataupdt);
            return appMetaDataList;
        }
    }
}

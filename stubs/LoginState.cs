// Stand-in for the host's sign-in pane: the user's login state and apps, and the current login context.
using System;
using System.Collections.Generic;
using LeftNavigationPane.MyApplications.Model;

namespace LeftNavigationPane.MyApplications.ViewModel
{
    public enum IAMLoginState
    {
        SignedOut,
        SignedIn,
        StrongHintSignedIn,
        SigningInCancelled,
        SignInFailed
    }

    /// <summary>Told when the user's apps change; true when the subscribed apps changed.</summary>
    public delegate void NotifyAppChangeDelegate(bool isSubscribedAppChanged);

    public interface ILoginStateContext
    {
        object State { get; }
        NotifyAppChangeDelegate AppChangeCallBack { get; set; }
    }

    public class LoginState : ILoginStateContext
    {
        public object State => this;
        public NotifyAppChangeDelegate AppChangeCallBack { get; set; }
        public IAMLoginState CurrentState { get; set; }
        public List<ApplicationInfo> SubscribedApps { get; set; } = new List<ApplicationInfo>();
        public List<ApplicationInfo> RecoApps { get; set; } = new List<ApplicationInfo>();

        public void OnAppCenterCommandExecuted(object parameter)
        {
            Console.WriteLine("Opening App Center");
        }

        public void OnOpenMyAppCommandExecuted(object parameter)
        {
            ApplicationInfo app = (ApplicationInfo)parameter;
            Console.WriteLine($"Opening subscribed app {app.AppName} ({app.MasterAppId})");
        }

        public void OnOpenRecoAppCommandExecuted(object parameter)
        {
            ApplicationInfo app = (ApplicationInfo)parameter;
            Console.WriteLine($"Opening recommended app {app.AppName} ({app.MasterAppId})");
        }
    }

    public class LoginStateManager
    {
        /// <summary>The current context's state, SignedOut without one.</summary>
        public IAMLoginState GetCurrentState()
        {
            LoginState state = LoginStateFactory.GetCurrentContext()?.State as LoginState;
            return state?.CurrentState ?? IAMLoginState.SignedOut;
        }
    }

    public static class LoginStateFactory
    {
        private static ILoginStateContext currentContext;
        private static readonly LoginStateManager stateManager = new LoginStateManager();

        public static ILoginStateContext GetCurrentContext()
        {
            return currentContext;
        }

        /// <summary>Called by the host's sign-in pane to set the current context.</summary>
        public static void SetCurrentContext(ILoginStateContext context)
        {
            currentContext = context;
        }

        public static LoginStateManager GetStateManager()
        {
            return stateManager;
        }
    }
}

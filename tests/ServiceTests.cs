/*
 * These tests drive the service only through IQBService, the same way the host does. Each test
 * puts a LoginState in as the current context, then creates the service through ServiceCreator and
 * registers refreshes.Add to receive pushed lists. They check the listing order, icons and
 * priorities, the two settings that cut the list down, the status that Execute returns for each
 * login state, and the rebuilt list that an app change pushes. Because the config variable, the
 * native flag and the context are process-wide, each test resets them and the tests run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HBServiceEngine;
using LeftNavigationPane.MyApplications.Model;
using LeftNavigationPane.MyApplications.ViewModel;
using Xunit;

// The tests share the host's static login context, config and native flag.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HBIpp.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// This is the subTypeID of the App Center entry, which comes last in every listing.
        /// </summary>
        private const string AppCenterId = "$AppsIPP$AppCenter$";
        private const APP_PRIORITY AppPriority = APP_PRIORITY.APP_PRIORITY_LESS_THAN_HOMEBASE_SERVICE_PRIORITY;

        /// <summary>
        /// Each list handed to the host callback is stored here in the order it arrives; xUnit
        /// gives every test a fresh instance of this field.
        /// </summary>
        private readonly List<List<srvMetaData>> refreshes = new List<List<srvMetaData>>();

        public ServiceTests()
        {
            // In the ConfigEngine stub, section IDPOAuth2 with key MyCompVisibility is read from
            // this variable, so clearing it removes any value an earlier test set.
            Environment.SetEnvironmentVariable("IDPOAuth2_MyCompVisibility", null);
            FeaturesBridge.SetSampleCoFile(false);
        }

        /// <summary>
        /// Each app carries "unused.ico" in the path that its list should not use, so the icon
        /// assertions show which path each entry takes.
        /// </summary>
        private static LoginState SignedInWithApps(IAMLoginState state = IAMLoginState.SignedIn)
        {
            LoginState loginState = new LoginState { CurrentState = state };
            loginState.SubscribedApps.Add(new ApplicationInfo { MasterAppId = "sub1", AppName = "Payroll", SubscribedAppIconPath = "sub.ico", RecommendedAppIconPath = "unused.ico" });
            loginState.RecoApps.Add(new ApplicationInfo { MasterAppId = "reco1", AppName = "Time", SubscribedAppIconPath = "unused.ico", RecommendedAppIconPath = "reco.ico" });
            return loginState;
        }

        // As the host joins it: the sign-in pane's context exists, then the service is created.
        private IQBService Start(ILoginStateContext context)
        {
            LoginStateFactory.SetCurrentContext(context);
            IQBService service = new HBAttachServices.ServiceCreator().CreateService();
            service.RegisterCallBack(refreshes.Add);
            return service;
        }

        [Fact]
        public void ListsSubscribedThenRecommendedThenAppCenter()
        {
            IQBService service = Start(SignedInWithApps());

            List<srvMetaData> entries = service.GetServiceMetaData();

            Assert.Equal(new[] { "sub1", "reco1", AppCenterId }, entries.ConvertAll(e => e.subTypeID));
            Assert.All(entries, e => Assert.Equal("AppsIPP", e.serviceID));
            Assert.Equal(new[] { "sub.ico", "reco.ico", "/HBIpp;component/res/AppStore.col.ico" }, entries.ConvertAll(e => e.srvIcon));
            Assert.Equal(new[] { true, false, false }, entries.ConvertAll(e => e.isSubscribed));
            // The App Center entry sits one step above the apps: 100 + 1 = 101.
            Assert.Equal(new[] { AppPriority, AppPriority, AppPriority + 1 }, entries.ConvertAll(e => e.priority));
            Assert.Equal(new[] { "Payroll", "Time", "App Center" }, entries.ConvertAll(e => e.srvText4Image));
            // srvIcon is a resource path; this check confirms the icon really is embedded in the
            // HBIpp assembly under that name.
            Assert.NotNull(typeof(IPPMyAppWrapper).Assembly.GetManifestResourceStream("res/AppStore.col.ico"));
        }

        [Fact]
        public void MyCompVisibilityFalseLeavesOnlyAppCenter()
        {
            IQBService service = Start(SignedInWithApps());
            // The setting is changed after the service is created, which shows it is read at each
            // listing rather than once at creation.
            Environment.SetEnvironmentVariable("IDPOAuth2_MyCompVisibility", "false");

            Assert.Equal(new[] { AppCenterId }, service.GetServiceMetaData().ConvertAll(e => e.subTypeID));
        }

        [Fact]
        public void SampleCompanyFileGivesEmptyList()
        {
            IQBService service = Start(SignedInWithApps());
            FeaturesBridge.SetSampleCoFile(true);

            Assert.Empty(service.GetServiceMetaData());
        }

        [Fact]
        public void NoLoginContextListsAppCenterAloneAndRefusesClicks()
        {
            // With no login context the listing still holds App Center, yet even clicking App
            // Center returns AUTH_ERR.
            IQBService service = Start(null);

            Assert.Equal(new[] { AppCenterId }, service.GetServiceMetaData().ConvertAll(e => e.subTypeID));
            Assert.Equal(SERVICE_STATUS.AUTH_ERR, service.Execute(AppCenterId));
        }

        /// <summary>
        /// A cancelled sign-in still opens App Center with OK but refuses an app with
        /// USER_CANCELLED. A subscribed app answers ACTIVE and a recommended app answers OK. An
        /// empty expected line means that no open handler ran.
        /// </summary>
        [Theory]
        [InlineData(IAMLoginState.SigningInCancelled, AppCenterId, SERVICE_STATUS.OK, "Opening App Center")]
        [InlineData(IAMLoginState.SignedIn, "sub1", SERVICE_STATUS.ACTIVE, "Opening subscribed app Payroll (sub1)")]
        [InlineData(IAMLoginState.StrongHintSignedIn, "reco1", SERVICE_STATUS.OK, "Opening recommended app Time (reco1)")]
        [InlineData(IAMLoginState.SigningInCancelled, "sub1", SERVICE_STATUS.USER_CANCELLED, "")]
        [InlineData(IAMLoginState.SignInFailed, "sub1", SERVICE_STATUS.CONNECTION_FAILED, "")]
        [InlineData(IAMLoginState.SignedIn, "unknown", SERVICE_STATUS.INVALID_OPERATION, "")]
        public void ClickOpensTheEntryAndAnswersItsStatus(IAMLoginState state, string id, SERVICE_STATUS expected, string opened)
        {
            IQBService service = Start(SignedInWithApps(state));
            // Console output is captured to catch the "Opening ..." line written by LoginState. It
            // is restored in finally so that a failed assert does not leave later tests writing
            // into this buffer.
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(expected, service.Execute(id));
            }
            finally
            {
                Console.SetOut(stdout);
            }

            Assert.Equal(opened, output.ToString().Trim());
        }

        [Fact]
        public void AppChangeSendsRebuiltListToHostCallback()
        {
            LoginState loginState = SignedInWithApps();
            Start(loginState);
            loginState.SubscribedApps.Add(new ApplicationInfo { MasterAppId = "sub2", AppName = "Bills" });

            // Raising the callback that the service attached to the context must push exactly one
            // list, rebuilt with sub2 in subscribed order.
            loginState.AppChangeCallBack(true);

            List<srvMetaData> refreshed = Assert.Single(refreshes);
            Assert.Equal(new[] { "sub1", "sub2", "reco1", AppCenterId }, refreshed.ConvertAll(e => e.subTypeID));
        }

        [Fact]
        public void ContextSetAfterStartIsRegisteredOnNextSignedInCall()
        {
            IQBService service = Start(null);
            LoginState later = SignedInWithApps();
            LoginStateFactory.SetCurrentContext(later);
            // The service has not yet attached to a context that was set after Start.
            Assert.Null(later.AppChangeCallBack);

            // A listing made while signed in attaches the service to the current context, so the
            // invoke on the next line no longer finds null.
            service.GetServiceMetaData();
            later.AppChangeCallBack(false);

            // The list holds 3 entries: sub1, reco1 and App Center.
            Assert.Equal(3, Assert.Single(refreshes).Count);
        }
    }
}

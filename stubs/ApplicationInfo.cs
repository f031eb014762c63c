// Stand-in for the host's My Apps model: one partner app of the user's.
namespace LeftNavigationPane.MyApplications.Model
{
    public class ApplicationInfo
    {
        public string MasterAppId { get; set; }
        public string AppName { get; set; }
        public string SubscribedAppIconPath { get; set; }
        public string RecommendedAppIconPath { get; set; }
    }
}

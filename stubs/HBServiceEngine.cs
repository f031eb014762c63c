// Stand-in for the HomeBase host's service engine: the service contract that the host loads
// plug-ins through, and the entries they hand back for its left navigation bar.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HBServiceEngine
{
    public enum SERVICE_STATUS
    {
        OK,
        ACTIVE,
        AUTH_ERR,
        USER_CANCELLED,
        CONNECTION_FAILED,
        INVALID_OPERATION
    }

    public enum APP_PRIORITY
    {
        APP_PRIORITY_LESS_THAN_HOMEBASE_SERVICE_PRIORITY = 100
    }

    /// <summary>One entry under a service's icon on the left navigation bar.</summary>
    public class srvMetaData
    {
        public string serviceID;
        public string subTypeID;
        public string srvText4Image;
        public string srvTextunderImage;
        public APP_PRIORITY priority;
        public string srvIcon;
        public bool isSubscribed;
    }

    /// <summary>The host's callback that takes a service's rebuilt entries.</summary>
    public delegate void WorkCompletedCallBack(List<srvMetaData> metaData);

    public interface IQBService
    {
        List<srvMetaData> GetServiceMetaData();
        SERVICE_STATUS Execute(string subTypeID);
        void RegisterCallBack(WorkCompletedCallBack callback);
    }

    public interface IQBServiceCreator
    {
        IQBService CreateService();
    }

    public abstract class BasicServiceImpl : IQBService
    {
        protected string SERVICEID;
        protected WorkCompletedCallBack m_callback;
        protected readonly object CallbackLock = new object();

        public abstract List<srvMetaData> GetServiceMetaData();
        public abstract SERVICE_STATUS Execute(string subTypeID);

        /// <summary>Called by the host to receive the service's rebuilt entries.</summary>
        public void RegisterCallBack(WorkCompletedCallBack callback)
        {
            lock (CallbackLock)
            {
                m_callback = callback;
            }
        }
    }

    public static class Helper
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }

    /// <summary>The host's side of the native FeaturesBridge.DLL.</summary>
    public static class FeaturesBridge
    {
        [DllImport("FeaturesBridge.DLL")]
        public static extern void SetSampleCoFile(bool isSample);
    }
}
